using System.Windows.Controls;

namespace TelvoZo.Components
{
    /// <summary>
    /// Логика взаимодействия для ProfilePageView.xaml
    /// </summary>
    public partial class ProfilePageView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; there is no other logic here.
        /// </summary>
        public ProfilePageView()
        {
            InitializeComponent();
        }
    }
}
