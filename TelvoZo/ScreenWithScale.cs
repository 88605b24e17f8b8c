/*
 * Converts a Windows Forms screen's pixel geometry into scaled units by dividing each value by
 * scale. For example, at scale 1.5 a width of 1920 becomes 1280. Left and Top come from the
 * working area, not from the full bounds.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media.Effects;
using System.Windows.Threading;

namespace TelvoZo
{
    public class ScreenWithScale
    {
        public double Left, Top, ScreenWidth, ScreenHeight, WorkAreaWidth, WorkAreaHeight;
        public ScreenWithScale(Screen screen, double scale)
        {
            Left = screen.WorkingArea.Left / scale;
            Top = screen.WorkingArea.Top / scale;
            ScreenWidth = screen.Bounds.Width / scale;
            ScreenHeight = screen.Bounds.Height / scale;

            WorkAreaWidth = screen.WorkingArea.Width / scale;
            WorkAreaHeight = screen.WorkingArea.Height / scale;
        }
    }
}
