/*
 * Hosts the profile section's inner navigation: it owns a NavigationService built over itself,
 * exposes the child view model currently shown, and decides on load which page to show. In the
 * default mode it clears the login page's origin flags and shows the profile page. When the
 * section is opened for packs or a single pack, it marks the login page as entered from packs and
 * records which kind, resets the mode to Default, and shows the login page. The registration view
 * model later reads those login-page flags to decide where to return.
 */
using System.Linq;

namespace TelvoZo.Components
{
    public class ProfileComponentViewModel : BaseViewModel
    {
        #region Navigation properties
        private BaseViewModel _currentVM;
        public BaseViewModel CurrentVM
        {
            get { return _currentVM; }
            set 
            { 
                _currentVM = value;
                OnPropertyChanged("CurrentVM");
            }
        }

        public NavigationService<ProfileComponentViewModel> NavigationService { get; set; }


        public enum NavigateProfileType { Default, Packs, SinglePack }
        /// <summary>
        /// Callers set this before the section loads, and OnProfileLoadedComponent reads it on
        /// load. After a pack-driven visit it is reset to Default, so the next load falls back to
        /// the profile page.
        /// </summary>
        public NavigateProfileType navigateProfileType; // тип транзитного перехода для страницы логина и регистрации 
        #endregion

        public ProfileComponentViewModel()
        {
            this.NavigationService = new NavigationService<ProfileComponentViewModel>(this);

            ProfileLoadedComponentCommand = new RelayCommand(OnProfileLoadedComponent, obj => true);

            navigateProfileType = NavigateProfileType.Default;
        }

        #region Commands
        public RelayCommand ProfileLoadedComponentCommand { get; set; }

        private void OnProfileLoadedComponent(object obj)
        {
            // дефолтное состояние
            if (navigateProfileType == NavigateProfileType.Default)
            {
                // Pages are found by exact title string, so these titles must match the titles of
                // the registered navigation models.
                ProfileLoginViewModel loginViewModel = this.NavigationService.NavigationModels.Where(model => model.Title == "ProfileLoginPage").FirstOrDefault().RouteViewModel as ProfileLoginViewModel;

                loginViewModel.eLoginFrom = ProfileLoginViewModel.ELoginFrom.Default;
                loginViewModel.IsLoginFromPack = false;

                this.NavigationService.NavigateTo(this.NavigationService.NavigationModels.Where(model => model.Title == "ProfilePage").FirstOrDefault());
            }
            else if (navigateProfileType == NavigateProfileType.Packs || navigateProfileType == NavigateProfileType.SinglePack)
            {
                NavigationModel loginModel = this.NavigationService.NavigationModels.Where(model => model.Title == "ProfileLoginPage").FirstOrDefault();

                ProfileLoginViewModel loginViewModel = loginModel.RouteViewModel as ProfileLoginViewModel;
                loginViewModel.IsLoginFromPack = true;
                if (navigateProfileType == NavigateProfileType.Packs)
                    loginViewModel.eLoginFrom = ProfileLoginViewModel.ELoginFrom.Packs;
                if (navigateProfileType == NavigateProfileType.SinglePack)
                    loginViewModel.eLoginFrom = ProfileLoginViewModel.ELoginFrom.SinglePack;

                // This is reset before navigating so that a later reload of the section takes the
                // default path instead of repeating the pack login.
                navigateProfileType = NavigateProfileType.Default;

                this.NavigationService.NavigateTo(loginModel);
            }
        }
        #endregion
    }
}
