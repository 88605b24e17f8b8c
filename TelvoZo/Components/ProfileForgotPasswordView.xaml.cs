/*
 * Code-behind for the forgot-password view; it only initializes its XAML-defined components.
 */
using System.Windows.Controls;

namespace TelvoZo.Components
{
    /// <summary>
    /// Логика взаимодействия для ProfileForgotPasswordView.xaml
    /// </summary>
    public partial class ProfileForgotPasswordView : UserControl
    {
        public ProfileForgotPasswordView()
        {
            InitializeComponent();
        }
    }
}
