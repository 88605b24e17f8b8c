/*
 * Fetches subscription data with a plain GET to the SUBSCRIPTION endpoint under the SUBSCRIPTIONS
 * metric type, or returns null when IsAllowRequest is false.
 */
using TelvoZo.Shared.Modules;

using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestSubscription : RequestBase
{
    public async Task<object> PerformRequestSubscription()
    {
        if (!IsAllowRequest)
        {
            return null;
        }

        var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri($"{API_URL.SUBSCRIPTION}"));

        return await Load(request, E_METRIC_CONNECT_TYPE.SUBSCRIPTIONS);
    }
}
