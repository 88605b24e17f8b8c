/*
 * Posts the given key-value pairs form-urlencoded to the SYNC_FAVORITE endpoint; each dictionary
 * entry becomes one form field, and Load's result is returned unchanged.
 */
using TelvoZo.Shared.Modules;

using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestSyncFavorite : RequestBase
{
    public async Task<object> PerformRequestSyncFavorite(Dictionary<string, string> dict)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, new System.Uri($"{API_URL.SYNC_FAVORITE}"))
        {
            Content = new FormUrlEncodedContent(dict)
        };

        return await Load(request, E_METRIC_CONNECT_TYPE.SYNC_FAVORITE);
    }
}
