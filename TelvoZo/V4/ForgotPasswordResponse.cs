/*
 * Response with success flag, message, errors and Data; PaymentResponse extends it.
 */
using System.Collections.Generic;

namespace TelvoZo.V4
{
    public class ForgotPasswordResponse
    {
        public bool success { get; set; }
        public string message { get; set; }
        public List<object> errors { get; set; }
        public Data data { get; set; }
    }
}
