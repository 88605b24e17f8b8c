namespace TelvoZo.V4
{
    /// <summary>
    /// Per-entry ad overrides. Nullable so a key absent from the JSON stays null rather than
    /// becoming false or 0.
    /// </summary>
    public class AdsChannels
    {
        public bool? allow_first_start { get; set; }
        /// <summary>
        /// Количество роликов, показываемых перед каждым непрерывным просмотром
        /// </summary>
        public int? ads_count { get; set; }
        public bool? allow_not_target_ads { get; set; }
        public bool? show_button_and_text { get; set; }
        public bool? show_interstitial_target { get; set; }
    }
}
