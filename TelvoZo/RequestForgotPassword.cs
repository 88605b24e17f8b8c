/*
 * Submits the given fields as a form-urlencoded POST to the FORGOT_PASSWORD endpoint, returning
 * null without sending when IsAllowRequest is false; otherwise the result is whatever Load returns
 * for FORGOT_PASSWORD.
 */
using TelvoZo.Shared.Modules;

using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestForgotPassword : RequestBase
{
    public async Task<object> PerformRequestForgotPassword(Dictionary<string, string> dict)
    {
        if (!IsAllowRequest)
        {
            return null;
        }

        var request = new HttpRequestMessage(HttpMethod.Post, new System.Uri($"{API_URL.FORGOT_PASSWORD}"))
        {
            Content = new FormUrlEncodedContent(dict)
        };

        return await Load(request, E_METRIC_CONNECT_TYPE.FORGOT_PASSWORD);
    }
}
