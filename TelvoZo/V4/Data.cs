/*
 * Token, user id and hard_id carried in account responses' data.
 */
namespace TelvoZo.V4
{
    public class Data
    {
        public string token { get; set; }
        public int user_id { get; set; }
        public string hard_id { get; set; }       
    }
}
