/*
 * Runs the player window's input handling, its fading on-screen chrome, a one-off store rating
 * prompt, the advertising slot sequence and the account dialog. An idle tick checks what sits
 * under the mouse and fades out the title bar, navigation view and control panel; the show path
 * fades them back in. An ad slot begins at CheckAdAndSendEvents, which reports the slot and calls
 * ShowAds; ShowAds calls PlayAds_HandleChannel, which picks a block and starts it in the web page
 * through PlayAds_YandexSDK. AdComplete counts finished blocks and either loops back to ShowAds or
 * calls EndShowAds, which resets the state and brings the controls back. The adplayed and
 * dontHandleChannel flags, moduleAd.FirstStart and moduleAd.ShowBlocksCounter are shared by these
 * steps, so they must be set and cleared in the order shown.
 */
using TelvoZo.Components;
using TelvoZo.V4;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Windows.Services.Store;
using TelvoZo.Shared.Modules;
using System.Runtime.Caching;
using Yandex.Metrica;

namespace TelvoZo
{
    public partial class NavigationViewWindow : Window
    {
        #region UserInputEvents
        /// <summary>
        /// Wheel up raises the saved Volume by one and wheel down lowers it by one, kept within 0
        /// to 100. For example, at 100 a wheel-up leaves it at 100. A Delta of zero changes
        /// nothing, but the volume text is still shown.
        /// </summary>
        public void BackgroundButton_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (e.Delta > 0)
            {
                if (Properties.Settings.Default.Volume < 100)
                    Properties.Settings.Default.Volume++;
            }
            else if (e.Delta < 0)
            {
                if (Properties.Settings.Default.Volume > 0)
                    Properties.Settings.Default.Volume--;
            }

            ShowVolumeTextPlayer();
        }

        /// <summary>
        /// Hides the chrome once the pointer rests on the background or caption surface, or over
        /// nothing. Hovering any other branch of mainGrid returns early, so the timer keeps ticking
        /// and checks again on the next tick.
        /// </summary>
        private void MouseMoveTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // UnHookMouseMove sets the field to null, and a tick that arrives after that does
                // nothing.
                if (mouseMoveTimer != null)
                {
                    var directlyOverControl = System.Windows.Input.Mouse.DirectlyOver;
                    if (directlyOverControl != null)
                    {
                        // The lookup reduces the hovered element to its branch directly under
                        // mainGrid, so every nested part of a panel counts as that panel.
                        var topMostControl = GetControlTopMostParent((DependencyObject)directlyOverControl);
                        // Only these two names count as idle. A top element that is not a
                        // FrameworkElement also falls through to hiding.
                        if (topMostControl is FrameworkElement && (!"backgroundButton".Equals(((FrameworkElement)topMostControl).Name) && !"captionButton".Equals(((FrameworkElement)topMostControl).Name)))
                            return;
                    }

                    // The timer is stopped before hiding, so the fade runs once per idle period
                    // instead of on every tick.
                    mouseMoveTimer.Stop();
                    // This call puts the fade class on the page element whose id is controls. The
                    // call is not awaited, so the native fades below start without waiting for the
                    // script.
                    webView.CoreWebView2.ExecuteScriptAsync($"document.getElementById('controls').className = 'fade';");
                    HideNavigationViewAndControls();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Climbs the visual tree from the control and returns the ancestor just below the element
        /// named mainGrid. Example: Button, then Border, then a StackPanel, then mainGrid. The
        /// climb starts at the Border, moves to the StackPanel, sees that the next parent is
        /// mainGrid and returns the StackPanel. If mainGrid is never met, the climb ends at the
        /// topmost ancestor. If the control has no parent, or its parent is the Window, the control
        /// itself comes back. Any exception returns null.
        /// </summary>
        private DependencyObject GetControlTopMostParent(DependencyObject control)
        {
            try
            {
                var dependencyObjectParent = System.Windows.Media.VisualTreeHelper.GetParent(control);

                if (dependencyObjectParent == null || dependencyObjectParent is Window)
                    return control;

                var parent = dependencyObjectParent;
                // The parent variable only serves as the loop flag. It is set to null to leave the
                // loop, while dependencyObjectParent carries the result.
                while (parent != null && !(parent is FrameworkElement && ((FrameworkElement)parent).Name.Equals("mainGrid")))
                {
                    var newParent = System.Windows.Media.VisualTreeHelper.GetParent(dependencyObjectParent);
                    if(newParent != null)
                    {
                        if ((!(newParent is FrameworkElement && ((FrameworkElement)newParent).Name.Equals("mainGrid"))))
                            dependencyObjectParent = newParent;
                        else
                            parent = null;
                    }
                    else
                        parent = null;
                }

                return dependencyObjectParent;
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region ControlsUI
        /// <summary>
        /// Deselects the EPG entry, closes the pane and fades out the three chrome parts, each with
        /// a duration argument of 200.
        /// </summary>
        public void HideNavigationViewAndControls()
        {
            UnselectNavigationView();
            navigationView.IsPaneOpen = false;

            Utils.FadeOut(TitleBar, 200);
            Utils.FadeOut(navigationView, 200);
            Utils.FadeOut(controlsEpgPacksContainer, 200);
        }

        /// <summary>
        /// Mirrors the hide path. The navigation view stays hidden while the current player is in
        /// full-screen mode, but the title bar and controls still appear.
        /// </summary>
        public void ShowNavigationViewAndControls()
        {
            UnselectNavigationView();
            navigationView.IsPaneOpen = false;
            Utils.FadeIn(TitleBar, 200);

            // This needs a navigation model titled MainPlayer whose RouteViewModel is a
            // MainPlayerViewModel. If that model is missing, the null result makes the chain
            // throw.
            if (!((((base.DataContext as NavigationViewWindowViewModel).NavigationService.NavigationModels.Where((NavigationModel model) => model.Title == "MainPlayer")
                .FirstOrDefault()).RouteViewModel as MainPlayerViewModel).CurrentVM).IsFullScreenMode) {
                Utils.FadeIn(navigationView, 200);
            }

            Utils.FadeIn(controlsEpgPacksContainer, 200);
        }

        /// <summary>
        /// Deselects the selected item only when its Tag is a boxed Int32 equal to 9999. A Tag
        /// holding the string "9999" fails the type test and stays selected.
        /// </summary>
        private void UnselectNavigationView()
        {
            var epgElement = navigationView.SelectedItem as ModernWpf.Controls.NavigationViewItem;
            if (epgElement != null && epgElement.Tag is Int32 && Int32.Parse(epgElement.Tag.ToString()) == 9999)
                epgElement.IsSelected = false;
        }

        /// <summary>
        /// Stops the timer, detaches the tick handler and clears the field. A second call finds
        /// null and does nothing.
        /// </summary>
        public void UnHookMouseMove()
        {
            if (mouseMoveTimer != null)
            {
                mouseMoveTimer.Stop();
                mouseMoveTimer.Tick -= MouseMoveTimer_Tick;
                mouseMoveTimer = null;
            }
        }

        /// <summary>
        /// Runs only in the store build while in full screen. The flag blocks a second check while
        /// this one is awaiting and is cleared at the end. TimeSpan.Days counts whole days only, so
        /// 7 days and 23 hours gives 7, which does not pass "&gt; 7".
        /// </summary>
        private async void CheckToShowRateRequst()
        {
            if (!checkedShowRateRequest && Properties.Settings.Default.IsStoreVersion && Properties.Settings.Default.IsFullScreen)
            {
                checkedShowRateRequest = true;
                var oldRequestDate = Properties.Settings.Default.RateRequestDate;
                var rateRequest = Properties.Settings.Default.RateRequest;
                // Never answered: the prompt appears after more than 7 days. Any answer other than
                // succeeded: the prompt appears after more than 30 days. Example: RateRequest is
                // "cancel" and the last prompt was 20 days ago. The first test fails because the
                // value is not blank, and the second fails because 20 is not above 30, so nothing
                // is shown; at 31 days the prompt appears.
                if ((String.IsNullOrWhiteSpace(rateRequest) && (App.AppDateTime - oldRequestDate).Days > 7) ||
                    (!"succeeded".Equals(rateRequest) && (App.AppDateTime - oldRequestDate).Days > 30))
                {
                    try
                    {
                        var rateDialog = new ModernWpf.Controls.ContentDialog();
                        // The Store's own rate-and-review UI runs first. Its Status then decides
                        // the content of the small follow-up dialog and the word saved in
                        // RateRequest.
                        var rateResult = await IAPWrapper.RequestRateAndReviewAppAsync();
                        switch (rateResult.Status)
                        {
                            case StoreRateAndReviewStatus.Succeeded:
                                rateDialog.Content = new TextBlock() { Text = "Спасибо за ваш отзыв!", VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
                                Properties.Settings.Default.RateRequest = "succeeded";
                                break;
                            case StoreRateAndReviewStatus.CanceledByUser:
                                // A cancel shows no follow-up dialog, and the null makes the
                                // display step below skip it.
                                rateDialog = null;
                                Properties.Settings.Default.RateRequest = "cancel";
                                break;
                            case StoreRateAndReviewStatus.NetworkError:
                                var innerNwStackPanel = new StackPanel() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Orientation = Orientation.Vertical };
                                innerNwStackPanel.Children.Add(new TextBlock() { Text = "Не удалось отправить отзыв" });
                                innerNwStackPanel.Children.Add(new TextBlock() { Text = "Ошибка сети" });
                                rateDialog.Content = innerNwStackPanel;
                                Properties.Settings.Default.RateRequest = "networkError";
                                break;
                            case StoreRateAndReviewStatus.Error:
                                var innerOtherStackPanel = new StackPanel() { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center, Orientation = Orientation.Vertical };
                                innerOtherStackPanel.Children.Add(new TextBlock() { Text = "Не удалось отправить отзыв" });
                                // The Error case shows ExtendedError's message as the second line
                                // of the dialog.
                                innerOtherStackPanel.Children.Add(new TextBlock() { Text = rateResult.ExtendedError.Message });
                                rateDialog.Content = innerOtherStackPanel;
                                Properties.Settings.Default.RateRequest = "otherError";
                                break;
                            default:
                                break;
                        }
                        // The date is saved for every status, including unlisted ones, so the
                        // 7-day or 30-day wait starts again from now.
                        Properties.Settings.Default.RateRequestDate = App.AppDateTime;
                        Properties.Settings.Default.Save();
                        if (rateDialog != null)
                        {
                            // ShowAsync is not awaited, so the 3-second delay runs while the
                            // dialog is open, and Hide then closes it.
                            rateDialog.ShowAsync();
                            await Task.Delay(3000);
                            rateDialog.Hide();
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                    
                }
                // Clearing the flag lets a later call run the date check again.
                checkedShowRateRequest = false;
            }

        }
        #endregion

        #region Ads
        /// <summary>
        /// Reports each ad slot to analytics and, when ads may play for a user without a
        /// subscription, starts the ad sequence. The reason sent for a slot that cannot play is
        /// subscription, first start, or timeout, in that order of precedence. The Mediascope
        /// session is restarted with false whenever ads cannot play.
        /// </summary>
        private void CheckAdAndSendEvents()
        {
            if (!moduleAd.CanPlayAds)
            {
                moduleMediascope.SendStopData(false);
                moduleMediascope.SendStartData(false);

                if (IsSubscribeExist())
                {
                    App.moduleAppMetrcia.SendSlot(moduleAd, "недоступен", "онлайн", "причина", "подписка");
                }
                else if (App.moduleAppMetrcia.PreviousChannel != null && !IsSubscribeExist() && moduleAd.Ads != null)
                {
                    // FirstStart is cleared here only when a previous channel exists and the Ads
                    // list is not null. In the later first-start branch it stays set.
                    if (moduleAd.FirstStart)
                    {
                        App.moduleAppMetrcia.SendSlot(moduleAd, "недоступен", "онлайн", "причина", "запрещен показ");
                        moduleAd.FirstStart = false;
                    }
                    else
                    {
                        App.moduleAppMetrcia.SendSlot(moduleAd, "недоступен", "онлайн", "причина", "таймаут");
                    }
                      
                }
                else if (moduleAd.FirstStart)
                {
                    App.moduleAppMetrcia.SendSlot(moduleAd, "недоступен", "онлайн", "причина", "запрещен показ");
                }
                else
                {
                    App.moduleAppMetrcia.SendSlot(moduleAd, "недоступен", "онлайн", "причина", "таймаут");
                }

                // Every outcome of the cannot-play branch also reports that no ad is shown.
                App.moduleAppMetrcia.SendSlotShowAdStatus("показ рекламы", "нет");

            }
            else if (moduleAd.CanPlayAds && !IsSubscribeExist())
            {
                moduleMediascope.SendStopData(false);

                // The word for "yes" is sent when the Ads list holds at least one entry, and the
                // word for "no" when it is null or empty.
                var adExist = (moduleAd.Ads != null && moduleAd.Ads.Any()) ? "есть" : "нет";
                // On first start the slot is reported as unavailable, yet ShowAds below still runs
                // and makes the first-start decision itself.
                if (moduleAd.FirstStart)
                {
                    App.moduleAppMetrcia.SendSlot(moduleAd, "недоступен", "онлайн", "причина", "запрещен показ");
                }
                else
                {
                    App.moduleAppMetrcia.SendSlot(moduleAd, "доступен", "онлайн", "реклама", adExist);
                }

                // The flag is raised before ShowAds, so channel handling stays held off while
                // blocks play.
                dontHandleChannel = true;
                ShowAds();
            }
            else if (IsSubscribeExist())
            {
                App.moduleAppMetrcia.SendSlot(moduleAd, "недоступен", "онлайн", "причина", "подписка");
            }
        }

        /// <summary>
        /// Decides whether another block plays. On first start, which it clears, a block plays only
        /// if the channel allows first-start ads and has blocks. Otherwise it reports no ad,
        /// releases the flags and restarts Mediascope without EndShowAds, so stopAds and the ad
        /// timer are not touched. On later calls, a positive block count plays the next block and
        /// zero ends the sequence.
        /// </summary>
        private void ShowAds()
        {
            if (moduleAd.FirstStart)
            {
                moduleAd.FirstStart = false;

                if (moduleAd.CurrentChannel_AllowFirstStart() && moduleAd.CurrentChannel_AdsCount() > 0) { PlayAds_HandleChannel(); }
                else
                {
                    App.moduleAppMetrcia.SendSlotShowAdStatus("показ рекламы", "нет");
                    dontHandleChannel = false;
                    adplayed = false;
                    moduleMediascope.SendStartData(false);
                }
            }
            else
            {
                if (moduleAd.CurrentChannel_AdsCount() > 0) { PlayAds_HandleChannel(); }
                else
                {
                    dontHandleChannel = false;
                    adplayed = false;
                    EndShowAds();
                }
            }
        }

        #region YandexSDK
        /// <summary>
        /// Hides the chrome, waits 300 ms and starts the chosen block in the page. The block's
        /// fields are inlined into the script as single-quoted string literals. The third argument,
        /// code, is passed only when type_sdk equals "yandex". If no block is active by then,
        /// nothing is started.
        /// </summary>
        private async void PlayAds_YandexSDK()
        {
            await HiderControlsBeforePlayAds();

            HideNavigationViewAndControls();

            await Task.Delay(300);

            if (moduleAd.adActive != null)
            {
                moduleMediascope.SendStopData(false);
                moduleMediascope.SendStartData(true);

                if (moduleAd.adActive.type_sdk == "yandex")
                {
                    var js = $"YANDEX_NEW_PlayAds_MAIN('{moduleAd.adActive.url}','{moduleAd.adActive.type_sdk}','{moduleAd.adActive.code}')";
                    await webView.ExecuteScriptAsync(js);
                }
                else
                {
                    await webView.ExecuteScriptAsync($"YANDEX_NEW_PlayAds_MAIN('{moduleAd.adActive.url}' , '{moduleAd.adActive.type_sdk}')");
                }
            }
        }
        #endregion

        private async Task HiderControlsBeforePlayAds()
        {
        }

        /// <summary>
        /// The adplayed guard turns repeat calls into no-ops until a path clears it. The channel
        /// rule picks between two paths. When untargeted ads are not allowed, a block is requested
        /// with true and the flags stay raised while it plays. Otherwise the flags are released
        /// first and a block is requested with false.
        /// </summary>
        private void PlayAds_HandleChannel()
        {
            if (adplayed)
                return;

            adplayed = true;
            dontHandleChannel = true;

            if (moduleAd.CanPlayAds)
            {
                if (!moduleAd.CurrentChannelAllowNotTargetAds())
                {
                    // adActive and adError are cleared first, so the null test after
                    // GetBlockForShow reads only what that call left.
                    moduleAd.adActive = null;
                    moduleAd.adError = null;

                    moduleAd.GetBlockForShow(true);

                    if (moduleAd.adActive != null)
                    {
                        PlayAds_YandexSDK();
                    }
                    else
                    {
                        // With no block to play, the slot is reported as showing nothing and the
                        // sequence advances as if a block had finished.
                        App.moduleAppMetrcia.SendSlotShowAdStatus("показ рекламы", "нет");
                        // Cleared first, so AdComplete can start the next block.
                        dontHandleChannel = false;
                        adplayed = false;
                        AdComplete();
                    }
                }
                else
                {
                    moduleAd.adActive = null;
                    moduleAd.adError = null;
                    // On this path the flags are released before the request, so a block started
                    // here runs with adplayed and dontHandleChannel already cleared.
                    dontHandleChannel = false;
                    adplayed = false;

                    moduleAd.GetBlockForShow(false);
                    if (moduleAd.adActive != null)
                    {
                        PlayAds_YandexSDK();
                    }
                    else
                    {
                        App.moduleAppMetrcia.SendSlotShowAdStatus("показ рекламы", "нет");
                        AdComplete();
                        dontHandleChannel = false;
                        adplayed = false;
                    }
                }
            }
            else
            {
                // Ads were turned off in the meantime, so the flags are only released and nothing
                // is reported.
                dontHandleChannel = false;
                adplayed = false;
            }
        }

        /// <summary>
        /// Closes one finished block and moves the counter on. Example: with a channel count of 2,
        /// the first completion gives 1, and since 1 &lt; 2 ShowAds runs again. The second
        /// completion gives 2, which is not below 2, so EndShowAds runs and sets the counter back
        /// to 0. With a count of 0 the counter becomes 1 and the sequence ends at once.
        /// </summary>
        private void AdComplete()
        {
            moduleMediascope.SendStopData(true);

            moduleAd.ShowBlocksCounter++;
            if (moduleAd.ShowBlocksCounter < moduleAd.CurrentChannel_AdsCount())
            {
                ShowAds();
            }
            else
            {
                EndShowAds();
            }
        }

        /// <summary>
        /// Resets all ad state, runs stopAds in the page and sets CanPlayAds to false before
        /// restarting the ad timer. When the current channel's IsLock is true, the channel is
        /// selected again and the mouse hook is reattached; a null IsLock counts as false. The
        /// mouse-move handler is always called with nulls, so the chrome logic runs as if the
        /// pointer had moved.
        /// </summary>
        private void EndShowAds()
        {
            moduleAd.ShowBlocksCounter = 0;
            moduleMediascope.SendStartData(false);

            counter_webview_setvisible = 0;
            adplayed = false;
            dontHandleChannel = false;
            moduleAd.adError = null;
            moduleAd.adActive = null;

            webView.ExecuteScriptAsync("stopAds()");
            moduleAd.CanPlayAds = false;

            if (CurrentChannelV4.IsLock.GetValueOrDefault())
            {
                HandleChannelsListViewSelection(CurrentChannelV4);
                HookMouseMove();
                BackgroundButton_MouseMove(null, null);
            }
            BackgroundButton_MouseMove(null, null);

            moduleAd.StartShowAdsTimer();

            // The 100 ms wait runs on a pool thread. Dispatcher.Invoke brings the show call back
            // to the UI thread, because WPF elements may only be touched there.
            Task.Run(async () =>
            {
                await Task.Delay(100);
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ShowNavigationViewAndControls();
                });
            });

        }
        #endregion

        #region Window Button Binds
        /// <summary>
        /// A double click goes to the background double-click handler. A single left press drags
        /// the window, except in saved full-screen mode when ActualHeight exactly equals the
        /// current screen's bounds height. Example: a 1080-pixel screen with a 1080-high window
        /// does not drag, while a 1040-high window does.
        /// </summary>
        public void CaptionButton_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                BackgroundButton_MouseDoubleClick(sender, e);
            }
            else
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    bool frozenDrop = false;
                    if (Properties.Settings.Default.IsFullScreen)
                    {
                        if (Utils.CurrentScreen().Bounds.Height == this.ActualHeight)
                        {
                            frozenDrop = true;
                        }
                    }
                    if (!frozenDrop)
                    {
                        try
                        {
                            // DragMove throws when the left button is no longer down, and the
                            // empty catch absorbs that.
                            DragMove();
                        }
                        catch { }

                    }


                }
            }
        }

        #endregion

        #region AttachAccountEvents
        /// <summary>
        /// With no stored Xtoken, a login form is built in code. Otherwise an account panel is
        /// built that shows the stored email with change-password and logout links. Both dialogs
        /// use a dark theme, a 370-wide stack, a red error line and a hidden progress ring.
        /// </summary>
        private async void Login_Click(object sender, RoutedEventArgs e)
        {
            if (String.IsNullOrWhiteSpace(Properties.Settings.Default.Xtoken))
            {
                var loginDialog = new ModernWpf.Controls.ContentDialog();
                ModernWpf.ThemeManager.SetRequestedTheme(loginDialog, ModernWpf.ElementTheme.Dark);
                loginDialog.Title = "Войти";
                var cp = new ModernWpf.Controls.SimpleStackPanel() { Name = "simpleStackPanel" };
                cp.Width = 370;
                cp.Spacing = 12;
                cp.Orientation = Orientation.Vertical;

                TextBox email = new TextBox();
                email.Name = "email";
                // Each of the two field handlers sets the Войти button from its own field only, so
                // the latest edit decides. Example: clearing the password disables the button, and
                // typing an email afterwards enables it again. The handler also clears the error
                // text.
                email.TextChanged += (object emailSender, TextChangedEventArgs args) =>
                {
                    if (email.Text.Length > 0)
                    {
                        loginDialog.IsSecondaryButtonEnabled = true;
                    }
                    else
                    {
                        loginDialog.IsSecondaryButtonEnabled = false;
                    }
                    (System.Windows.LogicalTreeHelper.FindLogicalNode(((TextBox)emailSender).Parent as ModernWpf.Controls.SimpleStackPanel, "loginError") as TextBlock).Text = null;
                };
                // Focus is given only after Loaded, once the dialog has put the box in a live
                // tree.
                email.Loaded += (object obj, RoutedEventArgs rea) =>
                {
                    email.Focus();
                };
                ModernWpf.Controls.Primitives.ControlHelper.SetPlaceholderText(email, "Email");
                cp.Children.Add(email);

                PasswordBox password = new PasswordBox();
                password.PasswordChanged += (object passwordSender, RoutedEventArgs args) =>
                {
                    if (password.Password.Length > 0)
                    {
                        loginDialog.IsSecondaryButtonEnabled = true;
                    }
                    else
                    {
                        loginDialog.IsSecondaryButtonEnabled = false;
                    }
                    // Each password edit sets the border back to #99FFFFFF, sets the reveal mode
                    // to Peek and clears the error line.
                    password.BorderBrush = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#99FFFFFF"));

                    ModernWpf.Controls.Primitives.PasswordBoxHelper.SetPasswordRevealMode(password, ModernWpf.Controls.PasswordRevealMode.Peek);

                    (System.Windows.LogicalTreeHelper.FindLogicalNode(cp, "loginError") as TextBlock).Text = null;
                };
                password.Name = "password";
                ModernWpf.Controls.Primitives.ControlHelper.SetPlaceholderText(password, "Пароль");
                cp.Children.Add(password);

                var registeredTxt = new StackPanel();
                registeredTxt.Orientation = Orientation.Horizontal;
                var noAccountText = new TextBlock();
                noAccountText.Text = "Нет аккаунта? ";
                registeredTxt.Children.Add(noAccountText);
                var registered = new TextBlock();
                registered.Text = "Зарегистрироваться";
                registered.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#00D700"));
                registered.TextDecorations = TextDecorations.Underline;
                registered.Cursor = Cursors.Hand;
                registered.PreviewMouseLeftButtonDown += ClickRegistered_PreviewMouseLeftButtonDown;
                registeredTxt.Children.Add(registered);
                cp.Children.Add(registeredTxt);

                var fogotPass = new StackPanel();
                fogotPass.Orientation = Orientation.Horizontal;
                fogotPass.Children.Add(new TextBlock() { Text = "Забыли пароль? " });
                var fogotPassWord = new TextBlock();
                fogotPassWord.Text = "Восстановить пароль";
                fogotPassWord.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#00D700"));
                fogotPassWord.TextDecorations = TextDecorations.Underline;
                fogotPassWord.Cursor = Cursors.Hand;
                fogotPassWord.PreviewMouseLeftButtonDown += ClickFogotPassword_PreviewMouseLeftButtonDown;
                fogotPass.Children.Add(fogotPassWord);
                cp.Children.Add(fogotPass);

                var lbl = new TextBlock() { Foreground = new SolidColorBrush(Colors.Red) };
                // Both handlers find this block with FindLogicalNode by the name loginError, so
                // the Name must stay exactly as written.
                lbl.Name = "loginError";

                cp.Children.Add(lbl);

                var dialogGrid = new Grid();
                dialogGrid.Children.Add(cp);
                // The ring sits in the same Grid cell as the form, so it overlays the fields. It
                // starts inactive, and its name is prgrssRing.
                dialogGrid.Children.Add(new ModernWpf.Controls.ProgressRing()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Name = "prgrssRing",
                    IsActive = false
                });

                loginDialog.Content = dialogGrid;
                // The primary button is Отмена and the secondary is Войти. The secondary is the
                // default button, starts disabled and has its click wired to
                // LoginDialog_PrimaryButtonClick.
                loginDialog.PrimaryButtonText = "Отмена";
                loginDialog.SecondaryButtonText = "Войти";
                loginDialog.IsSecondaryButtonEnabled = false;
                loginDialog.DefaultButton = ModernWpf.Controls.ContentDialogButton.Secondary;
                loginDialog.SecondaryButtonClick += LoginDialog_PrimaryButtonClick;
                loginDialog.Closed += ContentDialog_Closed;
                loginDialog.Owner = this;

                // The Hide call runs only when the dialog returns None, meaning it was dismissed
                // without a button.
                if ((await loginDialog.ShowAsync()) == ModernWpf.Controls.ContentDialogResult.None)
                {
                    loginDialog.Hide();
                }
            }
            else
            {
                // The account panel has only the secondary button, Закрыть, and no primary button
                // or click handler for it.
                var loginDialog = new ModernWpf.Controls.ContentDialog();
                ModernWpf.ThemeManager.SetRequestedTheme(loginDialog, ModernWpf.ElementTheme.Dark);
                loginDialog.Title = "Учетная запись";
                var cp = new ModernWpf.Controls.SimpleStackPanel() { Name = "simpleStackPanel" };
                cp.Width = 370;
                cp.Spacing = 12;
                cp.Orientation = Orientation.Vertical;

                var userInfo = new TextBlock();
                userInfo.Text = "Почта: " + Properties.Settings.Default.UserEmail;
                cp.Children.Add(userInfo);

                var changePas = new TextBlock();
                changePas.Text = "Сменить пароль";
                changePas.TextDecorations = TextDecorations.Underline;
                changePas.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#00D700"));
                changePas.Cursor = Cursors.Hand;
                changePas.Width = 100;
                changePas.HorizontalAlignment = HorizontalAlignment.Left;
                changePas.PreviewMouseLeftButtonDown += ChangePassword_PreviewMouseLeftButtonDown;
                cp.Children.Add(changePas);

                var logout = new TextBlock();
                logout.Text = "Выйти из учетной записи";
                logout.TextDecorations = TextDecorations.Underline;
                logout.Foreground = new SolidColorBrush((Color)System.Windows.Media.ColorConverter.ConvertFromString("#00D700"));
                logout.Cursor = Cursors.Hand;
                logout.Width = 145;
                logout.HorizontalAlignment = HorizontalAlignment.Left;
                logout.PreviewMouseLeftButtonDown += Logout_PreviewMouseLeftButtonDown;
                cp.Children.Add(logout);

                var lbl = new TextBlock() { Foreground = new SolidColorBrush(Colors.Red) };
                lbl.Name = "loginError";

                cp.Children.Add(lbl);

                var dialogGrid = new Grid();
                dialogGrid.Children.Add(cp);
                dialogGrid.Children.Add(new ModernWpf.Controls.ProgressRing()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Name = "prgrssRing",
                    IsActive = false
                });

                loginDialog.Content = dialogGrid;
                loginDialog.SecondaryButtonText = "Закрыть";
                loginDialog.Closed += ContentDialog_Closed;
                loginDialog.Owner = this;

                if ((await loginDialog.ShowAsync()) == ModernWpf.Controls.ContentDialogResult.None)
                {
                    loginDialog.Hide();
                }
            }
        }
        #endregion
    }
}
