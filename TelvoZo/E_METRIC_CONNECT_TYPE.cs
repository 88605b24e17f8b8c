namespace TelvoZo
{
    /// <summary>
    /// Request kind. The names are sent to AppMetrica lower-cased, so they must not be renamed.
    /// </summary>
    public enum E_METRIC_CONNECT_TYPE
    {
        UPDATE,
        CONFIG,
        PLAYLIST,
        CHANNEL,
        EPG,
        STREAM,
        FEEDBACK,
        INFO_IPTV,
        SUBSCRIPTIONS,
        FAVORITE_LIST,
        FAVORITE,
        SYNC_FAVORITE,
        PAYMENT,
        LOGIN,
        LOGOUT,
        FORGOT_PASSWORD,
        REGISTRATION
    }
}
