/*
 * Backs the video quality settings page. It offers three fixed quality choices and restores the
 * saved one at construction. A new pick saves the name, tells the current player to re-apply
 * quality, sends the choice to metrics and returns to the settings menu.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace TelvoZo.Components
{
    public class SettingsQualityVideoViewModel : BaseViewModel
    {
        private NavigationService<SettingsComponentViewModel> _navigationService;

        private NavigationViewWindow navigationViewWindow;

        private Bitrate _qualitySelectedItem;
        public Bitrate QualitySelectedItem
        {
            get { return _qualitySelectedItem; }
            set
            {
                _qualitySelectedItem = value;
                // value must not be null, because its fullname is read before anything else.
                Properties.Settings.Default.QualityFullname = value.fullname;
                // The name is stored in Settings before UpdateQualityAction runs, so anything that
                // action triggers already sees the new value.
                UpdateQualityAction();
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Bitrate> QualityListViewItems { get; set; }

        public RelayCommand UpdateQuality { get; set; }

        public RelayCommand BackToSettingsMenuCommand { get; set; }

        public SettingsQualityVideoViewModel(object navigationService)
        {
            _navigationService = navigationService as NavigationService<SettingsComponentViewModel>;
            navigationViewWindow = (NavigationViewWindow)Application.Current.Windows.Cast<Window>().Where(window => window is NavigationViewWindow).FirstOrDefault();

            InitQualitySettings();
        }

        private void InitQualitySettings()
        {
            QualityListViewItems = new ObservableCollection<Bitrate>()
            {
                new Bitrate {fullname = "Авто"},
                new Bitrate {fullname = "Высокое"},
                new Bitrate {fullname = "Низкое"}
            };

            // The saved choice is shown without running the setter, so nothing is re-applied until
            // the user picks. Only the exact names Авто, Высокое and Низкое match.
            _qualitySelectedItem = QualityListViewItems.Where(qua => qua.fullname.Equals(Properties.Settings.Default.QualityFullname)).FirstOrDefault();

            BackToSettingsMenuCommand = new RelayCommand(BackToSettingsMenu, obj => true);
        }

        private void BackToSettingsMenu(object obj = null)
        {
            _navigationService.NavigateTo(_navigationService.NavigationModels.Where(model => model.Title == "SettingsMenu").FirstOrDefault());
        }

        public void UpdateQualityAction()
        {
            NavigationViewWindowViewModel mainVM = (navigationViewWindow.DataContext as NavigationViewWindowViewModel);
            // If the main window's DataContext is not a NavigationViewWindowViewModel, the pick is
            // stored but nothing else happens, including the return to the menu.
            if (mainVM != null)
            {
                NavigationModel nm = mainVM.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault();
                MainPlayerViewModel mVM = nm.RouteViewModel as MainPlayerViewModel;
                PlayerViewModel playerVM = mVM.CurrentVM;
                playerVM.Quality("UpdateFromSettings");

                App.moduleAppMetrcia.SendSettings("качество", QualitySelectedItem.fullname);

                // Returns to the settings menu page after every handled pick.
                BackToSettingsMenu(null);
            }
        }
    }
}
