/*
 * Runs the window's account dialogs: login, registration, password recovery and change, logout,
 * and a sign-in prompt, along with the legal-document links and picture-in-picture mode. The
 * login, register and logout handlers find their controls inside the dialog by name through
 * LogicalTreeHelper, so every dialog they serve must contain elements named "simpleStackPanel",
 * "prgrssRing" and "loginError", plus the input boxes they read. Requests go through the shared
 * httpClient. A successful login or registration stores the email and token in application
 * settings and adds the token as an "X-token" default header; logout removes that header and
 * clears the stored values. After login or logout the app's favorites and cached playlist are
 * reloaded and a channel is selected again.
 */
using Microsoft.Web.WebView2.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ModernWpf;
using TelvoZo.V4;
using ModernWpf.Controls;
using ModernWpf.Controls.Primitives;
using Debug = System.Diagnostics.Debug;
using Application = System.Windows.Application;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using Microsoft.Win32;
using System.Windows.Shell;
using System.Diagnostics;
using Yandex.Metrica;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using SelectionMode = System.Windows.Controls.SelectionMode;
using DateTime = System.DateTime;
using UserControl = System.Windows.Controls.UserControl;
using TextBox = System.Windows.Controls.TextBox;
using Microsoft.Web.WebView2.Wpf;
using TelvoZo.Shared.Modules;

namespace TelvoZo
{
    /// <summary>
    /// Логика взаимодействия для NavigationViewWindow.xaml
    /// </summary>
    public partial class NavigationViewWindow : Window
    {
        /// <summary>
        /// Primary-button handler of the login dialog. The deferral keeps the dialog open while the
        /// request runs and is completed only on success, so after any failure the dialog stays
        /// open and shows the error text. Both buttons are disabled first, so a second click cannot
        /// post the form twice while the first request is pending.
        /// </summary>
        private async void LoginDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            var deferral = args.GetDeferral();

            var IsNotValidate = false;

            sender.IsPrimaryButtonEnabled = false;
            sender.IsSecondaryButtonEnabled = false;

            // Each lookup returns null when the dialog holds no logical element with that name,
            // and the member accesses that follow would then throw before any request is sent.
            var simpleStackPanel = LogicalTreeHelper.FindLogicalNode(sender, "simpleStackPanel") as SimpleStackPanel;

            var prgrssRing = LogicalTreeHelper.FindLogicalNode(sender, "prgrssRing") as ProgressRing;
            prgrssRing.Style = FindResource("MyProgressRing") as Style;
            prgrssRing.IsActive = true;

            var email = LogicalTreeHelper.FindLogicalNode(sender, "email") as TextBox;
            var password = LogicalTreeHelper.FindLogicalNode(sender, "password") as PasswordBox;
            var loginError = LogicalTreeHelper.FindLogicalNode(sender, "loginError") as TextBlock;

            // Both checks run before any request and do not stop at the first failure, so a bad
            // email and a short password are outlined in red together; for example, a
            // three-character password fails the length test even when the email is valid.
            if (!Utils.IsValidEmailAddress(email.Text))
            {
                IsNotValidate = true;
                email.BorderBrush = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
            }

            if (string.IsNullOrWhiteSpace(password.Password) || password.Password.Length < 4)
            {
                IsNotValidate = true;
                password.BorderBrush = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
            }

            if (!IsNotValidate)
            {
                try
                {
                    ActionsWithContentDialog();

                    var values = new Dictionary<string, string>
                    {
                       { "email", email.Text },
                       { "password", password.Password }
                    };
                    // The fields "email" and "password" are posted URL-encoded. The body is read
                    // and parsed as RegisterResponse whatever the HTTP status code, so the JSON
                    // success flag alone decides which branch runs next.
                    HttpResponseMessage responseHttp = await httpClient.PostAsync(API_URL.LOGIN, new FormUrlEncodedContent(values));

                    var json = await responseHttp.Content.ReadAsStringAsync();

                    var response = JsonConvert.DeserializeObject<RegisterResponse>(json);

                    prgrssRing.IsActive = false;
                    simpleStackPanel.Effect = null;
                    sender.IsPrimaryButtonEnabled = true;

                    if (response.success)
                    {
                        // On success the title and both button texts are cleared and the content
                        // is replaced by the server's message, turning the dialog into a plain
                        // notice.
                        sender.Title = null;
                        sender.PrimaryButtonText = null;
                        sender.SecondaryButtonText = null;
                        sender.Content = new TextBlock()
                        {
                            Text = response.message.ToString(),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                        // The email and token go into settings, and the token becomes a default
                        // header so every later request on httpClient carries it. The header is
                        // added, not replaced.
                        Properties.Settings.Default.UserEmail = email.Text;
                        Properties.Settings.Default.Xtoken = response.data.token;
                        httpClient.DefaultRequestHeaders.Add("X-token", Properties.Settings.Default.Xtoken);

                        // These calls are awaited one after another, so the playlist lookup below
                        // reads App.CachedPlayList only after it has been refreshed under the new
                        // token.
                        await (Application.Current as App).GetPacks();
                        await (Application.Current as App).GetFavoriteListAndCheckChannel(CurrentChannelV4);
                        await (Application.Current as App).RequestForCachedPlaylist();
                        if (IsSubscribeExist())
                        {
                            //если есть подписка отключаем рекламу
                            moduleAd.CanPlayAds = false;
                        }
                        // Settings are saved only after the data reload and FirstPlay, so the
                        // email and token are persisted only if those steps did not throw first.
                        FirstPlay();

                        Properties.Settings.Default.Save();
                        deferral.Complete();
                        // The current channel is matched by name_ru in the refreshed playlist. The
                        // refreshed entry is selected unless it is locked, in which case the
                        // previous CurrentChannelV4 object is selected instead.
                        V4.Channel channel = App.CachedPlayList.channels.Where(ch => ch.name_ru == CurrentChannelV4.name_ru).FirstOrDefault();
                        (Application.Current as App).CheckChannelFavorite(channel);
                        if (channel.IsLock != true)
                        {
                            HandleChannelsListViewSelection(channel);
                        }
                        else
                        {

                            HandleChannelsListViewSelection(CurrentChannelV4);
                        }
                    }
                    else
                    {
                        // A server-side rejection shows the server's message and leaves the
                        // deferral pending, so the user can correct the input and try again.
                        loginError.Text = response.message.ToString();
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the request, the parsing or the reload shows its message
                    // in loginError. The deferral is not completed on this path either, so the
                    // dialog stays open.
                    loginError.Text = e.Message;
                }
            }
            else
            {
                // Reached only when a validation check failed; no request is sent in that case.
                loginError.Text = "Неверный Email или пароль.";
            }

            // This cleanup runs on every path: it stops the ring, removes an ExceptionGrid from
            // mainGrid if one exists, clears the blur and re-enables the primary button. The
            // secondary button is not re-enabled here.
            prgrssRing.IsActive = false;
            mainGrid.Children.Remove(Utils.FindVisualChild<ExceptionGrid>(this));

            Utils.AnimateBlur(simpleStackPanel, 0);
            sender.IsPrimaryButtonEnabled = true;
        }

        /// <summary>
        /// Forgot-password link handler. It walks the fixed parent chain TextBlock, StackPanel,
        /// SimpleStackPanel, Grid, ContentDialog; any other nesting makes a cast yield null and the
        /// Hide call throw. The old dialog is hidden, and a new recovery dialog is then built in
        /// code.
        /// </summary>
        private async void ClickFogotPassword_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;

            var contentDialog = (((textBlock.Parent as StackPanel).Parent as SimpleStackPanel).Parent as Grid).Parent as ContentDialog;
            contentDialog.Hide();

            contentDialog = new ContentDialog();
            ThemeManager.SetRequestedTheme(contentDialog, ElementTheme.Dark);

            contentDialog.Title = "Восстановление пароля";

            var email = new TextBox();
            // Controls get names so that handlers can find them by name, in the same way the other
            // dialog handlers in this class do.
            email.Name = "email";
            // The secondary button is enabled only while the box holds text. Every edit also
            // clears the error text, which is found through the text box's parent panel by its
            // "loginError" name.
            email.TextChanged += (p, s) =>
                {
                    if (email.Text.Length != 0)
                    {
                        contentDialog.IsSecondaryButtonEnabled = true;
                    }
                    else
                    {
                        contentDialog.IsSecondaryButtonEnabled = false;
                    }
                    var errorBlock = LogicalTreeHelper.FindLogicalNode((p as TextBox).Parent as SimpleStackPanel, "loginError") as TextBlock;
                    errorBlock.Text = null;
                };
            // Focus is set on Loaded because before that the box has not yet been shown inside the
            // dialog.
            email.Loaded += (obj, rea) =>
            {
                email.Focus();
            };
            ControlHelper.SetPlaceholderText(email, "Email");

            var loginError = new TextBlock() { Foreground = new SolidColorBrush(Colors.Red) };
            loginError.Name = "loginError";

            var simpleStackPanel = new SimpleStackPanel() { Name = "simpleStackPanel" };
            simpleStackPanel.Width = 370;
            simpleStackPanel.Spacing = 12;
            simpleStackPanel.Orientation = Orientation.Vertical;
            simpleStackPanel.Children.Add(email);
            simpleStackPanel.Children.Add(loginError);


            var grid = new Grid();
            grid.Children.Add(simpleStackPanel);
            // The ring shares the Grid cell with the panel and is centered over it; it starts
            // inactive until a request runs.
            grid.Children.Add(new ProgressRing() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Name = "prgrssRing", IsActive = false });

            contentDialog.Content = grid;
            // The primary button only dismisses the dialog. The recovery handler is attached to
            // the secondary button, which is also the default, so Enter triggers it.
            contentDialog.PrimaryButtonText = "Отмена";
            contentDialog.SecondaryButtonText = "Восстановить";
            contentDialog.DefaultButton = ContentDialogButton.Secondary;
            contentDialog.SecondaryButtonClick += ForgotPasswordDialog_PrimaryButtonClick;
            contentDialog.Closed += ContentDialog_Closed;
            // The button starts disabled and is enabled by the TextChanged handler once an email
            // has been typed.
            contentDialog.IsSecondaryButtonEnabled = false;

            // When the awaited result is None, meaning neither the primary nor the secondary
            // button closed the dialog, Hide is called on it.
            if (await contentDialog.ShowAsync() == ContentDialogResult.None)
            {
                contentDialog.Hide();
            }
        }

        /// <summary>
        /// Change-password link handler. Its parent chain TextBlock, SimpleStackPanel, Grid,
        /// ContentDialog is one level shorter than the forgot-password link's chain, so the link
        /// must sit directly in the account dialog's SimpleStackPanel.
        /// </summary>
        private async void ChangePassword_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;

            var contentDialog = ((textBlock.Parent as SimpleStackPanel).Parent as Grid).Parent as ContentDialog;
            contentDialog.Hide();

            contentDialog = new ContentDialog();
            ThemeManager.SetRequestedTheme(contentDialog, ElementTheme.Dark);

            contentDialog.Title = "Сменить пароль";

            // All three password boxes share the Password_PasswordChanged handler; only the
            // old-password box takes focus on load.
            var oldPassword = new PasswordBox();
            oldPassword.PasswordChanged += Password_PasswordChanged;
            oldPassword.Name = "oldPassword";
            oldPassword.Loaded += (obj, rea) =>
            {
                oldPassword.Focus();
            };
            ControlHelper.SetPlaceholderText(oldPassword, "Старый пароль");

            var password = new PasswordBox();
            password.PasswordChanged += Password_PasswordChanged;
            password.Name = "password";
            ControlHelper.SetPlaceholderText(password, "Пароль");

            var passwordConfim = new PasswordBox();
            passwordConfim.PasswordChanged += Password_PasswordChanged;
            passwordConfim.Name = "passwordConfim";
            ControlHelper.SetPlaceholderText(passwordConfim, "Подтвердите пароль");

            var loginError = new TextBlock() { Foreground = new SolidColorBrush(Colors.Red) };
            loginError.Name = "loginError";

            var simpleStackPanel = new SimpleStackPanel() { Name = "simpleStackPanel" };
            simpleStackPanel.Width = 370;
            simpleStackPanel.Spacing = 12;
            simpleStackPanel.Orientation = Orientation.Vertical;
            simpleStackPanel.Children.Add(oldPassword);
            simpleStackPanel.Children.Add(password);
            simpleStackPanel.Children.Add(passwordConfim);
            simpleStackPanel.Children.Add(loginError);


            var grid = new Grid();
            grid.Children.Add(simpleStackPanel);
            grid.Children.Add(new ProgressRing() { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Name = "prgrssRing", IsActive = false });

            contentDialog.Content = grid;
            contentDialog.PrimaryButtonText = "Отмена";
            contentDialog.SecondaryButtonText = "Сменить";
            contentDialog.DefaultButton = ContentDialogButton.Secondary;
            // Unlike the recovery dialog, the secondary button here is not disabled at start.
            contentDialog.SecondaryButtonClick += PasswordChangeDialog_PrimaryButtonClick;
            contentDialog.Closed += ContentDialog_Closed;

            if (await contentDialog.ShowAsync() == ContentDialogResult.None)
            {
                contentDialog.Hide();
            }
        }

        /// <summary>
        /// Logout link handler. It disables the link and the dialog's primary button, blurs the
        /// panel and shows the ring while the request runs; these controls are re-enabled at the
        /// end on every path.
        /// </summary>
        private async void Logout_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock textBlock = (TextBlock)sender;
            textBlock.IsEnabled = false;

            var contentDialog = ((textBlock.Parent as SimpleStackPanel).Parent as Grid).Parent as ContentDialog;

            contentDialog.IsPrimaryButtonEnabled = false;

            var simpleStackPanel = LogicalTreeHelper.FindLogicalNode(contentDialog, "simpleStackPanel") as SimpleStackPanel;
            Utils.AnimateBlur(simpleStackPanel, 5);

            var prgrssRing = LogicalTreeHelper.FindLogicalNode(contentDialog, "prgrssRing") as ProgressRing;
            prgrssRing.Style = FindResource("MyProgressRing") as Style;
            prgrssRing.IsActive = true;
            var loginError = LogicalTreeHelper.FindLogicalNode(contentDialog, "loginError") as TextBlock;

            loginError.Text = null;

            try
            {
                ActionsWithContentDialog();
                // The GET is sent with the current default headers, so the stored X-token goes
                // with it. The reply is parsed as ForgotPasswordResponse, and only its success
                // flag and message are used.
                HttpResponseMessage responseHttp = await httpClient.GetAsync(API_URL.LOGOUT);

                var json = await responseHttp.Content.ReadAsStringAsync();

                var response = JsonConvert.DeserializeObject<ForgotPasswordResponse>(json);
                prgrssRing.IsActive = false;
                simpleStackPanel.Effect = null;
                contentDialog.IsPrimaryButtonEnabled = true;
                if (response.success)
                {
                    // On success the token header and PacksFromSub are cleared before the notice
                    // is shown, so later requests and pack checks no longer see the old account.
                    httpClient.DefaultRequestHeaders.Remove("X-token");
                    App.PacksFromSub = null;

                    contentDialog.Title = null;
                    contentDialog.PrimaryButtonText = null;
                    contentDialog.SecondaryButtonText = null;
                    contentDialog.Content = new TextBlock()
                    {
                        Text = "Вы вышли",
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center
                    };

                    httpClient.DefaultRequestHeaders.Remove("X-token");
                    // The email and token are nulled and saved, so the next start does not restore
                    // the session.
                    Properties.Settings.Default.UserEmail = null;
                    Properties.Settings.Default.Xtoken = null;

                    FirstPlay();

                    Properties.Settings.Default.Save();
                    //если нет подписки включаем рекламу
                    if (moduleAd.adActive != null)
                    {
                        // Ads are switched back on only when moduleAd.adActive is not null.
                        moduleAd.CanPlayAds = true;
                    }
                    // The favorites and playlist are reloaded without the token. The dialog is
                    // hidden only after these awaits complete.
                    await (Application.Current as App).GetFavoriteListAndCheckChannel(CurrentChannelV4);
                    await (Application.Current as App).RequestForCachedPlaylist();

                    contentDialog.Hide();
                    var channel = App.CachedPlayList.channels.Where(ch => ch.name_ru == CurrentChannelV4.name_ru).FirstOrDefault();
                    // The channel is matched by name_ru as in login, but the choice is reversed: a
                    // locked refreshed entry is selected, and otherwise the previous
                    // CurrentChannelV4 object is kept.
                    if (channel.IsLock == true)
                    {
                        HandleChannelsListViewSelection(channel);
                    }
                    else
                    {
                        HandleChannelsListViewSelection(CurrentChannelV4);
                    }

                }
                else
                {
                    loginError.Text = response.message.ToString();
                }

            }
            catch (Exception ex)
            {
                loginError.Text = ex.Message;
            }

            // Shared cleanup: remove any ExceptionGrid, stop the ring, clear the blur and
            // re-enable both the dialog button and the link.
            mainGrid.Children.Remove(Utils.FindVisualChild<ExceptionGrid>(this));

            prgrssRing.IsActive = false;
            Utils.AnimateBlur(simpleStackPanel, 0);
            contentDialog.IsPrimaryButtonEnabled = true;
            textBlock.IsEnabled = true;
        }

        /// <summary>
        /// Primary-button handler of the registration dialog, built like the login handler. The
        /// deferral is completed only on success, and the panel is blurred while the request runs.
        /// </summary>
        private async void RegisterContentDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            var deferral = args.GetDeferral();

            var IsNotValidate = false;

            sender.IsPrimaryButtonEnabled = false;

            var simpleStackPanel = LogicalTreeHelper.FindLogicalNode(sender, "simpleStackPanel") as SimpleStackPanel;
            Utils.AnimateBlur(simpleStackPanel, 5);

            var prgrssRing = LogicalTreeHelper.FindLogicalNode(sender, "prgrssRing") as ProgressRing;
            prgrssRing.Style = FindResource("MyProgressRing") as Style;
            prgrssRing.IsActive = true;

            var email = LogicalTreeHelper.FindLogicalNode(sender, "email") as TextBox;
            var password = LogicalTreeHelper.FindLogicalNode(sender, "password") as PasswordBox;
            var confirmPassword = LogicalTreeHelper.FindLogicalNode(sender, "passwordConfim") as PasswordBox;
            var loginError = LogicalTreeHelper.FindLogicalNode(sender, "loginError") as TextBlock;

            // Each failing check overwrites loginError, so the message shown is the last failing
            // one. For example, with the password "abc" and the confirmation "abd", the length
            // check writes its message and the mismatch check then replaces it.
            if (!Utils.IsValidEmailAddress(email.Text))
            {
                IsNotValidate = true;
                email.BorderBrush = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
                loginError.Text = "Введите e-mail";
                sender.IsSecondaryButtonEnabled = false;
            }

            if (string.IsNullOrWhiteSpace(password.Password))
            {
                IsNotValidate = true;
                password.BorderBrush = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
                loginError.Text = "Введите пароль";
                sender.IsSecondaryButtonEnabled = false;
            }
            // This check runs even after the whitespace check has fired, so an empty password ends
            // up with the length message unless the mismatch check overrides it.
            if (password.Password.Length < 4)
            {
                IsNotValidate = true;
                password.BorderBrush = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
                loginError.Text = "Введите пароль длиннее 5 символов";
                sender.IsSecondaryButtonEnabled = false;
            }

            if (!password.Password.Equals(confirmPassword.Password))
            {
                IsNotValidate = true;
                loginError.Text = "Пароли не совпадают";
                confirmPassword.BorderBrush = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
                password.BorderBrush = new SolidColorBrush(Color.FromArgb(100, 255, 0, 0));
                sender.IsSecondaryButtonEnabled = false;
            }

            if (!IsNotValidate)
            {
                // The secondary button is disabled before the request and is not re-enabled by
                // this handler on any path.
                sender.IsSecondaryButtonEnabled = false;
                try
                {
                    // The confirmation is sent along with the password, and "confirmRules" is
                    // always posted as "1".
                    var values = new Dictionary<string, string>
                    {
                       { "email", email.Text },
                       { "password", password.Password },
                       { "confirmPassword", confirmPassword.Password },
                       { "confirmRules", "1" }
                    };
                    HttpResponseMessage responseHttp = await httpClient.PostAsync(API_URL.REGISTER, new FormUrlEncodedContent(values));

                    var json = await responseHttp.Content.ReadAsStringAsync();

                    var response = JsonConvert.DeserializeObject<RegisterResponse>(json);

                    prgrssRing.IsActive = false;
                    simpleStackPanel.Effect = null;
                    sender.IsPrimaryButtonEnabled = true;
                    if (response.success)
                    {
                        sender.Title = null;
                        sender.PrimaryButtonText = null;
                        sender.SecondaryButtonText = null;
                        sender.Content = new TextBlock()
                        {
                            Text = response.message.ToString(),
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                        // Unlike login, a successful registration stores the token and saves
                        // settings but does not reload packs, favorites or the playlist, and does
                        // not call FirstPlay.
                        Properties.Settings.Default.UserEmail = email.Text;
                        Properties.Settings.Default.Xtoken = response.data.token;
                        httpClient.DefaultRequestHeaders.Add("X-token", response.data.token);                        
                        Properties.Settings.Default.Save();
                        deferral.Complete();
                    }
                    else
                    {
                        // On a server-side failure the message is shown and the deferral stays
                        // pending, so the dialog remains open.
                        loginError.Text = response.message.ToString();
                        sender.IsSecondaryButtonEnabled = false;
                    }
                }
                catch (Exception e)
                {
                    loginError.Text = e.Message;
                }

            }

            // Cleanup runs on every path; unlike login and logout, it does not remove an
            // ExceptionGrid.
            prgrssRing.IsActive = false;
            Utils.AnimateBlur(simpleStackPanel, 0);
            sender.IsPrimaryButtonEnabled = true;
        }

        private void TermsCondition_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The terms document opens in the default browser; UseShellExecute is needed for
            // Process.Start to open a URL rather than look for an executable.
            Process.Start(new ProcessStartInfo("https://assets.tvservice.example/uploads/asset_file/302/terms-of-use.html") { UseShellExecute = true }); }

        private void PrivacyPolitic_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the privacy-policy document the same way, through the shell's default handler.
            Process.Start(new ProcessStartInfo("https://assets.tvservice.example/uploads/asset_file/295/policy.html") { UseShellExecute = true });
        }

        /// <summary>
        /// Switches the window to picture-in-picture mode; it does nothing while dontHandleChannel
        /// is set. In full screen a fresh WindowChrome is applied. Otherwise the current position
        /// and size are saved only when PIPContainer is collapsed, so entering again from
        /// picture-in-picture does not overwrite the saved normal layout.
        /// </summary>
        public async void PictureInPicture_Click(object sender, RoutedEventArgs e)
        {
            if (dontHandleChannel)
                return;

            App.moduleAppMetrcia.SendFuncPlayer("PIP");

            if (Properties.Settings.Default.IsFullScreen)
            {
                WindowChrome.SetWindowChrome(parentWindow, new WindowChrome());
            }

            else if (PIPContainer.Visibility == Visibility.Collapsed)
                Utils.SaveWindowCurrentPositionAndResolution();

            // The player controls in the web page are faded by setting the CSS class of the
            // "controls" element. The title bar and the navigation are then hidden before the
            // container is shown.
            await this.webView.ExecuteScriptAsync("document.getElementById('controls').className = 'fade';");
            Utils.FadeOut(TitleBar, 100);
            HideNavigationViewAndControls();

            PIPContainer.Visibility = Visibility.Visible;

            var screen = Utils.CurrentScreen();
            // An aspect ratio of 0 is handled as unknown in both size calculations below.
            double aspectRatio = await GetChannelAspectRatio();

            Properties.Settings.Default.WindowMinHeight = 100;
            // The minimum height is 100, and the minimum width is 100 times the ratio, or 133 when
            // the ratio is 0; with a ratio of 16/9 the minimum width is about 177.8.
            Properties.Settings.Default.WindowMinWidth = aspectRatio == 0f ? 133 : 100 * aspectRatio;

            var PIPwindowHeight = 300;
            // The window is 300 high, and its width is 300 times the ratio truncated to an int, or
            // 400 when the ratio is 0; a 16/9 ratio gives 533. Top and left place it flush with
            // the bottom-right corner of the current screen's working area.
            var PIPwindowWidth = (int)(aspectRatio == 0 ? 400 : PIPwindowHeight * aspectRatio);
            var PIPwindowTop = screen.WorkingArea.Y + screen.WorkingArea.Height - PIPwindowHeight;
            var PIPwindowLeft = screen.WorkingArea.X + screen.WorkingArea.Width - PIPwindowWidth;

            // SetWindowPos is given the native handle with a zero insert-after handle, and the
            // computed pixel values set position and size in one call.
            Utils.SetWindowPos(new WindowInteropHelper(this).Handle, IntPtr.Zero, PIPwindowLeft, PIPwindowTop, PIPwindowWidth, PIPwindowHeight, Utils.SetWindowPosFlags.DoNotCopyBits);
            Properties.Settings.Default.TopMost = true;
            ResizeMode = ResizeMode.CanResize;
        }

        /// <summary>
        /// Polls every 200 ms until mainGrid no longer contains an ExceptionGrid. Because the
        /// handler is async void, the dialog's closing does not wait for this loop.
        /// </summary>
        private async void ContentDialog_Closed(ContentDialog sender, ContentDialogClosedEventArgs args)
        {
            while(Utils.FindVisualChild<ExceptionGrid>(mainGrid) != null)
            {
                await Task.Delay(200);
            }
        }

        /// <summary>
        /// Prompt shown when a feature requires sign-in. The login link hands off to
        /// BackToLogin_PreviewMouseLeftButtonDown and the register link to
        /// ClickRegistered_PreviewMouseLeftButtonDown; the only button closes the prompt.
        /// </summary>
        private async Task ShowOnlyAuthorizeAnalibleDialog()
        {
            var contentDialog = new ContentDialog();
            ThemeManager.SetRequestedTheme(contentDialog, ElementTheme.Dark);

            contentDialog.Title = "Функция доступна только\nавторизированным пользователям";

            //контейнер для содержимого
            var simpleStackPanel = new SimpleStackPanel();
            simpleStackPanel.Spacing = 12;
            simpleStackPanel.Orientation = Orientation.Vertical;

            var loginLinkPanel = new StackPanel();
            loginLinkPanel.Orientation = Orientation.Horizontal;
            loginLinkPanel.Children.Add(new TextBlock()
            {
                Text = "Уже регистрировались? "
            });
            // The link color is parsed from a hex string and cast to Color; both links use the
            // same underline, color and hand cursor.
            var link = new TextBlock()
            {
                Text = "Войти",
                TextDecorations = TextDecorations.Underline,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00D700")),
                Cursor = Cursors.Hand
            };
            loginLinkPanel.Children.Add(link);
            link.PreviewMouseLeftButtonDown += BackToLogin_PreviewMouseLeftButtonDown;
            simpleStackPanel.Children.Add(loginLinkPanel);

            var noAccountPanel = new StackPanel();
            noAccountPanel.Orientation = Orientation.Horizontal;
            var noAccountText = new TextBlock()
            {
                Text = "Нет аккаунта? "
            };
            noAccountPanel.Children.Add(noAccountText);
            var registerLink = new TextBlock()
            {
                Text = "Зарегистрироваться",
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#00D700")),
                TextDecorations = TextDecorations.Underline,
                Cursor = Cursors.Hand
            };
            registerLink.PreviewMouseLeftButtonDown += ClickRegistered_PreviewMouseLeftButtonDown;
            noAccountPanel.Children.Add(registerLink);
            simpleStackPanel.Children.Add(noAccountPanel);

            // Unlike the other dialogs, the content here is the panel itself with no Grid wrapper,
            // so handlers that walk a fixed parent chain see one level fewer.
            contentDialog.Content = simpleStackPanel;
            contentDialog.SecondaryButtonText = "Закрыть";
            // No primary button is set, so every way of closing this prompt, including the
            // secondary "Закрыть" button, leads to the None check below; Hide is then called when
            // the result is None.
            var result = await contentDialog.ShowAsync();

            if (result == ContentDialogResult.None)
            {
                contentDialog.Hide();
            }
        }
    }
}
