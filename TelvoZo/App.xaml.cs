using Hardware.Info;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using TelvoZo.Components;
using TelvoZo.Properties;
using TelvoZo.V4;

namespace TelvoZo
{
    /// <summary>
    /// The application: global state, services and the loading of the service data.
    /// </summary>
    public partial class App : Application
    {
        public static V4.Config Config;
        public static Playlist CachedPlayList;
        public static Subscription PacksFromSub;
        public static bool ConfigLoaded;
        public static bool ChannelLoaded;
        public static bool PlaylistLoaded;
        public static bool PlaylistError;
        public static bool IsLoadLastSelectedChannel;
        public static bool IsInternetAvalible = true;
        public static string ChannelError = "";
        public static Window ActiveWindow;

        /// <summary>
        /// Hours from UTC of the times the app shows (the playlist's utimezone, else the chosen
        /// time zone).
        /// </summary>
        public static int CurrentTimeZone = Settings.Default.TimeZone;

        /// <summary>
        /// "Now" in CurrentTimeZone, the zone Utils.UnixTimeStampToDateTime converts to.
        /// </summary>
        public static DateTime AppDateTime => new DateTime(DateTime.UtcNow.Ticks).AddHours(CurrentTimeZone);

        public static AppRequest appRequest;
        public static ModuleAppMetrica moduleAppMetrcia;
        public static ModuleMediascope moduleMediascope;
        public static ModuleAd moduleAd;
        public static NotificationService notificationService;
        public static SupportService supportService;
        public static ExceptionService exceptionService;
        public static SettingsSavedQuality SettingsSavedQuality;
        public static IHardwareInfo hardwareInfo;

        // Not part of AppRequest.
        private static readonly RequestSubscription requestSubscription = new RequestSubscription();
        private static readonly RequestFavoriteList requestFavoriteList = new RequestFavoriteList();

        /// <summary>
        /// Creates the services and opens MainWindow, on the UI thread; started for an update, it
        /// installs it instead and opens no window.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            // The elevated copy that MainWindow starts for an accepted update.
            if (e.Args.Length == 2 && e.Args[0] == "update")
            {
                InstallUpdate(e.Args[1]);
                return;
            }
            appRequest = new AppRequest();
            moduleAppMetrcia = new ModuleAppMetrica(true);
            moduleMediascope = new ModuleMediascope(true);
            notificationService = new NotificationService();
            supportService = new SupportService();
            exceptionService = new ExceptionService();
            SettingsSavedQuality = new SettingsSavedQuality();
            hardwareInfo = new HardwareInfo();
            Task.Run(hardwareInfo.RefreshAll);
            base.OnStartup(e);
            new MainWindow().Show();
        }

        /// <summary>
        /// Downloads the installer at url to a temporary file, starts it through the shell and
        /// shuts down.
        /// </summary>
        private async void InstallUpdate(string url)
        {
            string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(url).LocalPath));
            using (var client = new HttpClient())
                File.WriteAllBytes(file, await client.GetByteArrayAsync(url));
            Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
            Shutdown();
        }

        /// <summary>
        /// Keeps the settings (last channel, playlist cache, window place, ...) for the next start.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Settings.Default.Save();
            base.OnExit(e);
        }

        /// <summary>
        /// Start-up data: configuration, playlist, when signed in the packs, then the last channel.
        /// </summary>
        public async Task LoadRemoteData()
        {
            await LoadConfig();
            await RequestForCachedPlaylist(true);
            // The channel load releases the start-up screen, and the first play reads the packs.
            await GetPacks();
            await LoadLastSelectedChannel();
        }

        public async Task LoadConfig()
        {
            var json = await appRequest.requestConfig.PerformRequestConfig();
            if (json == null)
                return;
            Config = JsonConvert.DeserializeObject<V4.Config>(json.ToString());
            ConfigLoaded = true;
        }

        /// <summary>
        /// A new playlist, or with useCache the saved one while it is valid; CachedPlayList,
        /// PlaylistLoaded and PlaylistError hold the outcome when the task ends. With paid channels
        /// hidden, channels holds the free ones, as the settings toggle leaves it.
        /// </summary>
        public async Task RequestForCachedPlaylist(bool useCache = false)
        {
            await new PlaylistCache().SetPlaylist(useCache);
            if (CachedPlayList != null && !Settings.Default.ShowPaidChannels)
                CachedPlayList.channels = CachedPlayList.channelsFree;
        }

        public async Task LoadLastSelectedChannel()
        {
            var json = await appRequest.requestChannel.PerformRequestChannel(Settings.Default.LastSelectedChannelOurId);
            if (json == null)
                return;
            var channel = JsonConvert.DeserializeObject<V4.Channel>(json.ToString());
            // The playlist's own entry, so the channel list and previous/next find it.
            channel = CachedPlayList?.channels.Find(ch => ch.our_id == channel.our_id) ?? channel;
            CheckChannelFavorite(channel);
            Dispatcher.Invoke(() => ((ChannelContainer)Resources["ChannelContainer"]).Channel = channel);
            IsLoadLastSelectedChannel = true;
            ChannelLoaded = true;
        }

        public async Task GetPacks()
        {
            if (!IsAuthorized())
            {
                PacksFromSub = null;
                return;
            }
            var json = await requestSubscription.PerformRequestSubscription();
            if (json != null)
                PacksFromSub = JsonConvert.DeserializeObject<Subscription>(json.ToString());
        }

        /// <summary>
        /// Sends the local favourites to the account, as comma-separated channel ids.
        /// </summary>
        public async Task SyncFavorites()
        {
            var ids = new FavoriteList(Settings.Default.FavoriteChannels).data;
            await appRequest.requestSyncFavorite.PerformRequestSyncFavorite(new Dictionary<string, string> { { "ids", string.Join(",", ids) } });
        }

        /// <summary>
        /// When signed in, the account's favourites replace the local ones; then the channel's flag
        /// is updated.
        /// </summary>
        public async Task GetFavoriteListAndCheckChannel(V4.Channel channel)
        {
            if (IsAuthorized())
            {
                var json = await requestFavoriteList.PerformRequestFavoriteList();
                var list = json == null ? null : JsonConvert.DeserializeObject<FavoriteList>(json.ToString());
                if (list != null && list.success && list.data != null)
                {
                    var favorites = new StringCollection();
                    favorites.AddRange(list.data.Select(id => id.ToString()).ToArray());
                    Settings.Default.FavoriteChannels = favorites;
                }
            }
            CheckChannelFavorite(channel);
        }

        public void CheckChannelFavorite(V4.Channel channel)
        {
            if (channel != null)
                channel.IsFavorite = Settings.Default.FavoriteChannels.Contains(channel.our_id.ToString());
        }

        /// <summary>
        /// Keeps one favourites copy (category 15, as the player's favourite button inserts it) for
        /// each listed favourite and drops the others, then refreshes programmes and flags.
        /// </summary>
        public void UpdateChannelsTvProgrammAndFavorite()
        {
            var channels = CachedPlayList.channels;
            var favorites = Settings.Default.FavoriteChannels;
            channels.RemoveAll(ch => ch.category == 15 && !favorites.Contains(ch.our_id.ToString()));
            foreach (string id in favorites)
            {
                var channel = channels.Find(ch => ch.category != 15 && ch.our_id.ToString() == id);
                if (channel == null || channels.Exists(ch => ch.category == 15 && ch.our_id == channel.our_id))
                    continue;
                var copy = channel.CreateDeepCopy();
                copy.category = 15;
                channels.Insert(0, copy);
            }
            foreach (var channel in channels)
            {
                channel.UpdateCurrentTvProgramm();
                CheckChannelFavorite(channel);
            }
        }

        /// <summary>
        /// Switches to the previous or next playable channel of the channel list.
        /// </summary>
        public void HandleChangeChannel(bool previous)
        {
            var mainPlayer = (TelvoZo.MainWindow.NavViewWindow.DataContext as NavigationViewWindowViewModel).CurrentVM as MainPlayerViewModel;
            var channels = mainPlayer.PlaylistVM;
            var channel = previous ? mainPlayer.CurrentVM.getPrevCurrentChannel(channels) : mainPlayer.CurrentVM.getNextCurrentChannel(channels);
            if (channel == null)
                return;
            channels.ChannelsListViewSelectedItem = channel;
            channels.ChannelsListView?.ScrollIntoView(channel);
            channels.ChangeChannel();
        }

        public bool IsAuthorized()
        {
            return !string.IsNullOrWhiteSpace(Settings.Default.Xtoken);
        }

        public bool IsPlayerActive()
        {
            return (TelvoZo.MainWindow.NavViewWindow?.DataContext as NavigationViewWindowViewModel)?.CurrentVM is MainPlayerViewModel;
        }

        /// <summary>
        /// Starts the app again elevated and shuts this one down; nothing happens if the user
        /// declines the elevation.
        /// </summary>
        public static void RestartAppFromAdmin()
        {
            try
            {
                Process.Start(new ProcessStartInfo(Utils.DomainFilePath) { UseShellExecute = true, Verb = "runas" });
            }
            catch (Win32Exception)
            {
                return;
            }
            Current.Shutdown();
        }
    }
}
