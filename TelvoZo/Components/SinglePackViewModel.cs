using System.Linq;
using System.Windows;

namespace TelvoZo.Components
{
    /// <summary>
    /// Page of one pack. Buying goes through the packs list page's command.
    /// </summary>
    public class SinglePackViewModel : BaseViewModel
    {
        private NavigationService<PacksComponentViewModel> _navigationService;

        private V4.Pack _currentPack;
        public V4.Pack CurrentPack
        {
            get { return _currentPack; }
            set { _currentPack = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Set when the page was opened from a locked channel; Back then returns to the player.
        /// </summary>
        public bool IsOpenFromPlaylist { get; set; }

        public RelayCommand BackCommand { get; set; }
        public RelayCommand BuySubscriptionCommand => (_navigationService.NavigationModels.First(model => model.Title == "PacksPage").RouteViewModel as PacksViewModel).BuySubscriptionCommand;

        public SinglePackViewModel(object navigationService)
        {
            _navigationService = navigationService as NavigationService<PacksComponentViewModel>;
            BackCommand = new RelayCommand(Back, obj => true);
        }

        /// <summary>
        /// Back to the player selects its sidebar item (the second), which navigates there.
        /// </summary>
        private void Back(object obj)
        {
            if (IsOpenFromPlaylist)
            {
                IsOpenFromPlaylist = false;
                NavigationViewWindow navigationViewWindow = Application.Current.Windows.OfType<NavigationViewWindow>().FirstOrDefault();
                navigationViewWindow.navigationView.SelectedItem = navigationViewWindow.navigationView.MenuItems[1];
                return;
            }
            _navigationService.NavigateTo(_navigationService.NavigationModels.First(model => model.Title == "PacksPage"));
        }
    }
}
