/*
 * User control code-behind with no logic beyond loading its XAML markup.
 */
using System.Windows.Controls;

namespace TelvoZo.Components
{
    public partial class SinglePack : UserControl
    {
        public SinglePack()
        {
            InitializeComponent();
        }
    }
}
