using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TelvoZo.Controls
{
    /// <summary>
    /// A TextBox that shows Watermark as a dimmed hint while it has no text. The hint is painted as
    /// the background of the template's text area (PART_ContentHost), so the box keeps the look of
    /// whichever TextBox template is in effect.
    /// </summary>
    public class WatermarkTextBox : TextBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(
            "Watermark", typeof(string), typeof(WatermarkTextBox),
            new PropertyMetadata(null, (d, e) => ((WatermarkTextBox)d).UpdateWatermark()));

        private Control contentHost;

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            contentHost = GetTemplateChild("PART_ContentHost") as Control;
            UpdateWatermark();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            UpdateWatermark();
        }

        private void UpdateWatermark()
        {
            if (contentHost == null)
                return;
            if (string.IsNullOrEmpty(Text) && !string.IsNullOrEmpty(Watermark))
            {
                var hint = new TextBlock
                {
                    Text = Watermark,
                    FontFamily = FontFamily,
                    FontSize = FontSize,
                    Foreground = Foreground,
                    Opacity = 0.5,
                    Margin = new Thickness(2, 0, 0, 0)
                };
                contentHost.Background = new VisualBrush(hint) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top };
            }
            else
            {
                contentHost.ClearValue(BackgroundProperty);
            }
        }
    }
}
