/*
 * Runs the profile page: it shows the stored email and whether a token is stored, routes to the
 * login and about pages, and performs sign-out. Logout first sends the logout request. After a
 * successful answer it clears the stored email and token, reloads config, packs, favourites and
 * the cached playlist through App, and restarts playback in the NavigationViewWindow found at
 * construction. It then refreshes the main player's playlist and recomputes the page state.
 * Messages use the shared App.notificationService sequence: show the loader, set the text, show
 * the content, wait 2000 ms, then hide.
 */
using ModernWpf.Controls;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace TelvoZo.Components
{
    public class ProfilePageViewModel : BaseViewModel
    {
        private NavigationService<ProfileComponentViewModel> _navigationService;
        /// <summary>
        /// Found in the constructor by scanning the open windows; it is null if no
        /// NavigationViewWindow is open at that moment.
        /// </summary>
        private NavigationViewWindow navigationViewWindow;
        private Login _login;
        private bool _isAuthorized;
        

        public Login Login
        {
            get { return _login; }
            set { _login = value; OnPropertyChanged("Login"); }
        }


        public bool IsAuthorized
        {
            get { return _isAuthorized; }
            set { _isAuthorized = value; OnPropertyChanged("IsAuthorized"); }
        }

        public ProfilePageViewModel(Object navigationService)
        {
            this.Login = new Login();
            _navigationService = navigationService as NavigationService<ProfileComponentViewModel>;
            InitCommand();
            navigationViewWindow = Application.Current.Windows
                                .Cast<Window>()
                                .Where(window => window is NavigationViewWindow)
                                .FirstOrDefault() as NavigationViewWindow;
        }

        private void InitCommand()
        {
            ProfilePageLoadedCommand = new RelayCommand(ProfilePageLoaded, (obj) => true);
            RouteLoginCommand = new RelayCommand(RouteLoginPage, (obj) => true);
            RouteAboutCommand = new RelayCommand(RouteAboutPage, (obj) => true);
            LogoutCommand = new RelayCommand(Logout, (obj) => true);
        }

        public RelayCommand ProfilePageLoadedCommand { get; set; }
        public RelayCommand RouteLoginCommand { get; set; }
        public RelayCommand RouteAboutCommand { get; set; }
        public RelayCommand LogoutCommand { get; set; }

        /// <summary>
        /// The null default lets Logout call this directly. A blank stored email leaves LoginFull
        /// unchanged, and IsAuthorized depends only on whether the stored Xtoken is non-blank.
        /// </summary>
        private void ProfilePageLoaded(object obj=null)
        {
            if (!string.IsNullOrWhiteSpace(TelvoZo.Properties.Settings.Default.UserEmail))
            {
                this.Login.LoginFull = TelvoZo.Properties.Settings.Default.UserEmail;
            }
            if (!string.IsNullOrWhiteSpace(TelvoZo.Properties.Settings.Default.Xtoken))
            {
                IsAuthorized = true;
            }
            else
            {
                IsAuthorized = false;
            }
        }

        private void RouteLoginPage(object obj)
        {
            _navigationService.NavigateTo(_navigationService.NavigationModels.Where(model => model.Title == "ProfileLoginPage").FirstOrDefault());
        }

        private void RouteAboutPage(object obj)
        {
            _navigationService.NavigateTo(_navigationService.NavigationModels.Where(model => model.Title == "ProfileAboutPage").FirstOrDefault());
        }
        
        /// <summary>
        /// Returns null when the request gives no response; otherwise the answer is read with the
        /// same response type as forgot-password, which uses its success and message fields.
        /// </summary>
        private async Task<V4.ForgotPasswordResponse> RequestLogout()
        {
            var response = await App.appRequest.requestLogout.PerformRequestLogout();
            if(response == null)
            {
                return null;
            }
            V4.ForgotPasswordResponse logoutResponse = JsonConvert.DeserializeObject<V4.ForgotPasswordResponse>(response.ToString());
            return logoutResponse;
        }
        /// <summary>
        /// Exceptions from the request and from parsing fall to the outer catch, while failures
        /// during the reload after sign-out fall to the inner one.
        /// </summary>
        private async void Logout(object obj)
        {
            try
            {
                NotificationService notifyService = App.notificationService;
                notifyService.ShowDialogLoader();
                V4.ForgotPasswordResponse logoutResponse = await RequestLogout();
                // Null and unsuccessful answers each show a message for 2000 ms and return before
                // the stored credentials are touched.
                if (logoutResponse == null)
                {
                    notifyService.SetNotifyText("Не удалось выйти из аккаунта. Пожалуйста, попробуйте позже. ");
                    notifyService.ShowDialogContent();
                    await Task.Delay(2000);
                    notifyService.HideDialog();
                    return;
                }
                if (!logoutResponse.success)
                {
                    notifyService.SetNotifyText(logoutResponse.message);
                    notifyService.ShowDialogContent();
                    await Task.Delay(2000);
                    notifyService.HideDialog();
                    return;
                }
                try
                {
                    // Cleared in memory first and saved after the reloads, or when one of them
                    // throws.
                    Properties.Settings.Default.UserEmail = null;
                    Properties.Settings.Default.Xtoken = null;
                    App curApp = Application.Current as App;
                    // The reloads are awaited one after another and run only after the credentials
                    // are cleared in memory.
                    await curApp.LoadConfig();
                    await curApp.GetPacks();
                    await (Application.Current as App).GetFavoriteListAndCheckChannel(navigationViewWindow.CurrentChannelV4);
                    await curApp.RequestForCachedPlaylist();
                    
                    
                    // CanPlayAds is set to false only when IsSubscribeExist returns true;
                    // otherwise it is left as it was.
                    if (navigationViewWindow.IsSubscribeExist())
                    {
                        navigationViewWindow.moduleAd.CanPlayAds = false;
                    }
                    navigationViewWindow.FirstPlay();
                    Properties.Settings.Default.Save();
                    // The main player view model is found through the window's navigation models
                    // by the title "MainPlayer".
                    MainPlayerViewModel mainPlayerViewModel = (((((navigationViewWindow.DataContext as NavigationViewWindowViewModel).NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer"))
                                                         .FirstOrDefault()).RouteViewModel as MainPlayerViewModel));
                    TvChannelsViewModel tvvm = mainPlayerViewModel.PlaylistVM;
                    // Polls every 200 ms until App.CachedPlayList is non-null, with no upper limit
                    // on the wait.
                    while (App.CachedPlayList == null)
                    {
                        await Task.Delay(200); 
                    }
                    tvvm.UpdatePlaylist(); 
                    // Signed out; ProfilePageLoaded below recomputes this from Xtoken.
                    IsAuthorized = false;
                    notifyService.SetNotifyText(logoutResponse.message);
                    notifyService.ShowDialogContent();
                    await Task.Delay(2000);
                    notifyService.HideDialog();
                    // Re-reads the saved settings so the email and IsAuthorized match the stored
                    // state, and only then re-selects the channel.
                    ProfilePageLoaded();
                    tvvm.ReChangeChannel();
                    
                }
                catch (Exception ex)
                {
                    // Signed out on the server: the cleared credentials are saved, the page shows
                    // the signed-out state and the failed reload is reported.
                    Properties.Settings.Default.Save();
                    // Runs after the cleared credentials are saved, so the page reads the
                    // signed-out state.
                    ProfilePageLoaded();
                    notifyService.SetNotifyText("Не удалось обновить данные. Пожалуйста, попробуйте позже.");
                    notifyService.ShowDialogContent();
                    await Task.Delay(2000);
                    notifyService.HideDialog();
                }

            }
            catch(Exception ex)
            {
                // The logout request failed or its answer could not be read.
                App.notificationService.SetNotifyText("Не удалось выйти из аккаунта. Пожалуйста, попробуйте позже. ");
                App.notificationService.ShowDialogContent();
                await Task.Delay(2000);
                App.notificationService.HideDialog();
            }
            
        } 
    }
}
