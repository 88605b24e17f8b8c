/*
 * Builds, for one host view model, the list of titled destination view models it can show, and
 * replaces the host's CurrentVM when NavigateTo is given one of them. The host's runtime type
 * picks both the destination set in InitNavigationModels and the branch taken in NavigateTo. Any
 * other host type gets an empty list, and navigation then does nothing. For the main window host,
 * each switch also hides or shows the title bar channel search. Through the main player view
 * model, it calls PlayPauseBool(false) when leaving a playing player and PlayPauseBool(true) when
 * returning to a paused one. Most destination view models receive this service, so they navigate
 * through the same host.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TelvoZo.Components
{
    public class NavigationService<T> where T : BaseViewModel
    {
        /// <summary>
        /// Built once by the constructor; stays empty when the host is none of the four handled
        /// types.
        /// </summary>
        public List<NavigationModel> NavigationModels { get; set; }
        /// <summary>
        /// The host whose CurrentVM NavigateTo replaces; its runtime type, not T, picks the
        /// destinations.
        /// </summary>
        T RoutedViewModel { get; set; }

        public NavigationService(T viewModel)
        {
            RoutedViewModel = viewModel;
            InitNavigationModels();
        }

        void InitNavigationModels()
        {
            // Destinations receive this service while the list is still being filled, so their
            // constructors see only the entries added before them.
            NavigationModels = new List<NavigationModel>();

            if (RoutedViewModel is NavigationViewWindowViewModel)
            {
                NavigationModels.Add(new NavigationModel { Title = "MainPlayer", RouteViewModel = new MainPlayerViewModel() });
                NavigationModels.Add(new NavigationModel { Title = "SettingsComponent", RouteViewModel = new SettingsComponentViewModel() });
                NavigationModels.Add(new NavigationModel { Title = "PacksComponent", RouteViewModel = new PacksComponentViewModel() });
                NavigationModels.Add(new NavigationModel { Title = "EPGComponent", RouteViewModel = new EPGComponentViewModel(this) });
                NavigationModels.Add(new NavigationModel { Title = "ProfileComponent", RouteViewModel = new ProfileComponentViewModel() });
                NavigationModels.Add(new NavigationModel { Title = "ExceptionComponent", RouteViewModel = new ExceptionPageComponentViewModel(this) });
            }
            else if (RoutedViewModel is SettingsComponentViewModel)
            {
                NavigationModels.Add(new NavigationModel { Title = "SettingsMenu", RouteViewModel = new SettingsMenuViewModel(this) });
                NavigationModels.Add(new NavigationModel { Title = "ChooseRegion", RouteViewModel = new SettingsChooseRegionViewModel(this) });
                NavigationModels.Add(new NavigationModel { Title = "ChooseTimeTvProgramm", RouteViewModel = new SettingsChooseTimeTvProgrammViewModel(this) });
                NavigationModels.Add(new NavigationModel { Title = "QualityVideo", RouteViewModel = new SettingsQualityVideoViewModel(this) });
            }
            else if (RoutedViewModel is ProfileComponentViewModel)
            {
                NavigationModels.Add(new NavigationModel { Title = "ProfilePage", RouteViewModel = new ProfilePageViewModel(this) });
                NavigationModels.Add(new NavigationModel { Title = "ProfileRegisterPage", RouteViewModel = new ProfileRegisterViewModel(this) });
                NavigationModels.Add(new NavigationModel { Title = "ProfileLoginPage", RouteViewModel = new ProfileLoginViewModel(this) });
                NavigationModels.Add(new NavigationModel { Title = "ProfileAboutPage", RouteViewModel = new ProfileAboutViewModel(this) });
                NavigationModels.Add(new NavigationModel { Title = "ProfileForgotPassword", RouteViewModel = new ProfileForgotPasswordViewModel(this) });
            }
            else if (RoutedViewModel is PacksComponentViewModel)
            {
                NavigationModels.Add(new NavigationModel { Title = "PacksPage", RouteViewModel = new PacksViewModel(this) });
                NavigationModels.Add(new NavigationModel { Title = "SinglePackPage", RouteViewModel = new SinglePackViewModel(this) });
            }
        }

        /// <summary>
        /// Each branch ends with return, so only the first matching host type is handled; in the
        /// main window branch the two helpers run before CurrentVM changes.
        /// </summary>
        public void NavigateTo(NavigationModel navigationModel)
        {
            var navigationViewWindowViewModel = RoutedViewModel as NavigationViewWindowViewModel;
            if(navigationViewWindowViewModel != null)
            {
                // Only one of these acts: the first returns at once for the player destination,
                // and the second acts only for it.
                RouteToOtherPages(navigationModel);
                RouteToMainPlayer(navigationModel);
                navigationViewWindowViewModel.CurrentVM = navigationModel.RouteViewModel;
                return;
            }

            var SettingsComponentViewModel = RoutedViewModel as SettingsComponentViewModel;
            if(SettingsComponentViewModel != null)
            {
                SettingsComponentViewModel.CurrentVM = navigationModel.RouteViewModel;
                return;
            }

            var ProfileComponentViewModel = RoutedViewModel as ProfileComponentViewModel;
            if(ProfileComponentViewModel != null)
            {
                ProfileComponentViewModel.CurrentVM = navigationModel.RouteViewModel;
                return;
            }

            var PacksComponentViewModel = RoutedViewModel as PacksComponentViewModel;
            if (PacksComponentViewModel != null)
            {
                PacksComponentViewModel.CurrentVM = navigationModel.RouteViewModel;
                return;
            }
        }

        /// <summary>
        /// Repeats the main window steps of NavigateTo.
        /// </summary>
        void RouteFromPlayer(NavigationModel navigationModel)
        {
            var navigationViewWindowViewModel = RoutedViewModel as NavigationViewWindowViewModel;
            if (navigationViewWindowViewModel != null)
            {
                RouteToOtherPages(navigationModel);
                RouteToMainPlayer(navigationModel);
                navigationViewWindowViewModel.CurrentVM = navigationModel.RouteViewModel;
                return;
            }
        }

        void RouteFromSettings(NavigationModel navigationModel)
        {
        }

        /// <summary>
        /// Example: leaving the player for Settings while it plays with no error panel hides the
        /// search box and calls PlayPauseBool(false); going to EPG hides the search box but leaves
        /// playback as it is.
        /// </summary>
        void RouteToOtherPages(NavigationModel navigationModel)
        {
            if (navigationModel.RouteViewModel is MainPlayerViewModel)
                return;

            // Takes the first open NavigationViewWindow among the application's windows.
            var navigationViewWindow = (NavigationViewWindow) System.Windows.Application.Current.Windows
                .Cast<System.Windows.Window>().Where(window => window is NavigationViewWindow).FirstOrDefault();
            if(navigationViewWindow.TitleBar != null)
                navigationViewWindow.TitleBar.AutoSuggestFindChannel.Visibility = Visibility.Collapsed;
            if (navigationModel.RouteViewModel is EPGComponentViewModel)
                return;

            // Found by its "MainPlayer" title, which only the main window's list holds, and that
            // is the only host that reaches this method.
            var mainPlayerVM = NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault().RouteViewModel as MainPlayerViewModel;
            var playerVM = mainPlayerVM.CurrentVM;
            // Without a player yet, or while the stream error panel is visible, playback is left
            // untouched.
            if(playerVM == null || playerVM.ErrorStreamContainerVisibility == Visibility.Visible) return;
            // Acts only when the window has a webView and the player is not paused.
            if (navigationViewWindow.webView != null && !playerVM.IsPaused)
                playerVM.PlayPauseBool(false);
        }

        /// <summary>
        /// Returning to the player: in full screen mode it returns before touching anything;
        /// otherwise the search box is shown, and PlayPauseBool(true) is called only when paused,
        /// with no error panel and with a webView present.
        /// </summary>
        void RouteToMainPlayer(NavigationModel navigationModel)
        {
            var mainPlayerVM = navigationModel.RouteViewModel as MainPlayerViewModel;
            if(mainPlayerVM != null)
            {
                var navigationViewWindow = (NavigationViewWindow)System.Windows.Application.Current.Windows

                .Cast<System.Windows.Window>().Where(window => window is NavigationViewWindow).FirstOrDefault();

                var playerVM = mainPlayerVM.CurrentVM;
                if (playerVM != null)
                {
                    if (playerVM.IsFullScreenMode) return;
                    if (navigationViewWindow.TitleBar != null)
                        navigationViewWindow.TitleBar.AutoSuggestFindChannel.Visibility = Visibility.Visible;
                    if(playerVM.ErrorStreamContainerVisibility == Visibility.Visible) return;
                    if (navigationViewWindow.webView != null && playerVM.IsPaused)
                        playerVM.PlayPauseBool(true);
                }
            }
        }
    }
}
