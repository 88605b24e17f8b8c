/*
 * Holds the main window's current page view model and gives it a navigation service whose route
 * list has a single entry, titled ExceptionComponent, pointing at an
 * ExceptionPageComponentViewModel built with this instance.
 */
namespace TelvoZo.Components
{
    using System.Collections.Generic;

    public class MainWindowViewModel : BaseViewModel
    {
        private BaseViewModel _currentVM;
        public BaseViewModel CurrentVM
        {
            get { return _currentVM; }
            set { _currentVM = value; OnPropertyChanged(nameof(CurrentVM)); }
        }

        public NavigationService<MainWindowViewModel> NavigationService { get; set; }

        public MainWindowViewModel()
        {
            NavigationService   = new NavigationService<MainWindowViewModel>(this);

            // Must follow the creation of the service, because it writes its route list into that
            // instance.
            InitNavigationModels();

        }
        private void InitNavigationModels()
        {
            NavigationService.NavigationModels = new List<NavigationModel>();
            NavigationService.NavigationModels.Add(new NavigationModel { Title = "ExceptionComponent", RouteViewModel = new ExceptionPageComponentViewModel(this) });
        }
    }

}
