namespace TelvoZo
{
    /// <summary>
    /// Audience counter action, sent as its number.
    /// </summary>
    public enum EViewType
    {
        START,
        STOP,
        PAUSE,
        HEARTBEAT,
        DATA
    }
}
