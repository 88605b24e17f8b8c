/*
 * Short channel entry listed in a Pack: id, names, address and image.
 */
namespace TelvoZo.V4
{
    public class ConfigChannel
    {
        public int? id { get; set; }
        public string name_ru { get; set; }
        public string name_en { get; set; }
        public string address { get; set; }
        public string image { get; set; }
    }
}
