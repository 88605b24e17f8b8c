/*
 * Routes the string messages that the video page in WebView2 posts to the window and wires up the
 * window when it is created. The constructor sets the view model and the ad and measurement
 * modules, prepares HTTP headers and subscribes the WebView events before InitializeComponent. It
 * then defers playback of the starting channel until CurrentChannelV4 is set. The message handler
 * matches each message against fixed tokens and hands it to player, subtitle, ad, payment or
 * reconnect logic. The ad error handlers clear moduleAd.adActive, then either finish the ad cycle
 * or try another block from the same slot. The current channel lives in a shared application
 * resource, not in the window.
 */
using TelvoZo.Components;
using TelvoZo.Controls;
using TelvoZo.Properties;
using TelvoZo.V4;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using ModernWpf;
using ModernWpf.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Linq;
using Windows.Services.Store;

namespace TelvoZo
{
    /// <summary>
    /// Логика взаимодействия для NavigationViewWindow.xaml
    /// </summary>
    public partial class NavigationViewWindow : Window
    {
        private MainWindow parentWindow;
        public WebView2 webView;
        public HttpClient httpClient;
        /// <summary>
        /// The channel is kept in the ChannelContainer application resource, so every reader of
        /// that resource sees the same channel. The cast throws if the resource is missing or has
        /// another type.
        /// </summary>
        public V4.Channel CurrentChannelV4
        {
            get { return ((ChannelContainer)Application.Current.Resources["ChannelContainer"]).Channel; }
            set { ((ChannelContainer)Application.Current.Resources["ChannelContainer"]).Channel = value; }
        }
        /// <summary>
        /// GetCurrentBitrate reads this list and calls First on it, so it must hold at least one
        /// entry by the time a reconnect or quality change asks for a bitrate.
        /// </summary>
        public ObservableCollection<Bitrate> Bitrates;
        public DispatcherTimer tvProgrammProgressTimer;
        public DispatcherTimer mouseMoveTimer;
        public DispatcherTimer showVolumeTextTimer;
        public DispatcherTimer showTenSecTextTimer;
        public DispatcherTimer showPlayPauseTextTimer;
        private DispatcherTimer mouseDoubleClickTimer;
        private LoggerWebViewConsole loggerWebViewConsole = new LoggerWebViewConsole();

        public ModuleMediascope moduleMediascope;
        public ModuleAd moduleAd;
        private ModuleAppMetrica moduleAppMetrica;

        private V4.Channel EpgChannelsListLastSelectedChannel;

        /// <summary>
        /// Checked on each "video-playing" message; FirstPlay runs while this is false.
        /// </summary>
        private bool firstPlay;
        /// <summary>
        /// Counts handled "webview-set-visible" messages. The first two are handled even when the
        /// view is already visible.
        /// </summary>
        private int counter_webview_setvisible = 0;
        private DispatcherTimer dispatcherTimer_ForNetworkError;
        /// <summary>
        /// Set to true when an ad loads and back to false by the ad error paths.
        /// </summary>
        public bool dontHandleChannel = false;
        public bool adplayed = false;
        private string paymentToken;
        private int yooMoneyPackid;
        private string yooMoneyPackName;
        private string yooMoneyBuySource;
        private string yooMoneyErrorBilling;

        private string settings_prevregion;
        private bool checkedShowRateRequest = false;

        /// <summary>
        /// The message is one string compared against fixed tokens, so at most one branch does real
        /// work for it. Because the handler is async void, an exception thrown after an await is
        /// raised on the UI dispatcher, not to any caller.
        /// </summary>
        private async void WEBVIEW__VideoWebView_WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs e)
        {
            var resp = e.TryGetWebMessageAsString();
            if (resp.Equals("HLS MANIFEST PARSED"))
            {
                // The player view model is found by its "MainPlayer" navigation entry, so this
                // works even when another page is current.
                var mainPlayerViewModel = (DataContext as NavigationViewWindowViewModel).NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault().RouteViewModel as MainPlayerViewModel;
                var playerviewmodel = mainPlayerViewModel.CurrentVM;
                // Проверка наличия субтитров у канала
                if (int.Parse(await webView.CoreWebView2.ExecuteScriptAsync("hls.subtitleTracks.length")) > 0)
                {
                    // ExecuteScriptAsync returns the result as JSON text; a track count such as 2
                    // comes back as "2" and is parsed, so any count above zero enables subtitles.
                    playerviewmodel.SubtitleEnabled = true;
                }
                else
                {
                    playerviewmodel.SubtitleEnabled = false;
                }

                // Устанавливает значение субтитров из настроек при старте плеера
                if (Settings.Default.SubTitleStatus)
                {
                    // The subtitle state comes from the saved setting. The script call is not
                    // awaited, so the view model flag is set without waiting for the page.
                    webView.CoreWebView2.ExecuteScriptAsync("SubtitlesOn()");
                    playerviewmodel.SubtitlesStatus = true;
                }
                else
                {
                    webView.CoreWebView2.ExecuteScriptAsync("SubtitlesOff()");
                    playerviewmodel.SubtitlesStatus = false;
                }

                // The page returns its level list as JSON, or the text "null" when there is no
                // value to serialize.
                string res = await webView.CoreWebView2.ExecuteScriptAsync("hls.levels");
                if (res != "null")
                {
                    List<HlsLevel> levels = JsonConvert.DeserializeObject<List<HlsLevel>>(res);

                    // With no levels there is nothing to select, so the page's own level choice
                    // stays.
                    if (levels.Count == 0)
                    {
                        return;
                    }

                    foreach (HlsLevel elem in levels)
                    {
                        // Heights are compared as text with the saved Quality. For example, a
                        // level of height 720 at index 2 matches Quality "720" and sends
                        // "hls.currentLevel=2;". Only the first match is applied; with no match
                        // the page keeps its own level.
                        if (elem.height.ToString() == Settings.Default.Quality)
                        {
                            int current = levels.IndexOf(elem);
                            await webView.CoreWebView2.ExecuteScriptAsync(String.Format("hls.currentLevel={0};", current));
                            return;
                        }
                    }
                }

            }

            // The page's online and offline reports feed App.IsInternetAvalible, which the
            // reconnect branch checks together with Utils.IsInternetAvailable.
            if (resp.Equals("WebViewInternetOnline"))
            {
                App.IsInternetAvalible = true;
            }
            if (resp.Equals("WebViewInternetOffline"))
            {
                App.IsInternetAvalible = false;
            }
            if (resp.Equals("EndShowAds"))
            {
                // After the ad ends, playback resumes only if the player is active.
                if (((App)Application.Current).IsPlayerActive())
                {
                    // продложит просмотр после просмотра рекламы
                    webView.ExecuteScriptAsync("video.play();");
                }
            }
            if (resp.Equals("HLS_ERROR"))
            {
                moduleMediascope.StopHeartBeatTimer(false);
            }
            if (resp.Equals("Hls.Events.FRAG_CHANGED"))
            {
                ParamsStore paramsStore = moduleMediascope.mediascopeParams.paramsStore;
                // The page function gets the channel's stimezone and returns the current
                // fragment's timestamp. Int32.Parse throws unless the result is integer text.
                var FTS = await webView.ExecuteScriptAsync($"getCurrentFragmentTimeStamp({CurrentChannelV4.stimezone})");
                paramsStore.FTS = Int32.Parse(FTS);
            }

            if (resp.Equals("webview-set-visible"))
            {
                // Makes the video view visible and hides the controls before ads, for the first
                // two messages and later only while the view is collapsed.
                if (webView.Visibility == Visibility.Collapsed || counter_webview_setvisible < 2)
                {
                    webView.Visibility = Visibility.Visible;
                    await HiderControlsBeforePlayAds();
                    counter_webview_setvisible++;
                }
            }
            if (resp.Equals("hls-need-reconnect"))
            {
                // If either connectivity check fails, the handler returns without reconnecting.
                // The exception page is shown only when Utils.IsInternetAvailable is false; if
                // only the page-reported flag is false, nothing is shown.
                if (!Utils.IsInternetAvailable || !App.IsInternetAvalible)
                {
                    if (Utils.IsInternetAvailable == false)
                    {
                        // Dispatcher.Invoke runs the block synchronously on the UI thread.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            App.notificationService.HideDialog();

                            var viewmodel = this.DataContext as NavigationViewWindowViewModel;

                            if (viewmodel != null)
                            {
                                if (navigationView.IsPaneOpen)
                                {
                                    // The navigation pane fades out and the content margin drops
                                    // to zero, so the exception page spans the full width.
                                    Utils.FadeOut(navigationView, 100);
                                    controlsEpgPacksContainer.Margin = new Thickness(0);
                                }
                                else
                                {
                                    Utils.FadeOut(navigationView, 100);
                                    controlsEpgPacksContainer.Margin = new Thickness(0);
                                }

                                // The title bar ends in Transparent mode for the exception page.
                                TitleBar.TitleBarMode = ETitleBarMode.PlayerFullScreen;
                                TitleBar.TitleBarMode = ETitleBarMode.Transparent;

                                // The exception page's texts and its "ETHERNET" retry action are
                                // set up before navigation to it below.
                                var exceptionModel = viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "ExceptionComponent").FirstOrDefault();
                                var exceptionViewModel = exceptionModel.RouteViewModel as ExceptionPageComponentViewModel;

                                exceptionViewModel.SetExceptionTitle("Отсутствует соединение с интернетом");
                                exceptionViewModel.SetExceptionDesc("Пожалуйста, проверьте подключение к интернету.");
                                exceptionViewModel.AddActionToUpdate("ETHERNET", async () =>
                                {
                                    // A retry while still offline waits 200 ms and re-runs this
                                    // handler with the same message. That rebuilds the exception
                                    // page, so no reconnect happens until the check passes.
                                    if (!Utils.IsInternetAvailable)
                                    {
                                        await Task.Delay(200);
                                        WEBVIEW__VideoWebView_WebMessageReceived(sender, e);
                                        return;
                                    }

                                    var playerModel = viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault();

                                    var playerViewModel = ((MainPlayerViewModel)playerModel.RouteViewModel).CurrentVM;

                                    // The pane, the 48-pixel left margin and the Player title bar
                                    // come back only outside fullscreen mode; fullscreen keeps
                                    // them hidden.
                                    if (!playerViewModel.IsFullScreenMode)
                                    {
                                        Utils.FadeIn(navigationView, 100);
                                        controlsEpgPacksContainer.Margin = new Thickness(48, 0, 0, 0);
                                        playerViewModel.NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Player;
                                    }

                                    // Navigates back to the player first, then reconnects the
                                    // stream at the bitrate from GetCurrentBitrate.
                                    viewmodel.NavigationService.NavigateTo(playerModel);
                                    HlsReconnect(GetCurrentBitrate());
                                });

                                viewmodel.NavigationService.NavigateTo(exceptionModel);
                            }
                        });
                    }
                    return;
                }

                // While online, the failure is shown as a stream error overlay on the player.
                // Nothing happens if the main player is not the current page.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    App.notificationService.HideDialog();

                    var viewmodel = this.DataContext as NavigationViewWindowViewModel;

                    if (viewmodel != null)
                    {
                        var mainPlayerViewModel = viewmodel.CurrentVM as MainPlayerViewModel;
                        if (mainPlayerViewModel != null)
                        {
                            var playerViewModel = mainPlayerViewModel.CurrentVM;
                            if (playerViewModel != null)
                            {
                                // The mode is captured before fullscreen switches it to
                                // ErrorStream, so the update action can restore it.
                                var previousTitleBarMode = TitleBar.TitleBarMode;
                                if (playerViewModel.IsFullScreenMode)
                                {
                                    TitleBar.TitleBarMode = ETitleBarMode.ErrorStream;
                                }
                                playerViewModel.SetErrorText("Трансляция временно не работает, приносим свои извинения.");
                                playerViewModel.SetBtnText("Обновить");
                                // The "update" button hides the overlay, reconnects at the current
                                // bitrate and restores the saved title bar mode.
                                playerViewModel.StreamErrorUpdateAction = () =>
                                {
                                    playerViewModel.ErrorStreamContainerVisibility = Visibility.Collapsed;
                                    HlsReconnect(GetCurrentBitrate());
                                    TitleBar.TitleBarMode = previousTitleBarMode;
                                };
                                playerViewModel.ErrorStreamContainerVisibility = Visibility.Visible;
                            }
                        }
                    }
                });
            }
            if (resp.Equals("video-playing"))
            {
                // A locked channel only hides the loading ring; first-play handling and
                // aspect-ratio detection are skipped.
                if (CurrentChannelV4.IsLock == true)
                {
                    SetPlayerProgressRingVisibility(Visibility.Collapsed);
                    return;
                }
                if (!firstPlay)
                {
                    FirstPlay();
                }
                SetAudioMixerNameAndIcon();
                SetPlayerProgressRingVisibility(Visibility.Collapsed);
                SetPlayerPlayPauseStatus(false);
                // Aspect ratio is read only while the picture-in-picture container is not visible.
                if (PIPContainer.Visibility != Visibility.Visible)
                {
                    await GetChannelAspectRatio();
                }
                // When playback starts and the connection is back, this removes the no-internet
                // overlay.
                NEW_VideoWating_InternetConnect();
            }
            else if (resp.Equals("video-paused"))
            {
                SetPlayerPlayPauseStatus(true);
            }
            else if (resp.Equals("video-waiting"))
            {
                SetPlayerProgressRingVisibility(Visibility.Visible);
            }
            else if (resp.StartsWith("video-error"))
            {
                // The error code is the text after "video-error ", for example "video-error 404"
                // gives "404". The message must have text after that prefix, since element 1 is
                // read.
                var responseParts = resp.Split(new string[] { "video-error " }, StringSplitOptions.None);
                App.ChannelError = responseParts[1];
            }

            // Yandex SDK AdUnit Response Callback
            #region
            if (resp.StartsWith("YANDEX_errorload "))
            {
                // Ad load errors carry details after the prefix; the whole message is passed on
                // for metrics.
                await YandexSDK_ErrorLoad(resp);
            }
            //только загрузились
            if (resp.Equals("YANDEX_loadAd"))
            {
                YandexSDK_LoadAd();
            }
            //Только начали показывать
            if (resp.Equals("YANDEX_ad.started"))
            {
                // When the ad starts, the page pauses the stream video and hides the #tv element
                // before the ad start handling runs.
                webView.CoreWebView2.ExecuteScriptAsync("video.pause()");
                webView.CoreWebView2.ExecuteScriptAsync("$('#tv').css('visibility', 'hidden');");
                YandexSDK_AdStarted();
            }
            //видно 25 процентов
            if (resp.Equals("YANDEX_ad.first.quartile"))
            {
                // Viewing progress events are sent with the active ad block as context.
                App.moduleAppMetrcia.SendInspectionPercent("досмотр 25%", moduleAd.adActive);
            }
            //видно 50 процентов
            if (resp.Equals("YANDEX_ad.midpoint"))
            {
                App.moduleAppMetrcia.SendInspectionPercent("досмотр 50%", moduleAd.adActive);
            }
            //видно 75 процентов
            if (resp.Equals("YANDEX_ad.third.quartile"))
            {
                App.moduleAppMetrcia.SendInspectionPercent("досмотр 75%", moduleAd.adActive);
            }
            //Загруза завершилась с ошибкой
            if (resp.StartsWith("YANDEX_ad.error"))
            {
                await YandexSDK_AdError(resp);
            }
            if (resp.StartsWith("YANDEX_FromTryPlay_ad.error "))
            {
                await YandexSDK_FromTryPlayAdError(resp);
            }
            //Реклама остановлена — реклама готова к немедленному удалению.
            if (resp.Equals("YANDEX_ad.stopped"))
            {
                // A stopped ad ends the ad cycle through AdComplete.
                AdComplete();
            }
            //видно 100 процентов
            if (resp.Equals("YANDEX_AdPodComplete"))
            {
                App.moduleAppMetrcia.SendInspectionPercent("досмотр 100%", moduleAd.adActive);
            }
            //Рекламный ролик был пропущен пользователем — произошло срабатывание события пропуска рекламы, но еще не закончилась рекламная кампания. Обычно за этим событием следует событие завершения цикла рекламы (contentVideoAdBreakEnd). Однако, если показ рекламы еще не начался, это событие может не сработать.
            if (resp.Equals("YANDEX_ad.skipped"))
            {
                App.moduleAppMetrcia.SendInspectionPercent("пропущен", moduleAd.adActive);
            }
            #endregion


            if (resp.Equals("payment-close"))
            {
                // Closing the payment widget hides the modal and runs the same cancel path as a
                // payment error.
                await webView.ExecuteScriptAsync("$('.modal-window').css('visibility', 'hidden')");
                BuySubscribeCancel_Click();
            }

            if (resp.StartsWith("payment.error "))
            {
                // The text after "payment.error " is kept in yooMoneyErrorBilling before
                // cancelling; the message must carry text after that prefix.
                yooMoneyErrorBilling = resp.Split(new string[] { "payment.error " }, StringSplitOptions.None)[1];
                webView.ExecuteScriptAsync("$('.modal-window').css('visibility', 'hidden')");
                BuySubscribeCancel_Click();
            }

            if (resp.Equals("index-html-loaded"))
            {
                // After the page loads, the controls element's classes are cleared and fullscreen
                // controls are shown or hidden to match the saved IsFullScreen setting.
                webView.CoreWebView2.ExecuteScriptAsync($"document.getElementById('controls').className = '';");

                if (Settings.Default.IsFullScreen)
                {
                    webView.CoreWebView2.ExecuteScriptAsync($"showFullScreenControls()");
                }
                else
                {
                    webView.CoreWebView2.ExecuteScriptAsync($"hideFullScreenControls()");
                }
            }

            if (resp.Equals("Test_Ad_duration"))
            {
                // Re-runs channel selection for the current channel.
                HandleChannelsListViewSelection(CurrentChannelV4);
            }

            if (resp.Equals("12.12.2022 PAYMENT SUCCESS"))
            {
                await webView.ExecuteScriptAsync($"$('.modal-window').css('visibility', 'hidden')");

                // A successful payment reloads packs and the cached playlist behind a loader, then
                // refreshes the playlist, packs page and metrics.
                App.notificationService.ShowDialogLoader();

                await ((App)Application.Current).GetPacks();
                await ((App)Application.Current).RequestForCachedPlaylist();

                var datacontext = this.DataContext;
                var viewmodel = datacontext as NavigationViewWindowViewModel;
                var playerModel = viewmodel.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault();
                var playerViewModel = playerModel.RouteViewModel as MainPlayerViewModel;
                var tvChannelsViewModel = playerViewModel.PlaylistVM;

                // Polls every 200 ms until App.CachedPlayList is set, so UpdatePlaylist works on a
                // loaded playlist.
                while (App.CachedPlayList == null)
                {
                    await Task.Delay(200);
                }

                tvChannelsViewModel.UpdatePlaylist();
                // Re-selects the channel so the newly bought access takes effect on the current
                // stream.
                tvChannelsViewModel.ReChangeChannel();

                // Subscriptions and the current pack are refreshed only when the packs component
                // is the current page.
                var packsViewModel = viewmodel.CurrentVM as PacksComponentViewModel;
                if (packsViewModel != null)
                {
                    var packsPageVM = packsViewModel.NavigationService.NavigationModels.Where(model => model.Title == "PacksPage").FirstOrDefault();
                    var packsVM = packsPageVM.RouteViewModel as PacksViewModel;

                    packsVM.UpdateSubscriptions();
                    packsVM.UpdateCurrentPack(App.moduleAppMetrcia.GetCurrentPack());
                }

                App.notificationService.SetNotifyText("Успешно");
                App.notificationService.ShowDialogContent();

                // The success note stays for 2 seconds; then the page's close icon is clicked to
                // dismiss the widget.
                await Task.Delay(2000);
                App.notificationService.HideDialog();

                App.moduleAppMetrcia.SendBuyingSubscribe(true);

                await webView.CoreWebView2.ExecuteScriptAsync($"document.getElementsByClassName('icon-close')[0].click()");
            }
            if (resp.Equals("12.12.2022 PAYMENT FAIL"))
            {
                // A failed payment shows the error note for 2 seconds, sends a failed purchase
                // metric and closes the widget.
                App.notificationService.SetNotifyText("Ошибка оплаты , попробуйте позже");
                App.notificationService.ShowDialogContent();

                await Task.Delay(2000);
                App.notificationService.HideDialog();

                App.moduleAppMetrcia.SendBuyingSubscribe(false);

                await webView.CoreWebView2.ExecuteScriptAsync($"document.getElementsByClassName('icon-close')[0].click()");
            }
            if (resp.Equals("PAYMENT WIDGET LOADED"))
            {
                try
                {
                    // Outside fullscreen the window is resized to 700 pixels high for the payment
                    // widget.
                    if (!Settings.Default.IsFullScreen)
                    {
                        System.Windows.Forms.Screen screen = Utils.CurrentScreen();

                        int newHeight = 700;
                        int tmpWidth = (int)Settings.Default.WindowWidth;
                        // Example: a saved top of 300 gives 1000; on a 900-pixel-high working area
                        // at Y 0 it is cut to 900, so the new top is 900 - 700 = 200 and the
                        // bottom stays inside the screen. A saved top of 100 gives 800 and keeps
                        // the top at 100.
                        int tmpHeight = (int)Settings.Default.WindowPositionTop + newHeight;

                        if (tmpHeight > screen.WorkingArea.Height)
                        {
                            tmpHeight = screen.WorkingArea.Height;
                        }

                        int tmpTop = screen.WorkingArea.Y + tmpHeight - newHeight;
                        // The left position is parsed from the setting's text form; a parse
                        // failure or any other exception in this block is swallowed.
                        int tmpLeft = Int32.Parse(Settings.Default.WindowPositionLeft.ToString());

                        Utils.SetWindowPos(new WindowInteropHelper(this).Handle, IntPtr.Zero, tmpLeft, tmpTop, tmpWidth, newHeight, Utils.SetWindowPosFlags.DoNotCopyBits);
                        // The saved height is set to the same 700 as the window.
                        Settings.Default.WindowHeight = 700;
                    }
                }
                catch (Exception)
                {

                };
            }
        }
        /// <summary>
        /// Issues the script without awaiting it, so the returned task completes without waiting
        /// for the script to finish, and its result is dropped.
        /// </summary>
        public async Task WEBVIEW__ExecuteScriptAsync(string script)
        {
            webView.ExecuteScriptAsync(script);
        }
        /// <summary>
        /// Dereferences CoreWebView2, so the WebView2 must already be initialized when the
        /// constructor calls this.
        /// </summary>
        private void WEBVIEW__SubscribeEvents(WebView2 webView)
        {
            webView.WebMessageReceived += WEBVIEW__VideoWebView_WebMessageReceived;
            webView.CoreWebView2.NewWindowRequested += WEBVIEW__CoreWebView2_NewWindowRequested;
        }
        /// <summary>
        /// Unlike WEBVIEW__ExecuteScriptAsync, this awaits the script's completion.
        /// </summary>
        private async Task WEBVIEW_CoreWebView2_ExecuteScriptAsync(string script)
        {
            await webView.CoreWebView2.ExecuteScriptAsync(script);
        }
        private void WEBVIEW__CoreWebView2_NewWindowRequested(object sender, CoreWebView2NewWindowRequestedEventArgs e)
        {
            Uri requestedUri;
            // Requests that are not absolute http or https URLs are dropped, because Handled stops
            // WebView2 from opening its own window.
            if (!Uri.TryCreate(e.Uri, UriKind.Absolute, out requestedUri) ||
                (requestedUri.Scheme != Uri.UriSchemeHttp && requestedUri.Scheme != Uri.UriSchemeHttps))
            {
                e.Handled = true;
                return;
            }

            // Accepted URLs open in the default browser through the shell. Only URLs without this
            // prefix are counted as a site click in metrics.
            if (e.Uri.StartsWith("https://yoomoney.ru/"))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri) { UseShellExecute = true });
            }
            else
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri) { UseShellExecute = true });

                App.moduleAppMetrcia.SendInspectionPercent("клик сайт", moduleAd.adActive);
            }
            // Marks the request handled, so WebView2 never opens a popup window itself.
            e.Handled = true;
        }

        /// <summary>
        /// On ad start, sends start data, shows the video view and starts a 200 ms timer that
        /// leaves picture-in-picture while the ad plays, then sends ad metrics and hides the
        /// loading ring.
        /// </summary>
        private void YandexSDK_AdStarted()
        {
            moduleMediascope.SendStartData(true);
            webView.Visibility = Visibility.Visible;

            DispatcherTimer adPipExitTimer = new DispatcherTimer();
            if (adPipExitTimer != null)
            {
                adPipExitTimer.Stop();
                adPipExitTimer.Interval = TimeSpan.FromMilliseconds(200);
                adPipExitTimer.Start();
                // The first Tick comes one interval after Start, so the handler is attached before
                // it fires. Each tick exits picture-in-picture whenever the TopMost setting is on.
                adPipExitTimer.Tick += (sender, e) =>
                {
                    // Runs only while the ad is shown; each started ad has a timer of its own.
                    if (moduleAd.adActive == null)
                    {
                        adPipExitTimer.Stop();
                        return;
                    }
                    if (Settings.Default.TopMost)
                    {
                        ExitPictureInPicture_Click(null, null);
                    }

                };
            }

            if (moduleAd.adActive != null)
            {
                App.moduleAppMetrcia.SendShowAdEvent("получен", moduleAd.adActive);
            }
            App.moduleAppMetrcia.SendSlotShowAdStatus("показ рекламы", "да");
            App.moduleAppMetrcia.SendAdShown(moduleAd);
            SetPlayerProgressRingVisibility(Visibility.Collapsed);
        }

        private void YandexSDK_LoadAd()
        {
            // Blocks channel handling while an ad is loaded; the ad error paths clear this flag.
            dontHandleChannel = true;

            webView.Visibility = Visibility.Visible;

            if (moduleAd.adActive != null)
            {
                App.moduleAppMetrcia.SendShowAdEvent("запрошен", moduleAd.adActive);
            }
        }

        /// <summary>
        /// A failed try-play records the failed block in adError and clears adActive. If the
        /// module's AdComplete flag is set, the ad cycle ends; otherwise the slot is fetched again
        /// and another block is tried.
        /// </summary>
        private async Task YandexSDK_FromTryPlayAdError(string msg)
        {
            if (moduleAd.adActive != null)
            {
                moduleAd.showAdsTimer.Stop();
                App.moduleAppMetrcia.YandexSDK_TryPlayAdError(moduleAd.adActive, msg);
                await WEBVIEW_CoreWebView2_ExecuteScriptAsync("console.log('Показ рекламы ошибка показа')");
            }

            moduleAd.adError = moduleAd.adActive;
            moduleAd.adActive = null;

            if (moduleAd.AdComplete == true)
            {
                dontHandleChannel = false;
                AdComplete();
            }
            else
            {
                // Попробуем получить другой Баннер из этого же слота
                moduleAd.GetAdsTimer_Tick(null, null);
                // GetBlockForShow gets true when the current channel does not allow non-targeted
                // ads, and false otherwise.
                if (!moduleAd.CurrentChannelAllowNotTargetAds())
                {
                    moduleAd.GetBlockForShow(true);
                }
                else
                {
                    moduleAd.GetBlockForShow(false);
                }
                // If a new block was picked it plays; if not, AdComplete moves on to the next
                // slot.
                if (moduleAd.adActive != null)
                {
                    // Начать показ
                    PlayAds_YandexSDK();
                }
                else
                {
                    // Запустить переключение на следующий Слот, запрет повтора этого слота в рамках текущего просмотра этого канала
                    AdComplete();
                }
            }
        }

        /// <summary>
        /// Unlike the load and try-play errors, a display error never retries: it clears the active
        /// block, re-enables channel handling and sets CanPlayAds to false.
        /// </summary>
        private async Task YandexSDK_AdError(string msg)
        {
            if (moduleAd.adActive != null)
            {
                moduleAd.showAdsTimer.Stop();
                App.moduleAppMetrcia.YandexSDK_AdError(moduleAd.adActive, msg);
                await WEBVIEW_CoreWebView2_ExecuteScriptAsync("console.log('Показ рекламы ошибка показа')");
            }

            dontHandleChannel = false;
            moduleAd.adError = moduleAd.adActive;
            moduleAd.adActive = null;
            moduleAd.CanPlayAds = false;
        }

        /// <summary>
        /// Follows the same retry steps as the try-play error but leaves dontHandleChannel as it is
        /// when the ad cycle is already complete.
        /// </summary>
        private async Task YandexSDK_ErrorLoad(string msg)
        {
            if (moduleAd.adActive != null)
            {
                App.moduleAppMetrcia.YandexSDK_ErrorLoad(moduleAd.adActive, msg);
                await WEBVIEW_CoreWebView2_ExecuteScriptAsync("console.log('Показ рекламы ошибка загрузки')");
            }

            moduleAd.adError = moduleAd.adActive;
            moduleAd.adActive = null;

            if (moduleAd.AdComplete == true)
            {
                AdComplete();
            }
            else
            {
                // Попробуем получить другой Баннер из этого же слота
                moduleAd.GetAdsTimer_Tick(null, null);
                if (!moduleAd.CurrentChannelAllowNotTargetAds())
                {
                    moduleAd.GetBlockForShow(true);
                }
                else
                {
                    moduleAd.GetBlockForShow(false);
                }
                if (moduleAd.adActive != null)
                {
                    // Начать показ
                    PlayAds_YandexSDK();
                }
                else
                {
                    // Запустить переключение на следующий Слот, запрет повтора этого слота в рамках текущего просмотра этого канала
                    AdComplete();
                }
            }
        }

        /// <summary>
        /// Steps before InitializeComponent only touch the passed objects, the view model and
        /// static App state, not XAML elements.
        /// </summary>
        public NavigationViewWindow(MainWindow parentWindow, WebView2 webView, HttpClient httpClient)
        {
            App.ActiveWindow = this;
            DataContext = new NavigationViewWindowViewModel();
            moduleMediascope = App.moduleMediascope;
            // VideoStretch is reset to false each time this window is created.
            Settings.Default.VideoStretch = false;

            // The ad module is built on the same WebView2 and published through App.moduleAd for
            // other code.
            moduleAd = new ModuleAd(webView);
            App.moduleAd = moduleAd;

            this.parentWindow = parentWindow;
            this.Owner = parentWindow;
            this.webView = webView;
            // The console logger's webView is static, so it is shared by every
            // LoggerWebViewConsole.
            LoggerWebViewConsole.webView = webView;
            this.httpClient = httpClient;

            InitHttpClient();
            WEBVIEW__SubscribeEvents(webView);

            InitializeComponent();
            Title = parentWindow.Title;

            // Playback of the starting channel is deferred: the dispatcher callback polls every
            // 100 ms until CurrentChannelV4 is set, then sends metrics, selects the channel and
            // starts the program progress timer.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(async () =>
            {
                while (CurrentChannelV4 == null)
                {
                    await Task.Delay(100);
                }

                if (Settings.Default.VideoStretch)
                {
                    WEBVIEW__ExecuteScriptAsync("setVideoStretchFill()");
                }

                App.moduleAppMetrcia.ChannelSourceController("последний канал");
                App.moduleAppMetrcia.SendProfile();

                HandleChannelsListViewSelection(CurrentChannelV4);

                StartTvProgrammProgressTimer();
            }));

            LoadConfig();

            tvProgrammListView.MouseMove += TvProgrammListView_MouseMove_ReleaseMouseCapture;

            // This window mirrors the parent's state changes. Setting the parent to Normal raises
            // StateChanged if its state was different, so this window follows.
            parentWindow.StateChanged += (sender, e) => WindowState = parentWindow.WindowState;
            parentWindow.WindowState = System.Windows.WindowState.Normal;

            SetThemeControls();
        }

        private void InitHttpClient()
        {
            // The access key header is removed, the agent header is added without validation, and
            // the token header is added only when the saved token is not blank.
            httpClient.DefaultRequestHeaders.Remove("X-Access-Key");

            httpClient.DefaultRequestHeaders.TryAddWithoutValidation("X-LHD-Agent", Utils.GetXLHDAgent());

            if (!string.IsNullOrWhiteSpace(Settings.Default.Xtoken))
            {
                httpClient.DefaultRequestHeaders.Add("X-token", Settings.Default.Xtoken);
            }
        }

        public void SetThemeControls()
        {
            // Forces the dark theme on these elements whatever the application theme is.
            ThemeManager.SetRequestedTheme(navigationView, ModernWpf.ElementTheme.Dark);
            ThemeManager.SetRequestedTheme(controlsEpgPacksContainer, ModernWpf.ElementTheme.Dark);
            ThemeManager.SetRequestedTheme(tvProgrammListView, ModernWpf.ElementTheme.Dark);
        }

        /// <summary>
        /// Shows the dialog owned by this window. Primary re-runs the connection check, Secondary
        /// shuts the application down, and any other result hides the dialog and checks again.
        /// </summary>
        private async void VideoWating_Result(ContentDialog contentDialog)
        {
            contentDialog.Hide();
            contentDialog.Owner = this;
            var result = await contentDialog.ShowAsync();
            if (result == ContentDialogResult.Primary)
            {
                VideoWating_InternetConnect();
            }
            else if (result == ContentDialogResult.Secondary)
            {
                Application.Current.Shutdown();
            }
            else
            {
                contentDialog.Hide();
                VideoWating_InternetConnect();
            }
        }
        private void VideoWating_InternetConnect()
        {
            // Offline with no open dialog, an internet-unavailable dialog is created and shown.
            // Once online, any dialog returned by GetOppenedContentDialog is hidden.
            if (!Utils.IsInternetAvailable)
            {
                if (GetOppenedContentDialog() == null)
                {
                    var resultErrorDialog = Utils.CreateInternetUnavailableContentDialog();
                    VideoWating_Result(resultErrorDialog);
                    return;
                }
            }
            else
            {
                if (GetOppenedContentDialog() != null)
                {
                    var dialog = GetOppenedContentDialog();
                    dialog.Hide();
                }
            }
        }
        /// <summary>
        /// Keeps ticking while offline. At the first tick with a connection, the current bitrate is
        /// applied through QualitySelectionChanged and the timer stops.
        /// </summary>
        private void DispatcherTimer_ForNetworkError_Tick(object sender, EventArgs e)
        {
            if (Utils.IsInternetAvailable)
            {
                QualitySelectionChanged(GetCurrentBitrate());
                dispatcherTimer_ForNetworkError.Stop();
            }
        }

        private void StatusPaymentAction(string status)
        {
            // The overlay's close action removes whichever ExceptionGrid is found when it runs.
            Grid myNewGrid = Utils.NEW_ShowStatusPaymentGrid(() =>
            {
                var exceptionGrid = Utils.FindVisualChild<ExceptionGrid>(this);
                mainGrid.Children.Remove(exceptionGrid);
            }, status);
            myNewGrid.MouseMove += BackgroundButton_MouseMove;

            // Any existing ExceptionGrid is removed first, so only one overlay is shown.
            ExceptionGrid myGrid = Utils.FindVisualChild<ExceptionGrid>(this);
            if (myGrid != null)
            {
                mainGrid.Children.Remove(myGrid);
            }
            mainGrid.Children.Add(myNewGrid);

            // Z-index 100 against 0 puts the payment status overlay above the navigation view.
            Panel.SetZIndex(navigationView, 0);
            Panel.SetZIndex(myNewGrid, 100);
            Utils.FadeIn(myNewGrid, 200);
        }
    }
}
