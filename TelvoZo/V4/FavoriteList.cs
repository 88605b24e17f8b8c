/*
 * Favourite channel ids as ints, built from stored strings, in the same
 * success/message/errors/data shape as other responses.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace TelvoZo.V4
{
    public class FavoriteList
    {
        public FavoriteList(StringCollection favorites)
        {
            data = new List<int>();
            if(favorites != null)
            {
                foreach (string favorite in favorites)
                {
                    // int.Parse throws FormatException on a non-numeric entry; a null collection
                    // leaves data empty.
                    this.data.Add(int.Parse(favorite));
                }
            }
        }
        
        public bool success { get; set; }
        public string message { get; set; }
        public List<object> errors { get; set; }
        public List<int> data { get; set; }
    }
}
