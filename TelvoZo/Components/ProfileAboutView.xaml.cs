using System.Windows.Controls;

namespace TelvoZo.Components
{
    /// <summary>
    /// Логика взаимодействия для ProfileAboutView.xaml
    /// </summary>
    public partial class ProfileAboutView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; there is no other logic here.
        /// </summary>
        public ProfileAboutView()
        {
            InitializeComponent();
        }
    }
}
