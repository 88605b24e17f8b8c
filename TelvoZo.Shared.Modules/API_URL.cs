/*
 * Holds the endpoint addresses the client calls, fixed once when the class is first used. Most
 * append an /api/v4 path to one base address, so changing that base moves them all together.
 */
namespace TelvoZo.Shared.Modules {
    public static class API_URL {
        /// <summary>
        /// The environment variable is read only once, at type initialization, so later changes are
        /// ignored; if it is unset, the built-in default base is used.
        /// </summary>
        public static string DOMAIN { get; } = System.Environment.GetEnvironmentVariable("TELVOZO_API_URL") ?? "https://pl.service.example";
        /// <summary>
        /// Full address with its own query string, not built from DOMAIN, so TELVOZO_API_URL does
        /// not change it.
        /// </summary>
        public static string UPDATE { get; } = "https://api.service.example/v1/releases/brief?app_id=YOUR_APP_ID";
        /// <summary>
        /// Static initializers run in textual order, so DOMAIN must stay above every line that uses
        /// it. If DOMAIN were moved below, it would still be null here and this would become just
        /// "/api/v4/release".
        /// </summary>
        public static string UPDATE_V4 { get; } = DOMAIN + "/api/v4/release";
        public static string CONFIG { get; } = DOMAIN + "/api/v4/config";
        public static string ClIENT_SETTINGS { get; } = DOMAIN + "/api/v4/client-settings";
        public static string PLAYLIST { get; } = DOMAIN + "/api/v4/playlist";
        public static string CHANNEL { get; } = DOMAIN + "/api/v4/channel";
        public static string FEEDBACK { get; } = DOMAIN + "/api/v4/feedback";
        /// <summary>
        /// Also not built from DOMAIN.
        /// </summary>
        public static string INFO_IPTV { get; } = "http://info.service.example";
        public static string SUBSCRIPTION { get; } = DOMAIN + "/api/v4/subscription";
        public static string FAVORITE_LIST { get; } = DOMAIN + "/api/v4/favorite-list";
        public static string FAVORITE { get; } = DOMAIN + "/api/v4/favorite";
        public static string SEARCH { get; } = DOMAIN + "/api/v4/search";
        public static string SYNC_FAVORITE { get; } = DOMAIN + "/api/v4/sync-favorite";
        public static string PAYMENT { get; } = DOMAIN + "/api/v4/payment";
        public static string LOGIN { get; } = DOMAIN + "/api/v4/login";
        public static string LOGOUT { get; } = DOMAIN + "/api/v4/logout";
        public static string CHANGE_PASSWORD { get; } = DOMAIN + "/api/v4/change-password";
        public static string FORGOT_PASSWORD { get; } = DOMAIN + "/api/v4/forgot-password";
        public static string REGISTER { get; } = DOMAIN + "/api/v4/register";
        public static string EPG { get; } = DOMAIN + "/api/v4/epg";
    }
}
