/*
 * Loads a map from integer keys to quality strings out of a JSON setting, and starts with an empty
 * map when the setting is empty.
 */
using System.Collections.Generic;

namespace TelvoZo
{
    public class SettingsSavedQuality
    {
        public Dictionary<int, string> ChannelsQualityDictionary { get; set; }
        public SettingsSavedQuality()
        {

            if (!string.IsNullOrEmpty(Properties.Settings.Default.ChannelsQuality))
            {
                // Malformed JSON throws from the constructor, and the literal text null leaves the
                // map null.
                ChannelsQualityDictionary = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<int, string>>(Properties.Settings.Default.ChannelsQuality);
            }
            else {
                if (ChannelsQualityDictionary == null)
                {
                    ChannelsQualityDictionary = new Dictionary<int, string>();
                }
            }
        }
    }
}
