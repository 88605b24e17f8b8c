/*
 * Each getter computes its value at the moment it is read, from ChannelStore's current channel,
 * App.Config and the saved settings; nothing is cached, so the values follow channel switches and
 * settings changes.
 */
using System;
using System.Linq;
using System.Windows;
using TelvoZo.Properties;

namespace TelvoZo
{
    /// <summary>
    /// Analytics profile. Every value is read when asked from the current channel, the settings
    /// and the app state, so the channel values need a current channel.
    /// </summary>
    public class AppStore
    {
        public V4.Channel CurrentChannel => Singleton<ChannelStore>.Instance.CurrentChannel;
        public string ChannelID => CurrentChannel.our_id.ToString();
        public string ChannelName => CurrentChannel.name_ru;
        /// <summary>
        /// A channel with no programme counts as online; only a programme whose IsOnline is false
        /// is reported as the archive.
        /// </summary>
        public string StreamShowMode => CurrentChannel.TvProgramm == null || CurrentChannel.TvProgramm.IsOnline ? "онлайн" : "архив";
        public string StreamFlowMode => CurrentChannel.@public ? "бесплатный" : "платный";
        public string StreamTelecast => CurrentChannel.TvProgramm?.title;
        public string Platform => "windows";
        /// <summary>
        /// The name_ru of every paid pack in the config, as a list; App.Config must already be
        /// loaded.
        /// </summary>
        public object Subscription => App.Config.packs.Where(pack => pack.paid).Select(pack => pack.name_ru).ToList();
        public bool IsUserAuth => (Application.Current as App).IsAuthorized();
        /// <summary>
        /// Null when no region in the config has the code saved in Settings.Default.Region.
        /// </summary>
        public string RegionName => App.Config.regions.FirstOrDefault(region => region.code == Settings.Default.Region)?.name;
        public string TimeType => Settings.Default.UseLocalTime ? "местное" : "московское";
        public string QualityName => Settings.Default.QualityFullname;
        /// <summary>
        /// Whole hours of the standard offset only, ignoring daylight saving; minutes are dropped,
        /// so +5:30 gives "5".
        /// </summary>
        public string UserTimezone => TimeZoneInfo.Local.BaseUtcOffset.Hours.ToString();
        public string ShowCloseChannels => Settings.Default.ShowPaidChannels ? "вкл" : "выкл";
        public string SaveVideoQuality => Settings.Default.SaveQualitySettings ? "вкл" : "выкл";
    }
}
