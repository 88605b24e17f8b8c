/*
 * Response whose data holds a list of Pack records, with success flag, message and errors.
 */
using System.Collections.Generic;

namespace TelvoZo.V4
{
    public class Subscription
    {
        public bool? success { get; set; }
        public string message { get; set; }
        public List<object> errors { get; set; }
        public List<Pack> data { get; set; }
    }
}
