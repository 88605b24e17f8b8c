namespace TelvoZo.Components
{
    /// <summary>
    /// Signed-in account shown on the profile page.
    /// </summary>
    public class Login : BaseViewModel
    {
        private string _loginFull;
        public string LoginFull
        {
            get { return _loginFull; }
            set { _loginFull = value; OnPropertyChanged(); }
        }
    }
}
