/*
 * Drives the registration form. The bound email, password and confirmation properties each clear
 * the error on change and recompute whether the register button is enabled. Password values arrive
 * through command handlers that read them from the event's PasswordBox. Register validates
 * locally, then posts the form through the app's registration request while a loader is shown. On
 * success it stores the email and token in settings, reloads config and favorites, and shows the
 * server message for two seconds. It then returns either to the packs component or to the profile
 * page, depending on how the login page was entered.
 */
using TelvoZo.V4;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TelvoZo.Components
{
    public class ProfileRegisterViewModel : BaseViewModel
    {
        // свойства для вьюхи
        private string _login;
        /// <summary>
        /// Setting the login clears any error and enables the register button only when the login
        /// is non-empty.
        /// </summary>
        public string Login
        {
            get { return _login; }
            set
            {
                _login = value;
                IsError = false;

                if (!string.IsNullOrEmpty(_login))
                {
                    RegisterButtonEnabled = true;
                }
                else
                {
                    RegisterButtonEnabled = false;
                }

                OnPropertyChanged("Login");
            }
        }

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                IsError = false;

                // The button state here depends on the login field only, not on the password. An
                // empty password still leaves the button enabled, and the length check in Register
                // rejects it.
                if (!string.IsNullOrEmpty(_login))
                {
                    RegisterButtonEnabled = true;
                }
                else
                {
                    RegisterButtonEnabled = false;
                }

                OnPropertyChanged("Password");
            }
        }

        private string _confirmPassword;
        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                _confirmPassword = value;
                IsError = false;

                if (!string.IsNullOrEmpty(_login))
                {
                    RegisterButtonEnabled = true;
                }
                else
                {
                    RegisterButtonEnabled = false;
                }

                OnPropertyChanged("ConfirmPassword");
            }
        }

        private bool _isError;
        /// <summary>
        /// Raising an error disables the register button, but clearing it does not re-enable it.
        /// The button is enabled again only by the next Login, Password or ConfirmPassword
        /// assignment made while the login is non-empty.
        /// </summary>
        public bool IsError
        {
            get { return _isError; }
            set
            {
                _isError = value;

                if (_isError)
                {
                    RegisterButtonEnabled = false;
                }

                OnPropertyChanged("IsError");
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                OnPropertyChanged("ErrorText");
            }
        }

        private bool _registerButtonEnabled;
        public bool RegisterButtonEnabled
        {
            get { return _registerButtonEnabled; }
            set
            {
                _registerButtonEnabled = value;
                OnPropertyChanged("RegisterButtonEnabled");
            }
        }

        private NavigationService<ProfileComponentViewModel> _navigationService;
        /// <summary>
        /// This is resolved once in the constructor from the application's open windows. It stays
        /// null if no such window is open at that time. After a successful registration, Register
        /// uses it for the current channel and for the window's navigation service.
        /// </summary>
        private NavigationViewWindow navigationViewWindow;

        /// <summary>
        /// The navigation service arrives as object and is cast with as, so a value of any other
        /// type leaves _navigationService null.
        /// </summary>
        public ProfileRegisterViewModel(object navigationService)
        {
            // получаем NavigationService
            _navigationService = navigationService as NavigationService<ProfileComponentViewModel>;

            navigationViewWindow = App.Current.Windows.Cast<Window>().Where(window => window is NavigationViewWindow).FirstOrDefault() as NavigationViewWindow;

            InitCommands();
        }

        #region Commands
        public RelayCommand ProfileRegisterViewLoadedCommand { get; set; }
        public RelayCommand PasswordChangedCommand { get; set; }
        public RelayCommand ConfirmPasswordChangedCommand { get; set; }
        public RelayCommand RegisterCommand { get; set; }
        public RelayCommand PoliticsCommand { get; set; }
        public RelayCommand UserAgreementCommand { get; set; }
        public RelayCommand BackToProfilePageCommand { get; set; }

        private void InitCommands()
        {
            ProfileRegisterViewLoadedCommand = new RelayCommand(ProfileRegisterViewLoaded, obj => true);
            PasswordChangedCommand = new RelayCommand(PasswordChanged, obj => true);
            ConfirmPasswordChangedCommand = new RelayCommand(ConfirmPasswordChanged, obj => true);
            RegisterCommand = new RelayCommand(Register, obj => true);
            PoliticsCommand = new RelayCommand(Politics, obj => true);
            UserAgreementCommand = new RelayCommand(UserAgreement, obj => true);
            BackToProfilePageCommand = new RelayCommand(BackToProfilePage, obj => true);
        }
        #endregion

        #region Methods
        /// <summary>
        /// Both password properties are reset to empty strings when the view loads, so values from
        /// an earlier visit are dropped and the checks in Register compare strings rather than
        /// null.
        /// </summary>
        private void ProfileRegisterViewLoaded(object obj)
        {
            Password = string.Empty;
            ConfirmPassword = string.Empty;
        }

        private void PasswordChanged(object obj)
        {
            // Only routed event args whose source is a PasswordBox are used, and the box's
            // Password is copied into the property. Any other argument is ignored.
            if (obj is RoutedEventArgs e)
            {
                if (e.Source is PasswordBox p)
                {
                    Password = p.Password;
                }
            }
        }

        private void ConfirmPasswordChanged(object obj)
        {
            if (obj is RoutedEventArgs e)
            {
                if (e.Source is PasswordBox p)
                {
                    ConfirmPassword = p.Password;
                }
            }
        }

        // check email
        public bool ValidateEmail(string email)
        {
            if (email == null)
            {
                return false;
            }

            if (email != null)
            {
                string pattern = @"^[_a-z0-9-]+(\.[_a-z0-9-]+)*@[a-z0-9-]+(\.[a-z0-9-]+)*(\.[a-z]{2,})$";
                Match isMatch = Regex.Match(email, pattern, RegexOptions.IgnoreCase);

                if (!isMatch.Success)
                {
                    return false;
                }
            }

            return true;
        }

        private async void Register(object obj)
        {
            // проверки полей
            if (ValidateEmail(Login) == false)
            {
                ErrorText = "Некорректный email";
                IsError = true;
                return;
            }

            if (Password.Length < 6)
            {
                ErrorText = "Пароль должен состоять минимум из 6 символов";
                IsError = true;
                return;
            }

            if (Password != ConfirmPassword)
            {
                ErrorText = "Пароли не совпадают";
                IsError = true;
                return;
            }

            // пробуем зарегистрировать
            // Show load
            Dictionary<string, string> postData = new Dictionary<string, string>();

            // These are the form fields posted to the registration request; confirmRules is always
            // sent as "1".
            postData.Add("email", this.Login);
            postData.Add("password", this.Password);
            postData.Add("confirmPassword", this.ConfirmPassword);
            postData.Add("confirmRules", "1");

            var notifyService = App.notificationService;

            notifyService.ShowDialogLoader();

            object response = await App.appRequest.requestRegistration.PerformRequestRegistration(postData);

            // A null result from the request is reported as a generic failure after the loader is
            // hidden, and the user stays on the form.
            if (response == null)
            {
                //hide loader
                notifyService.HideDialog();
                ErrorText = "Не удалось зарегистрировать аккаунт. Пожалуйста, попробуйте позже.";
                IsError = true;
                return;
            }

            // The response is converted to a string and deserialized. When success is false, the
            // server's message becomes the error text and the user stays on the form.
            RegisterResponse regResponse = JsonConvert.DeserializeObject<RegisterResponse>(response.ToString());
            if (regResponse.success == false)
            {
                ErrorText = regResponse.message;
                IsError = true;

                notifyService.HideDialog();
                return;
            }

            // сохраняем в настройки
            Properties.Settings.Default.UserEmail = this.Login;
            // Save persists the email and token before the follow-up config and favorites loads
            // run.
            Properties.Settings.Default.Xtoken = regResponse.data.token;
            Properties.Settings.Default.Save();

            // get favorite list
            await (App.Current as App).LoadConfig();
            await (App.Current as App).SyncFavorites();

            // The favorites check runs against the current channel of the window found in the
            // constructor.
            await (App.Current as App).GetFavoriteListAndCheckChannel(navigationViewWindow.CurrentChannelV4);

            IsError = false;
            notifyService.SetNotifyText(regResponse.message);
            notifyService.ShowDialogContent();
            // The success message stays visible for two seconds before the dialog is hidden and
            // navigation happens.
            await Task.Delay(2000);
            
            notifyService.HideDialog();

            // The login page's flags decide where to go next; ProfileComponentViewModel sets them
            // when the section is opened for packs. If entered from packs, the window-level packs
            // component is shown with its page set to Packs or SinglePack; otherwise this section
            // shows its profile page.
            ProfileLoginViewModel loginViewModel = _navigationService.NavigationModels.Where(model => model.Title == "ProfileLoginPage").FirstOrDefault().RouteViewModel as ProfileLoginViewModel;
            if (loginViewModel.IsLoginFromPack)
            {
                NavigationViewWindowViewModel navigationWindowVM = (navigationViewWindow.DataContext as NavigationViewWindowViewModel);
                NavigationModel packsPageNavigationModel = navigationWindowVM.NavigationService.NavigationModels.Where(model => model.Title == "PacksComponent").FirstOrDefault();
                PacksComponentViewModel packsComponentViewModel = packsPageNavigationModel.RouteViewModel as PacksComponentViewModel;

                if (loginViewModel.eLoginFrom == ProfileLoginViewModel.ELoginFrom.Packs)
                    packsComponentViewModel.packsComponentPage = PacksComponentViewModel.PacksComponentPage.Packs;
                else if (loginViewModel.eLoginFrom == ProfileLoginViewModel.ELoginFrom.SinglePack)
                    packsComponentViewModel.packsComponentPage = PacksComponentViewModel.PacksComponentPage.SinglePack;

                // This navigates the outer window's service rather than this section's, because
                // the packs component is looked up among the window's navigation models.
                navigationWindowVM.NavigationService.NavigateTo(packsPageNavigationModel);
            }
            else
            {
                _navigationService.NavigateTo(_navigationService.NavigationModels.Where(model => model.Title == "ProfilePage").FirstOrDefault());
            }
        }

        private void UserAgreement(object obj)
        {
            // The link comes from the loaded config and is started with shell execute, so the
            // system's default handler opens it.
            Process.Start(new ProcessStartInfo(App.Config.docs.useragreement) { UseShellExecute = true });
        }

        private void Politics(object obj)
        {
            Process.Start(new ProcessStartInfo(App.Config.docs.privacypolicy) { UseShellExecute = true });
        }

        private void BackToProfilePage(object obj)
        {
            // Going back returns to the login page, not directly to the profile page.
            _navigationService.NavigateTo(_navigationService.NavigationModels.Where(model => model.Title == "ProfileLoginPage").FirstOrDefault());
        }
        #endregion
    }
}
