/*
 * Shows the configured regions with a placeholder entry (IsPlug) at the top, and stores the chosen
 * region's code in the user setting Region while showing its name as the header. The constructor
 * fills RegionsCollection and preselects the region whose code matches the saved setting. A second
 * list, Regions, is built by InitRegionSettingsPage and is refilled by the page-load and search
 * commands. Every non-null selection writes the setting at once. The back command returns to the
 * settings menu.
 */
using TelvoZo.V4;
using ModernWpf;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TelvoZo.Components
{
    public class OLD_SettingsChooseRegionViewModel : BaseViewModel
    {
        /// <summary>
        /// Holds the constructor argument cast with as, so an object of another type leaves it
        /// null.
        /// </summary>
        private NavigationService<SettingsComponentViewModel> _navigationService;
        private string _header;
        private Region _regionListViewSelectedItem;
        private Region RegionListViewSelectedItem_Cache;
        public ObservableCollection<Region> RegionsCollection { get; set; }

        public OLD_SettingsChooseRegionViewModel(object navigationService)
        {
            _navigationService = (navigationService as NavigationService<SettingsComponentViewModel>);
            RegionsCollection = new ObservableCollection<Region>(App.Config.regions);

            // The placeholder goes in at index 0 so it is listed first; it is built here rather
            // than taken from App.Config.regions.
            Region notSelectedRegion = new Region() { name = "Не выбран", IsPlug = true };
            RegionsCollection.Insert(0, notSelectedRegion);

            // Selects the first region whose code equals the saved code. With no match,
            // FirstOrDefault yields null and the setter keeps the current selection.
            RegionListViewSelectedItem = RegionsCollection.Where(region =>
            {
                return region.code.Equals(TelvoZo.Properties.Settings.Default.Region);
            }).FirstOrDefault();

            BackToSettingsMenuCommand = new RelayCommand(BackToSettingsMenu, obj => { return true; });
        }

        public string Header
        {
            get { return _header; }
            set { _header = value; OnPropertyChanged("Header"); }
        }

        public Region RegionListViewSelectedItem
        {
            get { return _regionListViewSelectedItem; }
            set
            {
                // A null value, such as the list clearing its selection while Regions is refilled,
                // leaves the field and the saved setting unchanged. PropertyChanged is still
                // raised so the view reads back the kept item.
                if (value != null)
                {
                    _regionListViewSelectedItem = value;
                    TelvoZo.Properties.Settings.Default.Region = value.code;
                    Header = value.name;

                    // Picking the placeholder first sets Header to its name, then replaces it with
                    // the default title.
                    if (value.name == "Не выбран")
                    {
                        Header = "Выбор региона";
                    }
                }

                OnPropertyChanged("RegionListViewSelectedItem");
            }
        }


        public ObservableCollection<Region> Regions { get; set; }
        public RelayCommand FindRegionCommand { get; set; }
        public RelayCommand ShowRegionListView { get; set; }
        public RelayCommand CloseRegionsSettings { get; set; }
        public RelayCommand BackToSettingsMenuCommand { get; set; }
        public RelayCommand PageLoadedCommand { get; set; }

        private void InitRegionSettingsPage()
        {
            Header = "Выбор региона";

            // Copies the configured list, so later Clear and Add calls during a search never
            // change App.Config.regions.
            Regions = new ObservableCollection<Region>(App.Config.regions);

            AddNotSelectedRegion();

            RegionListViewSelectedItem = Regions.Where(region =>
            {
                return region.code.Equals(TelvoZo.Properties.Settings.Default.Region);
            }).FirstOrDefault();

            // The default title set above stays when no region matches or when the placeholder is
            // selected.
            if (RegionListViewSelectedItem != null && RegionListViewSelectedItem.name != "Не выбран")
            {
                Header = RegionListViewSelectedItem.name;
            }

            ShowRegionListView = new RelayCommand(ShowRegionListView_Action, obj => { return true; });
            FindRegionCommand = new RelayCommand(FindRegionAction, obj => { return true; });

            BackToSettingsMenuCommand = new RelayCommand(BackToSettingsMenu, obj => { return true; });
            PageLoadedCommand = new RelayCommand(PageLoaded, obj => { return true; });
        }



        private void PageLoaded(object obj)
        {
            // Brings the selection back in line with the saved setting each time the page loads.
            RegionListViewSelectedItem = Regions.Where(region =>
            {
                return region.code.Equals(TelvoZo.Properties.Settings.Default.Region);
            }).FirstOrDefault();

            if (RegionListViewSelectedItem != null && RegionListViewSelectedItem.name != "Не выбран")
            {
                Header = RegionListViewSelectedItem.name;
            }
        }

        private void AddNotSelectedRegion()
        {
            Region notSelectedRegion = new Region() { name = "Не выбран", IsPlug = true };
            Regions.Insert(0, notSelectedRegion);
        }

        private void BackToSettingsMenu(object obj)
        {
            // Goes to the first model titled "SettingsMenu"; if no model has that title, null is
            // passed.
            _navigationService.NavigateTo(_navigationService.NavigationModels.Where(model => model.Title == "SettingsMenu").FirstOrDefault());
        }

        /// <summary>
        /// Expects the ListView itself as the command parameter and scrolls its selected row into
        /// view.
        /// </summary>
        private void ShowRegionListView_Action(object obj)
        {
            (obj as ListView).ScrollIntoView((obj as ListView).SelectedItem);
        }

        private void FindRegionAction(object obj)
        {
            // Expects the search box's TextChangedEventArgs as the parameter.
            TextChangedEventArgs textChangedEventArgs = obj as TextChangedEventArgs;
            TextBox searchBox = textChangedEventArgs.OriginalSource as TextBox;
            
            // Regions is cleared and refilled in place, so views bound to it update without a new
            // collection.
            Regions.Clear();

            if (string.IsNullOrEmpty(searchBox.Text))
            {
                foreach (Region item in App.Config.regions)
                {
                    Regions.Add(item);
                }

                AddNotSelectedRegion();
            }
            else
            {
                // Matching ignores case by lowering both sides. For example, the text "MSK"
                // becomes "msk" and matches a name "Tomsk". The placeholder is not added to the
                // filtered results.
                var query = App.Config.regions.Where(x => x.name.ToLower().Contains(searchBox.Text.ToLower()));
                Regions.Clear();
                foreach (Region region in query)
                {
                    Regions.Add(region);
                }
            }

            // Restores the cached selection only when it is still in the refilled list.
            if (Regions.Contains(RegionListViewSelectedItem_Cache))
            {
                RegionListViewSelectedItem = RegionListViewSelectedItem_Cache;
            }
        }
    }
}
