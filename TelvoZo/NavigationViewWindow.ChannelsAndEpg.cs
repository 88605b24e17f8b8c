/*
 * Handles channel and TV-programme selection in the main window. It fetches an HLS m3u8 playlist
 * for a live or archive stream, turns its variant streams into the quality list, and starts
 * playback in the WebView2 player through script calls. A locked channel shows a subscription
 * prompt instead, and its button opens the pack that contains the channel; a missing cached
 * playlist leads to a loader or to an exception page. The EPG panel builds a grouped view of the
 * channel's programmes and marks each one as online or archived against App.AppDateTime.
 * CurrentChannelV4, Bitrates and the dontHandleChannel flag are shared by these handlers, and
 * dontHandleChannel suppresses playback while selection is reset in code.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows;
using TelvoZo.Components;
using TelvoZo.Properties;
using TelvoZo.V4;
using M3USharp;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Settings = TelvoZo.Properties.Settings;
using Screen = System.Windows.Forms.Screen;

namespace TelvoZo
{
    public partial class NavigationViewWindow : Window
    {
        // DEV Ивент для открытия первого пакета при нажатии на кнопку "подробнее" в канале и блокировке канала
        private void OpenFirstPackFromLockChannel()
        {
            // Runs on the UI dispatcher because it is reached from the player's error button
            // action. It walks two levels of navigation models: the packs component first, then
            // its single-pack page.
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    NavigationViewWindowViewModel vm = base.DataContext as NavigationViewWindowViewModel;
                    var packNavigationModel = vm.NavigationService.NavigationModels.Where(model => model.Title == "PacksComponent").FirstOrDefault();
                    PacksComponentViewModel packComponentVM = (packNavigationModel.RouteViewModel as PacksComponentViewModel);
                    var singlePackModel = packComponentVM.NavigationService.NavigationModels.Where(model => model.Title == "SinglePackPage").FirstOrDefault();
                    SinglePackViewModel singlePackVM = singlePackModel.RouteViewModel as SinglePackViewModel;

                    // The pack shown is the first one in App.Config.packs whose channels list an
                    // id equal to the current channel's our_id. If no pack matches, CurrentPack
                    // becomes null.
                    singlePackVM.CurrentPack = App.Config.packs
                            .Find(delegate (V4.Pack pack)
                            {
                                return pack.channels.Any(delegate (ConfigChannel channel)
                                {
                                    return channel.id == CurrentChannelV4.our_id;
                                });
                            });

                    // These two settings make the packs component open straight on the single-pack
                    // page, marked as reached from the playlist, before navigation happens.
                    singlePackVM.IsOpenFromPlaylist = true;
                    packComponentVM.packsComponentPage = PacksComponentViewModel.PacksComponentPage.SinglePack;
                    vm.NavigationService.NavigateTo(packNavigationModel);
                    // The handler is detached while the menu item is selected from code, so
                    // NavigationView_SelectionChanged does not run a second navigation. It is
                    // reattached right after.
                    navigationView.SelectionChanged -= NavigationView_SelectionChanged;
                    navigationView.SelectedItem = navigationView.MenuItems[2];
                    navigationView.SelectionChanged += NavigationView_SelectionChanged;
                }
            );
        }

        /// <summary>
        /// Скрыть заблокированную заставку канала
        /// </summary>
        private void HidePlayerErrorStreamContainer()
        {
            // Marshalled to the UI thread because HandleChannelsListViewSelection calls it from
            // inside Task.Run.
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    // The player view model is looked up through the navigation model titled
                    // "MainPlayer" and not through the current route, so the container is hidden
                    // even when another page is showing.
                    MainPlayerViewModel playerViewModel = (((base.DataContext as NavigationViewWindowViewModel).NavigationService.NavigationModels.FirstOrDefault(model => model.Title == "MainPlayer")).RouteViewModel as MainPlayerViewModel);
                    PlayerViewModel currentPlayer = playerViewModel.CurrentVM;
                    currentPlayer.ErrorStreamContainerVisibility = Visibility.Collapsed;
                }
            );
        }

        /// <summary>
        /// Replaces the video with a "subscribe" prompt for a locked channel. It also leaves
        /// full-screen mode so the prompt and the pack page are reachable.
        /// </summary>
        private void ShowPlayerLockStreamContainer()
        {
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    // Any loader dialog still open from playlist loading is closed first, so it
                    // does not cover the lock prompt.
                    App.notificationService.HideDialog();

                    NavigationViewWindowViewModel vm = base.DataContext as NavigationViewWindowViewModel;
                    if (vm != null)
                    {
                        var playerNavigationModel = vm.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault();
                        MainPlayerViewModel mainPlayerVM = (playerNavigationModel.RouteViewModel as MainPlayerViewModel);
                        PlayerViewModel playerVM = mainPlayerVM.CurrentVM;
                        if (playerVM != null)
                        {
                            // The prompt's button records "канал" as the subscription source in
                            // the metrics and then opens the pack containing this channel.
                            playerVM.SetErrorUpdateAction(() =>
                            {
                                App.moduleAppMetrcia.SetSubscribeSource("канал");
                                OpenFirstPackFromLockChannel();
                            });
                            
                            // Same lookup as in OpenFirstPackFromLockChannel: the first pack whose
                            // channels include the current our_id. Its Russian name goes into the
                            // prompt text.
                            var currentPack = App.Config.packs
                            .Find(delegate (V4.Pack pack)
                            {
                                return pack.channels.Any(delegate (ConfigChannel channel)
                                {
                                    return channel.id == CurrentChannelV4.our_id;
                                });
                            });

                            playerVM.SetErrorText("Данный канал будет доступен после оформления подписки на пакет «" + currentPack.name_ru + "»");
                            playerVM.SetBtnText("Оформить подписку");
                            playerVM.ErrorStreamContainerVisibility = Visibility.Visible;
                            
                            // Passing null to SwitchFullScreen toggles the mode off here, because
                            // it is called only when the player is already full screen.
                            if(playerVM.IsFullScreenMode)
                            {
                                playerVM.SwitchFullScreen(null);
                            }
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Does anything only while App.CachedPlayList is null. If App.PlaylistError is set, it
        /// shows the exception page; otherwise it shows the loading dialog.
        /// </summary>
        private void ActionOnLoadingPlaylist()
        {
            if (App.CachedPlayList == null)
            {
                Application.Current.Dispatcher.Invoke(
                    () =>
                    {
                        if (App.PlaylistError)
                        {
                            App.notificationService.HideDialog();

                            var viewmodel = this.DataContext as NavigationViewWindowViewModel;
                            if (viewmodel != null)
                            {
                                // The navigation pane is faded out and the content margin cleared
                                // in both branches, so the exception page fills the window
                                // whatever the pane state.
                                if (this.navigationView.IsPaneOpen)
                                {
                                    Utils.FadeOut(this.navigationView, 100);
                                    this.controlsEpgPacksContainer.Margin = new Thickness(0);
                                } else
                                {
                                    Utils.FadeOut(this.navigationView, 100);
                                    this.controlsEpgPacksContainer.Margin = new Thickness(0);
                                }
                                // The title bar ends in Transparent mode, matching the full-window
                                // exception page.
                                TitleBar.TitleBarMode = Components.ETitleBarMode.PlayerFullScreen;
                                TitleBar.TitleBarMode = Components.ETitleBarMode.Transparent;

                                var exceptionModel = viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "ExceptionComponent").FirstOrDefault();
                                ExceptionPageComponentViewModel exceptionVM = (exceptionModel.RouteViewModel as ExceptionPageComponentViewModel);
                                exceptionVM.SetExceptionTitle("Произошла ошибка.");
                                exceptionVM.SetExceptionDesc("Пожалуйста, попробуйте нажать кнопку “Обновить” или зайдите позже");
                                // The "Обновить" action is registered under the key "PLAYLIST". It
                                // requests the playlist again and stays on the exception page if
                                // App.PlaylistError is still set after the request.
                                exceptionVM.AddActionToUpdate("PLAYLIST", async () =>
                                {
                                    await ((App.Current as App).RequestForCachedPlaylist());
                                    if (App.PlaylistError) return;

                                    MainPlayerViewModel playerVM = (viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault().RouteViewModel as MainPlayerViewModel);
                                    PlayerViewModel currentPlayerViewModel = playerVM.CurrentVM;
                                    // The pane, the 48-pixel left margin and the Player title bar
                                    // come back only when the player is not full screen, because
                                    // full-screen mode keeps them hidden.
                                    if (!currentPlayerViewModel.IsFullScreenMode)
                                    {
                                        Utils.FadeIn(this.navigationView, 100);
                                        this.controlsEpgPacksContainer.Margin = new Thickness(48, 0, 0, 0);
                                        currentPlayerViewModel.NavigationViewWindow.TitleBar.TitleBarMode = Components.ETitleBarMode.Player;
                                    }

                                    viewmodel.NavigationService.NavigateTo(viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault());
                                });

                                viewmodel.NavigationService.NavigateTo(exceptionModel);

                                // The flag is cleared once the error page is shown. A later call
                                // with no cached playlist then shows the loader instead of
                                // rebuilding the page, unless something sets the flag again.
                                App.PlaylistError = false;
                            }
                        }
                        else
                        {
                            App.notificationService.ShowDialogLoader();
                        }
                    }
                );
            }
        }

        /// <summary>
        /// Entry point for picking a channel. It records the channel, stops the current video, then
        /// either shows the lock prompt or fetches the stream playlist in the background and starts
        /// playback on the UI thread.
        /// </summary>
        public void HandleChannelsListViewSelection(V4.Channel channel)
        {
            ActionOnLoadingPlaylist();

            // While selection is being reset in code, the player is only made visible again and
            // the channel is not switched.
            if (this.dontHandleChannel)
            {
                this.webView.Visibility = Visibility.Visible;
                return;
                
            }
            CurrentChannelV4 = channel;
            // The channel's our_id is stored in settings as the last selected channel. our_id is
            // read with .Value, so it must not be null here.
            Properties.Settings.Default.LastSelectedChannelOurId = this.CurrentChannelV4.our_id.Value;

            this.webView.CoreWebView2.ExecuteScriptAsync("stopVideo()");

            // FirstPlay runs only while firstPlay is false; the catch in
            // ParseAndPlayM3U8ToQualityList uses the same guard.
            if (!this.firstPlay)
            {
                FirstPlay();
            }

            // For a locked channel, no stream request is made. The lock prompt is shown and only
            // the redirect metric is sent.
            if (CurrentChannelV4.IsLock == true)
            {
                ShowPlayerLockStreamContainer();
                App.moduleAppMetrcia.SendChannelRedirect();
                return;
            }
            else
            {
                // Кольцо загрузки
                SetPlayerProgressRingVisibility(Visibility.Visible);

                // Очищаем плеер
                if (!"about:blank".Equals(this.webView.Source.ToString()))
                {
                    // The player page is reloaded from the embedded index_html unless the WebView
                    // is still on about:blank. This gives each channel a fresh player page.
                    this.webView.CoreWebView2.NavigateToString(Properties.Resources.index_html);
                }

                // Делаем плеер видимым
                if (this.webView.Visibility != Visibility.Visible)
                {
                    this.webView.Visibility = Visibility.Visible;
                }

                // Called only for its side effects; its result is not used here.
                GetNavigationMenuSelectedItemTag();

                Task.Run(async () =>
                {
                    String m3u8Content = null;

                    // Получаем m3u8-плейлист
                    channel.UpdateCurrentTvProgramm();
                    // Live playback always uses the channel's common stream URL. That URL is also
                    // kept in channel.url, which the quality links are built from later.
                    channel.url = channel.stream.common;
                    // A null result means the request failed. The ring is then hidden and nothing
                    // plays; the error container is left as it is.
                    object contentObject = await App.appRequest.requestStream.PerformRequestStream(channel.url);
                    // Если получить не удалось - выходим
                    if (contentObject == null)
                    {
                        // Кольцо загрузки
                        Dispatcher.Invoke(() => SetPlayerProgressRingVisibility(Visibility.Hidden));
                        return;
                    }
                    else
                    {
                        this.HidePlayerErrorStreamContainer();
                    }

                    // Парсим m3u8-плейлист
                    m3u8Content = contentObject.ToString();

                    // Отображаем канал
                    Dispatcher.Invoke(() =>
                    {
                        // Another channel chosen meanwhile plays from its own request.
                        if (channel.our_id != this.CurrentChannelV4.our_id) return;
                        // Playback starts on the UI thread because it updates bound collections
                        // and the WebView. The metric events and the ad check follow only when
                        // parsing and quality selection succeed.
                        if (ParseAndPlayM3U8ToQualityList(m3u8Content, channel.url))
                        {
                            App.moduleAppMetrcia.SendStartWatch(App.moduleAppMetrcia.PreviousChannel);
                            App.moduleAppMetrcia.SendChannelRedirect();

                            CheckAdAndSendEvents();
                        }
                    });
                });
            }
        }

        // Вывод списка каналов в компоненте качества трансляции
        public bool ParseAndPlayM3U8ToQualityList(String m3u8Content, String requestUri)
        {
            // Парсим m3u8
            M3UFile m3uFile = M3UReader.Parse(m3u8Content);
            // Returns true once the quality list is filled and a bitrate is handed to
            // QualitySelectionChanged. Returns false from the catch after the error handling runs.
            try
            {
                // Выводим список качества в выпадающем списке
                if (this.Bitrates == null)
                {
                    // The collection is created once and given to the player. Later calls clear it
                    // in place, so the player keeps watching the same instance.
                    this.Bitrates = new ObservableCollection<Bitrate>();
                    this.SetBitratesToPlayer(Bitrates);
                }
                else
                {
                    this.Bitrates.Clear();
                }
                // Variant streams are added in reverse playlist order. For a playlist listing 360,
                // 720 and 1080, the list becomes 1080, 720, 360.
                for (int i = m3uFile.Streams.Count - 1; i >= 0; i--)
                {
                    M3USharp.StreamInfo streamInfo = m3uFile.Streams[i];
                    var uriParsed = requestUri.Split("//".ToCharArray());
                    var urlLink = requestUri.Replace(uriParsed.Last(), streamInfo.Path);

                    Bitrates.Add(new Bitrate()
                    {
                        name = $"{streamInfo.ResolutionHeight}",
                        url = urlLink
                    });
                }

                // "Авто" is prepended only when there is more than one variant, and it points at
                // the master playlist itself. With a single variant, the list holds just that one
                // entry.
                if (Bitrates.Count > 1)
                {
                    Bitrates.Insert(0,
                        new Bitrate()
                        {
                            fullname = "Авто",
                            name = "Авто",
                            url = requestUri
                        }
                    );
                }
                // Выбираем качество (если пользователь определился) или выбираем последнее в списке
                var selectedBitrate = Bitrates.Where(bts => bts.fullname != null && bts.fullname.Equals(Settings.Default.QualityFullname)).FirstOrDefault();

                // Если включено сохранение настроек качества
                if (Settings.Default.SaveQualitySettings)
                {
                    // Per-channel saved qualities are keyed by our_id as an int, and their values
                    // are compared to name, the resolution height text (for example "720"). If no
                    // entry matches, the selection becomes null and falls back to the first entry
                    // below.
                    if (App.SettingsSavedQuality.ChannelsQualityDictionary.ContainsKey((int)CurrentChannelV4.our_id))
                    {
                        selectedBitrate = Bitrates.Where(bts => bts.name != null && bts.name.Equals(App.SettingsSavedQuality.ChannelsQualityDictionary[(int)CurrentChannelV4.our_id])).FirstOrDefault();
                    }
                }
                else
                {
                    // Preset choices, taking the list 'Авто, 1080, 720, 360' as the example.
                    // "Авто" picks the "Авто" entry. "Высокое" picks the second entry, 1080.
                    // "Низкое" picks the last entry, 360. Each preset falls back to the first
                    // entry when its pick is missing, such as "Высокое" with a single variant.
                    if (Settings.Default.QualityFullname == "Авто")
                    {
                        selectedBitrate = Bitrates.Where(bit => bit.name == Settings.Default.QualityFullname).FirstOrDefault();
                        if (selectedBitrate == null) selectedBitrate = Bitrates.FirstOrDefault();
                    }
                    else if (Settings.Default.QualityFullname == "Высокое")
                    {
                        selectedBitrate = Bitrates.Skip(1).FirstOrDefault();
                        if (selectedBitrate == null) selectedBitrate = Bitrates.FirstOrDefault();
                    }
                    else if (Settings.Default.QualityFullname == "Низкое")
                    {
                        selectedBitrate = Bitrates.LastOrDefault();
                        if (selectedBitrate == null) selectedBitrate = Bitrates.FirstOrDefault();
                    }
                }

                // Выбираем первый с пирка
                if (selectedBitrate == null)
                {
                    // Still null only when no setting matched. The first entry is then used, which
                    // is null when the playlist had no variants.
                    selectedBitrate = Bitrates.FirstOrDefault();
                }

                // The dropdown is updated only when the main player is the current route.
                // QualitySelectionChanged below runs either way.
                var viewModel = (base.DataContext as NavigationViewWindowViewModel).CurrentVM as Components.MainPlayerViewModel;

                if (viewModel != null)
                {
                    var currentPlayer = viewModel.CurrentVM as Components.PlayerViewModel;
                    if (currentPlayer != null)
                    {
                        currentPlayer.QualitySelectedItem = selectedBitrate;
                    }
                }

                // Выбираем подходящое качество из приесших с пирка
                this.QualitySelectionChanged(selectedBitrate);

                return true;
            }
            catch (Exception e)
            {
                // On failure, FirstPlay still runs once if it has not yet, the stream error is
                // shown in place of the loading ring, and false tells callers to skip analytics.
                if (!this.firstPlay)
                {
                    this.FirstPlay();
                }
                SetPlayerProgressRingVisibility(Visibility.Hidden);
                App.appRequest.requestStream.CheckTypeConnectForNotify(E_METRIC_CONNECT_TYPE.STREAM);
                return false;
            }
        }

        /// <summary>
        /// The handler is removed before it is added, so one grid never holds more than a single
        /// subscription to BackgroundButton_MouseMove.
        /// </summary>
        private void ExceptionGridController_MouseMoveEvents(Grid grid)
        {
            grid.MouseMove -= new MouseEventHandler(this.BackgroundButton_MouseMove);
            grid.MouseMove += new MouseEventHandler(this.BackgroundButton_MouseMove);
        }

        /// <summary>
        /// Есть ли у пользователя активные подписки
        /// </summary>
        public bool IsSubscribeExist()
        {
            // ME: проверка V4
            if (App.Config.packs.FindIndex(item => item.paid) > -1 && !String.IsNullOrWhiteSpace(Settings.Default.Xtoken))
            {
                return true;
            }
            else
            {
                // ME: проверка V5 
                return IsSubscribeExits_NewMethod();
            }
        }

        /// <summary>
        /// True only when App.PacksFromSub and its data list are both present and the list holds at
        /// least one item; every other case gives false.
        /// </summary>
        public bool IsSubscribeExits_NewMethod()
        {
            if (App.PacksFromSub == null)
            {
                return false;
            }
            else if (App.PacksFromSub.data != null)
            {
                if (App.PacksFromSub.data.Count > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Выбирает TvProgramm в list_view
        /// </summary>
        private void SelectTvProgramm()
        {
            // The current programme is found in the EPG view by an equal Timestart, because the
            // view's items and CurrentChannelV4.TvProgramm need not be the same instance.
            var collection = CurrentChannelV4.ChannelEpg.CollectionViewSource.View.Cast<V4.TvProgramm>();
            if (collection != null)
            {
                var item = collection.FirstOrDefault(program => program.Timestart == CurrentChannelV4.TvProgramm.Timestart);
                // The selection is assigned only when it differs, which avoids raising a needless
                // SelectionChanged.
                if (this.tvProgrammListView.SelectedItem != item)
                {
                    this.tvProgrammListView.SelectedItem = item;
                }
            }
        }

        /// <summary>
        /// Recomputes the IsOnline and IsArchive flags for the programmes in the EPG groups whose
        /// containers have been generated. Groups without a container are skipped.
        /// </summary>
        private void UpdateTvProgrammListArchiveOnline()
        {
            var channel = CurrentChannelV4;
            if (channel != null && this.tvProgrammListView.ItemsSource != null)
            {
                foreach (var item in CollectionViewSource.GetDefaultView(this.tvProgrammListView.ItemsSource).Groups)
                {
                    GroupItem container = this.tvProgrammListView.ItemContainerGenerator.ContainerFromItem(item) as GroupItem;
                    if (container != null)
                    {
                        foreach (V4.TvProgramm tvProgramm in ((CollectionViewGroup)container.Content).Items)
                        {
                            // Example with day_archive = 3: a finished programme is archived when
                            // its start date is no more than 3 calendar days back and it started
                            // at most 72 hours ago. Finished programmes outside the date window
                            // keep their earlier IsArchive value.
                            if (tvProgramm.Timestop < App.AppDateTime)
                            {
                                tvProgramm.IsOnline = false;

                                if (channel.day_archive > 0 && (App.AppDateTime.Date - tvProgramm.Timestart.Date).TotalDays <= channel.day_archive)
                                {
                                    if ((App.AppDateTime - tvProgramm.Timestart).TotalHours > 24 * channel.day_archive)
                                    {
                                        tvProgramm.IsArchive = false;
                                    }
                                    else
                                    {
                                        tvProgramm.IsArchive = true;
                                    }
                                }
                            }
                            else if (tvProgramm.Timestart < App.AppDateTime && tvProgramm.Timestop > App.AppDateTime)
                            {
                                tvProgramm.IsOnline = true;
                            }
                            else if (tvProgramm.IsOnline)
                            {
                                tvProgramm.IsOnline = false;
                            }
                        }
                    }
                }
            }
        }

        public void OpenEpg_Click(object sender, RoutedEventArgs e)
        {
            OpenEPG();
        }

        /// <summary>
        /// Shows the loading state, loads the channel's EPG on first open, and then binds the
        /// grouped programme view with the current programme selected and scrolled into view.
        /// </summary>
        private async void OpenEPG()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                this.epgEmpty.Visibility = Visibility.Hidden;
                this.epgLoading.Visibility = Visibility.Visible;
            });

            // The EPG is loaded only once per channel object; later opens reuse ChannelEpg.
            if (CurrentChannelV4.ChannelEpg == null)
            {
                await this.SetChannelEpg(CurrentChannelV4);
            }

            Application.Current.Dispatcher.Invoke(() =>
            {
                if (CurrentChannelV4.ChannelEpg != null)
                {
                    // Selection handling is detached while the source and the selection are set
                    // from code. Without this, selecting the current programme would start its
                    // playback.
                    this.tvProgrammListView.SelectionChanged -= TvProgrammListView_SelectionChanged;
                    CurrentChannelV4.ChannelEpg.CollectionViewSource = this.FilterTvProgramms();

                    this.tvProgrammListView.ItemsSource = CurrentChannelV4.ChannelEpg.CollectionViewSource.View;

                    this.tvProgrammListView.SelectedItem = null;
                    this.SelectTvProgramm();
                    this.tvProgrammListView.ScrollIntoView(this.tvProgrammListView.SelectedItem);

                    this.tvProgrammListView.SelectionChanged += this.TvProgrammListView_SelectionChanged;
                }
   
                this.epgLoading.Visibility = Visibility.Hidden;
            });

            // The panel fades in even when no EPG could be loaded.
            Utils.FadeIn(this.epg);

            App.moduleAppMetrcia.SendFuncPlayer("EPG", "открыть");
        }

        private void CloseEpg_Click(object sender, RoutedEventArgs e)
        {
            Utils.FadeOut(this.epg);
            
            HookMouseMove();
        }

        /// <summary>
        /// Flattens the per-day EPG entries into one programme sequence and groups the view by each
        /// programme's FilterData value.
        /// </summary>
        CollectionViewSource FilterTvProgramms()
        {
            IEnumerable<V4.TvProgramm> tvProgramms = CurrentChannelV4.ChannelEpg.epg
            .SelectMany(epg => epg.data);


            CollectionViewSource collection = new CollectionViewSource() { Source = tvProgramms };
            PropertyGroupDescription groupDescription = new PropertyGroupDescription("FilterData");
            collection.GroupDescriptions.Add(groupDescription);

            return collection;
        }


        async Task<double> GetChannelAspectRatio()
        {
            // The script result comes back as text and is parsed with the invariant culture, so
            // "1.7777" becomes 1.78 after rounding to two decimals. Any text that does not parse
            // gives 0.
            string display = await this.webView.CoreWebView2.ExecuteScriptAsync("getVideoAspectRatio()");

            double result = 0;
            try
            {
                result = double.Parse(display, System.Globalization.CultureInfo.InvariantCulture);
                result = Math.Round(result, 2);
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Leaves picture-in-picture mode: it restores the saved window bounds, re-enters full
        /// screen if that setting is on, resets the window limits and topmost flag, and shows the
        /// navigation and controls again.
        /// </summary>
        public async void ExitPictureInPicture_Click(object sender, RoutedEventArgs e)
        {
            Utils.RestoreWindowPositionAndResolution(this);

            if (Settings.Default.IsFullScreen)
            {
                Utils.EnterFullScreen(this);
            }

            this.PIPContainer.Visibility = Visibility.Hidden;
            await GetChannelAspectRatio();
            Settings.Default.WindowMinHeight = 600;
            Settings.Default.WindowMinWidth = 900;
            Settings.Default.TopMost = false;
            Utils.FadeIn(TitleBar);

            this.BackgroundButton_MouseMove(null, null);
            ShowNavigationViewAndControls();
        }

        /// <summary>
        /// Plays the selected EPG programme: archived programmes come from the channel's archive
        /// URL, and online ones from the live URL. The Mediascope stop and start events bracket the
        /// programme switch.
        /// </summary>
        public async void TvProgrammListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.dontHandleChannel)
            {
                return;
            }
            if (tvProgrammListView.SelectedIndex > -1)
            {
                SetPlayerProgressRingVisibility(Visibility.Visible);
                // A locked channel falls back to channel handling, which shows the lock prompt
                // instead of playing the programme.
                if (CurrentChannelV4.IsLock == true)
                {
                    HandleChannelsListViewSelection(CurrentChannelV4);
                    return;
                }
                moduleMediascope.SendStopData(false);
                var tvProgramm = (V4.TvProgramm)this.tvProgrammListView.SelectedItem;
                // A deep copy keeps the previous channel and programme for the watch and redirect
                // metrics, because CurrentChannelV4 is changed in place just below.
                var oldChannel = CurrentChannelV4.CreateDeepCopy();
                oldChannel.TvProgramm = CurrentChannelV4.TvProgramm;
                CurrentChannelV4.TvProgrammProgress = 0;
                CurrentChannelV4.TvProgramm = tvProgramm;

                moduleMediascope.mediascopeParams.paramsStore.FTS = 0;
                moduleMediascope.SendStartData(false);

                Properties.Settings.Default.LastSelectedChannelOurId = this.CurrentChannelV4.our_id.Value;

                if (tvProgramm.IsArchive)
                {
                    string m3u8Content = null;

                    String uri = null;

                    try
                    {
                        // The archive playlist URL is built from the archive base, the programme's
                        // start value and the duration, as "index-{start}-{duration}.m3u8".
                        uri = $"{CurrentChannelV4.url_archive}index-{tvProgramm.timestart.ToString()}-{CurrentChannelV4.TvProgrammDuration.ToString()}.m3u8";
                        var response = await this.httpClient.GetAsync(new Uri(uri));
                        // A second request is made to the URI that the first response ended at,
                        // and only this second response is checked for success.
                        response = await this.httpClient.GetAsync(response.RequestMessage.RequestUri);
                        response.EnsureSuccessStatusCode();
                        m3u8Content = await response.Content.ReadAsStringAsync();
                    }
                    catch (Exception exception)
                    {
                        SetPlayerProgressRingVisibility(Visibility.Collapsed);
                        // Дефолтная обработка при не открытие архивного тв-программ 
                        Grid exceptionGrid = Utils.ShowExceptionGrid_Test("Ошибка при загрузке архива телеканала " + this.CurrentChannelV4.name_ru, exception, () =>
                        {
                            // The retry action turns off selection handling, clears the programme
                            // selection and reselects the channel in the view model, then removes
                            // the exception grid and turns handling back on.
                            this.dontHandleChannel = true;
                            this.tvProgrammListView.SelectedItem = null;
                            (this.DataContext as NavigationViewWindowViewModel).SelectedItem = this.CurrentChannelV4;

                            this.mainGrid.Children.Remove(Utils.FindVisualChild<ExceptionGrid>(this));
                            this.dontHandleChannel = false;
                        }).Result;
                        this.ExceptionGridController_MouseMoveEvents(exceptionGrid);
                        // An exception grid already on screen is removed before the new one is
                        // inserted at position 7 of mainGrid.
                        ExceptionGrid prevException = Utils.FindVisualChild<ExceptionGrid>(this);
                        if (prevException != null)
                        {
                            mainGrid.Children.Remove(prevException);
                        }
                        mainGrid.Children.Insert(7, exceptionGrid);
                        Utils.FadeIn(exceptionGrid, 200);
                        return;
                    }
                    if (ParseAndPlayM3U8ToQualityList(m3u8Content, uri))
                    {
                        App.moduleAppMetrcia.SendStartWatch(oldChannel);
                    }
                }
                else if (tvProgramm.IsOnline)
                {
                    // For live programmes, the previous channel is also recorded in the metrics
                    // module before the request is made.
                    App.moduleAppMetrcia.PreviousChannel = oldChannel;
                    string m3u8Content = null;
                    String uri = null;
                    try {
                        CurrentChannelV4.UpdateCurrentTvProgramm();
                        uri = CurrentChannelV4.url;
                        var response = await this.httpClient.GetAsync(uri);
                        response.EnsureSuccessStatusCode();
                        m3u8Content = await response.Content.ReadAsStringAsync();
                    } catch (Exception ex){ await this.Dispatcher.Invoke(async () => {
                        dontHandleChannel = true;
                        tvProgrammListView.SelectedItem = null;
                        (DataContext as NavigationViewWindowViewModel).SelectedItem = CurrentChannelV4;
                        dontHandleChannel = false;
                    }); return; }

                    if (ParseAndPlayM3U8ToQualityList(m3u8Content, uri))
                    {
                        App.moduleAppMetrcia.SendStartWatch(oldChannel);

                        // The ad-slot metric reports "недоступен" with a timeout reason when
                        // moduleAd cannot play ads, and "доступен" otherwise.
                        if (!moduleAd.CanPlayAds) {
                            App.moduleAppMetrcia.SendSlot(moduleAd, "недоступен", "онлайн", "причина", "таймаут");
                            App.moduleAppMetrcia.SendSlotShowAdStatus("показ рекламы", "нет");
                        } else {
                            App.moduleAppMetrcia.SendSlot(moduleAd, "доступен", "онлайн", "реклама", "есть");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the video's currentTime to 0 when the current programme is online or when no
        /// programme is set. For an archived programme, nothing is done.
        /// </summary>
        public async System.Threading.Tasks.Task BackToLiveFromPause()
        {
            if (CurrentChannelV4.TvProgramm != null)
            {
                if (CurrentChannelV4.TvProgramm.IsOnline)
                {
                    await this.webView.ExecuteScriptAsync("video.currentTime = 0");
                }
            }
            else
            {
                await this.webView.ExecuteScriptAsync("video.currentTime = 0");
            }
        }

        public void PlayerSeekTo(double time)
        {
            CurrentChannelV4.TvProgramm.TvProgrammProgress = time;
            // The time is formatted with the invariant culture so the script gets a dot as the
            // decimal separator: 12.5 becomes "setCurrentTime(12.5)", not "12,5".
            this.webView.CoreWebView2.ExecuteScriptAsync($"setCurrentTime({time.ToString(CultureInfo.InvariantCulture)})");
        }

        private void BackgroundButton_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The double-click timer is stopped first, so a click still pending from the same
            // double click does not run as well.
            if (mouseDoubleClickTimer != null)
            {
                mouseDoubleClickTimer.Stop();
            }

            // Toggles full screen using the saved IsFullScreen setting as the current state, then
            // marks the event handled so it goes no further.
            if (Settings.Default.IsFullScreen)
            {
                RestoreWindow();
            }
            else
            {
                MaximizeWindow();
            }

            e.Handled = true;
        }

        private void BackgroundButton_Click(object sender, RoutedEventArgs e)
        {
        }


        public void HookMouseMove()
        {
        }

        private void BackgroundButton_MouseMove(object sender, MouseEventArgs e)
        {
        }
    }
}
