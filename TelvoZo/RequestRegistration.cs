/*
 * Posts registration fields as a form-urlencoded body to the REGISTER endpoint, recording the call
 * under the REGISTRATION metric type; returns null without a request when IsAllowRequest is false.
 */
using TelvoZo.Shared.Modules;

using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestRegistration : RequestBase
{
    public async Task<object> PerformRequestRegistration(Dictionary<string, string> dict)
    {
        if (!IsAllowRequest)
        {
            return null;
        }

        var request = new HttpRequestMessage(HttpMethod.Post, new System.Uri($"{API_URL.REGISTER}"))
        {
            Content = new FormUrlEncodedContent(dict)
        };

        return await Load(request, E_METRIC_CONNECT_TYPE.REGISTRATION);
    }
}
