namespace TelvoZo
{
    /// <summary>
    /// Outcome of sending the support form.
    /// </summary>
    public enum EFeedbackType
    {
        Success,
        Error,
        EthernetError
    }
}
