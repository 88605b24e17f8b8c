/*
 * Posts payment fields as a form-urlencoded body to the PAYMENT endpoint under the PAYMENT metric
 * type; when IsAllowRequest is false the method returns null and nothing is sent.
 */
using TelvoZo.Shared.Modules;

using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestPayment : RequestBase
{
    public async Task<object> PerformPayment(Dictionary<string, string> dict)
    {
        if (!IsAllowRequest)
        {
            return null;
        }

        var request = new HttpRequestMessage(HttpMethod.Post, new System.Uri($"{API_URL.PAYMENT}"))
        {
            Content = new FormUrlEncodedContent(dict)
        };

        return await Load(request, E_METRIC_CONNECT_TYPE.PAYMENT);
    }
}
