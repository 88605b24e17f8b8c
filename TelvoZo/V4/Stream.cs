/*
 * Channel stream addresses: common, sound, cdn and archive strings.
 */
namespace TelvoZo.V4
{
    public class Stream
    {
        public string common { get; set; }
        public string sound { get; set; }
        public string cdn { get; set; }
        public string archive { get; set; }
    }
}
