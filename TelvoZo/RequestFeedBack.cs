/*
 * Posts caller-built HttpContent unchanged to the FEEDBACK endpoint, so the caller chooses the
 * body encoding; returns null without sending when IsAllowRequest is false.
 */
using TelvoZo.Shared.Modules;

using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestFeedBack : RequestBase
{
    public async Task<object> PerformRequestFeedBack(HttpContent content)
    {
        if (!IsAllowRequest)
        {
            return null;
        }

        var request = new HttpRequestMessage(HttpMethod.Post, new System.Uri($"{API_URL.FEEDBACK}"))
        {
            Content = content
        };

        return await Load(request, E_METRIC_CONNECT_TYPE.FEEDBACK);
    }
}
