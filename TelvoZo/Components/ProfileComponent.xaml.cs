/*
 * Code-behind that builds this user control's XAML-defined content on construction.
 */
using System.Windows.Controls;

namespace TelvoZo.Components
{
    public partial class ProfileComponent : UserControl
    {
        public ProfileComponent()
        {
            InitializeComponent();
        }
    }
}
