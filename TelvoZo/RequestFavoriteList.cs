/*
 * Fetches the favorites list with a parameterless GET and returns whatever Load yields for the
 * FAVORITE_LIST metric type.
 */
using TelvoZo.Shared.Modules;

using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestFavoriteList : RequestBase
{
    public async Task<object> PerformRequestFavoriteList()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri($"{API_URL.FAVORITE_LIST}"));

        return await Load(request, E_METRIC_CONNECT_TYPE.FAVORITE_LIST);
    }
}
