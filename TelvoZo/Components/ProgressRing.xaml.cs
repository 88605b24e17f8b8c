/*
 * Code-behind for a Grid subclass that builds its XAML-defined content on construction.
 */
using System.Windows.Controls;

namespace TelvoZo.Components
{
    public partial class ProgressRing : Grid
    {
        public ProgressRing()
        {
            InitializeComponent();
        }
    }
}
