/*
 * Runs the inner navigation of the packs area. The constructor creates a NavigationService bound
 * to this view model, wires the loaded command and selects the Packs page. When the view runs
 * PacksLoadedComponentCommand, OnPacksComponentLoaded finds the navigation model whose Title
 * matches packsComponentPage and navigates to it. Setting packsComponentPage before the component
 * loads therefore decides which page appears first.
 */
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace TelvoZo.Components
{
    public class PacksComponentViewModel : BaseViewModel
    {
        private BaseViewModel _currentVM;
        public BaseViewModel CurrentVM
        {
            get { return _currentVM; }
            set
            {
                _currentVM = value;
                OnPropertyChanged();
            }
        }

        public NavigationService<PacksComponentViewModel> NavigationService { get; set; }

        public RelayCommand PacksLoadedComponentCommand { get; set; }

        public PacksComponentPage packsComponentPage;

        public PacksComponentViewModel()
        {
            NavigationService = new NavigationService<PacksComponentViewModel>(this);

            PacksLoadedComponentCommand = new RelayCommand(OnPacksComponentLoaded, obj => true);

            packsComponentPage = PacksComponentPage.Packs;
        }

        private void OnPacksComponentLoaded(object obj)
        {
            // FirstOrDefault yields null when no model has the matching title, and NavigateTo then
            // receives that null.
            switch (packsComponentPage)
            {
                case PacksComponentPage.Packs:
                    NavigationService.NavigateTo(NavigationService.NavigationModels.Where(model => model.Title == "PacksPage").FirstOrDefault());
                    break;
                case PacksComponentPage.SinglePack:
                    NavigationService.NavigateTo(NavigationService.NavigationModels.Where(model => model.Title == "SinglePackPage").FirstOrDefault());
                    break;
            }
        }

        public enum PacksComponentPage
        {
            Packs,
            SinglePack
        }
    }
}
