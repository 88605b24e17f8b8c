/*
 * Posts the given key-value pairs as a form-urlencoded body to the FAVORITE endpoint and hands the
 * request to Load under the FAVORITE metric type.
 */
using TelvoZo.Shared.Modules;

using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestFavorite : RequestBase
{
    public async Task<object> PerformRequestFavorite(Dictionary<string, string> dict)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, new System.Uri($"{API_URL.FAVORITE}"))
        {
            Content = new FormUrlEncodedContent(dict)
        };

        return await Load(request, E_METRIC_CONNECT_TYPE.FAVORITE);
    }
}
