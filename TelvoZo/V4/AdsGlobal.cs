namespace TelvoZo.V4
{
    /// <summary>
    /// Global ad settings of the configuration.
    /// </summary>
    public class AdsGlobal
    {
        public AdsGlobalPreroll preroll { get; set; }
    }

    public class AdsGlobalPreroll
    {
        /// <summary>
        /// Seconds to wait before an ad may play; null when the JSON omits it.
        /// </summary>
        public int? epg_timer { get; set; }
    }
}
