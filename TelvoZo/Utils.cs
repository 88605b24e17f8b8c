/*
 * Gathers the app-wide helpers: environment and OS facts, time conversion that shifts by
 * App.CurrentTimeZone, window placement and full screen stored in Settings.Default, opacity and
 * blur animations, visual-tree search, WebView2 setup, and the dialogs and ExceptionGrid overlays
 * shown to the user. Full screen depends on call order: EnterFullScreen saves the normal bounds
 * before covering the screen, and ExitFullScreen puts back exactly those saved values. The time
 * helpers form a pair, so a value converted one way and then back returns the same number of
 * seconds.
 */
using Microsoft.Web.WebView2.Core;
using ModernWpf;
using ModernWpf.Controls;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using TelvoZo.Properties;
using Grid = System.Windows.Controls.Grid;

namespace TelvoZo
{
    /// <summary>
    /// Helpers shared by the windows and view models.
    /// </summary>
    public static class Utils
    {
        public static bool IsInternetAvailable => NetworkInterface.GetIsNetworkAvailable();

        public static bool IsAdmin => Environment.IsPrivilegedProcess;

        public static string DomainDirectoryPath => AppContext.BaseDirectory;

        public static string DomainFilePath => Environment.ProcessPath;

        /// <summary>
        /// The executable's own icon, for the audio mixer entry.
        /// </summary>
        public static string IconFilePath => DomainFilePath + ",0";

        /// <summary>
        /// Value of the X-LHD-Agent header: application, version and system.
        /// </summary>
        public static string GetXLHDAgent()
        {
            // The version part is the full four-part assembly version, and the OS part comes from
            // GetOSVersion.
            return $"TelvoZo/{Assembly.GetExecutingAssembly().GetName().Version} (Windows {GetOSVersion()})";
        }

        public static string GetOSVersion()
        {
            return Environment.OSVersion.Version.ToString();
        }

        public static string GetOSInfo()
        {
            return $"{RuntimeInformation.OSDescription} {RuntimeInformation.OSArchitecture}";
        }

        public static bool IsValidEmailAddress(string email)
        {
            return MailAddress.TryCreate(email, out MailAddress address) && address.Address == email;
        }

        public static void SetCurrentTimeZone(int hours)
        {
            App.CurrentTimeZone = hours;
        }

        /// <summary>
        /// Unix seconds to the time in App.CurrentTimeZone (the zone of App.AppDateTime).
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(int unixTimeStamp)
        {
            // The result is built from 1970-01-01 plus the seconds and then shifted by the zone,
            // e.g. 0 with CurrentTimeZone 3 gives 1970-01-01 03:00.
            return new DateTime(1970, 1, 1).AddSeconds(unixTimeStamp).AddHours(App.CurrentTimeZone);
        }

        /// <summary>
        /// Inverse of UnixTimeStampToDateTime.
        /// </summary>
        public static int DateTimeToUnixTimeStamp(DateTime dateTime)
        {
            // The zone shift is removed before subtracting the epoch; the cast to int drops any
            // fractional seconds.
            return (int)(dateTime.AddHours(-App.CurrentTimeZone) - new DateTime(1970, 1, 1)).TotalSeconds;
        }

        /// <summary>
        /// Current time in Moscow (UTC+3).
        /// </summary>
        public static DateTime GetLocalMoscowDataTime()
        {
            // Building a new DateTime from the ticks yields Kind Unspecified, so later code does
            // not treat the shifted value as UTC.
            return new DateTime(DateTime.UtcNow.Ticks).AddHours(3);
        }

        public static System.Windows.Forms.Screen CurrentScreen()
        {
            // Falls back to the main window when no window is active, so a screen can still be
            // found.
            Window window = App.ActiveWindow ?? Application.Current.MainWindow;
            return System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(window).Handle);
        }

        [Flags]
        public enum SetWindowPosFlags : uint
        {
            DoNotCopyBits = 0x0100,
        }

        [DllImport("user32.dll")]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, SetWindowPosFlags uFlags);

        /// <summary>
        /// Keeps the active window's normal position and size (not while in full screen).
        /// </summary>
        public static void SaveWindowCurrentPositionAndResolution()
        {
            Window window = App.ActiveWindow;
            // Saving is skipped in full screen so the screen-sized bounds never overwrite the
            // stored normal bounds.
            if (window == null || Settings.Default.IsFullScreen)
                return;
            // When maximized or minimized, RestoreBounds gives the size the window returns to, so
            // the stored values always describe the normal state.
            Rect bounds = window.WindowState == WindowState.Normal ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight) : window.RestoreBounds;
            Settings.Default.Left = bounds.Left;
            Settings.Default.Top = bounds.Top;
            Settings.Default.Width = bounds.Width;
            Settings.Default.Height = bounds.Height;
        }

        public static void RestoreWindowPositionAndResolution(Window window)
        {
            // The state is set to Normal first, because Left, Top, Width and Height describe the
            // normal-state placement.
            window.WindowState = WindowState.Normal;
            window.Left = Settings.Default.Left;
            window.Top = Settings.Default.Top;
            window.Width = Settings.Default.Width;
            window.Height = Settings.Default.Height;
        }

        /// <summary>
        /// Covers the whole screen the window is on.
        /// </summary>
        public static void EnterFullScreen(Window window)
        {
            // Must run before any change below, while the window still has its normal placement.
            SaveWindowCurrentPositionAndResolution();
            var screen = CurrentScreen();
            // A maximized window is returned to Normal before the resize, so the bounds applied
            // next become the normal-state placement.
            if (window.WindowState == WindowState.Maximized)
                window.WindowState = WindowState.Normal;
            // IntPtr.Zero as the insert-after handle puts the window on top of the Z order, and
            // the bounds are those of the whole screen, taskbar included, because Bounds is used
            // and not WorkingArea.
            SetWindowPos(new WindowInteropHelper(window).Handle, IntPtr.Zero, screen.Bounds.X, screen.Bounds.Y, screen.Bounds.Width, screen.Bounds.Height, SetWindowPosFlags.DoNotCopyBits);
            Settings.Default.IsFullScreen = true;
        }

        public static void ExitFullScreen(Window window)
        {
            // Depends on the bounds saved by EnterFullScreen; the flag is cleared only afterwards.
            RestoreWindowPositionAndResolution(window);
            Settings.Default.IsFullScreen = false;
        }

        /// <summary>
        /// Shows the element and raises its opacity to 1.
        /// </summary>
        public static void FadeIn(UIElement element, int ms = 300)
        {
            // Opacity is reset only for a hidden element, so one that is still fading out
            // continues from its current opacity.
            if (!element.IsVisible)
                element.Opacity = 0;
            element.Visibility = Visibility.Visible;
            element.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, TimeSpan.FromMilliseconds(ms)));
        }

        /// <summary>
        /// Lowers the element's opacity to 0, then collapses it unless it was faded in meanwhile.
        /// </summary>
        public static void FadeOut(UIElement element, int ms = 300)
        {
            var animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(ms));
            animation.Completed += (sender, e) =>
            {
                // Opacity reads the animated value here, and it stays 0 only when no later
                // animation has taken over.
                if (element.Opacity == 0)
                    element.Visibility = Visibility.Collapsed;
            };
            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        public static void AnimateBlur(UIElement element, double radius)
        {
            // An existing BlurEffect is reused so the radius animates from its current value; a
            // new one starts from radius 0.
            if (!(element.Effect is BlurEffect blur))
            {
                blur = new BlurEffect { Radius = 0 };
                element.Effect = blur;
            }
            blur.BeginAnimation(BlurEffect.RadiusProperty, new DoubleAnimation(radius, TimeSpan.FromMilliseconds(200)));
        }

        /// <summary>
        /// First visual descendant of type T, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            // Depth first: each child is tested before its own descendants and before its next
            // sibling, so a match deep under the first child wins over a match in the second
            // child.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found)
                    return found;
                T result = FindVisualChild<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// Throws when the WebView2 runtime is missing.
        /// </summary>
        public static Task<CoreWebView2Environment> CreateCoreWebView2Environment()
        {
            // A fixed folder under LocalApplicationData keeps the WebView2 profile apart from the
            // install directory; the null browser folder selects the installed runtime.
            string userDataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelvoZo.WebView2");
            // The page plays without a user gesture: every click goes to the overlay window.
            return CoreWebView2Environment.CreateAsync(null, userDataFolder, new CoreWebView2EnvironmentOptions("--autoplay-policy=no-user-gesture-required"));
        }

        /// <summary>
        /// Primary retries, Secondary exits.
        /// </summary>
        public static ContentDialog CreateInternetUnavailableContentDialog()
        {
            var dialog = new ContentDialog
            {
                Title = "Отсутствует соединение с интернетом",
                Content = "Пожалуйста, проверьте подключение к интернету и попробуйте снова.",
                PrimaryButtonText = "Повторить",
                SecondaryButtonText = "Выйти",
                DefaultButton = ContentDialogButton.Primary
            };
            // The caller shows the dialog and reads the result.
            ThemeManager.SetRequestedTheme(dialog, ElementTheme.Dark);
            return dialog;
        }

        public static void ShowContentDialog(string text)
        {
            var dialog = new ContentDialog { Content = text, CloseButtonText = "Закрыть" };
            ThemeManager.SetRequestedTheme(dialog, ElementTheme.Dark);
            // The task is discarded, so the method returns at once instead of waiting for the
            // dialog to close.
            _ = dialog.ShowAsync();
        }

        /// <summary>
        /// An ExceptionGrid overlay; without button text the button is hidden, without an action the
        /// progress ring turns.
        /// </summary>
        private static ExceptionGrid CreateExceptionGrid(string title, string text, string buttonText, Action action)
        {
            // The alpha 0xE6 is 230 of 255, about 90 percent opaque, so the content behind stays
            // faintly visible.
            var grid = new ExceptionGrid { Background = new SolidColorBrush(Color.FromArgb(0xE6, 0x0E, 0x0F, 0x0F)) };
            grid.title.Text = title;
            grid.exception.Text = text;
            grid.action.Content = buttonText;
            grid.action.Visibility = action == null ? Visibility.Collapsed : Visibility.Visible;
            // The null check lets the handler stay attached even when no action was given.
            grid.action.Click += (sender, e) => action?.Invoke();
            grid.progressRing.IsActive = action == null;
            grid.progressRing.Visibility = action == null ? Visibility.Visible : Visibility.Collapsed;
            return grid;
        }

        public static Task<Grid> ShowExceptionGrid_Test(string title, Exception exception, Action action)
        {
            // Wrapped in a completed task; nothing here runs asynchronously.
            return Task.FromResult<Grid>(CreateExceptionGrid(title, exception.Message, "Закрыть", action));
        }

        public static Grid NEW_ShowEthernetGrid(Action action)
        {
            return CreateExceptionGrid("Отсутствует соединение с интернетом", "Пожалуйста, проверьте подключение к интернету.", "Обновить", action);
        }

        public static Grid NEW_ShowStatusPaymentGrid(Action close, string status)
        {
            return CreateExceptionGrid("Оплата", status, "Закрыть", close);
        }

        public static Grid NEW_WindowForAwaitActions()
        {
            // With no button text and no action, the overlay shows only the title and the turning
            // progress ring.
            return CreateExceptionGrid("Пожалуйста, подождите...", null, null, null);
        }

        /// <summary>
        /// Loads the channel's TV guide; throws when it could not be loaded.
        /// </summary>
        public static async Task SetChannelEpg(V4.Channel channel)
        {
            // The request goes through the shared App.appRequest object.
            var json = await App.appRequest.requestEpg.PerformRequestEpg(channel);
            if (json == null)
                throw new Exception("не удалось загрузить телепрограмму");
            // Assigning ChannelEpg raises its change notification, and the channel's
            // current-programme lookup later falls back to this guide.
            channel.ChannelEpg = JsonConvert.DeserializeObject<V4.ChannelEpg>(json.ToString());
        }
    }
}
