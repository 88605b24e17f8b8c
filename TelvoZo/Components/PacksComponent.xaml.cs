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
        /// Loads PacksComponent.xaml, which shows the current packs page (CurrentVM).
        /// </summary>
        public PacksComponent()
        {
            InitializeComponent();
        }
    }
}
