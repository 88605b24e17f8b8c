// Stand-in for ModernWpfUI (ModernWpf): ProgressRing, ProgressBar, SimpleStackPanel,
// PasswordRevealMode and the attached helpers ControlHelper.PlaceholderText and
// PasswordBoxHelper.PasswordRevealMode (both shown by the TextBox/PasswordBox styles of
// Themes/Controls.xaml: parts PlaceholderTextBlock, RevealButton, RevealText).
using System;
using System.Windows;
using System.Windows.Controls;

namespace ModernWpf.Controls
{
    public enum PasswordRevealMode
    {
        Peek,
        Hidden,
        Visible
    }

    /// <summary>A spinning ring while IsActive; nothing is drawn otherwise.</summary>
    public class ProgressRing : Control
    {
        static ProgressRing()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressRing), new FrameworkPropertyMetadata(typeof(ProgressRing)));
        }

        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
            nameof(IsActive), typeof(bool), typeof(ProgressRing), new PropertyMetadata(true));

        public bool IsActive { get => (bool)GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }
    }

    /// <summary>A thin bar from Minimum to Maximum (IsIndeterminate as in WPF's ProgressBar).</summary>
    public class ProgressBar : System.Windows.Controls.ProgressBar
    {
        static ProgressBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressBar), new FrameworkPropertyMetadata(typeof(ProgressBar)));
        }
    }

    /// <summary>A StackPanel that leaves Spacing between its visible children.</summary>
    public class SimpleStackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = StackPanel.OrientationProperty.AddOwner(
            typeof(SimpleStackPanel), new FrameworkPropertyMetadata(Orientation.Vertical, FrameworkPropertyMetadataOptions.AffectsMeasure));
        public static readonly DependencyProperty SpacingProperty = DependencyProperty.Register(
            nameof(Spacing), typeof(double), typeof(SimpleStackPanel),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));

        public Orientation Orientation { get => (Orientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool vertical = Orientation == Orientation.Vertical;
            Size childAvailable = vertical ? new Size(availableSize.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, availableSize.Height);
            double along = 0, across = 0;
            int visible = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (child == null)
                    continue;
                child.Measure(childAvailable);
                if (child.Visibility == Visibility.Collapsed)
                    continue;
                visible++;
                Size s = child.DesiredSize;
                along += vertical ? s.Height : s.Width;
                across = Math.Max(across, vertical ? s.Width : s.Height);
            }
            along += Math.Max(0, visible - 1) * Spacing;
            return vertical ? new Size(across, along) : new Size(along, across);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool vertical = Orientation == Orientation.Vertical;
            double offset = 0;
            foreach (UIElement child in InternalChildren)
            {
                if (child == null || child.Visibility == Visibility.Collapsed)
                    continue;
                Size s = child.DesiredSize;
                if (vertical)
                {
                    child.Arrange(new Rect(0, offset, finalSize.Width, s.Height));
                    offset += s.Height + Spacing;
                }
                else
                {
                    child.Arrange(new Rect(offset, 0, s.Width, finalSize.Height));
                    offset += s.Width + Spacing;
                }
            }
            return finalSize;
        }
    }
}

namespace ModernWpf.Controls.Primitives
{
    /// <summary>PlaceholderText: a hint the TextBox/PasswordBox styles show while the box is empty.</summary>
    public static class ControlHelper
    {
        public static readonly DependencyProperty PlaceholderTextProperty = DependencyProperty.RegisterAttached(
            "PlaceholderText", typeof(string), typeof(ControlHelper), new PropertyMetadata(null, OnPlaceholderTextChanged));

        public static string GetPlaceholderText(Control control) => (string)control.GetValue(PlaceholderTextProperty);

        public static void SetPlaceholderText(Control control, string value) => control.SetValue(PlaceholderTextProperty, value);

        private static void OnPlaceholderTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Handlers are attached only when the value changes from null, and the hint is updated
            // only on Loaded or a text change. So a hint set on a box that has already loaded
            // keeps the visibility the template gives it until the text next changes. The library
            // shows the hint whenever the box is empty.
            if (e.OldValue != null)
                return;
            if (d is TextBox textBox)
            {
                textBox.TextChanged += (s, a) => UpdatePlaceholder(textBox, textBox.Text.Length == 0);
                textBox.Loaded += (s, a) => UpdatePlaceholder(textBox, textBox.Text.Length == 0);
            }
            else if (d is PasswordBox passwordBox)
            {
                passwordBox.PasswordChanged += (s, a) => UpdatePlaceholder(passwordBox, passwordBox.Password.Length == 0);
                passwordBox.Loaded += (s, a) => UpdatePlaceholder(passwordBox, passwordBox.Password.Length == 0);
            }
        }

        private static void UpdatePlaceholder(Control control, bool empty)
        {
            if (control.Template?.FindName("PlaceholderTextBlock", control) is UIElement placeholder)
                placeholder.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    /// <summary>PasswordRevealMode: with Peek, a button in the PasswordBox shows the password while it is held down.</summary>
    public static class PasswordBoxHelper
    {
        /// <summary>
        /// Hidden is the default here, and the callback runs only when the value changes. So a
        /// PasswordBox never given another mode is never hooked, and its RevealButton and
        /// RevealText keep whatever visibility the template gives them. The library shows no reveal
        /// button in Hidden mode.
        /// </summary>
        public static readonly DependencyProperty PasswordRevealModeProperty = DependencyProperty.RegisterAttached(
            "PasswordRevealMode", typeof(PasswordRevealMode), typeof(PasswordBoxHelper),
            new PropertyMetadata(PasswordRevealMode.Hidden, OnPasswordRevealModeChanged));

        // Set once a PasswordBox's (or its RevealButton's) events are hooked.
        private static readonly DependencyProperty HookedProperty = DependencyProperty.RegisterAttached(
            "Hooked", typeof(bool), typeof(PasswordBoxHelper), new PropertyMetadata(false));

        public static PasswordRevealMode GetPasswordRevealMode(PasswordBox passwordBox) => (PasswordRevealMode)passwordBox.GetValue(PasswordRevealModeProperty);

        public static void SetPasswordRevealMode(PasswordBox passwordBox, PasswordRevealMode value) => passwordBox.SetValue(PasswordRevealModeProperty, value);

        private static void OnPasswordRevealModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (PasswordBox)d;
            if (!(bool)box.GetValue(HookedProperty))
            {
                box.SetValue(HookedProperty, true);
                box.PasswordChanged += (s, a) => Update(box, false);
                box.Loaded += (s, a) => Update(box, false);
            }
            Update(box, false);
        }

        private static void Update(PasswordBox box, bool peeking)
        {
            var button = box.Template?.FindName("RevealButton", box) as UIElement;
            var text = box.Template?.FindName("RevealText", box) as TextBlock;
            var host = box.Template?.FindName("PART_ContentHost", box) as UIElement;
            if (button == null || text == null || host == null)
                return;
            if (!(bool)button.GetValue(HookedProperty))
            {
                button.SetValue(HookedProperty, true);
                button.PreviewMouseLeftButtonDown += (s, a) => Update(box, true);
                button.PreviewMouseLeftButtonUp += (s, a) => Update(box, false);
                button.MouseLeave += (s, a) => Update(box, false);
            }
            var mode = GetPasswordRevealMode(box);
            bool hasPassword = box.Password.Length > 0;
            button.Visibility = mode == PasswordRevealMode.Peek && hasPassword ? Visibility.Visible : Visibility.Collapsed;
            bool reveal = hasPassword && (mode == PasswordRevealMode.Visible || (mode == PasswordRevealMode.Peek && peeking));
            text.Text = reveal ? box.Password : null;
            text.Visibility = reveal ? Visibility.Visible : Visibility.Collapsed;
            host.Opacity = reveal ? 0 : 1;
        }
    }
}
