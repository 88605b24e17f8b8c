/*
 * Fetches update information from the UPDATE_V4 endpoint by GET, using the same UPDATE metric type
 * that RequestUpdate records.
 */
using TelvoZo.Shared.Modules;

using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestUpdateV4 : RequestBase
{
    public async Task<object> PerformRequestUpdateV4()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri($"{API_URL.UPDATE_V4}"));

        return await Load(request, E_METRIC_CONNECT_TYPE.UPDATE);
    }
}
