/*
 * Category record: id, identifier, name_ru and name_en, sort order and icon.
 */
namespace TelvoZo.V4
{
    public class Category
    {
        public int? id { get; set; }
        public string identifier { get; set; }
        public string name_ru { get; set; }
        public string name_en { get; set; }
        public int? sort { get; set; }
        public string icon { get; set; }
    }
}
