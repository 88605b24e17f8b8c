/*
 * Links a pack id to a territory id, both held as strings.
 */
namespace TelvoZo.V4
{
    public class Territory
    {
        public string pack_id { get; set; }
        public string territory_id { get; set; }
    }
}
