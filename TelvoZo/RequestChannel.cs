/*
 * Fetches one channel's data by id with a GET request, passing the saved time zone and region as
 * query parameters and tagging the call with the CHANNEL metric type; returns null without sending
 * when IsAllowRequest is false.
 */
using TelvoZo.Shared.Modules;

using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestChannel : RequestBase
{
    public async Task<object> PerformRequestChannel(int channelid)
    {
        if (!IsAllowRequest)
        {
            return null;
        }

        var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri($"{API_URL.CHANNEL}?id={channelid}&tz={Properties.Settings.Default.TimeZone}&region={Properties.Settings.Default.Region}"));

        return await Load(request, E_METRIC_CONNECT_TYPE.CHANNEL);
    }
}
