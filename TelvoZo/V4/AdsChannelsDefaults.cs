/*
 * Ad settings held as plain, non-nullable values, so missing JSON keys read as false, 0 or null;
 * go_to_site accepts entries of any shape.
 */
using System.Collections.Generic;

namespace TelvoZo.V4
{
    public class AdsChannelsDefaults
    {
        public bool allow_first_start { get; set; }
        public int ads_count { get; set; }
        public bool allow_not_target_ads { get; set; }
        public int type_finish { get; set; }
        public bool beat_before_start { get; set; }
        public List<object> go_to_site { get; set; }
        public bool confirm_go_to_site { get; set; }
        public bool return_to_channel_if_noads { get; set; }
        public bool show_button_and_text { get; set; }
        public bool show_interstitial_target { get; set; }
    }
}
