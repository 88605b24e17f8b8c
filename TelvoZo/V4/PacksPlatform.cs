/*
 * Links a pack id to platform ids, all held as strings.
 */
namespace TelvoZo.V4
{
    public class PacksPlatform
    {
        public string id  { get; set; }
        public string pack_id { get; set; }
        public string platform_id { get; set; }
        public string platform_id_v4 { get; set; }
    }
}
