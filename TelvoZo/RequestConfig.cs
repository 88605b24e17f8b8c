/*
 * Requests the configuration with a bare GET to the CONFIG endpoint; when IsAllowRequest is false
 * it returns null and sends nothing.
 */
using TelvoZo.Shared.Modules;

using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestConfig : RequestBase
{
    public async Task<object> PerformRequestConfig()
    {
        if (!IsAllowRequest)
        {
            return null;
        }

        var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri($"{API_URL.CONFIG}"));

        return await Load(request, E_METRIC_CONNECT_TYPE.CONFIG);
    }
}
