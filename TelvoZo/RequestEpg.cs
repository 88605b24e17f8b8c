/*
 * Fetches programme-guide data for one channel, putting the channel's address in the path and
 * adding the fixed epg_from value and the saved time zone; returns null when IsAllowRequest is
 * false.
 */
using TelvoZo.Shared.Modules;

using TelvoZo.V4;

using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestEpg : RequestBase
{
    public async Task<object> PerformRequestEpg(Channel channel)
    {
        if (!IsAllowRequest)
        {
            return null;
        }

        // A null channel throws here when its address is read.
        var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri($"{API_URL.EPG}/{channel.address}?epg_from=-3&tz={Properties.Settings.Default.TimeZone}"));

        return await Load(request, E_METRIC_CONNECT_TYPE.EPG);
    }
}
