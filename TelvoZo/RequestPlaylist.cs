/*
 * Fetches the playlist by GET with fixed epg, epgcnt and limit query values plus the saved time
 * zone and region; returns null when IsAllowRequest is false.
 */
using TelvoZo.Shared.Modules;

using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestPlaylist : RequestBase
{
    public async Task<object> PerformPlaylist()
    {
        if (!IsAllowRequest)
        {
            return null;
        }

        var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri($"{API_URL.PLAYLIST}?epg=1&epgcnt=0&limit=0&tz={Properties.Settings.Default.TimeZone}&region={Properties.Settings.Default.Region}"));

        return await Load(request, E_METRIC_CONNECT_TYPE.PLAYLIST);
    }
}
