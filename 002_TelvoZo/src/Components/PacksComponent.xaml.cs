using TelvoZo.V4;
using ModernWpf.Controls;
using System.Windows.Controls;

namespace TelvoZo.Components
{
    /// <summary>
    /// Interaction logic for PacksComponent.xaml
    /// </summary>
    public partial class PacksComponent : UserControl
    {
        /// <summary>
        /// Loads PacksComponent.xaml, whose UserControl declares no child content.
        /// </summary>
        public PacksComponent()
        {
            InitializeComponent();
        }
    }
}
