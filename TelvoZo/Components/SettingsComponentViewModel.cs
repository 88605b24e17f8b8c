/*
 * Hosts the settings pages. It creates a NavigationService bound to itself and exposes CurrentVM
 * with change notification for the view. When the view's load command fires, it navigates to the
 * model titled "SettingsMenu". The child settings view models receive this service and navigate
 * back through it.
 */
using System.Linq;

namespace TelvoZo.Components
{
    public class SettingsComponentViewModel : BaseViewModel
    {
        private BaseViewModel _currentVM;

        public BaseViewModel CurrentVM
        {
            get
            {
                return _currentVM;
            }
            set
            {
                _currentVM = value;
                OnPropertyChanged("CurrentVM");
            }
        }

        public NavigationService<SettingsComponentViewModel> NavigationService { get; set; }

        public SettingsComponentViewModel()
        {
            // Passes itself in, so the child pages reached through this service are navigated
            // within this host.
            NavigationService = new NavigationService<SettingsComponentViewModel>(this);

            SettingsLoadedComponentCommand = new RelayCommand(OnSettingsLoadedComponent, obj => true);
        }

        public RelayCommand SettingsLoadedComponentCommand { get; set; }

        private void OnSettingsLoadedComponent(object obj)
        {
            // FirstOrDefault passes null if no model is titled "SettingsMenu".
            NavigationService.NavigateTo(NavigationService.NavigationModels.Where(model => model.Title == "SettingsMenu").FirstOrDefault());
        }
    }
}
