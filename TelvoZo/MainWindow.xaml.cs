/*
 * Runs the startup window of the player. It loads remote data in the background and polls every
 * 100 ms until both the config and the channel list report as loaded. Then, unless this is the
 * store version, it checks for an update, which may end in an elevated updater launch or an exit.
 * Next it makes sure a WebView2 runtime exists, installing it if it is missing. It loads the
 * embedded page, and once navigation completes it hands the WebView to a NavigationViewWindow and
 * hides its own startup content. Window commands, fullscreen mirroring and the stop report sent on
 * close are also handled here.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using TelvoZo.Properties;
using System;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ModernWpf.Controls;
using ModernWpf;
using System.ComponentModel;
using System.Windows.Interop;
using System.Windows.Threading;
using TelvoZo.Components;
using TelvoZo.V4;
using System.Windows.Navigation;
using System.Net;
using System.Windows.Media.Effects;
using System.Runtime.CompilerServices;

namespace TelvoZo
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region APP_VARIABLES
        /// <summary>
        /// Set once, in WEBVIEW__WebView_NavigationCompleted, to the window that takes over the
        /// player after startup.
        /// </summary>
        public static NavigationViewWindow NavViewWindow;
        /// <summary>
        /// Shared by every caller and passed into NavigationViewWindow. WEBVIEW__WebView_Loaded
        /// adds the X-Access-Key default header to it.
        /// </summary>
        public static readonly HttpClient httpClient = new HttpClient();
        #endregion

        #region METHODS
        public MainWindow()
        {
            InitializeComponent();
            Title = "Вектор Видео - " + Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            DataContext = new MainWindowViewModel();
            App.ActiveWindow = this;
            // LoadRemoteData runs on the thread pool without being awaited. Its progress is seen
            // only through App.ConfigLoaded and App.ChannelLoaded, which CheckLoadedRequest polls.
            Task.Run(async () =>
            {
                await ((App)Application.Current).LoadRemoteData();
            });
            Closing += MainWindow_Closing;
        }
        private async void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // MediaScopeActionExit contains no await, so its whole body runs before this handler
            // returns.
            await MediaScopeActionExit();
        }
        public async Task MediaScopeActionExit()
        {
            var currentChannel = ((ChannelContainer)Application.Current.Resources["ChannelContainer"]).Channel;
            // A stop report is sent only when the ad module exists and a channel is selected. The
            // flag passed tells whether an ad is active at that moment.
            if (App.moduleAd != null)
            {
                if (currentChannel != null)
                {
                    if (App.moduleAd.adActive != null)
                    {
                        App.moduleMediascope.SendStopData(true);
                    }
                    else
                    {
                        App.moduleMediascope?.SendStopData(false);
                    }
                }
            }
        }
        /// <summary>
        /// Converts the two load flags into progress. Each flag adds half of Maximum, so with
        /// Maximum 100 the bar reads 0, 50 or 100. The reset to 0 keeps repeated polling from
        /// piling up, and only both flags reach the 99 threshold used by WEBVIEW__WebViewAfterLoad.
        /// </summary>
        private void CheckLoadedRequest()
        {
            const int MAXPROCESS = 2;
            progressBar.Value = 0;
            if (App.ConfigLoaded) progressBar.Value += progressBar.Maximum / MAXPROCESS;
            if (App.ChannelLoaded) progressBar.Value += progressBar.Maximum / MAXPROCESS;
        }
        private void InternetErrorNofity()
        {
            // Marshalled to the UI thread because callers may be running on other threads, and
            // this code touches view models bound to the UI.
            Application.Current.Dispatcher.Invoke(() =>
            {
                MainWindowViewModel viewmodel = (DataContext as MainWindowViewModel);
                // The first navigation model is taken to be the exception page; its view model is
                // cast without a check.
                NavigationModel exceptionModel = viewmodel.NavigationService.NavigationModels[0];
                ExceptionPageComponentViewModel exceptionPage = exceptionModel.RouteViewModel as ExceptionPageComponentViewModel;

                exceptionPage.SetExceptionTitle("Отсутствует соединение с интернетом");
                exceptionPage.SetExceptionDesc("Пожалуйста, проверьте соединение и попробуйте снова.");
                // Retry reloads remote data and restarts the progress polling. Clearing CurrentVM
                // hides the exception page again.
                exceptionPage.SetUpdateAction(async () =>
                {
                    await ((App)Application.Current).LoadRemoteData();
                    WEBVIEW__WebViewAfterLoad();
                    viewmodel.CurrentVM = null;
                });

                viewmodel.CurrentVM = exceptionModel.RouteViewModel;
            });
        }
        public void Maximize_Click(object sender, RoutedEventArgs e)
        {
            var currentScreen = Utils.CurrentScreen();

            var window = this;
            if (window != null)
            {
                // When the saved size covers the whole screen, it is replaced with 828x465 centred
                // on that screen. On a 1920x1080 screen, 465/2 and 828/2 are integer divisions
                // (232 and 414), giving Top 308 and Left 546.
                if (Settings.Default.Width >= currentScreen.Bounds.Width)
                {
                    if (Settings.Default.Height >= currentScreen.Bounds.Height)
                    {
                        Settings.Default.Width = 828;
                        Settings.Default.Height = 465;
                        Settings.Default.Top = (currentScreen.Bounds.Height / 2) - (465 / 2);
                        Settings.Default.Left = (currentScreen.Bounds.Width / 2) - (828 / 2);
                    }
                }
                Utils.SaveWindowCurrentPositionAndResolution();
                // The window is taken out of Maximized before the explicit position and size are
                // set below.
                if (window.WindowState == WindowState.Maximized) window.WindowState = WindowState.Normal;
            }
            int X = currentScreen.WorkingArea.X;
            int Y = currentScreen.WorkingArea.Y;
            int Width = currentScreen.Bounds.Width;
            int Height = currentScreen.Bounds.Height;
            int ActualWidth = currentScreen.Bounds.Width;
            int ActualAvalibleWidth = currentScreen.WorkingArea.Width;
            // Places the window at the working-area origin with the full screen bounds as its
            // size, and records fullscreen in the settings.
            Utils.SetWindowPos(new WindowInteropHelper(window).Handle, IntPtr.Zero, X, Y, Width, Height, Utils.SetWindowPosFlags.DoNotCopyBits);
            Settings.Default.IsFullScreen = true;
        }
        #endregion

        #region WEBVIEW
        /// <summary>
        /// Turns off dev tools, browser shortcuts, the context menu, the status bar and zoom, so
        /// the page behaves like part of the app. It needs CoreWebView2 to be initialised.
        /// </summary>
        private void WEBVIEW__DisableUserInputInWebView()
        {
            webView.CoreWebView2.Settings.AreDevToolsEnabled = false;
            webView.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false;
            webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
            webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
            webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
            webView.CoreWebView2.Settings.IsPinchZoomEnabled = false;
        }
        public async Task CheckUpdate()
        {
            // An update answer that cannot be read does not keep the player from starting.
            try
            {
                // Only a JsonException is caught here, and it leads straight to starting the
                // WebView. Other exceptions propagate to the caller.
                await CheckUpdateV4();
            }
            catch (JsonException)
            {
                StartWebView();
            }
        }
        public async Task CheckUpdateV4()
        {
            // On a null response the method returns at once, with no dialog and no call to
            // StartWebView.
            var res = await App.appRequest.requestUpdateV4.PerformRequestUpdateV4();
            Update update;

            if (res != null)
                update = JsonConvert.DeserializeObject<Update>(res.ToString());
            else
                return;

            int currentVersion = Assembly.GetExecutingAssembly().GetName().Version.Revision;

            ContentDialog updateAlertDialog = null;
            string extUrl = null;

            Color buttonColor = (Color)ColorConverter.ConvertFromString("#00D700");
            // Sets the app-wide accent colour, which also tints the dialog's primary button.
            ThemeManager.Current.AccentColor = buttonColor;

            // Releases are tried in the order critical, then stable, then latest. Each one counts
            // only if its version is newer and its url passes GetUpdateUrl. The first match sets
            // both the dialog and extUrl.
            if ((update.critical_release != null) && (currentVersion < update.critical_release.Version) && (GetUpdateUrl(update.critical_release.url) != null))
            {
                extUrl = GetUpdateUrl(update.critical_release.url);
                updateAlertDialog = new ContentDialog
                {
                    Title = "Найдены обязательные обновления",
                    Content = new TextBlock()
                    {
                        Text = update.critical_release.detail.Replace("<br/>", "\n")
                    },
                    PrimaryButtonText = "Обновить",
                    SecondaryButtonText = "Выйти"
                };
            }
            else if ((update.stable_release != null) && (currentVersion < update.stable_release.Version) && (GetUpdateUrl(update.stable_release.url) != null))
            {
                extUrl = GetUpdateUrl(update.stable_release.url);
                updateAlertDialog = new ContentDialog
                {
                    Title = "Найдены необязательные обновления",
                    Content = new TextBlock()
                    {
                        Text = update.stable_release.detail.Replace("<br/>", "\n")
                    },
                    PrimaryButtonText = "Обновить",
                    SecondaryButtonText = "Закрыть"
                };
            }
            else if ((update.latest_release != null) && (currentVersion < update.latest_release.Version) && (GetUpdateUrl(update.latest_release.url) != null))
            {
                extUrl = GetUpdateUrl(update.latest_release.url);
                updateAlertDialog = new ContentDialog
                {
                    Title = "Найдены новые обновления",
                    Content = new TextBlock()
                    {
                        Text = update.latest_release.detail.Replace("<br/>", "\n")
                    },
                    PrimaryButtonText = "Обновить",
                    SecondaryButtonText = "Закрыть"
                };
            }
            else
            {
                // No applicable update: the WebView starts at once and no dialog is shown, since
                // extUrl and the dialog stay null.
                StartWebView();
            }

            if ((extUrl != null) && (updateAlertDialog != null))
            {
                ThemeManager.SetRequestedTheme(updateAlertDialog, ElementTheme.Dark);
                updateAlertDialog.DefaultButton = ContentDialogButton.Primary;
                var reuslt = await updateAlertDialog.ShowAsync();
                if (reuslt == ContentDialogResult.Primary)
                {
                    // Relaunches the app's own executable elevated, with "update" and the checked
                    // URL as arguments, and then shuts this instance down. If the user declines
                    // the elevation prompt, Process.Start throws, so Shutdown is not reached.
                    System.Diagnostics.Process process = new System.Diagnostics.Process();
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo
                    {
                        UseShellExecute = true,
                        FileName = Utils.DomainFilePath,
                        Arguments = "update " + extUrl,
                        Verb = "runas"
                    };
                    process.StartInfo = startInfo;
                    process.Start();
                    Application.Current.Shutdown();
                }
                else if (reuslt == ContentDialogResult.Secondary)
                {
                    // The critical check is repeated without the URL test. A newer critical
                    // release whose url failed GetUpdateUrl therefore still closes the app here,
                    // even when the dialog shown was for the stable or latest release.
                    if (update.critical_release != null && currentVersion < update.critical_release.Version)
                        Application.Current.Shutdown();
                    else
                        StartWebView();
                }
                else if (reuslt == ContentDialogResult.None)
                {
                    // Dismissed without a button: the app closes only for a mandatory update.
                    if (update.critical_release != null && currentVersion < update.critical_release.Version)
                        Application.Current.Shutdown();
                    else
                        StartWebView();
                }
            }
        }
        private static string GetUpdateUrl(string url)
        {
            // Accepts only absolute http or https addresses after trimming, and returns them in
            // Uri's escaped absolute form. A blank, relative or other-scheme value returns null.
            if (string.IsNullOrWhiteSpace(url)) return null;
            if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out Uri uri)) return null;
            if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp) return null;
            return uri.AbsoluteUri;
        }
        private void StartWebView()
        {
            // The hop through the thread pool and then the dispatcher makes CheckAndCreateWebView
            // run on the UI thread, which it needs because it touches controls.
            Task.Run(() =>
            {
                RunCheckAndCreateWebView();
            });
        }
        private async void RunCheckAndCreateWebView()
        {
            await Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                CheckAndCreateWebView();
            }));
        }
        private async void CheckAndCreateWebView()
        {
            // Getting the runtime environment is retried by recursion (the call near the end of
            // the catch block) until it succeeds. The catch chooses between three cases: an
            // install already running, a non-admin user, or an admin who can install directly.
            CoreWebView2Environment env = null;
            try
            {
                env = await Utils.CreateCoreWebView2Environment();

            }
            catch
            {
                // Text in progressText marks an install started by the admin branch below. Each
                // failed attempt then waits one second before retrying.
                if (!string.IsNullOrWhiteSpace(progressText.Text))
                {
                    await Task.Delay(1000);
                }
                else if (!Utils.IsAdmin)
                {
                    // Without admin rights the user can download the runtime by hand, restart
                    // elevated, or exit.
                    progressBar.Visibility = Visibility.Hidden;
                    ContentDialog dialogWebView2Error = new ContentDialog();
                    ThemeManager.SetRequestedTheme(dialogWebView2Error, ElementTheme.Dark);
                    StackPanel panel = new StackPanel()
                    {
                        Orientation = Orientation.Vertical,
                    };

                    panel.Children.Add(new TextBlock
                    {
                        FontSize = 14,
                        Text = "Для работы приложения необходимо установить \nкомпонент Microsoft WebView2, который уже \nпо умолчанию включен в Windows 11, вы можете "
                    });

                    TextBlock microsoftLinkTextBlock = new TextBlock
                    {
                        FontSize = 14,
                        TextDecorations = TextDecorations.Underline,
                        Text = "скачать его с официального сайта Microsoft,",
                        Cursor = Cursors.Hand,
                        Foreground = new SolidColorBrush(ThemeManager.Current.ActualAccentColor),
                    };
                    microsoftLinkTextBlock.PreviewMouseLeftButtonDown += (obj,mea) => { 
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://go.microsoft.com/fwlink/p/?LinkId=2124703") { UseShellExecute = true }); 
                    };
                    panel.Children.Add(microsoftLinkTextBlock);

                    panel.Children.Add(new TextBlock
                    {
                        FontSize = 14,
                        Text = "затем установить в ручную и после запустить \nприложение, либо нажать кнопку \"Перезапустить\", \nчтобы запустить приложение с правами \nадминистратора и установить компонент автоматически"
                    });

                    dialogWebView2Error.Content = panel;
                    dialogWebView2Error.PrimaryButtonText = "   Перезапустить\nот администратора ";
                    dialogWebView2Error.SecondaryButtonText = "Выйти";
                    dialogWebView2Error.DefaultButton = ContentDialogButton.Primary;

                    var result = await dialogWebView2Error.ShowAsync();
                    if (result == ContentDialogResult.Primary)
                    {
                        // The return skips the retry call at the end of the catch block.
                        App.RestartAppFromAdmin();
                        return;
                    }
                    else
                    {
                        Application.Current.Shutdown();
                    }
                }
                else
                {
                    progressBar.Visibility = Visibility.Hidden;
                    progressText.Text = "Установка Microsoft WebView2...";
                    // The installer is downloaded next to the app only when no copy is there from
                    // an earlier attempt.
                    string webView2ClientSetupPath = Path.Combine(Utils.DomainDirectoryPath, "MicrosoftEdgeWebview2Setup.exe");
                    if (!File.Exists(webView2ClientSetupPath))
                    {
                        try
                        {
                            using (var client = new WebClient())
                            {
                                client.DownloadFile("https://go.microsoft.com/fwlink/p/?LinkId=2124703", webView2ClientSetupPath);
                            }
                        }
                        catch (Exception)
                        {
                            // The failed download is offered again from the connection error page.
                            progressText.Text = null;
                            InternetErrorNofity();
                            return;
                        }
                        while (!File.Exists(webView2ClientSetupPath))
                        {
                            await Task.Delay(100);
                        }
                    }
                    // The installer is started without being awaited. Later retries find
                    // progressText set and poll once a second until the environment can be
                    // created.
                    System.Diagnostics.Process.Start(webView2ClientSetupPath, "/silent /install");
                }
                CheckAndCreateWebView();
                return;
            }
            if (env != null)
            {
                try
                {
                    // With the runtime present, the downloaded installer is no longer needed, and
                    // any error while deleting it is ignored.
                    File.Delete(Path.Combine(Utils.DomainDirectoryPath, "MicrosoftEdgeWebview2Setup.exe"));
                }
                catch { }

                progressText.Text = null;
                progressBar.Visibility = Visibility.Visible;

                try
                {
                    // Handlers are attached only after initialisation, since CoreWebView2 is null
                    // before it. The "*" filter routes every request through
                    // WEBVIEW__CoreWebView2_WebResourceRequested. Any failure in this block is
                    // swallowed, so the startup window stays as it is.
                    await webView.EnsureCoreWebView2Async(env);
                    webView.NavigationCompleted += WEBVIEW__WebView_NavigationCompleted;
                    webView.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.All);
                    webView.CoreWebView2.WebResourceRequested += WEBVIEW__CoreWebView2_WebResourceRequested;

                    webView.CoreWebView2.NavigateToString(TelvoZo.Properties.Resources.index_html);

                    // ExecuteScriptAsync returns the JSON text "true" or "false", which bool.Parse
                    // accepts.
                    App.IsInternetAvalible = bool.Parse(await webView.ExecuteScriptAsync("window.navigator.onLine"));
                    WEBVIEW__DisableUserInputInWebView();
                }
                catch { }
            }
        }

        /// <summary>
        /// Entry point of the startup sequence: it runs when the WebView control has loaded.
        /// </summary>
        private void WEBVIEW__WebView_Loaded(object sender, RoutedEventArgs e)
        {
            MainWindow.httpClient.DefaultRequestHeaders.Add("X-Access-Key", "<ACCESS_KEY>");
            WEBVIEW__WebViewAfterLoad();
        }
        public async void WEBVIEW__WebViewAfterLoad()
        {
            // Without internet the exception page is shown and polling stops; its retry action
            // calls this method again.
            if (!Utils.IsInternetAvailable)
                InternetErrorNofity();
            else
            {
                CheckLoadedRequest();
                // Polls every 100 ms by recursion until both load flags are set. The store version
                // then skips the update check. CheckUpdate is called without being awaited.
                if (progressBar.Value < 99d)
                {
                    await Task.Delay(100);
                    WEBVIEW__WebViewAfterLoad();
                }
                else
                {
                    if (Settings.Default.IsStoreVersion)
                    {
                        StartWebView();
                    }
                    else
                    {
                        CheckUpdate();
                    }
                }
            }
        }
        private void WEBVIEW__CoreWebView2_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            // Adds the agent header to every request the page makes, because of the "*" filter
            // added in CheckAndCreateWebView.
            e.Request.Headers.SetHeader("X-LHD-Agent", Utils.GetXLHDAgent());
        }
        private async void WEBVIEW__WebView_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // The handler is unsubscribed first, so later navigations inside the page never open a
            // second NavigationViewWindow. Its own retries call it directly instead.
            webView.NavigationCompleted -= WEBVIEW__WebView_NavigationCompleted;

            // Waits, 100 ms at a time, until the config has loaded and no ContentDialog (such as
            // the update prompt) is showing in this window.
            if (App.Config == null)
            {
                await Task.Delay(100);
                WEBVIEW__WebView_NavigationCompleted(null, null);
                return;
            }

            if(Utils.FindVisualChild<ContentDialog>(this) != null)
            {
                await Task.Delay(100);
                WEBVIEW__WebView_NavigationCompleted(null, null);
                return;
            }
            // Audit data and the auditor timer start only at this point, once the player window is
            // about to appear.
            App.moduleMediascope.SendAuditData(false);
            App.moduleMediascope.StartAuditorTimer(false);

            // The new window inherits this window's state, and its state changes are mirrored back
            // through NavigationViewWindow_StateChanged.
            NavigationViewWindow window = new NavigationViewWindow(this, webView, httpClient) { WindowState = WindowState };
            window.StateChanged += NavigationViewWindow_StateChanged;
            window.Show();
            NavViewWindow = window;

            // Removes the first child of mainGrid, the startup content. This runs once because the
            // handler has been unsubscribed.
            mainGrid.Children.RemoveAt(0);
            ControlsExitAndHideAndFullScreen.Visibility = Visibility.Hidden;

            webView.Visibility = Visibility.Visible;
            if (Settings.Default.IsFullScreen)
            {
                // showFullScreenControls is a script function of the embedded page, called when
                // fullscreen was saved.
                webView.CoreWebView2.ExecuteScriptAsync("showFullScreenControls()");
            }
            webView.Visibility = Visibility.Visible;
        }
        #endregion

        #region COMMANDS
        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every command bound with this handler is always enabled.
            e.CanExecute = true;

        }
        public void DragGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Dragging is allowed only when not in fullscreen.
            if (e.LeftButton == MouseButtonState.Pressed && !Settings.Default.IsFullScreen) DragMove();
        }
        public void Minimize_Click(object sender, RoutedEventArgs e)
        {
            SystemCommands.MinimizeWindow(this);
        }
        public async void Close_Click(object sender, RoutedEventArgs e)
        {
            // Shutdown closes the windows, which raises MainWindow_Closing and its stop report.
            Application.Current.Shutdown();
        }
        /// <summary>
        /// Mirrors the player window's state. Maximized enters fullscreen and shows the page's
        /// fullscreen controls, Normal leaves fullscreen, and Minimized also minimizes this window.
        /// </summary>
        private void NavigationViewWindow_StateChanged(object sender, EventArgs e)
        {
            var window = (Window)sender;
            if (window.WindowState == WindowState.Maximized)
            {
                Utils.EnterFullScreen(window);
                webView.CoreWebView2.ExecuteScriptAsync("showFullScreenControls()"); 
            }
            else if (window.WindowState == WindowState.Normal)
            {
                Utils.ExitFullScreen(window);
            }
            if (window.WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Minimized;
            }
        }

        public void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            // Undoes Maximize_Click by restoring the saved position and size and clearing the
            // fullscreen setting.
            Utils.RestoreWindowPositionAndResolution(this);
            Settings.Default.IsFullScreen = false;
        }
        #endregion
    }
}
