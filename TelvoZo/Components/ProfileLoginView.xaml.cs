using System.Windows.Controls;

namespace TelvoZo.Components
{
    /// <summary>
    /// Логика взаимодействия для ProfileLoginView.xaml
    /// </summary>
    public partial class ProfileLoginView : UserControl
    {
        /// <summary>
        /// Only loads the XAML layout; there is no other logic here.
        /// </summary>
        public ProfileLoginView()
        {
            InitializeComponent();
        }
    }
}
