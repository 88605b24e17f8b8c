/*
 * Backs the player screen's bindings. Each UI action arrives as a RelayCommand built in the
 * constructor, and its handler drives playback by running scripts in the NavigationViewWindow's
 * WebView2 (setVolume, pauseVideo, SubtitlesOn and others), switches between live and archive by
 * fetching an M3U8 playlist over HTTP, and reports events to moduleMediascope and
 * moduleAppMetrcia. Overlay state lives in Visibility properties whose setters raise
 * PropertyChanged, and short DispatcherTimers collapse those overlays again after one to five
 * seconds. Several of those timers are stored on the NavigationViewWindow, so they are shared with
 * that window. The current channel is not held here: it is read from and written to the
 * ChannelContainer application resource, and the window is looked up among the open windows during
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Hardware.Info;
using TelvoZo.Properties;
using TelvoZo.V4;
using Newtonsoft.Json;
using ModernWpf.Controls;
using static TelvoZo.Components.PlayerViewModel;
using System.Security.Policy;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace TelvoZo.Components
{
    public class PlayerViewModel : BaseViewModel
    {
        /// <summary>
        /// Backing auto-property for NavigationViewWindow. Only the public setter raises change
        /// notification; assigning this member directly does not.
        /// </summary>
        private NavigationViewWindow _navigationViewWindow { get; set; }
        public NavigationViewWindow NavigationViewWindow
        {
            get => _navigationViewWindow; set
            {
                _navigationViewWindow = value;
                OnPropertyChanged("NavigationViewWindow");
            } 
        }

        public enum EPlay
        {
            Pause, Play
        }

        /// <summary>
        /// Chooses which ten-second hint ShowTenSecTextText reveals: Left for a rewind, Right for a
        /// forward skip.
        /// </summary>
        public enum ETenSec
        {
            Left,
            Right
        }

        /// <summary>
        /// Set by PlayPause and PlayPauseBool. While it is true, PlayerMouseLeave and MouseMoveTick
        /// leave the controls visible.
        /// </summary>
        private bool _isPaused;
        public bool IsPaused
        {
            get => _isPaused; set
            {
                _isPaused = value;
                OnPropertyChanged("IsPaused");
            }
        }

        private bool _qualityFlyoutIsOpen;
        public bool QualityFlyoutIsOpen
        {
            get => _qualityFlyoutIsOpen; set
            {
                _qualityFlyoutIsOpen = value;
                OnPropertyChanged("QualityFlyoutIsOpen");
            }
        }

        /// <summary>
        /// Decides which title bar mode the show-controls paths pick, and whether SwtichFSAction
        /// enters or leaves full screen.
        /// </summary>
        private bool _isFullScreenMode;
        public bool IsFullScreenMode
        {
            get => _isFullScreenMode; set
            {
                _isFullScreenMode = value;
                OnPropertyChanged("IsFullScreenMode");
            }
        }

        /// <summary>
        /// Starts Collapsed and is not changed anywhere in this class. PlayerMouseLeave and
        /// MouseMoveTick hide the controls only when this is not Collapsed, so while it stays
        /// Collapsed the controls never hide on their own.
        /// </summary>
        private Visibility _isFullScreenModeControlsVisbile = Visibility.Collapsed;
        public Visibility IsFullScreenModeControlsVisbile
        {
            get => _isFullScreenModeControlsVisbile; set
            {
                _isFullScreenModeControlsVisbile = value;
                OnPropertyChanged("IsFullScreenModeControlsVisbile");
            }
        }

        /// <summary>
        /// Showing the error panel also hides the progress ring and the player container. Any other
        /// value brings the container back. This property's own notification is raised after those
        /// side effects, so bound views see the other two changes first.
        /// </summary>
        private Visibility _errorStreamContainerVisibility = Visibility.Collapsed;
        public Visibility ErrorStreamContainerVisibility
        {
            get => _errorStreamContainerVisibility; set
            {
                _errorStreamContainerVisibility = value;
                if (value == Visibility.Visible)
                {
                    IsPlayerProgressRingVisibility = Visibility.Collapsed;
                    PlayerContainerVisibility = Visibility.Collapsed;
                }
                else
                {
                  // Hidden and Collapsed both land here, so dismissing the error always shows the
                  // container, even if it was hidden before the error appeared.
                  PlayerContainerVisibility  = Visibility.Visible;
                }
                    OnPropertyChanged("ErrorStreamContainerVisibility");
            }
        }

        private Visibility _isTenSecLeftVisibility = Visibility.Collapsed;
        public Visibility IsTenSecLeftVisibility
        {
            get => _isTenSecLeftVisibility; set
            {
                _isTenSecLeftVisibility = value;
                OnPropertyChanged("IsTenSecLeftVisibility");
            }
        }

        private Visibility _isTenSecRightVisibility = Visibility.Collapsed;
        public Visibility IsTenSecRightVisibility
        {
            get => _isTenSecRightVisibility; set
            {
                _isTenSecRightVisibility = value;
                OnPropertyChanged("IsTenSecRightVisibility");
            }
        }

        private Visibility _isVolumeContainerVisibility = Visibility.Collapsed;
        public Visibility IsVolumeContainerVisibility
        {
            get => _isVolumeContainerVisibility; set
            {
                _isVolumeContainerVisibility = value;
                OnPropertyChanged("IsVolumeContainerVisibility");
            }
        }

        private Visibility _isPlayPauseToogleVisibility = Visibility.Collapsed;
        public Visibility IsPlayPauseToogleVisibility
        {
            get => _isPlayPauseToogleVisibility; set
            {
                _isPlayPauseToogleVisibility = value;
                OnPropertyChanged("IsPlayPauseToogleVisibility");
            }
        }

        private Visibility _isPlayerProgressRingVisibility = Visibility.Collapsed;
        public Visibility IsPlayerProgressRingVisibility
        {
            get => _isPlayerProgressRingVisibility; set
            {
                _isPlayerProgressRingVisibility = value;
                OnPropertyChanged("IsPlayerProgressRingVisibility");
            }
        }

        /// <summary>
        /// Has no initializer, so it starts as Visible, because Visible is the zero value of the
        /// Visibility enum.
        /// </summary>
        private Visibility _PlayerContainerVisibility;
        public Visibility PlayerContainerVisibility
        {
            get => _PlayerContainerVisibility; set
            {
                _PlayerContainerVisibility = value;
                OnPropertyChanged("PlayerContainerVisibility");
            }
        }

        private bool _subtitleEnabled;
        public bool SubtitleEnabled
        {
            get => _subtitleEnabled; set
            {
                _subtitleEnabled = value;
                OnPropertyChanged("SubtitleEnabled");
            }
        }

        /// <summary>
        /// Tracks whether subtitles are currently on. SwitchSubtitles flips it and saves it to
        /// Settings.SubTitleStatus.
        /// </summary>
        private bool _subtitleStatus;
        public bool SubtitlesStatus
        {
            get => _subtitleStatus; set
            {
                _subtitleStatus = value;
                OnPropertyChanged("SubtitlesStatus");
            }
        }

        /// <summary>
        /// Reads and writes the Channel of the ChannelContainer held in application resources, so
        /// every component using that resource sees the same channel. The "as" cast yields null if
        /// the resource is missing or of another type, and the member access then throws
        /// NullReferenceException. No change notification is raised here.
        /// </summary>
        public Channel CurrentChannelV4
        {
            get { return (Application.Current.Resources["ChannelContainer"] as ChannelContainer).Channel; }
            set { (Application.Current.Resources["ChannelContainer"] as ChannelContainer).Channel = value; }
        }

        /// <summary>
        /// Bound from the view. The constructor wires each one to a handler below with a
        /// can-execute that always returns true, so none of them ever disables itself.
        /// </summary>
        public RelayCommand UpdateStreamCommand { get; set; }
        public RelayCommand AddRemoveFavoriteCommand { get; set; }
        public RelayCommand PrevChannelCommand { get; set; }
        public RelayCommand NextChannelCommand { get; set; }
        public RelayCommand VolumeIconCommand { get; set; }
        public RelayCommand VolumeValueChangedCommand { get; set; }
        public RelayCommand VolumeMouseWheelCommand { get; set; }
        public RelayCommand SwitchFullScreenCommand { get; set; }
        public RelayCommand SwitchSubtitlesCommand { get; set; }
        public RelayCommand OpenSupportCommand { get; set; }
        public RelayCommand PIPCommand { get; set; }
        public RelayCommand QualityCommand { get; set; }
        public RelayCommand QualitySelectionChangedCommand { get; set; }
        public RelayCommand EPGCommand { get; set; }
        public RelayCommand PlayPauseCommand { get; set; }
        public RelayCommand TenSecLeftCommand { get; set; }
        public RelayCommand TenSecRightCommand { get; set; }
        public RelayCommand SliderMouseMoveCommand { get; set; }
        public RelayCommand PreviewMouseMoveCommand { get; set; }
        public RelayCommand PreviewMouseLeftButtonUpCommand { get; set; }
        public RelayCommand PreviewMouseLeftButtonDownCommand { get; set; }
        public RelayCommand SliderMouseEnterCommand { get; set; }
        public RelayCommand SliderMouseLeaveCommand { get; set; }
        public RelayCommand BackToLiveFromAcrhiveCommand { get; set; }
        public RelayCommand BackBeginTvProgrammCommand { get; set; }
        public RelayCommand PlayerMouseEnterCommand { get; set; }
        public RelayCommand PlayerMouseLeaveCommand { get; set; }
        public RelayCommand PlayerMouseMoveCommand { get; set; }
        public RelayCommand PlayerContainerMouseMoveCommand { get; set; }
        public RelayCommand PlayerContainerMouseDownCommand { get; set; }

        /// <summary>
        /// Quality options for the current stream. Quality selects from this list by name or by
        /// position, so the order matters: the second item is used for "Высокое" and the last item
        /// for "Низкое".
        /// </summary>
        private ObservableCollection<Bitrate> _bitrates;
        public ObservableCollection<Bitrate> Bitrates
        {
            get => _bitrates;
            set
            {
                _bitrates = value;
                OnPropertyChanged("Bitrates");
            }
        }

        /// <summary>
        /// The setter calls QualityChanged before raising the notification. The window is therefore
        /// asked to switch quality whenever a non-null bitrate whose name differs from
        /// Settings.Quality is assigned, including assignments made from code in Quality.
        /// </summary>
        private Bitrate _qualitySelectedItem;
        public Bitrate QualitySelectedItem
        {
            get => _qualitySelectedItem; set
            {
                _qualitySelectedItem = value;
                QualityChanged();
                OnPropertyChanged("QualitySelectedItem");
            }
        }

        /// <summary>
        /// AddRemoveFavorite clears this while the toggle runs and sets it again once the toggle
        /// has been issued.
        /// </summary>
        private bool _favoritebtnIsEnabled;

        public bool FavoritebtnIsEnabled
        {
            get => _favoritebtnIsEnabled; set
            {
                _favoritebtnIsEnabled = value;
                OnPropertyChanged("FavoritebtnIsEnabled");
            }
        }

        /// <summary>
        /// Sets the initial flags, wires every command to its handler, then looks up the window.
        /// The property setters used first only raise notifications, so they do not need the window
        /// yet.
        /// </summary>
        public PlayerViewModel()
        {
            IsPaused = false;
            SubtitlesStatus = false;
            SubtitlesStatus = false;
            QualityFlyoutIsOpen = false;
            IsFullScreenMode = false;
            FavoritebtnIsEnabled = true;

            UpdateStreamCommand = new RelayCommand(UpdateStream, obj => true);
            AddRemoveFavoriteCommand = new RelayCommand(AddRemoveFavorite, obj => true);
            PrevChannelCommand = new RelayCommand(PrevChannel, obj => true);
            NextChannelCommand = new RelayCommand(NextChannel, obj => true);
            PlayPauseCommand = new RelayCommand(PlayPause, obj => true);
            VolumeIconCommand = new RelayCommand(VolumeChange, obj => true);
            VolumeValueChangedCommand = new RelayCommand(VolumeValueChanged, obj => true);
            VolumeMouseWheelCommand = new RelayCommand(VolumeMouseWheel, obj => true);
            SwitchFullScreenCommand = new RelayCommand(SwitchFullScreen, obj => true);
            SwitchSubtitlesCommand = new RelayCommand(SwitchSubtitles, obj => true);
            OpenSupportCommand = new RelayCommand(OpenSupport, obj => true);
            PIPCommand = new RelayCommand(PIP, obj => true);
            QualityCommand = new RelayCommand(Quality, obj => true);
            QualitySelectionChangedCommand = new RelayCommand(QualitySelectionChanged, obj => true);
            EPGCommand = new RelayCommand(EPG, obj => true);
            TenSecLeftCommand = new RelayCommand(TenSecLeft, obj => true);
            TenSecRightCommand = new RelayCommand(TenSecRight, obj => true);

            SliderMouseMoveCommand = new RelayCommand(SliderMouseMove, obj => true);
            PreviewMouseMoveCommand = new RelayCommand(PreviewMouseMove, obj => true);
            PreviewMouseLeftButtonUpCommand = new RelayCommand(PreviewMouseLeftButtonUp, obj => true);
            PreviewMouseLeftButtonDownCommand = new RelayCommand(PreviewMouseLeftButtonDown, obj => true);
            BackToLiveFromAcrhiveCommand = new RelayCommand(BackToLiveFromAcrhive, obj => true);
            BackBeginTvProgrammCommand = new RelayCommand(BackBeginTvProgramm, obj => true);

            PlayerMouseEnterCommand = new RelayCommand(PlayerMouseEnter, obj => true);
            PlayerMouseLeaveCommand = new RelayCommand(PlayerMouseLeave, obj => true);
            PlayerMouseMoveCommand = new RelayCommand(PlayerMouseMove, obj => true);
            PlayerContainerMouseMoveCommand = new RelayCommand(PlayerContainerMouseMove, obj => true);
            PlayerContainerMouseDownCommand = new RelayCommand(PlayerContainerMouseDown, obj => true);

            SliderMouseEnterCommand = new RelayCommand(SliderMouseEnter, obj => true);
            SliderMouseLeaveCommand = new RelayCommand(SliderMouseLeave, obj => true);

            // Takes the first open window of type NavigationViewWindow. If none is open this stays
            // null, and any handler below that touches the window will throw.
            NavigationViewWindow = (NavigationViewWindow)Application.Current.Windows
                .Cast<Window>()
                .Where(window => window is NavigationViewWindow)
                .FirstOrDefault();

            HookPlayerMouseMove();
        }

        /// <summary>
        /// Stops the shared timer so it runs only once per start, and collapses both ten-second
        /// hints, whichever one was shown.
        /// </summary>
        private void ShowTenSecTextTimer_Tick(object sender, EventArgs e)
        {
            NavigationViewWindow.showTenSecTextTimer.Stop();
            IsTenSecLeftVisibility = Visibility.Collapsed;
            IsTenSecRightVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Shows the left or right ten-second hint and restarts a two-second timer kept on the
        /// NavigationViewWindow. The Tick handler is attached only when this method creates the
        /// timer, so repeated calls do not stack handlers. A running timer is stopped and started
        /// again, so rapid presses keep the hint visible until two seconds after the last press.
        /// Example: presses at 0 s and 1.5 s hide the hint at 3.5 s.
        /// </summary>
        private void ShowTenSecTextText(ETenSec eTenSec)
        {
            if (NavigationViewWindow.showTenSecTextTimer == null)
            {
                NavigationViewWindow.showTenSecTextTimer = new DispatcherTimer();
                NavigationViewWindow.showTenSecTextTimer.Tick += ShowTenSecTextTimer_Tick;
                NavigationViewWindow.showTenSecTextTimer.Interval = TimeSpan.FromSeconds(2);
            }
            else if (NavigationViewWindow.showTenSecTextTimer.IsEnabled)
            {
                NavigationViewWindow.showTenSecTextTimer.Stop();
            }
            if (eTenSec == ETenSec.Left)
            {
                if (IsTenSecLeftVisibility == Visibility.Collapsed)
                {
                    IsTenSecLeftVisibility = Visibility.Visible;
                }
            }
            else
            {
                if (IsTenSecRightVisibility == Visibility.Collapsed)
                {
                    IsTenSecRightVisibility = Visibility.Visible;
                }
            }
            NavigationViewWindow.showTenSecTextTimer.Start();
        }

        /// <summary>
        /// Starts true. UpdateStream holds it false while a retry and its cool-down run.
        /// </summary>
        private bool _updateBtnIsEnabled = true;

        public bool UpdateBtnIsEnabled
        {
            get => _updateBtnIsEnabled; set
            {
                _updateBtnIsEnabled = value;
                OnPropertyChanged("UpdateBtnIsEnabled");
            }
        }

        /// <summary>
        /// Shows the controls when the pointer enters, unless they are already visible or the error
        /// panel is up, and sets the title bar to match full-screen state. Unlike PlayerMouseMove,
        /// it does not start the hide timer.
        /// </summary>
        private void PlayerMouseEnter(object obj)
        {
            if((PlayerContainerVisibility != Visibility.Visible) && (ErrorStreamContainerVisibility != Visibility.Visible))
            {
                PlayerContainerVisibility = Visibility.Visible;
                if (IsFullScreenMode)
                {
                    NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.PlayerFullScreen;
                }
                else
                {
                    NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Player;
                }
                
            }
        }

        /// <summary>
        /// Five-second inactivity timer. StartMouseMoveTimer creates it on first use,
        /// UnHookPlayerMouseMove discards it, and when it fires MouseMoveTick may hide the
        /// controls.
        /// </summary>
        private DispatcherTimer playerMouseMoveTimer;
        /// <summary>
        /// Set by MouseMoveTick when it hides the controls. The next PlayerMouseMove from the
        /// Player clears it and returns without showing anything, so the first move event after an
        /// auto-hide is ignored.
        /// </summary>
        private bool PlayerHidden = false;

        private void HookPlayerMouseMove()
        {
        }

        /// <summary>
        /// Stops and discards the inactivity timer and detaches its handler, so no auto-hide is
        /// pending. Quality calls this before showing the controls. The next StartMouseMoveTimer
        /// call builds a fresh timer.
        /// </summary>
        private void UnHookPlayerMouseMove()
        {
            if (playerMouseMoveTimer != null)
            {
                playerMouseMoveTimer.Stop();
                playerMouseMoveTimer.Tick -= MouseMoveTick;
                playerMouseMoveTimer = null;
            }
        }

        /// <summary>
        /// Hides the controls when the pointer leaves. This happens only when
        /// IsFullScreenModeControlsVisbile is not Collapsed, playback is not paused, no error is
        /// shown and App.IsPlayerActive returns true. The title bar becomes SplashScreen unless it
        /// is Transparent, which the EPG path sets, so leaving the player while that mode is on
        /// keeps it.
        /// </summary>
        private void PlayerMouseLeave(object obj)
        {
            if (IsFullScreenModeControlsVisbile != Visibility.Collapsed)
            {
                if ((IsPaused == false) && (ErrorStreamContainerVisibility != Visibility.Visible))
                {
                    if (!((App)Application.Current).IsPlayerActive())
                    {
                        return;
                    }
                    PlayerContainerVisibility = Visibility.Collapsed;
                    if (NavigationViewWindow.TitleBar.TitleBarMode != ETitleBarMode.Transparent)
                    {
                        NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.SplashScreen;
                    }
                }
            }
        }


        /// <summary>
        /// Reacts only to mouse moves whose source is the Player element. After an auto-hide, the
        /// first such move only clears PlayerHidden. Later moves show the controls, set the title
        /// bar for the current mode and restart the five-second hide timer. While the error panel
        /// is visible, nothing is shown.
        /// </summary>
        private void PlayerMouseMove(object obj)
        {
            MouseEventArgs e = obj as MouseEventArgs;
            if ((e != null) && (e.Source is Player))
            {

                if ((PlayerHidden == true) && (e.Source is Player))
                {
                    PlayerHidden = false;
                    return;
                }

                if (ErrorStreamContainerVisibility == Visibility.Visible)
                    return;

                PlayerContainerVisibility = Visibility.Visible;
                if (IsFullScreenMode)
                {
                    NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.PlayerFullScreen;
                } else
                {
                    NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Player;
                }
                StartMouseMoveTimer();
            }
        }
        /// <summary>
        /// Moves over the container Grid restart the hide timer without changing visibility, so the
        /// controls stay up while the pointer is on them.
        /// </summary>
        private void PlayerContainerMouseMove(object obj)
        {
            if (obj is Grid)
            {
                StartMouseMoveTimer();
            }
        }

        /// <summary>
        /// A click on the container toggles playback, paused to playing or playing to paused. It
        /// goes through PlayPauseBool, which takes IsPaused as the truth instead of asking the page
        /// the way PlayPause does.
        /// </summary>
        private void PlayerContainerMouseDown(object obj)
        {
            if (IsPaused)
            {
                PlayPauseBool(true);
            } else
            {
                PlayPauseBool(false);
            }
        }

        /// <summary>
        /// Creates the five-second timer on first use; otherwise stops it if it is running. Start
        /// then begins a fresh interval, so each call pushes the hide back to five seconds from
        /// now. The -= before += keeps a single Tick subscription.
        /// </summary>
        private void StartMouseMoveTimer()
        {
            if (playerMouseMoveTimer == null)
            {
                playerMouseMoveTimer = new DispatcherTimer();
                playerMouseMoveTimer.Tick -= MouseMoveTick;
                playerMouseMoveTimer.Tick += MouseMoveTick;
                playerMouseMoveTimer.Interval = TimeSpan.FromMilliseconds(5000);
            }
            else
            {
                if (playerMouseMoveTimer.IsEnabled)
                {
                    playerMouseMoveTimer.Stop();
                }
            }
            playerMouseMoveTimer.Start();
        }

        /// <summary>
        /// Stops the timer, so it fires once per restart. It hides under the same conditions as
        /// PlayerMouseLeave except that it skips the IsPlayerActive check and always sets
        /// SplashScreen instead of keeping Transparent. It then sets PlayerHidden so the next
        /// Player move event is swallowed.
        /// </summary>
        private void MouseMoveTick(object sender, EventArgs e)
        {
            playerMouseMoveTimer.Stop();
            if (IsFullScreenModeControlsVisbile != Visibility.Collapsed)
            {
                if ((IsPaused == false) && (ErrorStreamContainerVisibility != Visibility.Visible))
                {
                    PlayerContainerVisibility = Visibility.Collapsed;
                    NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.SplashScreen;
                    PlayerHidden = true;
                }
            }
        }


        /// <summary>
        /// Passes the slider's new value to the page's setVolume script, formatted with
        /// InvariantCulture. Under a locale with a decimal comma, 0.5 would otherwise become
        /// "setVolume(0,5)", which passes two arguments to the script. The method then shows the
        /// volume overlay and restarts its two-second hide timer, the same pattern VolumeChange and
        /// VolumeMouseWheel use.
        /// </summary>
        private void VolumeValueChanged(object obj)
        {
            RoutedPropertyChangedEventArgs<double> e = obj as RoutedPropertyChangedEventArgs<double>;
            if (e != null)
            {
                this.NavigationViewWindow.webView.CoreWebView2.ExecuteScriptAsync("setVolume(" + e.NewValue.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")");

                // Only a change from exactly 0 to a positive value schedules
                // SetAudioMixerNameAndIcon, one second later as a continuation of Task.Delay. This
                // handler does not wait for it.
                if ((e.OldValue == 0) && (e.NewValue > 0.0))
                {
                    Task.Delay(1000).ContinueWith(t => NavigationViewWindow.SetAudioMixerNameAndIcon() );
                }

                if (IsVolumeContainerVisibility != Visibility.Visible)
                {
                    IsVolumeContainerVisibility = Visibility.Visible;
                }

                // The hide timer lives on the NavigationViewWindow and is shared with VolumeChange
                // and VolumeMouseWheel. Whichever method runs first creates it and attaches the
                // hide handler, and later callers only restart it.
                if (NavigationViewWindow.showVolumeTextTimer == null)
                {
                    NavigationViewWindow.showVolumeTextTimer = new DispatcherTimer();
                    NavigationViewWindow.showVolumeTextTimer.Tick += (sender, args) =>
                    {
                        NavigationViewWindow.showVolumeTextTimer.Stop();
                        IsVolumeContainerVisibility = Visibility.Collapsed;
                    };
                    NavigationViewWindow.showVolumeTextTimer.Interval = TimeSpan.FromSeconds(2);
                }
                else if (NavigationViewWindow.showVolumeTextTimer.IsEnabled)
                {
                    NavigationViewWindow.showVolumeTextTimer.Stop();
                }
                if (IsVolumeContainerVisibility == Visibility.Collapsed)
                {
                    IsVolumeContainerVisibility = Visibility.Visible;
                }
                NavigationViewWindow.showVolumeTextTimer.Start();
            }
        }
        /// <summary>
        /// Replays the current programme from its archive copy: ChangeTvProgramm(true) flags it as
        /// archive and loads the archive playlist.
        /// </summary>
        private void BackBeginTvProgramm(object obj)
        {
            ChangeTvProgramm(true);
        }
        /// <summary>
        /// Loads the current programme according to its existing flags, without changing them. An
        /// archive programme fetches an index M3U8 built from url_archive, timestart and
        /// TvProgrammDuration. An online programme refreshes the current programme and fetches the
        /// channel's live url. Mediascope stop data is sent before loading. Start data is sent only
        /// after a successful parse, with FTS set to timestart for archive and 0 for live. Because
        /// the method is async void, callers cannot await it.
        /// </summary>
        public async void ChangeTvProgramm()
        {
            NavigationViewWindow.SetPlayerProgressRingVisibility(Visibility.Visible);
            TvProgramm TvProgramm = CurrentChannelV4.TvProgramm;
            CurrentChannelV4.TvProgrammProgress = 0;
            // Saves the channel's our_id as the last selected channel; GetValueOrDefault stores 0
            // when the id is null.
            Settings.Default.LastSelectedChannelOurId = CurrentChannelV4.our_id.GetValueOrDefault();

            NavigationViewWindow.moduleMediascope.SendStopData(false);

            if (TvProgramm.IsArchive)
            {
                string resultArchiveM3U8 = null;
                string m3u8_uri = null;
                try
                {
                    // No separator is inserted, so url_archive must end with its own. Example:
                    // timestart 1000 and duration 3600 append "index-1000-3600.m3u8" to
                    // url_archive.
                    m3u8_uri = string.Format("{0}index-{1}-{2}.m3u8", CurrentChannelV4.url_archive, TvProgramm.timestart.ToString(), CurrentChannelV4.TvProgrammDuration.ToString());
                    HttpResponseMessage r = await NavigationViewWindow.httpClient.GetAsync(new Uri(m3u8_uri));
                    r = await NavigationViewWindow.httpClient.GetAsync(r.RequestMessage.RequestUri);
                    // A non-success status throws here and is handled by the catch below in the
                    // same way as a transport failure: the progress ring is hidden and nothing
                    // plays.
                    r.EnsureSuccessStatusCode();
                    resultArchiveM3U8 = await r.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    NavigationViewWindow.SetPlayerProgressRingVisibility(Visibility.Collapsed);
                    return;
                }
                // ParseAndPlayM3U8ToQualityList receives the playlist text together with the
                // address it came from. Metrics are sent only when it returns true.
                if (NavigationViewWindow.ParseAndPlayM3U8ToQualityList(resultArchiveM3U8, m3u8_uri) == true)
                {
                    NavigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = TvProgramm.timestart;
                    NavigationViewWindow.moduleMediascope.SendStartData(false);

                    App.moduleAppMetrcia.ChannelSourceController("список передач");
                    App.moduleAppMetrcia.SendChannelRedirect();
                }
            }
            else if (TvProgramm.IsOnline)
            {
                string resultUrl = null;
                try
                {
                    // Runs before the request. It may replace CurrentChannelV4.TvProgramm, which
                    // the overload below checks by comparing references.
                    CurrentChannelV4.UpdateCurrentTvProgramm();
                    HttpResponseMessage resultUrl_HM = await NavigationViewWindow.httpClient.GetAsync(CurrentChannelV4.url);
                    resultUrl_HM.EnsureSuccessStatusCode();
                    resultUrl = await resultUrl_HM.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    NavigationViewWindow.SetPlayerProgressRingVisibility(Visibility.Collapsed);
                    // Only live-stream failures also call CheckTypeConnectForNotify with STREAM;
                    // archive failures just hide the ring.
                    App.appRequest.requestStream.CheckTypeConnectForNotify(E_METRIC_CONNECT_TYPE.STREAM);
                    return;
                }
                if (NavigationViewWindow.ParseAndPlayM3U8ToQualityList(resultUrl, CurrentChannelV4.url) == true)
                {
                    NavigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = 0;
                    NavigationViewWindow.moduleMediascope.SendStartData(false);

                    App.moduleAppMetrcia.ChannelSourceController("список передач");
                    App.moduleAppMetrcia.SendChannelRedirect();
                }
            }
        }

        /// <summary>
        /// Unlike the parameterless overload, this one first forces the current programme's flags:
        /// true marks it archive, and false marks it online. The rest follows that overload, plus
        /// SendStartWatch on success. In the live branch it also marks the captured programme as
        /// archive if UpdateCurrentTvProgramm replaced it.
        /// </summary>
        public async void ChangeTvProgramm(bool FromOnline)
        {
            if (FromOnline)
            {
                NavigationViewWindow.moduleMediascope.SendStopData(false);
                CurrentChannelV4.TvProgramm.IsOnline = false;
                CurrentChannelV4.TvProgramm.IsArchive = true;
            } else
            {
                NavigationViewWindow.moduleMediascope.SendStopData(false);
                CurrentChannelV4.TvProgramm.IsArchive = false;
                CurrentChannelV4.TvProgramm.IsOnline = true;
            }
           
            NavigationViewWindow.SetPlayerProgressRingVisibility(Visibility.Visible);
            TvProgramm TvProgramm = CurrentChannelV4.TvProgramm;
            CurrentChannelV4.TvProgrammProgress = 0;
            Settings.Default.LastSelectedChannelOurId = CurrentChannelV4.our_id.GetValueOrDefault();

            if (TvProgramm.IsArchive)
            {
                string resultArchiveM3U8 = null;
                string m3u8_uri = null;
                try
                {
                    m3u8_uri = string.Format("{0}index-{1}-{2}.m3u8", CurrentChannelV4.url_archive, TvProgramm.timestart.ToString(), CurrentChannelV4.TvProgrammDuration.ToString());
                    HttpResponseMessage r = await NavigationViewWindow.httpClient.GetAsync(new Uri(m3u8_uri));
                    r = await NavigationViewWindow.httpClient.GetAsync(r.RequestMessage.RequestUri);
                    r.EnsureSuccessStatusCode();
                    resultArchiveM3U8 = await r.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    NavigationViewWindow.SetPlayerProgressRingVisibility(Visibility.Collapsed);
                    return;
                }
                if (NavigationViewWindow.ParseAndPlayM3U8ToQualityList(resultArchiveM3U8, m3u8_uri) == true)
                {
                    App.moduleAppMetrcia.SendStartWatch(CurrentChannelV4);
                    App.moduleAppMetrcia.ChannelSourceController("список передач");
                    App.moduleAppMetrcia.SendChannelRedirect();

                    NavigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = TvProgramm.timestart;
                    NavigationViewWindow.moduleMediascope.SendStartData(false);
                }
            }
            else if(TvProgramm.IsOnline)
            {
                string resultUrl = null;
                try
                {
                    CurrentChannelV4.UpdateCurrentTvProgramm();

                    // TvProgramm still refers to the object captured before the refresh. A
                    // different instance afterwards means the captured one is no longer the
                    // current programme, so it is flagged as archive instead of online.
                    if (TvProgramm != CurrentChannelV4.TvProgramm)
                    {
                        TvProgramm.IsOnline = false;
                        TvProgramm.IsArchive = true;
                    }

                    HttpResponseMessage resultUrl_HM = await NavigationViewWindow.httpClient.GetAsync(CurrentChannelV4.url);
                    resultUrl_HM.EnsureSuccessStatusCode();
                    resultUrl = await resultUrl_HM.Content.ReadAsStringAsync();
                }
                catch (Exception ex)
                {
                    NavigationViewWindow.SetPlayerProgressRingVisibility(Visibility.Collapsed);
                    App.appRequest.requestStream.CheckTypeConnectForNotify(E_METRIC_CONNECT_TYPE.STREAM);
                    return;
                }
                if (NavigationViewWindow.ParseAndPlayM3U8ToQualityList(resultUrl, CurrentChannelV4.url) == true)
                {
                    App.moduleAppMetrcia.SendStartWatch(CurrentChannelV4);
                    App.moduleAppMetrcia.ChannelSourceController("список передач");
                    App.moduleAppMetrcia.SendChannelRedirect();

                    NavigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = 0;
                    NavigationViewWindow.moduleMediascope.SendStartData(false);
                }
            }
        }

        /// <summary>
        /// Returns to the live stream through ChangeTvProgramm(false), which flags the programme
        /// online and fetches the channel url.
        /// </summary>
        private void BackToLiveFromAcrhive(object obj)
        {
            ChangeTvProgramm(false);
        }

        /// <summary>
        /// Detaches the window's progress tick handler while the pointer is over the slider, so
        /// that handler does not run during hovering. Removing a handler that is not attached has
        /// no effect.
        /// </summary>
        void SliderMouseEnter(object ojb)
        {
            NavigationViewWindow.tvProgrammProgressTimer.Tick -= NavigationViewWindow.TvProgrammProgressTimer_Tick;
        }

        /// <summary>
        /// Attaches the tick handler again. Removing it first avoids a second copy when it is
        /// already attached, for example after PreviewMouseLeftButtonUp has added it.
        /// </summary>
        void SliderMouseLeave(object ojb)
        {
            NavigationViewWindow.tvProgrammProgressTimer.Tick -= NavigationViewWindow.TvProgrammProgressTimer_Tick;
            NavigationViewWindow.tvProgrammProgressTimer.Tick += NavigationViewWindow.TvProgrammProgressTimer_Tick;
        }

        /// <summary>
        /// Draws a hover preview on the progress slider. The pointer's X is converted to a slider
        /// value and shown as hh:mm:ss in the slider's ToolTip. The template part
        /// HorizontalTrack_FromMousePointer is widened to the pointer when the pointer lies beyond
        /// HorizontalDecreaseRect's width. The progress tick also stays detached while the pointer
        /// moves here.
        /// </summary>
        private void SliderMouseMove(object obj)
        {
            NavigationViewWindow.tvProgrammProgressTimer.Tick -= NavigationViewWindow.TvProgrammProgressTimer_Tick;

            MouseEventArgs e_mouse = obj as MouseEventArgs;
            if (e_mouse != null)
            {
                Slider slider = e_mouse.Source as Slider;
                var MousePosition = e_mouse.GetPosition(slider).X;

                // Example: ActualWidth 400, pointer X 100 and Maximum 3600 give RelativePosition
                // 0.25 and SliderValue 900, shown as 00:15:00. The float literal 1.0f is promoted,
                // so the arithmetic runs in double.
                double RelativePosition = 1.0f / slider.ActualWidth * MousePosition;

                double SliderValue = slider.Maximum * RelativePosition;

                object Trackrect = slider.Template.FindName("HorizontalTrack_FromMousePointer", slider);
                object orgRect = slider.Template.FindName("HorizontalDecreaseRect", slider);

                Rectangle rectangle = Trackrect as Rectangle;
                TimeSpan timedif = TimeSpan.FromSeconds(SliderValue);
                ToolTip tooltip = slider.ToolTip as ToolTip;
                tooltip.Content = timedif.ToString(@"hh\:mm\:ss");
                // Places the tooltip at the pointer's X minus 31 pixels.
                tooltip.HorizontalOffset = MousePosition - 31;

                // Only positions beyond the decrease track's width get a hover bar; the other
                // branch resets the bar width to 0.
                if ((rectangle != null) && (MousePosition > ((Rectangle)orgRect).ActualWidth)){
                    rectangle.Width = MousePosition;
                    
                }
                else
                    rectangle.Width = 0;

                // Removing before adding leaves one ClearHoverTrack subscription per slider
                // however many move events arrive.
                slider.MouseLeave -= ClearHoverTrack;
                slider.MouseLeave += ClearHoverTrack;
            }

        }

        /// <summary>
        /// Clears the hover track that SliderMouseMove draws once the pointer leaves the slider.
        /// </summary>
        private static void ClearHoverTrack(object sender, MouseEventArgs e)
        {
            // ClearHoverTrack is static, so its delegate has no target, and the -= in
            // SliderMouseMove matches it whichever instance attached it.
            Slider slider = (Slider)sender;
            if (slider.Template.FindName("HorizontalTrack_FromMousePointer", slider) is Rectangle rectangle)
                rectangle.Width = 0;
        }

        private void PreviewMouseMove(object obj)
        {
        }

        /// <summary>
        /// On release over the progress slider, frees the mouse capture, then either seeks or jumps
        /// to live. timeout is the number of seconds since the programme started, by app time. A
        /// drop beyond it points at time not yet aired, so the stream goes live instead. Example:
        /// programme began 1200 s ago; a drop at 1500 calls ChangeTvProgramm(false), while a drop
        /// at 900 calls PlayerSeekTo(900).
        /// </summary>
        private void PreviewMouseLeftButtonUp(object obj)
        {
            MouseButtonEventArgs e_mouse = obj as MouseButtonEventArgs;
            if (e_mouse != null)
            {
                Slider slider = e_mouse.Source as Slider;
                slider.ReleaseMouseCapture();  
                double timeout = (App.AppDateTime - CurrentChannelV4.TvProgramm.Timestart).TotalSeconds;
                if (slider.Value > timeout)
                {
                    ChangeTvProgramm(false);
                    return;
                }
                NavigationViewWindow.PlayerSeekTo(slider.Value);
                // Attaches the tick handler that button-down detached. The live branch returns
                // before this line.
                NavigationViewWindow.tvProgrammProgressTimer.Tick += NavigationViewWindow.TvProgrammProgressTimer_Tick;
            }
        }

        /// <summary>
        /// Detaches the progress tick when a drag starts, so that handler does not run while the
        /// thumb is dragged.
        /// </summary>
        private void PreviewMouseLeftButtonDown(object obj)
        {
            NavigationViewWindow.tvProgrammProgressTimer.Tick -= NavigationViewWindow.TvProgrammProgressTimer_Tick;
  
        }

        /// <summary>
        /// Rewinds ten seconds only during archive playback; live programmes ignore it. Progress
        /// stops at 0. Example: at 7 s, 7 - 10 is not above 0, so progress becomes 0, and exactly
        /// 10 s also becomes 0.
        /// </summary>
        public void TenSecLeft(object obj = null)
        {
            if (CurrentChannelV4.TvProgramm != null)
            {
                if (CurrentChannelV4.TvProgramm.IsArchive == true)
                {
                    if ((CurrentChannelV4.TvProgrammProgress - 10) > 0)
                    {
                        CurrentChannelV4.TvProgrammProgress -= 10;
                    }
                    else
                    {
                        CurrentChannelV4.TvProgrammProgress = 0;
                    }

                    NavigationViewWindow.PlayerSeekTo(CurrentChannelV4.TvProgrammProgress);
                    ShowTenSecTextText(ETenSec.Left);
                }
            }    
        }

        /// <summary>
        /// Skips ten seconds forward during archive playback, capped at TvProgrammDuration. If the
        /// new position lies beyond the time already aired, it switches to live instead of seeking.
        /// Example: progress 3595 with duration 3600 becomes 3600. With the programme started 1000
        /// s ago, progress 995 becomes 1005, which is more than 1000, so it goes live.
        /// </summary>
        public void TenSecRight(object obj = null)
        {
            if (CurrentChannelV4.TvProgramm != null)
            {
                if (CurrentChannelV4.TvProgramm.IsArchive == true)
                {
                    if ((CurrentChannelV4.TvProgrammProgress + 10) <  CurrentChannelV4.TvProgrammDuration)
                    {
                        CurrentChannelV4.TvProgrammProgress += 10;
                    } else
                    {
                        CurrentChannelV4.TvProgrammProgress = CurrentChannelV4.TvProgrammDuration;
                    }

                    double timeout = (App.AppDateTime - CurrentChannelV4.TvProgramm.Timestart).TotalSeconds;
                    if (CurrentChannelV4.TvProgrammProgress > timeout)
                    {
                        ChangeTvProgramm(false);
                        return;
                    }
                    NavigationViewWindow.PlayerSeekTo(CurrentChannelV4.TvProgrammProgress);
                    ShowTenSecTextText(ETenSec.Right);
                }
            }


        }
        /// <summary>
        /// Toggles the current channel's favourite state in three places: the local
        /// FavoriteChannels setting, the server (only when the user is authorized) and the cached
        /// playlist. The server methods are async void and are not awaited, so the button is
        /// re-enabled before their requests finish. Only the add path sends a favourite metric.
        /// </summary>
        private async void AddRemoveFavorite(object obj)
        {
            FavoritebtnIsEnabled = false;

            TvChannelsViewModel TvChannelVM = ((NavigationViewWindow.DataContext as NavigationViewWindowViewModel).CurrentVM as MainPlayerViewModel).PlaylistVM;

            if (CurrentChannelV4.IsFavorite == true) {
                CurrentChannelV4.IsFavorite = false;
                RemoveChannelFavoriteCache();
                RemoveChannelFavoriteServer();
                RemoveFavoriteCategoryPlaylist();
            }
            else
            {
                CurrentChannelV4.IsFavorite = true;
                AddChannelFavoriteCache();
                AddChannelFavoriteServer();
                AddFavoriteCategoryPlaylist(CurrentChannelV4);

                App.moduleAppMetrcia.SendFavoriteAction("добавить", "плеер", CurrentChannelV4);
            }

            FavoritebtnIsEnabled = true;
        }

        /// <summary>
        /// When the user is authorized, posts id and action=add through requestFavorite. A null
        /// response ends the method without parsing.
        /// </summary>
        private async void AddChannelFavoriteServer()
        {
            if (((App)Application.Current).IsAuthorized() == true)
            {
                Dictionary<string, string> postParameters = new Dictionary<string, string>();
                postParameters.Add("id", CurrentChannelV4.our_id.ToString());
                postParameters.Add("action", "add");
                var responseString = await App.appRequest.requestFavorite.PerformRequestFavorite(postParameters);
                if (responseString == null)
                {
                    return;
                }
                FavoriteList resultFavorite = JsonConvert.DeserializeObject<FavoriteList>(responseString.ToString());
                if (resultFavorite.success == true)
                {
                    
                }
            }
        }

        /// <summary>
        /// Mirrors AddChannelFavoriteServer with action=remove.
        /// </summary>
        private async void RemoveChannelFavoriteServer()
        {
            if (((App)Application.Current).IsAuthorized() == true)
            {
                Dictionary<string, string> postParameters = new Dictionary<string, string>();
                postParameters.Add("id", CurrentChannelV4.our_id.ToString());
                postParameters.Add("action", "remove");
                var responseString = await App.appRequest.requestFavorite.PerformRequestFavorite(postParameters);
                if (responseString == null)
                {
                    return;
                }
                FavoriteList resultFavorite = JsonConvert.DeserializeObject<FavoriteList>(responseString.ToString());
                if (resultFavorite.success == true)
                {
                    
                    
                }
            }
        }

        /// <summary>
        /// Adds our_id's string form to the saved FavoriteChannels list unless it is already there,
        /// so repeated adds leave one entry.
        /// </summary>
        private void AddChannelFavoriteCache()
        {
            if (!Settings.Default.FavoriteChannels.Contains(CurrentChannelV4.our_id.ToString()))
            {
                Settings.Default.FavoriteChannels.Add(CurrentChannelV4.our_id.ToString());
            }
        }

        /// <summary>
        /// Removes our_id's string form if present; an absent id leaves the list unchanged.
        /// </summary>
        private void RemoveChannelFavoriteCache()
        {
            if (Settings.Default.FavoriteChannels.Contains(CurrentChannelV4.our_id.ToString()))
            {
                Settings.Default.FavoriteChannels.Remove(CurrentChannelV4.our_id.ToString());
            }
        }

        /// <summary>
        /// Inserts a deep copy of the channel with category set to 15 at the front of the cached
        /// playlist, leaving the original entry where it was. RemoveFavoriteCategoryPlaylist later
        /// finds the copy by our_id together with that same 15. The playlist view is then rebuilt,
        /// and the copy is selected and scrolled into view.
        /// </summary>
        private void AddFavoriteCategoryPlaylist(Channel channel)
        {
            Channel NewChannel = channel.CreateDeepCopy();
            NewChannel.category = 15;
            App.CachedPlayList.channels.Insert(0, NewChannel);

            TvChannelsViewModel TvChannelVM = ((NavigationViewWindow.DataContext as NavigationViewWindowViewModel).CurrentVM as MainPlayerViewModel).PlaylistVM;
            TvChannelVM.InitPlaylistForFavoriteAction();

            TvChannelVM.ChannelsListViewSelectedItem = NewChannel;

            if (TvChannelVM.ChannelsListView != null)
            {
                TvChannelVM.ChannelsListView.ScrollIntoView(TvChannelVM.ChannelsListViewSelectedItem);
            }
        }

        /// <summary>
        /// Removes the category-15 copy whose our_id matches the playlist's selected item, not
        /// CurrentChannelV4. It then rebuilds the playlist, selects the first remaining entry with
        /// that our_id, clears its IsFavorite flag and scrolls to it.
        /// </summary>
        private void RemoveFavoriteCategoryPlaylist()
        {
            MainPlayerViewModel MainPlayerVM = (((NavigationViewWindow.DataContext as NavigationViewWindowViewModel).CurrentVM as MainPlayerViewModel));
            TvChannelsViewModel TvChannelVM = ((NavigationViewWindow.DataContext as NavigationViewWindowViewModel).CurrentVM as MainPlayerViewModel).PlaylistVM;

            Channel resultChannel = App.CachedPlayList.channels.Where(ch => ch.our_id == TvChannelVM.ChannelsListViewSelectedItem.our_id && ch.category == 15).FirstOrDefault();
            App.CachedPlayList.channels.Remove(resultChannel);
            TvChannelVM.InitPlaylistForFavoriteAction();

            TvChannelVM.ChannelsListViewSelectedItem = App.CachedPlayList.channels.Where(ch => ch.our_id == TvChannelVM.ChannelsListViewSelectedItem.our_id).FirstOrDefault();
            TvChannelVM.ChannelsListViewSelectedItem.IsFavorite = false;
            
            if (TvChannelVM.ChannelsListView != null)
            {
                TvChannelVM.ChannelsListView.ScrollIntoView(TvChannelVM.ChannelsListViewSelectedItem);
            }
        }

        /// <summary>
        /// Delegates to App.HandleChangeChannel: true here for the previous channel, false in
        /// NextChannel.
        /// </summary>
        public void PrevChannel(object obj = null)
        {
            ((App)Application.Current).HandleChangeChannel(true);
        }

        /// <summary>
        /// Walks forward from the current channel in the view's order. It skips channels that are
        /// not public or have no stream.common. If none fits
        /// it returns the first channel in the view, or null when the view is empty. If the current
        /// channel is not in the view, IndexOf gives -1 and the walk starts at index 0.
        /// </summary>
        public Channel getNextCurrentChannel(TvChannelsViewModel tvChannelsViewModel)
        {
            List<Channel> ChannelsList = tvChannelsViewModel.ChannelsCollectionViewSource.View.Cast<Channel>().ToList();
            int currentChannelIndex = ChannelsList.IndexOf(CurrentChannelV4);
            int Step = 1;
            // Example: five channels, current at index 3, index 4 private. The walk checks index
            // 4, stops at 5 and falls back to the first channel, which is returned without the
            // public and stream check.
            while ((currentChannelIndex + Step >= 0) && (currentChannelIndex + Step < ChannelsList.Count))
            {
                currentChannelIndex += Step;
                Channel tempChannel = ChannelsList[currentChannelIndex];
                if ((tempChannel.@public) && (tempChannel.stream.common != null))
                {
                    return tempChannel;
                }
            }
            return ChannelsList.FirstOrDefault();
        }

        /// <summary>
        /// Walks backward from the current channel in the view's order and returns the first public
        /// channel that has a stream.common. If none is found, it returns the last channel, or null
        /// for an empty view. With the current channel missing from the view, IndexOf gives -1, the
        /// loop stops at once and the last channel is returned. Example: current at index 2, index
        /// 1 private, index 0 public, so index 0 is returned.
        /// </summary>
        public  Channel getPrevCurrentChannel(TvChannelsViewModel tvChannelsViewModel)
        {
            List<Channel> ChannelsList = tvChannelsViewModel.ChannelsCollectionViewSource.View.Cast<Channel>().ToList();
            int currentChannelIndex = ChannelsList.IndexOf(CurrentChannelV4);
            int Step = -1;
            while ((currentChannelIndex + Step >= 0) && (currentChannelIndex + Step < ChannelsList.Count  - 1))
            {
                currentChannelIndex += Step;
                Channel tempChannel = ChannelsList[currentChannelIndex];
                if ((tempChannel.@public) && (tempChannel.stream.common != null))
                {
                    return tempChannel;
                }
            }
            return ChannelsList.LastOrDefault();
        }

        public void NextChannel(object obj = null)
        {
            ((App)Application.Current).HandleChangeChannel(false);
        }


        /// <summary>
        /// Acts only when called with routed event args. It asks the page getIsPaused() and toggles
        /// the other way, so the page, not IsPaused, decides the direction. Pausing stops the
        /// watch-time timer, sends a watch-time report when between 30 and 60 seconds (both
        /// exclusive) have accrued, sends Mediascope pause data, then pauses the video. Resuming
        /// restarts the timer, awaits BackToLiveFromPause, resumes the video, then reports
        /// start-watch and Mediascope start data.
        /// </summary>
        public async void PlayPause(object obj)
        {
            if (obj is RoutedEventArgs)
            {

                // ExecuteScriptAsync returns the script's result as JSON, so a boolean arrives as
                // "true" or "false", which Boolean.Parse accepts. Any other result, such as "null"
                // from a function that returns nothing, makes Parse throw.
                bool resultPause = Boolean.Parse(await this.NavigationViewWindow.webView.CoreWebView2.ExecuteScriptAsync("getIsPaused()"));
                if (!resultPause)
                {
                    ShowPlayPauseToogle();

                    if ((App.moduleAppMetrcia.metrikaWathTimeTimer != null) && (App.moduleAppMetrcia.metrikaWathTimeTimer.IsEnabled))
                    {
                        App.moduleAppMetrcia.metrikaWathTimeTimer.Stop();
                    }

                    // Example: 45 s accrued resets the counter to 0 and calls SendWathTime;
                    // exactly 30 or 60 s sends nothing here.
                    if ((App.moduleAppMetrcia.metrikaWathTimeSeconds > 30) && (App.moduleAppMetrcia.metrikaWathTimeSeconds < 60))
                    {
                        App.moduleAppMetrcia.metrikaWathTimeSeconds = 0;
                        App.moduleAppMetrcia.SendWathTime(CurrentChannelV4);
                    }

                    // Live programmes stamp FTS with the current app time as a Unix timestamp.
                    // Archive programmes leave FTS as it was.
                    if (CurrentChannelV4.TvProgramm != null)
                    {
                        if (CurrentChannelV4.TvProgramm.IsOnline)
                        {
                            NavigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = Utils.DateTimeToUnixTimeStamp(App.AppDateTime);
                        }
                    }

                    // Mediascope pause data goes out before the page pauses, and IsPaused flips
                    // only after the pauseVideo script completes.
                    NavigationViewWindow.moduleMediascope.SendPauseData(false);
                    await this.NavigationViewWindow.webView.CoreWebView2.ExecuteScriptAsync("pauseVideo()");
                    IsPaused = true;

                    App.moduleAppMetrcia.SendFuncPlayer("пауза", null);
                }
                else
                {
                    ShowPlayPauseToogle();

                    if ((App.moduleAppMetrcia.metrikaWathTimeTimer != null) && (!App.moduleAppMetrcia.metrikaWathTimeTimer.IsEnabled))
                    {
                        App.moduleAppMetrcia.metrikaWathTimeTimer.Start();
                    }


                    // Awaited before resumeVideo, so BackToLiveFromPause finishes before the page
                    // resumes.
                    await NavigationViewWindow.BackToLiveFromPause();
                    await this.NavigationViewWindow.webView.CoreWebView2.ExecuteScriptAsync("resumeVideo()");

                    App.moduleAppMetrcia.SendStartWatch(null);


                    if (CurrentChannelV4.TvProgramm != null)
                    {
                        if (CurrentChannelV4.TvProgramm.IsOnline)
                        {
                            NavigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = Utils.DateTimeToUnixTimeStamp(App.AppDateTime);
                        }
                    }

                    NavigationViewWindow.moduleMediascope.SendStartData(false);


                    IsPaused = false;
                }
            }
        }

        /// <summary>
        /// Runs the same sequence as PlayPause, but the argument sets the direction instead of the
        /// page's state: false pauses and true resumes. The pauseVideo and resumeVideo scripts are
        /// not awaited, so IsPaused is set right after they are issued.
        /// </summary>
        public async void PlayPauseBool(bool play)
        {
            if (play == false)
            {
                ShowPlayPauseToogle();

                if ((App.moduleAppMetrcia.metrikaWathTimeTimer != null) && (App.moduleAppMetrcia.metrikaWathTimeTimer.IsEnabled))
                {
                    App.moduleAppMetrcia.metrikaWathTimeTimer.Stop();
                }

                if ((App.moduleAppMetrcia.metrikaWathTimeSeconds > 30) && (App.moduleAppMetrcia.metrikaWathTimeSeconds < 60))
                {
                    App.moduleAppMetrcia.metrikaWathTimeSeconds = 0;
                    App.moduleAppMetrcia.SendWathTime(CurrentChannelV4);
                }

                if (CurrentChannelV4.TvProgramm != null)
                {
                    if (CurrentChannelV4.TvProgramm.IsOnline)
                    {
                        NavigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = Utils.DateTimeToUnixTimeStamp(App.AppDateTime);
                    }
                }

                NavigationViewWindow.moduleMediascope.SendPauseData(false);
                this.NavigationViewWindow.webView.CoreWebView2.ExecuteScriptAsync("pauseVideo()");
                IsPaused = true;
                App.moduleAppMetrcia.SendFuncPlayer("пауза", null);
            }
            else
            {
                ShowPlayPauseToogle();

                if ((App.moduleAppMetrcia.metrikaWathTimeTimer != null) && (!App.moduleAppMetrcia.metrikaWathTimeTimer.IsEnabled))
                {
                    App.moduleAppMetrcia.metrikaWathTimeTimer.Start();
                }

                await NavigationViewWindow.BackToLiveFromPause();
                this.NavigationViewWindow.webView.CoreWebView2.ExecuteScriptAsync("resumeVideo()");


                App.moduleAppMetrcia.SendStartWatch(null);

                if (CurrentChannelV4.TvProgramm != null)
                {
                    if (CurrentChannelV4.TvProgramm.IsOnline)
                    {
                        NavigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = Utils.DateTimeToUnixTimeStamp(App.AppDateTime);
                    } else
                    {
                        // On resume of an archive programme, FTS takes the current progress in
                        // seconds, truncated to int. Example: 125.7 becomes 125.
                        NavigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = (int)CurrentChannelV4.TvProgrammProgress;
                    }
                }

                NavigationViewWindow.moduleMediascope.SendStartData(false);

               

                IsPaused = false;
            }

        }

        /// <summary>
        /// Shows the play/pause hint and restarts a one-second hide timer held on the
        /// NavigationViewWindow. The hide handler is attached only when this method creates the
        /// timer, so repeated calls restart it instead of stacking handlers.
        /// </summary>
        private void ShowPlayPauseToogle()
        {
            if (NavigationViewWindow.showPlayPauseTextTimer == null)
            {
                NavigationViewWindow.showPlayPauseTextTimer = new DispatcherTimer();
                NavigationViewWindow.showPlayPauseTextTimer.Tick += (sender, e) =>
                {
                    NavigationViewWindow.showPlayPauseTextTimer.Stop();
                    IsPlayPauseToogleVisibility = Visibility.Collapsed;
                };
                NavigationViewWindow.showPlayPauseTextTimer.Interval = TimeSpan.FromSeconds(1);
            }
            else if (NavigationViewWindow.showPlayPauseTextTimer.IsEnabled)
            {
                NavigationViewWindow.showPlayPauseTextTimer.Stop();
            }
            if (IsPlayPauseToogleVisibility == Visibility.Collapsed)
            {
                IsPlayPauseToogleVisibility = Visibility.Visible;
            }
            NavigationViewWindow.showPlayPauseTextTimer.Start();
        }

        /// <summary>
        /// Mute toggle. A positive volume is saved to VolumeBeforeMute and set to 0; at 0 the saved
        /// level is restored. Example: volume 40 mutes to 0 and stores 40, and the next click
        /// restores 40. If VolumeBeforeMute is also 0, the volume stays at 0. This method writes
        /// only Settings and does not call setVolume itself.
        /// </summary>
        private void VolumeChange(object obj)
        {
            if (Settings.Default.Volume > 0)
            {
                Settings.Default.VolumeBeforeMute = Settings.Default.Volume;
                Settings.Default.Volume = 0;
            }
            else
            {
                Settings.Default.Volume = Settings.Default.VolumeBeforeMute;
            }

            if (NavigationViewWindow.showVolumeTextTimer == null)
            {
                NavigationViewWindow.showVolumeTextTimer = new DispatcherTimer();
                NavigationViewWindow.showVolumeTextTimer.Tick += (sender, e) =>
                {
                    NavigationViewWindow.showVolumeTextTimer.Stop();
                    IsVolumeContainerVisibility = Visibility.Collapsed;
                };
                NavigationViewWindow.showVolumeTextTimer.Interval = TimeSpan.FromSeconds(2);
            }
            else if (NavigationViewWindow.showVolumeTextTimer.IsEnabled)
            {
                NavigationViewWindow.showVolumeTextTimer.Stop();
            }
            if (IsVolumeContainerVisibility == Visibility.Collapsed)
            {
                IsVolumeContainerVisibility = Visibility.Visible;
            }
            NavigationViewWindow.showVolumeTextTimer.Start();
        }

        /// <summary>
        /// Each wheel event moves the volume by exactly one in the direction of Delta's sign,
        /// whatever Delta's size (a standard notch reports 120). The volume stays within 0 to 100.
        /// At a bound, or with a Delta of zero, the volume does not change but the overlay is still
        /// shown. Example: at 100, scrolling up leaves 100.
        /// </summary>
        private void VolumeMouseWheel(object obj)
        {
            MouseWheelEventArgs e = obj as MouseWheelEventArgs;
            if (e != null)
            {
                if ((e.Delta > 0) && (Settings.Default.Volume < 100))
                {
                    Settings.Default.Volume += 1;
                }
                else if ((e.Delta < 0) && (Settings.Default.Volume > 0))
                {
                    Settings.Default.Volume -= 1;
                }
                if (NavigationViewWindow.showVolumeTextTimer == null)
                {
                    NavigationViewWindow.showVolumeTextTimer = new DispatcherTimer();
                    NavigationViewWindow.showVolumeTextTimer.Tick += (sender, args) =>
                    {
                        NavigationViewWindow.showVolumeTextTimer.Stop();
                        IsVolumeContainerVisibility = Visibility.Collapsed;
                    };
                    NavigationViewWindow.showVolumeTextTimer.Interval = TimeSpan.FromSeconds(2);
                }
                else if (NavigationViewWindow.showVolumeTextTimer.IsEnabled)
                {
                    NavigationViewWindow.showVolumeTextTimer.Stop();
                }
                if (IsVolumeContainerVisibility == Visibility.Collapsed)
                {
                    IsVolumeContainerVisibility = Visibility.Visible;
                }
                NavigationViewWindow.showVolumeTextTimer.Start();
            }
        }

        /// <summary>
        /// Debounce timer for full-screen toggles, created by the first SwitchFullScreen call.
        /// </summary>
        private DispatcherTimer SwitchFSTimer;

        /// <summary>
        /// Each call restarts a 200 ms timer, and only the last call inside that window runs
        /// SwtichFSAction. Two calls 50 ms apart therefore toggle once, not twice.
        /// </summary>
        public void SwitchFullScreen(object obj = null)
        {
            if (SwitchFSTimer == null)
            {
                SwitchFSTimer = new DispatcherTimer();
                SwitchFSTimer.Tick += (sender, e) =>
                {
                    SwitchFSTimer.Stop();
                    SwtichFSAction();
                };
                SwitchFSTimer.Interval = TimeSpan.FromMilliseconds(200);
            }
            else if (SwitchFSTimer.IsEnabled)
            {
                SwitchFSTimer.Stop();
            }
            SwitchFSTimer.Start();
        }


        /// <summary>
        /// While the player is not active, this only leaves full screen if it is on, and never
        /// enters it. Entering closes the navigation pane if it is open, fades the navigation out
        /// over 100 ms, removes the 48-pixel left margin that FullScreenOff restores on
        /// controlsEpgPacksContainer, hides the playlist and sets the full-screen title bar.
        /// </summary>
        private void SwtichFSAction()
        {
            if (!((App)Application.Current).IsPlayerActive())
            {
                if (IsFullScreenMode)
                {
                    FullScreenOff();
                }
                return;
            }

            if (!IsFullScreenMode)
            {
                if (NavigationViewWindow.navigationView.IsPaneOpen)
                {
                    NavigationViewWindow.navigationView.IsPaneOpen = false;
                    Utils.FadeOut(NavigationViewWindow.navigationView, 100);
                    NavigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(0, 0, 0, 0);
                }
                else
                {
                    Utils.FadeOut(NavigationViewWindow.navigationView, 100);
                    NavigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(0, 0, 0, 0);
                }

                NavigationViewWindow.HidePlaylist();


                NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.PlayerFullScreen;
                IsFullScreenMode = true;
            }
            else
            {
                FullScreenOff();
            }
        }

        /// <summary>
        /// Reverses the entry steps: the pane stays closed, the navigation fades back in, the
        /// 48-pixel margin returns, the title bar goes to Player and the playlist is shown. It does
        /// not check IsFullScreenMode, so calling it in normal mode reapplies the same layout.
        /// </summary>
        public void FullScreenOff() {
            NavigationViewWindow.navigationView.IsPaneOpen = false;
            Utils.FadeIn(NavigationViewWindow.navigationView, 100);
            NavigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(48, 0, 0, 0);
            NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Player;
            NavigationViewWindow.ShowPlaylist();
            IsFullScreenMode = false;

        }
        /// <summary>
        /// Toggles subtitles through the page's SubtitlesOn or SubtitlesOff script without awaiting
        /// it, then saves the new state to Settings.SubTitleStatus. SubtitlesStatus is updated
        /// whatever the script does.
        /// </summary>
        private void SwitchSubtitles(object obj = null)
        {
            if (!SubtitlesStatus)
            {
                this.NavigationViewWindow.webView.CoreWebView2.ExecuteScriptAsync("SubtitlesOn()");
                SubtitlesStatus = true;
            }
            else
            {
                this.NavigationViewWindow.webView.CoreWebView2.ExecuteScriptAsync("SubtitlesOff()");
                SubtitlesStatus = false;
            }

            Settings.Default.SubTitleStatus = SubtitlesStatus;
        }

        /// <summary>
        /// Records the source and two support metrics, then opens the support dialog through
        /// App.supportService.
        /// </summary>
        private async void OpenSupport(object obj)
        {
            App.moduleAppMetrcia.SendToDev_Source = "плеер";
            App.moduleAppMetrcia.SendFuncPlayer("сообщить о проблеме", "открыть");
            App.moduleAppMetrcia.SendSupportOpen("плеер");
            App.supportService.ShowDialog();
        }

        /// <summary>
        /// Reuses the window's picture-in-picture click handler, passing null as both sender and
        /// event args.
        /// </summary>
        private void PIP(object obj)
        {
            NavigationViewWindow.PictureInPicture_Click(null, null);
        }

        /// <summary>
        /// Keeps the controls up while quality is chosen: it discards the inactivity timer, shows
        /// the controls and sets the title bar to match full-screen state.
        /// </summary>
        public void Quality(object obj = null)
        {
            UnHookPlayerMouseMove();

            PlayerContainerVisibility = Visibility.Visible;
            if (IsFullScreenMode)
            {
                NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.PlayerFullScreen;
            }
            else
            {
                NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Player;
            }

            // With SaveQualitySettings on, a channel that has a saved quality name gets the
            // bitrate with that name selected, or null if none matches. A channel without a saved
            // name records the current selection's name, and the whole dictionary is saved as
            // JSON.
            if (Settings.Default.SaveQualitySettings == true)
            {
                // our_id is cast to int here, so a null id throws InvalidOperationException.
                if (App.SettingsSavedQuality.ChannelsQualityDictionary.ContainsKey((int)CurrentChannelV4.our_id))
                {
                    QualitySelectedItem = Bitrates.Where(bts => bts.name != null && bts.name.Equals(App.SettingsSavedQuality.ChannelsQualityDictionary[(int)CurrentChannelV4.our_id])).FirstOrDefault();
                }
                else
                {
                    App.SettingsSavedQuality.ChannelsQualityDictionary.Add((int)CurrentChannelV4.our_id, QualitySelectedItem.name);
                    Settings.Default.ChannelsQuality = JsonConvert.SerializeObject(App.SettingsSavedQuality.ChannelsQualityDictionary);
                }
            }
            else
            {
                // With SaveQualitySettings off, only the "UpdateFromSettings" argument applies the
                // global QualityFullname. "Авто" takes the first bitrate, "Высокое" the second,
                // and "Низкое" the last, falling back to the first when the list is too short.
                // Each assignment goes through QualityChanged.
                string resultString = obj as string;
                if ((resultString != null) && (resultString == "UpdateFromSettings"))
                {
                    if (Settings.Default.QualityFullname == "Авто")
                    {
                        QualitySelectedItem = Bitrates.FirstOrDefault();
                        return;
                    }
                    else if (Settings.Default.QualityFullname == "Высокое")
                    {
                        // Example: for bitrates [A, B, C], "Высокое" selects B and "Низкое"
                        // selects C. For [A] alone, Skip(1) is empty, so "Высокое" falls back to
                        // A.
                        QualitySelectedItem = Bitrates.Skip(1).FirstOrDefault();
                        if (QualitySelectedItem == null)
                        {
                            QualitySelectedItem = Bitrates.FirstOrDefault();
                        }
                        return;
                    }
                    else if (Settings.Default.QualityFullname == "Низкое")
                    {
                        QualitySelectedItem = Bitrates.LastOrDefault();
                        if (QualitySelectedItem == null)
                        {
                            QualitySelectedItem = Bitrates.FirstOrDefault();
                        }
                        return;
                    }
                }
            }
            
        }

        /// <summary>
        /// Passes the current selection straight to the window without QualityChanged's checks, so
        /// it runs even when the name equals Settings.Quality or the selection is null.
        /// </summary>
        public void SetQualityFromSettings()
        {
            NavigationViewWindow.QualitySelectionChanged(QualitySelectedItem);
        }

        private void QualitySelectionChanged(object obj)
        {

        }
        

        /// <summary>
        /// Called from QualitySelectedItem's setter. It ignores null and any bitrate whose name
        /// already equals Settings.Quality, so selecting the active quality again does not call the
        /// window.
        /// </summary>
        private void QualityChanged()
        {
            if (QualitySelectedItem == null)
            {
                return;
            }

            if (Settings.Default.Quality == QualitySelectedItem.name)
            {
                return;
            }

            NavigationViewWindow.QualitySelectionChanged(QualitySelectedItem);
        }


        /// <summary>
        /// Sends the EPG metric, hides the navigation pane and makes the title bar transparent,
        /// then navigates to the navigation model titled "EPGComponent". FirstOrDefault yields null
        /// when no model has that title, and NavigateTo receives that null.
        /// </summary>
        private void EPG(object obj)
        {
            App.moduleAppMetrcia.SendFuncPlayer("EPG", null);
            OpenEPGChangePlayerMode();
            NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Transparent;
            NavigationViewWindowViewModel navigationVM = NavigationViewWindow.DataContext as NavigationViewWindowViewModel;
            navigationVM.NavigationService.NavigateTo(navigationVM.NavigationService.NavigationModels.Where(model => model.Title == "EPGComponent").FirstOrDefault());
        }

        /// <summary>
        /// Handles the pane the same way as entering full screen: closes it if open, fades the
        /// navigation out over 100 ms and drops the container margin. It does not set
        /// IsFullScreenMode or hide the playlist.
        /// </summary>
        private void OpenEPGChangePlayerMode()
        {
            if (NavigationViewWindow.navigationView.IsPaneOpen)
            {
                NavigationViewWindow.navigationView.IsPaneOpen = false;
                Utils.FadeOut(NavigationViewWindow.navigationView, 100);
                NavigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                Utils.FadeOut(NavigationViewWindow.navigationView, 100);
                NavigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(0, 0, 0, 0);
            }

            NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Transparent;
        }

        /// <summary>
        /// Message shown in the error panel, set through SetErrorText.
        /// </summary>
        private string _errorText;
        public string ErrorText
        {
            get => _errorText; set
            {
                _errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        /// <summary>
        /// Caption of the error panel's button. UpdateStream compares it with "Обновить" to decide
        /// whether to hold a cool-down.
        /// </summary>
        private string _btnText;

        public string BtnText
        {
            get => _btnText; set
            {
                _btnText = value;
                OnPropertyChanged("BtnText");
            }
        }

        /// <summary>
        /// Retry callback supplied through SetErrorUpdateAction. UpdateStream invokes it directly,
        /// so it must be set before the button can be pressed.
        /// </summary>
        public Action StreamErrorUpdateAction;

        public void SetErrorText(string errorText)
        {
            ErrorText = errorText;
        }

        public void SetErrorUpdateAction(Action updateAction)
        {
            StreamErrorUpdateAction = updateAction;
        }

        public void SetBtnText(string btnText)
        {
            BtnText = btnText;
        }

        /// <summary>
        /// Disables the button and runs the retry callback. When the caption is "Обновить", the
        /// button stays disabled for 10 seconds before it is re-enabled; any other caption
        /// re-enables it at once. The callback runs synchronously, so work it starts asynchronously
        /// may still be running when the button comes back.
        /// </summary>
        private async void UpdateStream(object obj)
        {
            UpdateBtnIsEnabled = false;
            StreamErrorUpdateAction.Invoke();

            if (BtnText == "Обновить")
                await Task.Delay(10000);

            UpdateBtnIsEnabled = true;
        }

        /// <summary>
        /// Stops the window's mouseMoveTimer, then collapses both the navigation view and the
        /// player container. When that timer is null, nothing changes.
        /// </summary>
        private void HideControlsTimer_Tick(object sender, EventArgs e)
        {
            if (NavigationViewWindow.mouseMoveTimer != null)
            {
                NavigationViewWindow.mouseMoveTimer.Stop();
                NavigationViewWindow.navigationView.Visibility = Visibility.Collapsed;
                PlayerContainerVisibility = Visibility.Collapsed;
            }
        }
    }
}
