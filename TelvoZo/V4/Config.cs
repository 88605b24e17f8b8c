/*
 * Configuration payload from the service: account state, regions, categories, packs, ad settings
 * and assorted flags, plus the nested RegionConfig record. Every value-typed member of Config is
 * nullable and every collection is a reference, so keys missing from the JSON leave null and
 * readers must check before use. The List<object> members accept entries of any shape without
 * typed fields.
 */
using System.Collections.Generic;

namespace TelvoZo.V4
{
    public class Config
    {
        public bool? logged { get; set; }
        public int? user_id { get; set; }
        public string email { get; set; }
        public CurrentTime current_time { get; set; }
        public string hashsum { get; set; }
        public Payment payment { get; set; }
        public List<Region> regions { get; set; }
        public List<Ad> ads { get; set; }
        public List<object> ads_midroll { get; set; }
        public AdsGlobal ads_global { get; set; }
        public List<object> ads_banners { get; set; }
        public List<AdsBeat> ads_beat { get; set; }
        public AdsBeatGlobal ads_beat_global { get; set; }
        public List<AdsTeletarget> ads_teletarget { get; set; }
        public List<int> midroll_channels { get; set; }
        public string adult_pack_banner { get; set; }
        public int? rate_timeout { get; set; }
        public bool? pin_code_available { get; set; }
        public List<Category> categories { get; set; }
        public List<Pack> packs { get; set; }
        public Vpaid vpaid { get; set; }
        public string yandex_sdk_url { get; set; }
        public string paid_channels_mode { get; set; }
        public string share_text { get; set; }
        public UpdateConfig update { get; set; }
        public int? interval_request_v { get; set; }
        public int? cache_ttl_v { get; set; }
        public string chromecast_id { get; set; }
        public Docs docs { get; set; }
        public bool? child_pincode_exists { get; set; }
        public string hard_id { get; set; }
        public bool? user_has_or_had_packs { get; set; }

        /// <summary>
        /// Ad settings as non-nullable values; AdsChannels carries a subset of the same names as
        /// nullables.
        /// </summary>
        public AdsChannelsDefaults ads_channels_defaults { get; set; }
        /// <summary>
        /// Keyed by int values taken from the JSON object's property names, which Newtonsoft
        /// converts to int.
        /// </summary>
        public Dictionary<int, AdsChannels> ads_channels { get; set; }
        public Dictionary<int, AdsMidrollsPattern> ads_midrolls_pattern { get; set; }
        public Dictionary<int, AdsReplaceParam> ads_replace_param { get; set; }
        public List<int> get_epg_category { get; set; }

        public int? date_activate_v { get; set; }
        public int? date_activate_m { get; set; }
        public List<object> devices { get; set; }
        public RegionConfig region { get; set; }
        public bool? vod_available { get; set; }
    }

    /// <summary>
    /// Unlike the values in Config, its id and code are plain ints, so a missing key reads as 0.
    /// </summary>
    public class RegionConfig
    {
        public int id { get; set; }
        public string name { get; set; }
        public int code { get; set; }
        public string iso { get; set; }
        public string region_iso3166_2 { get; set; }
    }
}
