/*
 * Builds one overlay up front (a dimmed grid with a centred card holding a loader ring and a
 * notice text) and attaches it to a host panel only when it is shown. All UI work goes through the
 * dispatcher; Show picks the loader or the text, and HideDialog detaches the overlay from whatever
 * panel currently holds it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelvoZo.Components
{
    /// <summary>
    /// A modal overlay over the player window: a loader, or a notice text. Callable from any thread.
    /// </summary>
    public class NotificationService
    {
        private readonly Grid overlay;
        private readonly ModernWpf.Controls.ProgressRing loader;
        private readonly TextBlock notice;

        public NotificationService()
        {
            loader = new ModernWpf.Controls.ProgressRing { Width = 50, Height = 50, Foreground = new SolidColorBrush(Color.FromRgb(0x00, 0xD7, 0x00)) };
            notice = new TextBlock { Foreground = Brushes.White, FontSize = 16, MaxWidth = 400, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center };
            var panel = new StackPanel();
            panel.Children.Add(loader);
            panel.Children.Add(notice);
            overlay = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0)) };
            overlay.Children.Add(new Border
            {
                Background = new SolidColorBrush(Color.FromRgb(0x1E, 0x1F, 0x21)),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(24),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Child = panel
            });
            // The large spans and z-index keep the overlay above every row, column and sibling
            // when the host is a Grid.
            Grid.SetRowSpan(overlay, 100);
            Grid.SetColumnSpan(overlay, 100);
            Panel.SetZIndex(overlay, 1000);
        }

        public void ShowDialogLoader()
        {
            Show(false);
        }

        public void ShowDialogContent()
        {
            Show(true);
        }

        public void SetNotifyText(string text)
        {
            OnUi(() => notice.Text = text);
        }

        public void HideDialog()
        {
            // Detaching from the current parent lets a later Show attach it again, possibly to a
            // different host.
            OnUi(() => (overlay.Parent as Panel)?.Children.Remove(overlay));
        }

        private void Show(bool content)
        {
            OnUi(() =>
            {
                loader.IsActive = !content;
                loader.Visibility = content ? Visibility.Collapsed : Visibility.Visible;
                notice.Visibility = content ? Visibility.Visible : Visibility.Collapsed;
                // The overlay is attached only once; a second Show while visible just switches
                // between loader and text.
                if (overlay.Parent == null)
                {
                    // Prefers the navigation window's main grid, else the active window's content
                    // if it is a Panel; with neither, nothing is shown.
                    Panel host = MainWindow.NavViewWindow?.mainGrid ?? App.ActiveWindow?.Content as Panel;
                    host?.Children.Add(overlay);
                }
            });
        }

        private static void OnUi(Action action)
        {
            // Invoke blocks the caller until the UI thread has run the action, and runs it inline
            // when already on that thread.
            Application.Current.Dispatcher.Invoke(action);
        }
    }
}
