/*
 * Response with success flag, message, errors and a Data record of token and user id.
 */
using System.Collections.Generic;

namespace TelvoZo.V4
{
    public class RegisterResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public List<object> errors { get; set; }
        public Data data { get; set; }
    }
}
