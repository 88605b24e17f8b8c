/*
 * Code-behind for a dialog whose constructor only loads its XAML-defined content.
 */
using System.Net.Http;
using System.Windows.Input;
using ModernWpf.Controls;
using static System.Windows.Input.Keyboard;
using HttpContent = System.Net.Http.HttpContent;

namespace TelvoZo
{
    public partial class SupportDialog
    {
        public SupportDialog()
        {
            InitializeComponent();
        }
    }
}
