/*
 * A grid that switches its Navigation element between a 60 and a 260 wide state, animating the
 * width each time the toggle button is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TelvoZo.Components
{
    public partial class SideBar : Grid
    {
        public SideBar()
        {
            InitializeComponent();
        }

        private void ToggleNavigationWidth()
        {
            double from;
            double to;
            double duration;

            // Only an exact width of 60 counts as collapsed; any other value, including an unset
            // (NaN) width, animates down to 60. Expanding takes 250 ms and collapsing 150 ms.
            if (Navigation.Width == 60)
            {
                from = 60d;
                to = 260d;
                duration = 250d;
            } else
            {
                from = 260d;
                to = 60d;
                duration = 150d;
            }

            DoubleAnimation animation = new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = System.TimeSpan.FromMilliseconds(duration),
            };

            Navigation.BeginAnimation(WidthProperty, animation);
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            ToggleNavigationWidth();
        }
    }
}
