/*
 * Fetches update information by a parameterless GET to the UPDATE endpoint, tagged with the UPDATE
 * metric type.
 */
using TelvoZo.Shared.Modules;

using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestUpdate : RequestBase
{
    public async Task<object> PerformRequestUpdate()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri($"{API_URL.UPDATE}"));

        return await Load(request, E_METRIC_CONNECT_TYPE.UPDATE);
    }
}
