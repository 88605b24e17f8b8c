/*
 * Fetches the IPTV info resource with a parameterless GET, tagged with the INFO_IPTV metric type.
 */
using TelvoZo.Shared.Modules;

using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestInfo : RequestBase
{
    public async Task<object> PerformRequestInfo()
    {
        var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri($"{API_URL.INFO_IPTV}"));

        return await Load(request, E_METRIC_CONNECT_TYPE.INFO_IPTV);
    }
}
