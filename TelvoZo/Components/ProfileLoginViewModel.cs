/*
 * Drives the profile login page: it collects an e-mail and password, checks the e-mail format, and
 * sends both to the login request. On success it stores the token, reloads configuration, packs,
 * favorites and the playlist, shows the server's notice, then navigates. Pages and their view
 * models are looked up by Title in two navigation services: the profile one passed to the
 * constructor and the one belonging to the first open NavigationViewWindow. IsLoginFromPack and
 * eLoginFrom decide whether login success or Back returns to the packs component or to the profile
 * page. Errors surface through ErrorText and IsError, and editing Login or Password clears
 * IsError.
 */
using TelvoZo.V4;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;


namespace TelvoZo.Components
{
    /// <summary>
    /// View model for the login page; its handlers are reached only through the RelayCommand
    /// properties set up in InitCommands.
    /// </summary>
    public class ProfileLoginViewModel : BaseViewModel
    {
        /// <summary>
        /// Which packs page to return to after login or Back, when the login was opened from packs.
        /// </summary>
        public enum ELoginFrom
        {
            /// <summary>
            /// Default leaves the packs component's current page as it is when returning there.
            /// </summary>
            Default,
            Packs,
            SinglePack
        }

        /// <summary>
        /// Every page lookup and navigation in the profile area goes through this service, taken
        /// from the constructor argument.
        /// </summary>
        NavigationService<ProfileComponentViewModel> _navigationService;

        /// <summary>
        /// Found once in the constructor; the Login setter pushes each new value into its view
        /// model, so the register page shows the same e-mail.
        /// </summary>
        NavigationModel profileRegisterNavModel;

        /// <summary>
        /// Set once in InitProperties; it gives access to the window's own navigation service,
        /// player and ad module after login.
        /// </summary>
        NavigationViewWindow navigationViewWindow;

        /// <summary>
        /// Public field without change notification; it is read when returning to packs after login
        /// or Back.
        /// </summary>
        public ProfileLoginViewModel.ELoginFrom eLoginFrom = ELoginFrom.Default;

        #region PROPERTIES


        private string _login;
        /// <summary>
        /// Every assignment, including the clear after a successful login, also copies the value to
        /// ProfileRegisterViewModel.Login and hides any error.
        /// </summary>
        public string Login
        {
            get { return _login; }
            set
            {
                _login = value;
                IsError = false;
                (profileRegisterNavModel.RouteViewModel as ProfileRegisterViewModel).Login = _login;
                OnPropertyChanged(nameof(Login));
            }
        }

        private string _password;
        /// <summary>
        /// Filled from the PasswordBox by PasswordChanged rather than through a binding; setting it
        /// hides any shown error.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                IsError = false;
                OnPropertyChanged(nameof(Password));
            }
        }

        private bool _isError;
        /// <summary>
        /// Callers assign ErrorText first and then set this to true, so the view shows the matching
        /// message.
        /// </summary>
        public bool IsError
        {
            get { return _isError; }
            set
            {
                _isError = value;
                OnPropertyChanged(nameof(IsError));
            }
        }

        private string _errorText;
        public string ErrorText
        {
            get { return _errorText; }
            set
            {
                _errorText = value;
                OnPropertyChanged(nameof(ErrorText));
            }
        }

        private bool _isLoginFromPack = false;
        /// <summary>
        /// AttemptLogin and BackToProfilePage read this from the registered login view model to
        /// choose the packs route over the profile page.
        /// </summary>
        public bool IsLoginFromPack
        {
            get { return _isLoginFromPack; }
            set
            {
                _isLoginFromPack = value ;
                OnPropertyChanged(nameof(IsLoginFromPack));
            }

        }

        #endregion

        #region CTORS

        /// <summary>
        /// The register page model is looked up before InitProperties runs, because any later Login
        /// assignment writes into that model through the setter.
        /// </summary>
        public ProfileLoginViewModel(object navigationService)
        {
            _navigationService = navigationService as NavigationService<ProfileComponentViewModel>;
            // Pages are found by Title, so these strings must match the titles the navigation
            // service registers.
            profileRegisterNavModel = _navigationService.NavigationModels.Where((NavigationModel model) => model.Title == "ProfileRegisterPage").FirstOrDefault();
            InitCommands();
            InitProperties();
        }

        /// <summary>
        /// Each command's CanExecute always returns true, so none of them is ever disabled; each
        /// forwards its parameter to a private handler.
        /// </summary>
        private void InitCommands()
        {
            ProfileLoginPageLoadedCommand = new RelayCommand((obj) => ProfileLoginPageLoaded(obj), (obj) => true);
            BackToProfilePageCommand = new RelayCommand((obj) => BackToProfilePage(obj), (obj) => true);
            LoginCommand = new RelayCommand((obj) => LoginAccount(obj), (obj) => true);
            RouteRegisterCommand = new RelayCommand((obj) => RouteRegister(obj), (obj) => true);
            PasswordChangedCommand = new RelayCommand((obj) => PasswordChanged(obj), (obj) => true);
            ForgotPasswordCommand = new RelayCommand((obj) => RouteForgotPassowrd(obj), (obj) => true);
        }

        private void InitProperties()
        {
            // Default message; validation and server replies overwrite it before IsError is
            // raised.
            ErrorText = "Неверный логин или пароль";
            // Takes the first open NavigationViewWindow, or null if none is open; the login
            // success path and Back from packs use it.
            navigationViewWindow = Application.Current.Windows.Cast<Window>().Where(window => window is NavigationViewWindow).FirstOrDefault() as NavigationViewWindow;
        }

        #endregion

        #region COMMANDS

        public RelayCommand ProfileLoginPageLoadedCommand { get; set; }
        public RelayCommand BackToProfilePageCommand { get; set; }
        public RelayCommand LoginCommand { get; set; }
        public RelayCommand RouteRegisterCommand { get; set; }
        public RelayCommand PasswordChangedCommand { get; set; }
        public RelayCommand ForgotPasswordCommand { get; set; }

        /// <summary>
        /// Starts AttemptLogin without awaiting it, so the command returns at once while the
        /// request and reloads continue.
        /// </summary>
        private void LoginAccount(object obj)
        {
            AttemptLogin();
        }

        /// <summary>
        /// Sends the current Login and Password under the keys email and password. The result is
        /// null when PerformRequestLogin returns null; otherwise the string form of the reply is
        /// parsed as JSON.
        /// </summary>
        async Task<RegisterResponse> RequestLogin()
        {
            Dictionary<string, string> authValues = new Dictionary<string, string>()
            {
                { "email", Login},
                { "password", Password}
            };

            var responseContent = await App.appRequest.requestLogin.PerformRequestLogin(authValues);

            if (responseContent == null)
            {
                return null;
            }

            // RegisterResponse supplies success, message and data.token, which AttemptLogin reads.
            RegisterResponse loginResponse = JsonConvert.DeserializeObject<RegisterResponse>(responseContent.ToString());
            return loginResponse;
        }

        public bool ValidateEmail(string email)
        {
            if (email == null)
                return false;

            const string patternEmail = @"^[_a-z0-9-]+(\.[_a-z0-9-]+)*@[a-z0-9-]+(\.[a-z0-9-]+)*(\.[a-z]{2,})$";

            if (email != null && !Regex.IsMatch(email, patternEmail, RegexOptions.IgnoreCase))
                return false;

            return true;
        }

        /// <summary>
        /// Reads and sets IsAuthorized on ProfilePageViewModel. The flow is validation, then the
        /// request behind a loader dialog, then either an error message or the success path of
        /// saving, reloading and navigating.
        /// </summary>
        private async void AttemptLogin()
        {
            NavigationModel profilePageNavModel = _navigationService.NavigationModels.Where((NavigationModel model) => model.Title == "ProfilePage").FirstOrDefault();
            ProfilePageViewModel profileVM = profilePageNavModel.RouteViewModel as ProfilePageViewModel;
            
            // An already authorized profile sends no request; the else branch clears IsAuthorized
            // and shows the error text instead.
            if (!profileVM.IsAuthorized)
            {
                // A malformed e-mail stops here, before any dialog is shown or request is sent.
                if (!ValidateEmail(Login))
                {
                    ErrorText = "Некорректный email";
                    IsError = true;
                    return;
                }


                NotificationService notifyService = App.notificationService;
                // The loader stays up while the request runs; each of the branches below calls
                // HideDialog on its own exit.
                notifyService.ShowDialogLoader();
                // Login and Password are read when RequestLogin builds its dictionary, at the
                // start of this call.
                var loginResponse = await RequestLogin();

                // A null result means the request gave no content; the message then is a local
                // one, not the server's.
                if (loginResponse == null)
                {
                    notifyService.HideDialog();
                    ErrorText = "Не удалось войти в аккаунт. Пожалуйста, попробуйте позже.";
                    IsError = true;
                    return;
                }

                if (loginResponse.success == false)
                {
                    notifyService.HideDialog();
                    // On a refused login, the text shown is the server's own message.
                    ErrorText = loginResponse.message;
                    IsError = true;
                } else
                {
                    try
                    {
                        // The e-mail and token are saved to Settings before the reload calls below
                        // run.
                        Properties.Settings.Default.UserEmail = Login;
                        // data.token is read only on this success path, so a refused login never
                        // touches the saved token.
                        Properties.Settings.Default.Xtoken = loginResponse.data.token;
                        Properties.Settings.Default.Save();

                        // The reloads run one after another, each awaited. An exception in any of
                        // them jumps to the catch below and leaves the saved e-mail and token in
                        // place.
                        await (Application.Current as App).LoadConfig();
                        await (Application.Current as App).GetPacks();
                        await (Application.Current as App).SyncFavorites();
                        await (Application.Current as App).GetFavoriteListAndCheckChannel(navigationViewWindow.CurrentChannelV4);
                        await (Application.Current as App).RequestForCachedPlaylist();

                        // Ads are turned off for subscribed users before FirstPlay is called.
                        if (navigationViewWindow.IsSubscribeExist())
                        {
                            navigationViewWindow.moduleAd.CanPlayAds = false;
                        }
                        navigationViewWindow.FirstPlay();

                        NavigationViewWindowViewModel navigationViewWindowVM = navigationViewWindow.DataContext as NavigationViewWindowViewModel;
                        // MainPlayer is found in the window's navigation service, not the profile
                        // one; its PlaylistVM is the channel list refreshed below.
                        MainPlayerViewModel mainPlayerVM = navigationViewWindowVM.NavigationService.NavigationModels.Where((NavigationModel model) => model.Title == "MainPlayer").FirstOrDefault().RouteViewModel as MainPlayerViewModel;
                        TvChannelsViewModel tvChannelsVM = mainPlayerVM.PlaylistVM;
                        // UpdatePlaylist runs only once App.CachedPlayList is set; the loop checks
                        // again every 200 ms until then.
                        while (App.CachedPlayList == null)
                        {
                            await Task.Delay(200);
                        }
                        tvChannelsVM.UpdatePlaylist();


                        // IsAuthorized is set only after the reloads and playlist refresh succeed;
                        // if they throw, the catch sets it instead.
                        profileVM.IsAuthorized = true;
                        IsError = false;

                        // The notice text comes from the message in the successful server reply.
                        notifyService.SetNotifyText(loginResponse.message);
                        notifyService.ShowDialogContent();

                        // The success notice stays up for 2000 ms before the dialog is hidden and
                        // the page changes.
                        await Task.Delay(2000);
                        notifyService.HideDialog();
                        // This goes through the setter, so it also clears the register page's
                        // Login and resets IsError.
                        this.Login = string.Empty;

                        // IsLoginFromPack and eLoginFrom are read from the view model registered
                        // as "ProfileLoginPage", not from this instance.
                        ProfileLoginViewModel profileLoginViewModel = _navigationService.NavigationModels.Where((NavigationModel model) => model.Title == "ProfileLoginPage").FirstOrDefault().RouteViewModel as ProfileLoginViewModel;

                        if (profileLoginViewModel.IsLoginFromPack) {
                            
                            // The packs component lives in the window's navigation service, so
                            // navigation goes there rather than through the profile service.
                            NavigationModel packsComponentNavModel = navigationViewWindowVM.NavigationService.NavigationModels.Where((NavigationModel model) => model.Title == "PacksComponent").FirstOrDefault();
                            PacksComponentViewModel packsComponentViewModel = packsComponentNavModel.RouteViewModel as PacksComponentViewModel;
                        
                            // With ELoginFrom.Default, packsComponentPage keeps its current value
                            // before navigating.
                            if (profileLoginViewModel.eLoginFrom == ELoginFrom.Packs) 
                            {
                                packsComponentViewModel.packsComponentPage = PacksComponentViewModel.PacksComponentPage.Packs;
                            } 
                            else if (profileLoginViewModel.eLoginFrom == ELoginFrom.SinglePack) 
                            { 
                                packsComponentViewModel.packsComponentPage = PacksComponentViewModel.PacksComponentPage.SinglePack; 
                            }
                        
                            navigationViewWindowVM.NavigationService.NavigateTo(packsComponentNavModel);
                            
                        } else {
                            // Without a pack origin, login ends by showing ProfilePage through the
                            // profile service.
                            _navigationService.NavigateTo(_navigationService.NavigationModels.Where((NavigationModel model) => model.Title == "ProfilePage").FirstOrDefault());
                        }

                        // The channel is switched again only after the page change has been
                        // requested.
                        tvChannelsVM.ReChangeChannel();

                    } catch (Exception)
                    {
                        // The account is signed in and its token saved; only reloading its data
                        // failed.
                        notifyService.HideDialog();
                        profileVM.IsAuthorized = true;
                        ErrorText = "Не удалось обновить данные. Пожалуйста, попробуйте позже.";
                        IsError = true;
                    }
                }
            }
            else
            {
                profileVM.IsAuthorized = false;
                IsError = true;
            }
        }

        private void ProfileLoginPageLoaded(object obj)
        {
            // Password is cleared on every page load, and only PasswordChanged refills it.
            Password = string.Empty;
        }

        /// <summary>
        /// Navigates within the profile service to the page titled ProfileForgotPassword; the title
        /// must match the registered one exactly.
        /// </summary>
        private void RouteForgotPassowrd(object obj)
        {
            _navigationService.NavigateTo(_navigationService.NavigationModels.Where((NavigationModel model) => model.Title == "ProfileForgotPassword").FirstOrDefault());
        }

        /// <summary>
        /// Any e-mail typed so far is already on the register page, because the Login setter copies
        /// it there.
        /// </summary>
        private void RouteRegister(object obj)
        {
            _navigationService.NavigateTo(_navigationService.NavigationModels.Where((NavigationModel model) => model.Title == "ProfileRegisterPage").FirstOrDefault());
        }

        /// <summary>
        /// Password is copied from the PasswordBox that raised the event; any other argument leaves
        /// it unchanged.
        /// </summary>
        private void PasswordChanged(Object obj)
        {
            RoutedEventArgs routedEventArgs = obj as RoutedEventArgs;

            if (routedEventArgs != null)
            {
                // Only a PasswordBox named as the event's Source is read; Password stays as it was
                // for any other source.
                PasswordBox passwordBox = routedEventArgs.Source as PasswordBox;
                if (passwordBox != null)
                {
                    this.Password = passwordBox.Password;
                }
            }
        }

        /// <summary>
        /// Uses the same routing as the end of a successful login. IsLoginFromPack is read from the
        /// registered login view model, but eLoginFrom is read from this instance's field.
        /// </summary>
        private void BackToProfilePage(object obj)
        {
            ProfileLoginViewModel profileLoginViewModel = _navigationService.NavigationModels.Where((NavigationModel model) => model.Title == "ProfileLoginPage").FirstOrDefault().RouteViewModel as ProfileLoginViewModel;

            if(profileLoginViewModel.IsLoginFromPack)
            {
                // The window found in InitProperties supplies the navigation service that owns
                // PacksComponent.
                NavigationViewWindowViewModel navigationViewWindowVM = navigationViewWindow.DataContext as NavigationViewWindowViewModel;
                NavigationModel packsComponentNavModel = navigationViewWindowVM.NavigationService.NavigationModels.Where((NavigationModel model) => model.Title == "PacksComponent").FirstOrDefault();
                PacksComponentViewModel packsComponentViewModel = packsComponentNavModel.RouteViewModel as PacksComponentViewModel;

                // This reads this instance's eLoginFrom, whereas the success path reads the one on
                // the registered view model.
                if(eLoginFrom == ELoginFrom.Packs)
                {
                    packsComponentViewModel.packsComponentPage = PacksComponentViewModel.PacksComponentPage.Packs;
                }else if(eLoginFrom == ELoginFrom.SinglePack)
                {
                    packsComponentViewModel.packsComponentPage = PacksComponentViewModel.PacksComponentPage.SinglePack;
                }

                navigationViewWindowVM.NavigationService.NavigateTo(packsComponentNavModel);

            } else 
            {
                // Without a pack origin, Back stays in the profile service and shows ProfilePage.
                _navigationService.NavigateTo(_navigationService.NavigationModels.Where((NavigationModel model) => model.Title == "ProfilePage").FirstOrDefault());
            }
        }

        #endregion
    }


}
