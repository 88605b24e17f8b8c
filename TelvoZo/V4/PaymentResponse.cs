/*
 * Retypes errors as object, hiding the base list, and adds confirmation_token.
 */
namespace TelvoZo.V4
{
    public class PaymentResponse : ForgotPasswordResponse
    {
        public new object errors { get; set; }
        public string confirmation_token { get; set; }
    }
}
