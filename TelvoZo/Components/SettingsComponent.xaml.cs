/*
 * Code-behind for the settings component control; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelvoZo.Components
{
    public partial class SettingsComponent : UserControl
    {
        public SettingsComponent()
        {
            InitializeComponent();
        }
    }
}
