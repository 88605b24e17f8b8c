/*
 * Handles the main window's account dialogs, the payment and navigation hooks of the web player,
 * and the time-zone and stream-quality settings. The password-change and password-reset handlers
 * follow one pattern: they find named controls in the dialog's logical tree, validate the input,
 * post a form to an API URL and show the server's message. The registration dialog is built in
 * code, and its control names match those lookups. The time-zone and quality handlers write to
 * Settings.Default, then reload the current channel or steer the hls.js player inside the WebView2
 * through script calls. The WebView2 handlers form a chain: a completed navigation subscribes to
 * source changes, and a return to about:blank restores the channel view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ModernWpf;
using CSCore.CoreAudioAPI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using WpfToolTip = System.Windows.Controls.ToolTip;
using Cursors = System.Windows.Input.Cursors;
using System.Windows.Threading;
using System.Web;
using System.Diagnostics.Eventing.Reader;
using System.Media;
using System.Runtime.Caching;
using Windows.Services.Store;
using Microsoft.Web.WebView2.Core;
using System.Windows.Forms;
using ModernWpf.Controls;
using Button = System.Windows.Controls.Button;
using System.Windows.Controls.Primitives;
using ListView = System.Windows.Controls.ListView;
using ModernWpf.Controls.Primitives;
using System.Windows.Interop;
using System.Drawing;
using CheckBox = System.Windows.Controls.CheckBox;
using MessageBox = System.Windows.MessageBox;
using Yandex.Metrica;
using TelvoZo.V4;
using TelvoZo.Components;
using Microsoft.Web.WebView2.Wpf;
using TelvoZo.Shared.Modules;
using Binding = System.Windows.Data.Binding;

namespace TelvoZo
{
    /// <summary>
    /// Логика взаимодействия для NavigationViewWindow.xaml
    /// </summary>
  
    
    public partial class NavigationViewWindow : System.Windows.Window
    {
        /// <summary>
        /// Handles the change-password dialog's primary button: it validates three password boxes,
        /// posts them to API_URL.CHANGE_PASSWORD and shows the server's message. Controls are found
        /// by name, so the dialog must contain simpleStackPanel, prgrssRing, oldPassword, password,
        /// passwordConfim and loginError. A missing name gives null from the as-cast, and the first
        /// member access on it throws.
        /// </summary>
        private async void PasswordChangeDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            // The deferral holds the button-click completion open across the awaits below.
            // Complete is called only on the success path, after the server's message has shown
            // for four seconds.
            var deferral = args.GetDeferral();
            // Any failed check below sets this flag. Every check runs, so all offending boxes are
            // marked at once instead of stopping at the first.
            bool anyError = false;

            // Disabling the primary button and blurring the form keep a second click from starting
            // another request while this one awaits.
            sender.IsPrimaryButtonEnabled = false;
            var simpleStackPanel = LogicalTreeHelper.FindLogicalNode(sender, "simpleStackPanel") as SimpleStackPanel;
            Utils.AnimateBlur(simpleStackPanel, 5);

            var prgrssRing = LogicalTreeHelper.FindLogicalNode(sender, "prgrssRing") as ModernWpf.Controls.ProgressRing;
            prgrssRing.Style = FindResource("MyProgressRing") as Style;
            prgrssRing.IsActive = true;

            var oldPassword = LogicalTreeHelper.FindLogicalNode(sender, "oldPassword") as System.Windows.Controls.PasswordBox;
            var password = LogicalTreeHelper.FindLogicalNode(sender, "password") as System.Windows.Controls.PasswordBox;
            var passwordConfirm = LogicalTreeHelper.FindLogicalNode(sender, "passwordConfim") as System.Windows.Controls.PasswordBox;
            var loginError = LogicalTreeHelper.FindLogicalNode(sender, "loginError") as System.Windows.Controls.TextBlock;
            
            // A box fails when it is blank, whitespace-only or shorter than four characters: "abc"
            // fails on length, four spaces fail on whitespace, "abcd" passes. The border turns
            // semi-transparent red (alpha 100 of 255), and nothing in this handler resets it.
            if (String.IsNullOrWhiteSpace(oldPassword.Password) || oldPassword.Password.Length < 4)
            {
                anyError = true;
                oldPassword.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 255, 0, 0));
                loginError.Text = "Введите пароль";
            };
            
            if (String.IsNullOrWhiteSpace(password.Password) || password.Password.Length < 4)
            {
                anyError = true;
                password.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 255, 0, 0));
                loginError.Text = "Введите пароль";
            };
            
            if (String.IsNullOrWhiteSpace(passwordConfirm.Password) || passwordConfirm.Password.Length < 4)
            {
                anyError = true;
                passwordConfirm.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 255, 0, 0));
                loginError.Text = "Введите пароль";
            };

            // This check runs even when the length checks failed, so its message overwrites
            // theirs. With password "abcd" and confirmation "abce", only this check fails and
            // loginError shows the mismatch text.
            if (!password.Password.Equals(passwordConfirm.Password))
            {
                anyError = true;
                loginError.Text = "Пароли не совпадают";
            };

            if (!anyError)
            {
                // The secondary button is disabled only once a request actually goes out; a
                // validation failure leaves it usable.
                sender.IsSecondaryButtonEnabled = false;

                try {
                    // The endpoint receives these three field names, oldPassword, password and
                    // repeatPassword, as a url-encoded form body.
                    Dictionary<string, string> postParameters = new Dictionary<string, string>();
                    postParameters.Add("oldPassword", oldPassword.Password);
                    postParameters.Add("password", password.Password);
                    postParameters.Add("repeatPassword", passwordConfirm.Password);

                    // The HTTP status is not inspected; whatever body comes back is parsed as
                    // JSON. A network failure, an unparsable body, or an empty body (which
                    // deserializes to null and then throws on .success) all land in the catch
                    // below.
                    var response = await httpClient.PostAsync(new Uri(API_URL.CHANGE_PASSWORD), new FormUrlEncodedContent(postParameters));
                    var responseContent = await response.Content.ReadAsStringAsync();

                    var forgotPasswordResponse = JsonConvert.DeserializeObject<ForgotPasswordResponse>(responseContent);

                    // The ring and the blur are cleared at once so the outcome can be read. The
                    // Effect is removed directly rather than through AnimateBlur, so the blur
                    // disappears without animation.
                    prgrssRing.IsActive = false;
                    simpleStackPanel.Effect = null;
                    sender.IsPrimaryButtonEnabled = true;

                    // When the server rejects the request, its message replaces the validation
                    // text and the form stays editable for another attempt.
                    if (!forgotPasswordResponse.success)
                    {
                        loginError.Text = forgotPasswordResponse.message.ToString();
                    }
                    else
                    {
                        // On success the title and both button texts are cleared, and a centered
                        // message replaces the whole form, so no input is left to submit again.
                        sender.Title = null;
                        sender.PrimaryButtonText = null;
                        sender.SecondaryButtonText = null;

                        sender.Content = new System.Windows.Controls.TextBlock { Text = forgotPasswordResponse.message.ToString(), HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };

                        // The message stays up for four seconds before the deferral is released.
                        // The final restore below then also runs on the dialog that no longer
                        // shows the form.
                        await Task.Delay(4000);

                        deferral.Complete();
                    }
                }
                catch (Exception ex)
                {
                    // The exception text is shown as-is in the error line, and the restore below
                    // still runs.
                    loginError.Text = ex.Message;
                }
            }

            // This runs on every path, including validation failures and caught exceptions, so the
            // ring, blur and both buttons are always restored.
            prgrssRing.IsActive = false;
            Utils.AnimateBlur(simpleStackPanel, 0);
            sender.IsPrimaryButtonEnabled = true;
            sender.IsSecondaryButtonEnabled = true;
        }

        /// <summary>
        /// Follows the same flow as the password-change handler, for a password-reset request. One
        /// email field is checked by Utils.IsValidEmailAddress and posted to
        /// API_URL.FORGOT_PASSWORD, and the reply is read into the same ForgotPasswordResponse
        /// shape. The dialog must contain controls named simpleStackPanel, prgrssRing, email and
        /// loginError.
        /// </summary>
        private async void ForgotPasswordDialog_PrimaryButtonClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
        {
            var deferral = args.GetDeferral();

            sender.IsPrimaryButtonEnabled = false;
            var simpleStackPanel = LogicalTreeHelper.FindLogicalNode(sender, "simpleStackPanel") as SimpleStackPanel;
            Utils.AnimateBlur(simpleStackPanel, 5);

            var prgrssRing = LogicalTreeHelper.FindLogicalNode(sender, "prgrssRing") as ModernWpf.Controls.ProgressRing;
            prgrssRing.Style = FindResource("MyProgressRing") as Style;
            prgrssRing.IsActive = true;

            var email = LogicalTreeHelper.FindLogicalNode(sender, "email") as System.Windows.Controls.TextBox;
            var loginError = LogicalTreeHelper.FindLogicalNode(sender, "loginError") as System.Windows.Controls.TextBlock;
            // An address that Utils.IsValidEmailAddress rejects gets a red border and an error
            // message. No request is sent, and control falls through to the restore at the end.
            if (!Utils.IsValidEmailAddress(email.Text))
            {
                email.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(100, 255, 0, 0));
                loginError.Text = "Некорректный email";
            } else
            {
                sender.IsSecondaryButtonEnabled = false;

                try {
                    Dictionary<string, string> postParameters = new Dictionary<string, string>();
                    postParameters.Add("email", email.Text);

                    // As in the change-password handler, the status code is ignored. Any failure,
                    // including a null deserialization result, is shown through the catch.
                    var response = await httpClient.PostAsync(new Uri(API_URL.FORGOT_PASSWORD), new FormUrlEncodedContent(postParameters));
                    var responseContent = await response.Content.ReadAsStringAsync();

                    var forgotPasswordResponse = JsonConvert.DeserializeObject<ForgotPasswordResponse>(responseContent);

                    prgrssRing.IsActive = false;
                    simpleStackPanel.Effect = null;
                    sender.IsPrimaryButtonEnabled = true;

                    // A server-side rejection leaves the form in place. Success replaces the form
                    // with the message and releases the deferral four seconds later.
                    if (!forgotPasswordResponse.success)
                    {
                        loginError.Text = forgotPasswordResponse.message.ToString();
                    }
                    else
                    {
                        sender.Title = null;
                        sender.PrimaryButtonText = null;
                        sender.SecondaryButtonText = null;

                        sender.Content = new System.Windows.Controls.TextBlock { Text = forgotPasswordResponse.message.ToString(), HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center };

                        await Task.Delay(4000);

                        deferral.Complete();
                    }
                }
                catch (Exception ex)
                {
                    loginError.Text = ex.Message;
                }
            }

            // The restore runs on every path. It re-enables both buttons even after a validation
            // failure, when the secondary button was never disabled.
            prgrssRing.IsActive = false;
            Utils.AnimateBlur(simpleStackPanel, 0);
            sender.IsPrimaryButtonEnabled = true;
            sender.IsSecondaryButtonEnabled = true;
        }

        /// <summary>
        /// Runs when a password box changes: it switches the box to Peek reveal mode through
        /// ModernWpf's helper and clears the error line as soon as the user edits. The box's direct
        /// parent must be a SimpleStackPanel that contains a TextBlock named loginError; otherwise
        /// the cast throws or loginError is null. The red border set by validation is not touched
        /// here.
        /// </summary>
        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            var pwBox = (System.Windows.Controls.PasswordBox)sender;
            ModernWpf.Controls.Primitives.PasswordBoxHelper.SetPasswordRevealMode(pwBox, PasswordRevealMode.Peek);
            var loginError = LogicalTreeHelper.FindLogicalNode((SimpleStackPanel)pwBox.Parent, "loginError") as System.Windows.Controls.TextBlock;
            loginError.Text = null;
        }

        /// <summary>
        /// Opens the registration dialog from a link TextBlock in another dialog. The sender's
        /// third ancestor is either a Grid whose parent is the ContentDialog, or the ContentDialog
        /// itself, and that dialog is hidden first. The new dialog is then built entirely in code,
        /// and element names are set so the LogicalTreeHelper lookups in this class's handlers can
        /// find them.
        /// </summary>
        private async void ClickRegistered_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // For a link in a horizontal StackPanel inside the form's SimpleStackPanel, the three
            // ancestors are that StackPanel, the SimpleStackPanel and then the wrapping Grid. Any
            // other nesting makes the final ContentDialog cast fail.
            var girdContainter = ((FrameworkElement)((FrameworkElement)((System.Windows.Controls.TextBlock)sender).Parent).Parent).Parent;
            var contentDialogParrent = girdContainter is Grid ? (ContentDialog)((Grid)girdContainter).Parent : (ContentDialog)girdContainter;
            contentDialogParrent.Hide();

            var contentDialog = new ContentDialog();
            ThemeManager.SetRequestedTheme(contentDialog, ElementTheme.Dark);
            contentDialog.Title = "Регистрация";

            // FindLogicalNode lookups, such as those in the password handlers above, search for
            // the name simpleStackPanel to blur the form.
            var simpleStackPanel = new SimpleStackPanel { Name = "simpleStackPanel"};
            simpleStackPanel.Width = 370;
            simpleStackPanel.Spacing = 12;
            simpleStackPanel.Orientation = System.Windows.Controls.Orientation.Vertical;

            var email = new System.Windows.Controls.TextBox();
            email.Name = "email";
            // Editing the email clears the error line and re-enables the register button, whatever
            // the agreement checkbox's state. The parent cast assumes the box stays a direct child
            // of simpleStackPanel.
            email.TextChanged += (object emailSender, System.Windows.Controls.TextChangedEventArgs args) => {
                var loginError = LogicalTreeHelper.FindLogicalNode((SimpleStackPanel)((System.Windows.Controls.TextBox)emailSender).Parent, "loginError") as System.Windows.Controls.TextBlock;
                loginError.Text = null;
                contentDialog.IsSecondaryButtonEnabled = true;
            };
            // Focus is requested on Loaded because a control that is not yet in the visual tree
            // cannot take keyboard focus.
            email.Loaded += (object obj, RoutedEventArgs rea) =>
            {
                email.Focus();
            };
            ModernWpf.Controls.Primitives.ControlHelper.SetPlaceholderText(email, "Email");
            simpleStackPanel.Children.Add(email);

            var password = new System.Windows.Controls.PasswordBox();
            // Clears the error the same way Password_PasswordChanged does, and also re-enables the
            // register button through the captured contentDialog.
            password.PasswordChanged += (object passwordSender, RoutedEventArgs args) => {
                System.Windows.Controls.PasswordBox pswBox = (System.Windows.Controls.PasswordBox)passwordSender;
                ModernWpf.Controls.Primitives.PasswordBoxHelper.SetPasswordRevealMode(pswBox, PasswordRevealMode.Peek);
                var loginError = LogicalTreeHelper.FindLogicalNode((SimpleStackPanel)pswBox.Parent, "loginError") as System.Windows.Controls.TextBlock;
                loginError.Text = null;
                contentDialog.IsSecondaryButtonEnabled = true;
            };
            password.Name = "password";
            ModernWpf.Controls.Primitives.ControlHelper.SetPlaceholderText(password, "Пароль");
            simpleStackPanel.Children.Add(password);

            // The name passwordConfim, with this exact spelling, must match the lookups that read
            // this box.
            var passwordConfim = new System.Windows.Controls.PasswordBox();
            passwordConfim.PasswordChanged += (object confirmSender, RoutedEventArgs args) => {
                System.Windows.Controls.PasswordBox pswBox = (System.Windows.Controls.PasswordBox)confirmSender;
                ModernWpf.Controls.Primitives.PasswordBoxHelper.SetPasswordRevealMode(pswBox, PasswordRevealMode.Peek);
                var loginError = LogicalTreeHelper.FindLogicalNode((SimpleStackPanel)pswBox.Parent, "loginError") as System.Windows.Controls.TextBlock;
                loginError.Text = null;
                contentDialog.IsSecondaryButtonEnabled = true;
            };
            passwordConfim.Name = "passwordConfim";
            ModernWpf.Controls.Primitives.ControlHelper.SetPlaceholderText(passwordConfim, "Подтвердите пароль");
            simpleStackPanel.Children.Add(passwordConfim);

            var agreede = new System.Windows.Controls.StackPanel();
            agreede.Orientation = System.Windows.Controls.Orientation.Horizontal;

            var checkboxAgreed = new System.Windows.Controls.Grid();
            checkboxAgreed.Width = 30;

            var checkbox = new System.Windows.Controls.CheckBox();
            // The agreement checkbox drives the register button: checking enables it and
            // unchecking disables it. The dialog is reached by walking five parents (the
            // checkbox's Grid, the agreede StackPanel, simpleStackPanel, the content Grid, then
            // the ContentDialog), so changing this nesting breaks the cast.
            checkbox.Click += (object checkboxSender, RoutedEventArgs args) => {
                
                System.Windows.Controls.CheckBox clickedCheckBox = (System.Windows.Controls.CheckBox)checkboxSender;
                
                var cd = (ContentDialog)((FrameworkElement)((FrameworkElement)((FrameworkElement)((FrameworkElement)clickedCheckBox.Parent).Parent).Parent).Parent).Parent;
                
                // IsChecked is nullable, but a two-state checkbox toggles only between true and
                // false, so Value does not throw here.
                if (clickedCheckBox.IsChecked.Value)
                {
                    cd.IsSecondaryButtonEnabled = true;
                } else
                {
                    cd.IsSecondaryButtonEnabled = false;
                }

                var loginError = LogicalTreeHelper.FindLogicalNode(simpleStackPanel, "loginError") as System.Windows.Controls.TextBlock;
                loginError.Text = null;
            };

            checkboxAgreed.Children.Add(checkbox);
            agreede.Children.Add(checkboxAgreed);

            var agreedeVertical = new System.Windows.Controls.StackPanel();
            agreedeVertical.Orientation = System.Windows.Controls.Orientation.Vertical;

            var agreedeTopHorisontal = new System.Windows.Controls.StackPanel();
            agreedeTopHorisontal.Orientation = System.Windows.Controls.Orientation.Horizontal;

            var textBlockTop = new System.Windows.Controls.TextBlock { Text = "Я принимаю " };
            agreedeTopHorisontal.Children.Add(textBlockTop);

            // The link TextBlocks are plain text styled green and underlined, with a hand cursor.
            // Their preview mouse-down handlers supply the link behaviour.
            var policyBlock = new System.Windows.Controls.TextBlock { Text = "политику конфиденциальности", TextDecorations = TextDecorations.Underline, Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#00D700")), Cursor = System.Windows.Input.Cursors.Hand};
            policyBlock.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(PrivacyPolitic_PreviewMouseLeftButtonDown);
            agreedeTopHorisontal.Children.Add(policyBlock);
            
            agreedeVertical.Children.Add(agreedeTopHorisontal);

            var agreedeBootonHorisontal = new System.Windows.Controls.StackPanel();
            agreedeBootonHorisontal.Orientation = System.Windows.Controls.Orientation.Horizontal;

            var textBlockeBooton = new System.Windows.Controls.TextBlock { Text = "и " };
            agreedeBootonHorisontal.Children.Add(textBlockeBooton);

            var termsConditionBlock = new System.Windows.Controls.TextBlock { Text = "условия использования", TextDecorations = TextDecorations.Underline, Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#00D700")), Cursor = System.Windows.Input.Cursors.Hand };
            termsConditionBlock.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(TermsCondition_PreviewMouseLeftButtonDown);
            agreedeBootonHorisontal.Children.Add(termsConditionBlock);
            
            agreedeVertical.Children.Add(agreedeBootonHorisontal);
            agreede.Children.Add(agreedeVertical);

            simpleStackPanel.Children.Add(agreede);

            var backToLoginStackPanel = new System.Windows.Controls.StackPanel();
            backToLoginStackPanel.Orientation = System.Windows.Controls.Orientation.Horizontal;
            var textBlockBackToLogin = new System.Windows.Controls.TextBlock { Text = "Уже регистрировались? " };            
            backToLoginStackPanel.Children.Add(textBlockBackToLogin);

            var loginBlock = new System.Windows.Controls.TextBlock { Text = "Войти", TextDecorations = TextDecorations.Underline, Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#00D700")), Cursor = System.Windows.Input.Cursors.Hand };
            // The back-to-login handler walks up the same way as this method, so this link must
            // stay at the same depth: inside backToLoginStackPanel, inside simpleStackPanel,
            // inside the content Grid.
            loginBlock.PreviewMouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(BackToLogin_PreviewMouseLeftButtonDown);
            backToLoginStackPanel.Children.Add(loginBlock);

            simpleStackPanel.Children.Add(backToLoginStackPanel);

            // The error line is named loginError so that each field's change handler can find and
            // clear it.
            var loginErrorBlock = new System.Windows.Controls.TextBlock { Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red)};
            loginErrorBlock.Name = "loginError";
            simpleStackPanel.Children.Add(loginErrorBlock);
            
            // Progress ring
            var progressRing = new ModernWpf.Controls.ProgressRing { HorizontalAlignment = System.Windows.HorizontalAlignment.Center, VerticalAlignment = System.Windows.VerticalAlignment.Center, Name = "prgrssRing", IsActive = false };
            // The Grid puts the ring and the form in the same cell, so the ring shows centered on
            // top of the blurred form.
            var contenGridDialog = new System.Windows.Controls.Grid();
            contenGridDialog.Children.Add(simpleStackPanel);
            contenGridDialog.Children.Add(progressRing);
            contentDialog.Content = contenGridDialog;

            // The primary button cancels and the secondary button registers. The secondary button
            // is the default, and it starts disabled until the checkbox is checked or a field is
            // edited.
            contentDialog.PrimaryButtonText = "Отмена";
            contentDialog.SecondaryButtonText = "Зарегистрироваться";
            contentDialog.DefaultButton = ContentDialogButton.Secondary;

            contentDialog.IsSecondaryButtonEnabled = false;
            // RegisterContentDialog_PrimaryButtonClick handles the registration request and is
            // attached here to the secondary (register) button. Closing goes through
            // ContentDialog_Closed.
            contentDialog.SecondaryButtonClick += new TypedEventHandler<ContentDialog, ContentDialogButtonClickEventArgs>(RegisterContentDialog_PrimaryButtonClick);
            contentDialog.Closed += new TypedEventHandler<ContentDialog, ContentDialogClosedEventArgs>(ContentDialog_Closed);

            ContentDialogResult result = await contentDialog.ShowAsync();

            if (result == ContentDialogResult.None)
            {
                contentDialog.Hide();
            }
        }

        /// <summary>
        /// Hides the dialog that holds the "Войти" link and opens the login flow by calling
        /// Login_Click with null arguments, so Login_Click must not depend on its sender or event
        /// args.
        /// </summary>
        private void BackToLogin_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
            // When the link sits in backToLoginStackPanel inside simpleStackPanel, its third
            // ancestor is the content Grid. The ContentDialog branch covers a layout where the
            // dialog itself is the third ancestor.
            var girdContainter = ((FrameworkElement)((FrameworkElement)((System.Windows.Controls.TextBlock)sender).Parent).Parent).Parent;
            var contentDialogParrent = girdContainter is Grid ? (ContentDialog)((Grid)girdContainter).Parent : (ContentDialog)girdContainter;
            contentDialogParrent.Hide();

            Login_Click(null, null);
        }

        /// <summary>
        /// Runs once for the WebView2's first completed navigation: it hides the player's progress
        /// ring, unsubscribes itself so later navigations do not run it, and only then starts
        /// listening for source changes. Because SourceChanged is subscribed here rather than
        /// earlier, the about:blank check never sees sources set before this navigation finished.
        /// </summary>
        private void CoreWebView2_NavigationCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            SetPlayerProgressRingVisibility(Visibility.Collapsed);
            webView.CoreWebView2.NavigationCompleted -= CoreWebView2_NavigationCompleted;
            webView.CoreWebView2.SourceChanged += CoreWebView2_SourceChanged;
        }
        #region Thread-Video Player

        /// <summary>
        /// When the web view's source becomes about:blank, this handler unsubscribes itself, clears
        /// paymentToken, handles the current channel's selection again and re-hooks mouse movement.
        /// Any other source change is ignored, and the handler stays attached.
        /// </summary>
        public async void CoreWebView2_SourceChanged(object sender, CoreWebView2SourceChangedEventArgs e)
        {
            // String.Format with no arguments returns the literal unchanged, so this is an exact
            // ordinal comparison with about:blank; any other spelling of the address does not
            // match.
            if (webView.Source.ToString().Equals(String.Format("about:blank")))
            {
                webView.CoreWebView2.SourceChanged -= CoreWebView2_SourceChanged;
                this.paymentToken = null;
                HandleChannelsListViewSelection(CurrentChannelV4);
                HookMouseMove();
            }
        }

        /// <summary>
        /// Empties the page's payment-form element through a jQuery call in the web view and
        /// re-hooks mouse movement. It then fades the title bar, the navigation view and
        /// controlsEpgPacksContainer back in, all with the same duration of 200.
        /// </summary>
        private void BuySubscribeCancel_Click()
        {
            WEBVIEW__ExecuteScriptAsync(string.Format("$('#payment-form').empty()"));
            HookMouseMove();
            Utils.FadeIn(TitleBar, 200);
            Utils.FadeIn(navigationView, 200);
            Utils.FadeIn(controlsEpgPacksContainer, 200);
        }
        #endregion

        /// <summary>
        /// Marks second and later clicks of a sequence as handled at the preview stage, so list
        /// items never receive double-clicks; the first click still passes through.
        /// </summary>
        private void ChannelsListViewItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if(e.ClickCount >= 2)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Every right-button press on a channel item is swallowed during preview.
        /// </summary>
        private void ChannelsListViewItem_PreviewMouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Applies the local-time setting. It computes a time-zone hour value, stores it with
        /// UseLocalTime and the combo-box index, passes it to Utils.SetCurrentTimeZone, and reloads
        /// the cached playlist only when the stored value changed. Both paths then report the
        /// choice to analytics and handle the current channel again unless it is locked.
        /// </summary>
        private async void UseLocalTime()
        {
            if (TelvoZo.Properties.Settings.Default.UseLocalTime)
            {
                // For a local base offset of +5, hour_now_utc_offset is 3 - 5 = -2, so
                // date_time_now_utc is the local clock minus two hours, which is the clock at
                // UTC+3. BaseUtcOffset ignores daylight saving and .Hours drops minutes, so a
                // +5:30 zone counts as +5.
                int hour_now_utc_offset = 3 - (TimeZoneInfo.Local.BaseUtcOffset).Hours;
                DateTime date_time_now_utc = DateTime.Now.AddHours(hour_now_utc_offset);
                // This takes the whole-hour part of the gap between Utils.GetLocalMoscowDataTime
                // and that estimate, truncated toward zero. When the two are less than an hour
                // apart it is 0, and the stored zone is the plain local base offset, for example
                // 5.
                int result_time_offset = (Utils.GetLocalMoscowDataTime() - date_time_now_utc).Hours;
                    

                // Both branches store the same values. Only a changed zone triggers the awaited
                // playlist reload, so an unchanged setting skips the reload.
                if (TelvoZo.Properties.Settings.Default.TimeZone != TimeZoneInfo.Local.BaseUtcOffset.Hours - result_time_offset)
                {
                    TelvoZo.Properties.Settings.Default.TimeZone = TimeZoneInfo.Local.BaseUtcOffset.Hours - result_time_offset;
                    TelvoZo.Properties.Settings.Default.UseLocalTime = true;
                    // TimeComboBox gets 0 for local time and 1 for the fixed zone below, which
                    // keeps the combo-box index in step with the mode.
                    TelvoZo.Properties.Settings.Default.TimeComboBox = 0;
                    Utils.SetCurrentTimeZone(TelvoZo.Properties.Settings.Default.TimeZone);
                    await ((App)System.Windows.Application.Current).RequestForCachedPlaylist();
                } else {
                    TelvoZo.Properties.Settings.Default.TimeZone = TimeZoneInfo.Local.BaseUtcOffset.Hours - result_time_offset;
                    TelvoZo.Properties.Settings.Default.UseLocalTime = true;
                    TelvoZo.Properties.Settings.Default.TimeComboBox = 0;
                    Utils.SetCurrentTimeZone(TelvoZo.Properties.Settings.Default.TimeZone);
                }

                App.moduleAppMetrcia.SendSettings("время", "местное");
                
            } else
            {
                // The fixed zone value 3 is used when local time is off. Again, the playlist is
                // reloaded only when the stored value differs.
                if (TelvoZo.Properties.Settings.Default.TimeZone != 3)
                {
                    TelvoZo.Properties.Settings.Default.TimeZone = 3;
                    TelvoZo.Properties.Settings.Default.UseLocalTime = false;
                    TelvoZo.Properties.Settings.Default.TimeComboBox = 1;
                    Utils.SetCurrentTimeZone(TelvoZo.Properties.Settings.Default.TimeZone);
                    await ((App)System.Windows.Application.Current).RequestForCachedPlaylist();
                } else {
                    TelvoZo.Properties.Settings.Default.TimeZone = 3;
                    TelvoZo.Properties.Settings.Default.UseLocalTime = false;
                    TelvoZo.Properties.Settings.Default.TimeComboBox = 1;
                    Utils.SetCurrentTimeZone(TelvoZo.Properties.Settings.Default.TimeZone);
                }
                
                App.moduleAppMetrcia.SendSettings("время", "московское");
            }

            // The current channel is handled again after the change unless it is locked; a null
            // IsLock counts as unlocked.
            if (this.CurrentChannelV4 != null)
            {
                if (!this.CurrentChannelV4.IsLock.GetValueOrDefault())
                {
                    HandleChannelsListViewSelection(CurrentChannelV4);
                }
            }
        }

        /// <summary>
        /// When SaveQualitySettings is on, records the chosen bitrate name under the current
        /// channel's our_id and writes the whole dictionary back as JSON into ChannelsQuality,
        /// replacing the previous string. CurrentChannelV4 and its our_id must be non-null, since
        /// our_id.Value throws otherwise.
        /// </summary>
        private void UseSaveQualitySettings(Bitrate bitrate)
        {
            if (TelvoZo.Properties.Settings.Default.SaveQualitySettings)
            {
                // Existing entries are overwritten and new ones are added, so each channel keeps
                // only its latest choice.
                if(App.SettingsSavedQuality.ChannelsQualityDictionary.ContainsKey(this.CurrentChannelV4.our_id.Value))
                {
                    App.SettingsSavedQuality.ChannelsQualityDictionary[this.CurrentChannelV4.our_id.Value] = bitrate.name;
                }
                else
                {
                    App.SettingsSavedQuality.ChannelsQualityDictionary.Add(this.CurrentChannelV4.our_id.Value, bitrate.name);
                }
                TelvoZo.Properties.Settings.Default.ChannelsQuality = JsonConvert.SerializeObject(App.SettingsSavedQuality.ChannelsQualityDictionary);
            }
        }

        /// <summary>
        /// Releases any mouse capture the programme list holds as soon as the mouse moves while
        /// capture is active.
        /// </summary>
        private void TvProgrammListView_MouseMove_ReleaseMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if(this.tvProgrammListView.IsMouseCaptured)
            {
                this.tvProgrammListView.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// TimeZoneInfo.ClearCachedData discards cached zone data, so later reads of
        /// TimeZoneInfo.Local reflect the system's current zone.
        /// </summary>
        private void TimeZoneInfoClearCacheData()
        {
            TimeZoneInfo.ClearCachedData();
        }

        private void ChangeTvProgrammTime()
        {
        }

        /// <summary>
        /// Selects the menu item at index 1, so the navigation view must have at least two menu
        /// items.
        /// </summary>
        private void CloseSettings()
        {
            this.navigationView.SelectedItem = this.navigationView.MenuItems[1];
        }

        /// <summary>
        /// Applies a quality the user chose. It stores the name as the global Quality setting and
        /// per channel, reports it, and starts playback. It then asks the page's hls.js instance to
        /// switch to the level whose height matches the name.
        /// </summary>
        public async void QualitySelectionChanged(Bitrate selectionBitrate)
        {
            TelvoZo.Properties.Settings.Default.Quality = selectionBitrate.name;
            UseSaveQualitySettings(selectionBitrate);
            App.moduleAppMetrcia.SendFuncPlayer("качество", selectionBitrate.name);

            // When a bitrate named "Авто" exists, its URL is played instead of the selected one,
            // and the level is then chosen by index below. Otherwise the selected bitrate's own
            // URL is played.
            var AUTO = Bitrates.Where<Bitrate>(
                    bitrate =>
                    {
                        return bitrate.name == "Авто";
                    }).FirstOrDefault();
            
            if(AUTO != null)
            {
                Play(AUTO.url);
            }
            else
            {
                Play(selectionBitrate.url);
            }
            
            
            // ExecuteScriptAsync returns the result as JSON text, or "null" when hls.levels is
            // null or undefined; in that case no level is forced.
            string hlsLevels = await webView.CoreWebView2.ExecuteScriptAsync("hls.levels");

            if (hlsLevels != "null")
            {
                List<HlsLevel> levels = JsonConvert.DeserializeObject<List<HlsLevel>>(hlsLevels);

                if (levels.Count == 0) return;

                foreach (HlsLevel level in levels)
                {
                    // Heights are compared with the quality name as strings. A name of "720"
                    // matches a level of height 720, and hls.currentLevel is set to that level's
                    // index; a name such as "Авто" matches nothing, so no level is forced. With
                    // duplicate heights the first match wins.
                    if(level.height.ToString() == TelvoZo.Properties.Settings.Default.Quality)
                    {
                        int levelIndex = levels.IndexOf(level);
                        await webView.CoreWebView2.ExecuteScriptAsync($"hls.currentLevel={levelIndex};");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A reconnect variant of QualitySelectionChanged with the steps in a different order.
        /// hls.levels is read before Play, so level indices come from the stream loaded before the
        /// reconnect, and when hls.levels is "null" nothing is played at all. There is no early
        /// return for an empty list; an empty list simply matches no level.
        /// </summary>
        public async void HlsReconnect(Bitrate selectionBitrate)
        {
            TelvoZo.Properties.Settings.Default.Quality = selectionBitrate.name;
            UseSaveQualitySettings(selectionBitrate);
            App.moduleAppMetrcia.SendFuncPlayer("качество", selectionBitrate.name);

            string hlsLevels = await webView.CoreWebView2.ExecuteScriptAsync("hls.levels");

            if (hlsLevels != "null")
            {
                List<HlsLevel> levels = JsonConvert.DeserializeObject<List<HlsLevel>>(hlsLevels);

                var AUTO = Bitrates.Where<Bitrate>(
                    bitrate =>
                    {
                        return bitrate.name == "Авто";
                    }).FirstOrDefault();

                if (AUTO != null)
                {
                    Play(AUTO.url);
                }
                else
                {
                    Play(selectionBitrate.url);
                }

                foreach (HlsLevel level in levels)
                {
                    if (level.height.ToString() == TelvoZo.Properties.Settings.Default.Quality)
                    {
                        int levelIndex = levels.IndexOf(level);
                        await webView.CoreWebView2.ExecuteScriptAsync($"hls.currentLevel={levelIndex};");
                        break;
                    }
                }
            }
        }
    }
}
