/*
 * Handles the player window's chrome and sidebar: first-play setup, the minimize, maximize,
 * restore and close commands, sidebar routing, a progress timer for TV programmes, playback
 * through WebView2 scripts, and hover-only scroll bars. Most methods reach other screens through
 * the NavigationViewWindowViewModel in DataContext, looking up navigation models in
 * NavigationService by their Title string. FirstPlay and NavigationView_Loaded set up state that
 * later handlers rely on: sidebar visibility, ad scheduling, and the SelectionChanged
 * subscription. The progress timer reads App.AppDateTime and each channel's TvProgramm, and asks
 * the page for the player position while a programme plays from the archive.
 */
using CSCore.CoreAudioAPI;
using TelvoZo.Components;
using TelvoZo.Properties;
using TelvoZo.Shared.Modules;
using TelvoZo.V4;
using ModernWpf;
using ModernWpf.Controls;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Management;
using System.Diagnostics;
using System.ComponentModel;

namespace TelvoZo
{
    public partial class NavigationViewWindow : Window
    {
        /// <summary>
        /// Runs when playback first starts. It shows the sidebar and the EPG/packs controls, hooks
        /// mouse movement, hides the loading ring, chooses how ads are scheduled, and renames the
        /// player's audio session. firstPlay is set before any of this, so code that reads the flag
        /// sees the window as started.
        /// </summary>
        public void FirstPlay()
        {
            firstPlay = true;

            Utils.FadeIn(navigationView, 200);
            Utils.FadeIn(controlsEpgPacksContainer, 200);
            HookMouseMove();

            MainProgressRing.Visibility = Visibility.Collapsed;

            // Without a subscription there are two paths. Ads become playable at once if the
            // current channel allows it on first start; otherwise they wait for the ad timer.
            if (IsSubscribeExist() == false)
            {
                if (moduleAd.CurrentChannel_AllowFirstStart())
                    moduleAd.CanPlayAds = true;
                else
                    moduleAd.StartShowAdsTimer();
            }

            SetAudioMixerNameAndIcon();
        }

        /// <summary>
        /// Walks every audio session on the default multimedia render endpoint. Sessions whose
        /// process is the WebView2 host get a display name and the app icon. The work runs on a new
        /// thread that is started and never joined, so this returns at once. Every error is
        /// swallowed, so a failure just leaves the mixer entry unchanged.
        /// </summary>
        public void SetAudioMixerNameAndIcon()
        {
            try
            {
                Thread thread = new Thread(() =>
                {
                    using (MMDeviceEnumerator enumerator = new MMDeviceEnumerator())
                    {
                        try
                        {
                            using (var sessionEnumerator = CSCore.CoreAudioAPI.AudioSessionManager2.FromMMDevice(enumerator.GetDefaultAudioEndpoint(CSCore.CoreAudioAPI.DataFlow.Render, CSCore.CoreAudioAPI.Role.Multimedia)).GetSessionEnumerator())
                            {
                                foreach (var session in sessionEnumerator)
                                {
                                    using (CSCore.CoreAudioAPI.AudioSessionControl2 audioSessionControl2 = session.QueryInterface<CSCore.CoreAudioAPI.AudioSessionControl2>())
                                    {
                                        try
                                        {
                                            // The process name must match exactly, including case,
                                            // because string.Equals is used.
                                            if (audioSessionControl2.Process.ProcessName.Equals("msedgewebview2"))
                                            {
                                                // Failures here are caught per session, so one
                                                // session whose process has exited or that refuses
                                                // the name does not stop the rest.
                                                audioSessionControl2.DisplayName = "Sample TV Player";
                                                audioSessionControl2.IconPath = Utils.IconFilePath;
                                            }
                                        }
                                        catch { }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
                // The thread runs in a multithreaded apartment, which is where the Core Audio
                // objects are created and used.
                thread.SetApartmentState(ApartmentState.MTA);

                thread.Start();

            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Every window command bound to this handler is always enabled.
        /// </summary>
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// In full screen the parent window first gets a default WindowChrome. It is then given a
        /// bordered style and minimized.
        /// </summary>
        private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e)
        {
            if (Settings.Default.IsFullScreen)
                WindowChrome.SetWindowChrome(parentWindow, new WindowChrome());

            parentWindow.WindowStyle = WindowStyle.SingleBorderWindow;
            parentWindow.WindowState = WindowState.Minimized;
        }

        private void CommandBinding_Executed_Maximize(object sender, ExecutedRoutedEventArgs e)
        {
            MaximizeWindow();
        }

        private void CommandBinding_Executed_Restore(object sender, ExecutedRoutedEventArgs e)
        {
            RestoreWindow();
        }

        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e)
        {
            Close_Click();
        }

        /// <summary>
        /// Enters full screen on the WPF side first, then asks the page script to show its
        /// full-screen controls.
        /// </summary>
        public void MaximizeWindow()
        {
            Utils.EnterFullScreen(this);
            WEBVIEW_CoreWebView2_ExecuteScriptAsync("showFullScreenControls()");
        }

        /// <summary>
        /// Has two paths. If the picture-in-picture container is visible, restoring means leaving
        /// PiP: the owner gets default chrome and a bordered style, this window becomes resizable,
        /// and PictureInPicture_Click is called with null arguments. Otherwise it only leaves full
        /// screen. Both paths hide the page's full-screen controls.
        /// </summary>
        private void RestoreWindow()
        {
            if (PIPContainer.Visibility == Visibility.Visible)
            {
                WindowChrome.SetWindowChrome(this.Owner, new WindowChrome());

                this.Owner.WindowStyle = WindowStyle.SingleBorderWindow;
                this.ResizeMode = ResizeMode.CanResize;

                // The setting is cleared before PictureInPicture_Click runs, so that handler
                // already sees the window as not full screen.
                Settings.Default.IsFullScreen = false;

                PictureInPicture_Click(null, null);

                WEBVIEW_CoreWebView2_ExecuteScriptAsync("hideFullScreenControls()");
            }
            else
            {
                Utils.ExitFullScreen(this);
                WEBVIEW_CoreWebView2_ExecuteScriptAsync("hideFullScreenControls()");
            }
        }

        /// <summary>
        /// Closes the parent window through the system close command, not this window.
        /// </summary>
        public async void Close_Click()
        {
            SystemCommands.CloseWindow(parentWindow);
        }

        /// <summary>
        /// Wires up the sidebar once its template exists. The pane starts closed, the split view's
        /// width grid is tracked, and the menu and footer scroll bars are hidden until hovered. It
        /// then subscribes to selection changes and passes the NavigationView to the view model.
        /// </summary>
        private void NavigationView_Loaded(object sender, RoutedEventArgs e)
        {
            navigationView.IsPaneOpen = false;

            SplitView splitView = Utils.FindVisualChild<SplitView>(navigationView);

            Grid SplitView_WidthGrid = ((Grid)splitView.Template.FindName("WidthGrid", splitView));

            // Copies the pane width into channelsListViewMargin so the channel list moves with the
            // sidebar. If the pane is open but the grid reports width 0, the margin is fixed at
            // 200. Example: a change to width 48 sets the margin to 48, and an open pane at width
            // 0 sets 200.
            SplitView_WidthGrid.SizeChanged += (p, s) =>
            {
                if (s.WidthChanged)
                {
                    if (navigationView.IsPaneOpen && s.NewSize.Width == 0)
                        channelsListViewMargin.Width = 200;
                    else
                        channelsListViewMargin.Width = s.NewSize.Width;
                }
            };

            // The template parts are found by name, and either scroll viewer may be absent; hence
            // the null checks below.
            FrameworkElement rootGrid = (FrameworkElement)navigationView.Template.FindName("RootGrid", navigationView);

            ScrollViewer MenuItemsScrollViewer = (ScrollViewer)rootGrid.FindName("MenuItemsScrollViewer");
            ScrollViewer FooterItemsScrollViewer = (ScrollViewer)rootGrid.FindName("FooterItemsScrollViewer");

            if (MenuItemsScrollViewer != null)
                SetScrollBarHideTrigger(MenuItemsScrollViewer);

            if (FooterItemsScrollViewer != null)
                SetScrollBarHideTrigger(FooterItemsScrollViewer);

            // Routing starts only here, so selections made before Loaded never reach
            // NavigationView_SelectionChanged.
            navigationView.SelectionChanged += NavigationView_SelectionChanged;

            (this.DataContext as NavigationViewWindowViewModel).SetSideBar(navigationView);
        }

        /// <summary>
        /// XAML-attached variant that gives any ScrollViewer the same hover-only scroll bar.
        /// </summary>
        private void ScrollViewer_Loaded(object sender, RoutedEventArgs e)
        {
            SetScrollBarHideTrigger((ScrollViewer)sender);
        }

        /// <summary>
        /// A button whose name matches no case does nothing.
        /// </summary>
        private void ClickSocial(object sender, RoutedEventArgs e)
        {
            // Buttons are matched by their x:Name, so renaming one in XAML silently disables its
            // link. A URL opens in the default browser only through the shell.
            switch (((System.Windows.Controls.Button)sender).Name)
            {
                case "SocialVKBtn":
                    Process.Start(new ProcessStartInfo("https://vk.com/sampletvchannel") { UseShellExecute = true });
                    break;
                case "SocialTelegramBtn":
                    Process.Start(new ProcessStartInfo("https://t.me/sampletvchannel") { UseShellExecute = true });
                    break;
                case "SocialOdnoklBtn":
                    Process.Start(new ProcessStartInfo("https://ok.ru/sampletvchannel") { UseShellExecute = true });
                    break;
            }
        }

        /// <summary>
        /// NavigationView_SelectionChanged attaches this to items that route to settings. It moves
        /// the item's presenter into the Pressed visual state by hand. Marking the event handled
        /// stops the NavigationView from processing the press.
        /// </summary>
        private void NavigationViewWindow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NavigationViewItem item = (NavigationViewItem)sender;

            FrameworkElement contentPresenter = (FrameworkElement)item.Template.FindName("NavigationViewItemPresenter", item);
            VisualStateManager.GoToState(contentPresenter, "Pressed", true);

            e.Handled = true;
        }

        /// <summary>
        /// On release, an item that is not yet selected becomes selected, which raises
        /// SelectionChanged and navigates. Releasing on the item that is already selected calls
        /// CloseSettings instead, unless that item's tag is TvShow.
        /// </summary>
        private void NavigationViewWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            NavigationViewItem item = (NavigationViewItem)sender;
            if (!item.IsSelected)
            {
                item.IsSelected = true;
            }
            else
            {
                // Tag.ToString throws if the item has no Tag.
                if (item.Tag.ToString() != "TvShow")
                {
                    CloseSettings();
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Routes the selected sidebar item by its Tag to a navigation model found by Title.
        /// PacksPage goes to PacksComponent, TvShow to MainPlayer, and profile to ProfileComponent.
        /// Any other tag except support goes to SettingsComponent. The support tag navigates
        /// nowhere; Dialog_Closing deselects it.
        /// </summary>
        private void NavigationView_SelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
        {
            if (navigationView.SelectedItem != null)
            {
                NavigationViewItem selectedItem = (NavigationViewItem)navigationView.SelectedItem;

                string tag = selectedItem.Tag.ToString();

                if (!"support".Equals(tag))
                {
                    if ("PacksPage".Equals(tag))
                    {
                        var vm = this.DataContext as NavigationViewWindowViewModel;

                        // If the packs view is already current, return early so it is not
                        // navigated to again and its page is not reset.
                        if (vm.CurrentVM is PacksComponentViewModel)
                            return;

                        // FirstOrDefault gives null when no model has this title, and the next
                        // line would then throw. The page is forced to Packs before navigating, so
                        // the packs list opens rather than whichever packs page was last open.
                        var navigationModel = vm.NavigationService.NavigationModels.Where(model => model.Title == "PacksComponent").FirstOrDefault();
                        (navigationModel.RouteViewModel as PacksComponentViewModel).packsComponentPage = PacksComponentViewModel.PacksComponentPage.Packs;

                        vm.NavigationService.NavigateTo(navigationModel);
                    }
                    else if ("TvShow".Equals(tag))
                    {
                        var vm = this.DataContext as NavigationViewWindowViewModel;
                        vm.NavigationService.NavigateTo(vm.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault());
                    }
                    else if ("profile".Equals(tag))
                    {
                        var vm = this.DataContext as NavigationViewWindowViewModel;
                        vm.NavigationService.NavigateTo(vm.NavigationService.NavigationModels.Where(model => model.Title == "ProfileComponent").FirstOrDefault());
                    }
                    else
                    {
                        var vm = this.DataContext as NavigationViewWindowViewModel;
                        vm.NavigationService.NavigateTo(vm.NavigationService.NavigationModels.Where(model => model.Title == "SettingsComponent").FirstOrDefault());

                        // Removing each handler before adding it keeps exactly one subscription,
                        // however many times this item is selected.
                        selectedItem.PreviewMouseLeftButtonDown -= NavigationViewWindow_PreviewMouseLeftButtonDown;
                        selectedItem.PreviewMouseLeftButtonDown += NavigationViewWindow_PreviewMouseLeftButtonDown;

                        selectedItem.PreviewMouseLeftButtonUp -= NavigationViewWindow_PreviewMouseLeftButtonUp;
                        selectedItem.PreviewMouseLeftButtonUp += NavigationViewWindow_PreviewMouseLeftButtonUp;
                    }
                }
            }
        }

        /// <summary>
        /// Records metrics events, then opens the support dialog. The press is marked handled, so
        /// the sidebar does not process it further.
        /// </summary>
        private async void NavigationViewItem_PreviewMouseLeftButtonDown_SendToDeveloper(object sender, MouseButtonEventArgs e)
        {
            App.moduleAppMetrcia.SendToDev_Source = "сайдбар";
            App.moduleAppMetrcia.SendFuncPlayer("сообщить о проблеме", "открыть");
            App.moduleAppMetrcia.SendSupportOpen("сайдбар");

            App.supportService.ShowDialog();

            e.Handled = true;
        }

        /// <summary>
        /// Opens the same support dialog as the sidebar item, but records no metrics.
        /// </summary>
        public async Task OpenSupportForm()
        {
            App.supportService.ShowDialog();
        }

        private void NavigationViewItem_PreviewMouseLeftButtonDown_UserProfile(object sender, MouseButtonEventArgs e)
        {
        }

        private void NavigationViewItem_PreviewMouseLeftButtonDown_TvShow(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Navigates to MainPlayer only if it is not already current. The check compares the
        /// current view model by reference with that model's RouteViewModel.
        /// </summary>
        public void RouteToMainPlayer()
        {
            var vm = this.DataContext as NavigationViewWindowViewModel;

            if (vm.CurrentVM != vm.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault().RouteViewModel)
            {
                vm.NavigationService.NavigateTo(vm.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault());
            }
        }

        /// <summary>
        /// Creates and starts the 500 ms progress timer once. Later calls do nothing while the
        /// field is set.
        /// </summary>
        private void StartTvProgrammProgressTimer()
        {
            if (tvProgrammProgressTimer == null)
            {
                tvProgrammProgressTimer = new DispatcherTimer();
                tvProgrammProgressTimer.Tick += TvProgrammProgressTimer_Tick;
                tvProgrammProgressTimer.Interval = TimeSpan.FromMilliseconds(500);
                tvProgrammProgressTimer.Start();
            }
        }

        /// <summary>
        /// Returns the channels whose ListViewItem containers report IsVisible in the main player's
        /// channel list. It returns an empty list if no playlist is cached, the playlist has no
        /// channels, or the list view does not exist yet. Items with no generated container are
        /// skipped.
        /// </summary>
        private List<TelvoZo.V4.Channel> GetVisibleChannelsList()
        {
            var vm = ((this.DataContext as NavigationViewWindowViewModel).NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault().RouteViewModel as MainPlayerViewModel).PlaylistVM;

            if (App.CachedPlayList == null)
                return new List<TelvoZo.V4.Channel>();

            if (App.CachedPlayList.channels == null || App.CachedPlayList.channels?.Count == 0)
                return new List<TelvoZo.V4.Channel>();

            if (vm.ChannelsListView == null)
                return new List<TelvoZo.V4.Channel>();

            var scrollViewer = Utils.FindVisualChild<ScrollViewer>(vm.ChannelsListView);

            // Assumes every row has the same height, taken from the total extent. Example: an
            // extent of 3000 over 100 items gives 30. An offset of 600 then gives first index 20,
            // and a viewport of 300 gives 10 rows, so count is 11 unless near the end.
            double itemHeight = scrollViewer.ExtentHeight / vm.ChannelsListView.Items.Count;

            var firstVisibleIndex = Math.Round(scrollViewer.VerticalOffset / itemHeight);
            var visibleItemCount = Math.Round(scrollViewer.ViewportHeight / itemHeight);
            var count = firstVisibleIndex + visibleItemCount + 1 < vm.ChannelsListView.Items.Count ? visibleItemCount + 1 : vm.ChannelsListView.Items.Count - firstVisibleIndex;
            count = count < 0 ? 0 : count;

            var visibleChannelsV4 = new List<TelvoZo.V4.Channel>();
            foreach (object o in vm.ChannelsListView.Items)
            {
                if (vm.ChannelsListView.ItemContainerGenerator.ContainerFromItem(o) is System.Windows.Controls.ListViewItem item)
                    if (item.IsVisible)
                        visibleChannelsV4.Add(o as TelvoZo.V4.Channel);
            }

            return visibleChannelsV4;
        }

        /// <summary>
        /// Runs every 500 ms. It gathers the visible channels plus the current and last
        /// EPG-selected channels, and refreshes the EPG list if it is shown. A live programme's
        /// progress is measured in seconds from its start; a programme that falls out of its time
        /// range is marked archive or offline and reloaded. An archive programme takes its progress
        /// from the player's position, and at the end the EPG view model starts the next programme.
        /// </summary>
        public async void TvProgrammProgressTimer_Tick(object sender, EventArgs e)
        {
            var visibleChannelsV4 = GetVisibleChannelsList();

            // CurrentChannelV4 is added even if it is null; the loop's null check skips it.
            if (!visibleChannelsV4.Contains(CurrentChannelV4))
                visibleChannelsV4.Add(CurrentChannelV4);

            if (EpgChannelsListLastSelectedChannel != null && !visibleChannelsV4.Contains(EpgChannelsListLastSelectedChannel))
                visibleChannelsV4.Add(EpgChannelsListLastSelectedChannel);

            if (epg.Visibility == Visibility.Visible)
                UpdateTvProgrammListArchiveOnline();

            foreach (TelvoZo.V4.Channel channel in visibleChannelsV4)
            {
                if (channel != null && channel.TvProgramm != null)
                {
                    if (channel.TvProgramm.IsOnline)
                    {
                        // Out of range means the current time is past the stop time or before the
                        // start time, or the progress has exceeded the duration.
                        if (channel.TvProgramm.Timestop < App.AppDateTime || channel.TvProgramm.Timestart > App.AppDateTime || channel.TvProgrammProgress > channel.TvProgrammDuration)
                        {
                            if (App.AppDateTime > channel.TvProgramm.Timestop)
                            {
                                // Past the stop time, a channel with no archive days goes offline.
                                // Otherwise the programme becomes archive if it started fewer than
                                // day_archive whole days ago. Example: with day_archive 3 and a
                                // start 2 days 5 hours ago, Days is 2, so the programme becomes
                                // archive.
                                if (channel.day_archive == null || channel.day_archive == 0)
                                    channel.TvProgramm.IsOnline = false;
                                else if (channel.day_archive != null && (App.AppDateTime - channel.TvProgramm.Timestart).Days < channel.day_archive)
                                    channel.TvProgramm.IsArchive = true;
                            }

                            // Channels are refreshed one at a time, because each update is awaited
                            // inside the loop.
                            await channel.UpdateCurrentTvProgrammAsync();

                            if (epg.Visibility == Visibility.Visible)
                                SelectTvProgramm();
                        }
                        else
                            channel.TvProgrammProgress = (App.AppDateTime - channel.TvProgramm.Timestart).TotalSeconds;
                    }
                    else if (channel.TvProgramm.IsArchive == true && Mouse.LeftButton != MouseButtonState.Pressed)
                    {
                        // This branch runs only while the left mouse button is up, so a press does
                        // not overwrite the progress value.
                        double currentTime = await CurrentTime();
                        channel.TvProgrammProgress = currentTime;

                        if (currentTime >= channel.TvProgrammDuration)
                        {
                            // Resets the stored progress once the archived programme has reached
                            // its duration.
                            channel.TvProgramm.TvProgrammProgress = 0;

                            if (CurrentChannelV4.TvProgramm != null && CurrentChannelV4.ChannelEpg != null)
                            {
                                var vm = (this.DataContext as NavigationViewWindowViewModel).NavigationService.NavigationModels.Where(model => model.Title == "EPGComponent").FirstOrDefault().RouteViewModel as EPGComponentViewModel;

                                vm.StartNextTvProgrammAfterEnd();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Plays a stream in the page. First, any "mhd" followed by digits in the URL becomes plain
        /// "mhd", so mhd2 becomes mhd. The URL is then JSON-encoded so it arrives as a valid JS
        /// string literal, and the saved volume is applied. If the app reports the player as
        /// inactive, the page's paused state is copied into the player view model, and
        /// PlayPauseBool(false) is called if the video is playing.
        /// </summary>
        private async void Play(string url)
        {
            url = Regex.Replace(url, @"mhd[0-9]+", "mhd");

            await webView.ExecuteScriptAsync($"play({JsonConvert.SerializeObject(url)})");
            await webView.ExecuteScriptAsync($"setVolume({Settings.Default.Volume})");

            if ((Application.Current as App).IsPlayerActive() == false)
            {
                MainPlayerViewModel vm = (this.DataContext as NavigationViewWindowViewModel).NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault().RouteViewModel as MainPlayerViewModel;
                var playerViewModel = vm.CurrentVM;

                // A boolean script result comes back as the JSON text true or false, which
                // bool.Parse accepts.
                bool isPlayerPaused = bool.Parse(await webView.ExecuteScriptAsync("video.paused"));

                playerViewModel.IsPaused = isPlayerPaused;

                if (playerViewModel.IsPaused == false)
                    playerViewModel.PlayPauseBool(false);
            }
        }

        /// <summary>
        /// Asks the page script for the player position. The result is parsed with the invariant
        /// culture so a dot decimal works under any locale. Any parse failure gives 0.
        /// </summary>
        public async Task<double> CurrentTime()
        {
            string result = await webView.ExecuteScriptAsync("currentTime()");

            double time = 0;

            try
            {
                time = double.Parse(result, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch { }

            return time;
        }

        /// <summary>
        /// Sets the accent colour, then polls every 100 ms until App.Config is loaded, and finally
        /// clears the sidebar selection. If Config stays null, the method never reaches that last
        /// step.
        /// </summary>
        private async void LoadConfig()
        {
            Color color = (Color)ColorConverter.ConvertFromString("#00D700");
            ThemeManager.Current.AccentColor = color;

            while (App.Config == null)
                await Task.Delay(100);

            navigationView.SelectedItem = null;
        }
        /// <summary>
        /// When a dialog closes, a selected item tagged support is deselected, so it is not left
        /// selected in the sidebar. Equals on the Tag object matches only a string tag.
        /// </summary>
        private void Dialog_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if (navigationView.SelectedItem != null)
            {
                NavigationViewItem item = (NavigationViewItem)navigationView.SelectedItem;

                if (item != null)
                {
                    if (item.Tag.Equals("support"))
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        private void SetScrollBarHideTrigger(ScrollViewer scrollViewer)
        {
            // ApplyTemplate must run first, or PART_VerticalScrollBar is not yet available.
            scrollViewer.ApplyTemplate();
            var vertScrollBar = scrollViewer.Template.FindName("PART_VerticalScrollBar", scrollViewer) as ScrollBar;

            // The bar starts invisible and appears only while the pointer is over the
            // ScrollViewer.
            vertScrollBar.Opacity = 0;

            // From is read here, just after Opacity was set to 0. It stays 0, so every show starts
            // from fully transparent.
            DoubleAnimation showAnimation = new DoubleAnimation(vertScrollBar.Opacity, 1, TimeSpan.FromMilliseconds(200))
            {
                BeginTime = TimeSpan.FromMilliseconds(150),
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                },
            };
            Storyboard.SetTarget(showAnimation, vertScrollBar);
            Storyboard.SetTargetProperty(showAnimation, new PropertyPath(ScrollBar.OpacityProperty));

            Storyboard showStoryboard = new Storyboard();
            showStoryboard.Children.Add(showAnimation);

            // No From value: the fade-out starts from the bar's opacity at that moment.
            DoubleAnimation hideAnimation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(350))
            {
                BeginTime = TimeSpan.FromMilliseconds(250),
                EasingFunction = new CircleEase
                {
                    EasingMode = EasingMode.EaseOut
                },
            };
            Storyboard hideStoryboard = new Storyboard();
            Storyboard.SetTargetProperty(hideAnimation, new PropertyPath(ScrollBar.OpacityProperty));
            Storyboard.SetTarget(hideAnimation, vertScrollBar);
            hideStoryboard.Children.Add(hideAnimation);

            // The storyboards target the bar itself, so they cannot be sealed into a style trigger:
            // they run on the pointer entering and leaving the whole ScrollViewer. The bar appears
            // 150 ms after entry and fades in over 200 ms.
            scrollViewer.MouseEnter += (s, e) => showStoryboard.Begin();
            // Begin uses the default SnapshotAndReplace handoff. Whichever storyboard starts later
            // takes over Opacity from its current value.
            scrollViewer.MouseLeave += (s, e) => hideStoryboard.Begin();
        }

        /// <summary>
        /// Loads the EPG for a channel through Utils, then fades the EPG panel in. On failure, the
        /// error message is shown in a content dialog queued on the dispatcher at Render priority,
        /// and the panel is not faded in.
        /// </summary>
        public async Task SetChannelEpg(V4.Channel channel)
        {
            try
            {
                await Utils.SetChannelEpg(channel);
            }
            catch (Exception ex)
            {
                await Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() =>
                {
                    Utils.ShowContentDialog($"Ошибка: {ex.Message}");
                }));

                return;
            }

            Utils.FadeIn(epg, 100);
        }

        /// <summary>
        /// Returns the selected item's Tag if it is an int. Otherwise it returns 1, which also
        /// covers no selection.
        /// </summary>
        public int GetNavigationMenuSelectedItemTag()
        {
            int selectedItemTag = 1;

            if (navigationView.SelectedItem != null)
                if ((navigationView.SelectedItem as NavigationViewItem).Tag is int)
                    selectedItemTag = (int)(navigationView.SelectedItem as NavigationViewItem).Tag;

            return selectedItemTag;
        }

        /// <summary>
        /// Swaps any exception overlay for a waiting overlay built by Utils. The first
        /// ExceptionGrid found is removed, and the new grid gets the BackgroundButton_MouseMove
        /// handler. A second search removes another exception grid if one remains, then the new
        /// grid is added and faded in.
        /// </summary>
        private void ActionsWithContentDialog()
        {
            ExceptionGrid exceptionGrid = Utils.FindVisualChild<ExceptionGrid>(this);
            mainGrid.Children.Remove(exceptionGrid);

            Grid grid = Utils.NEW_WindowForAwaitActions();
            grid.MouseMove += BackgroundButton_MouseMove;

            ExceptionGrid exceptionGrid2 = Utils.FindVisualChild<ExceptionGrid>(this);
            if (exceptionGrid2 != null)
                mainGrid.Children.Remove(exceptionGrid2);

            mainGrid.Children.Add(grid);

            Utils.FadeIn(grid, 200);
        }

        /// <summary>
        /// Posts the pack id as a form field to the payment endpoint. It returns the confirmation
        /// token when the response's success flag is set. A false flag, or any HTTP, parsing or
        /// null-response error, gives null.
        /// </summary>
        private async Task<string> GetPaymentConfirmationToken(int pack)
        {
            try
            {
                var parameters = new Dictionary<string, string>();
                parameters.Add("pack_id", pack.ToString());

                var response = await httpClient.PostAsync(new Uri(API_URL.PAYMENT), new FormUrlEncodedContent(parameters));
                var json_string = await response.Content.ReadAsStringAsync();
                var Response = JsonConvert.DeserializeObject<PaymentResponse>(json_string);

                if (Response.success)
                    return Response.confirmation_token;
            }
            catch (Exception) { }

            return null;
        }

        /// <summary>
        /// Returns the first ContentDialog that Utils.FindVisualChild finds in this window's visual
        /// tree.
        /// </summary>
        private ContentDialog GetOppenedContentDialog()
        {
            return Utils.FindVisualChild<ContentDialog>(this);
        }
    }
}
