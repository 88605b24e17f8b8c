/*
 * Sends login fields as a form-urlencoded POST to the LOGIN endpoint, where each dictionary key
 * and value becomes one form field; returns null unsent when IsAllowRequest is false.
 */
using TelvoZo.Shared.Modules;

using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestLogin : RequestBase
{
    public async Task<object> PerformRequestLogin(Dictionary<string, string> dict)
    {
        if (!IsAllowRequest)
        {
            return null;
        }

        var request = new HttpRequestMessage(HttpMethod.Post, new System.Uri($"{API_URL.LOGIN}"))
        {
            Content = new FormUrlEncodedContent(dict)
        };

        return await Load(request, E_METRIC_CONNECT_TYPE.LOGIN);
    }
}
