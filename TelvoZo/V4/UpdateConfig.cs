/*
 * Config's update section: priority number, title and description.
 */
namespace TelvoZo.V4
{
    public class UpdateConfig
    {
        public int priority { get; set; }
        public string title { get; set; }
        public string description { get; set; }
    }
}
