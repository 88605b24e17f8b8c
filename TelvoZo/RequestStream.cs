/*
 * Issues a GET to a caller-supplied stream URL, which must be absolute or the Uri constructor
 * throws.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace TelvoZo;

public class RequestStream : RequestBase
{
    public async Task<object> PerformRequestStream(string streamUrl)
    {
        var request = new HttpRequestMessage(HttpMethod.Get, new System.Uri(streamUrl));

        return await Load(request, E_METRIC_CONNECT_TYPE.STREAM);
    }
}
