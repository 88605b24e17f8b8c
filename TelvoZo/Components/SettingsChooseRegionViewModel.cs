/*
 * Backs the settings page for choosing a region. The constructor takes the navigation service,
 * finds the open NavigationViewWindow and copies the configured regions into two collections, each
 * with a placeholder item at the front. It then selects the region whose code matches the saved
 * Settings.Default.Region. Commands bound by the view do three things: page load syncs the
 * selection with Header, typing in the search box refilters RegionsCollection, and picking a list
 * item saves the region. Saving a new region also updates the time zone, reloads the cached
 * playlist and refreshes the main player's channel list, then navigates back to the settings menu.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using TelvoZo.Properties;
using TelvoZo.V4;

namespace TelvoZo.Components
{
    public class SettingsChooseRegionViewModel : BaseViewModel
    {
        /// <summary>
        /// Stays null if the constructor argument is of another type, because InitProperties casts
        /// it with "as".
        /// </summary>
        private NavigationService<SettingsComponentViewModel> _navigationService;

        /// <summary>
        /// Used only in CheckUpdateRegion to reach the main player's view model.
        /// </summary>
        private NavigationViewWindow navigationViewWindow;

        private string _regionTextBoxText;

        private string _header;

        private Region _regionListViewSelectedItem;

        /// <summary>
        /// Only read in FindRegionAction, to restore the selection after the list is refilled.
        /// </summary>
        private Region RegionListViewSelectedItem_Cache;

        /// <summary>
        /// Filtered by FindRegionAction, so it holds the placeholder only when the search text is
        /// empty.
        /// </summary>
        public ObservableCollection<Region> RegionsCollection { get; set; }

        public SettingsChooseRegionViewModel(object navigationService)
        {
            // InitProperties must run first, because it creates RegionsCollection, which
            // AddPlugRegion and the selection lookup below rely on.
            InitProperties(navigationService);

            InitCommands();

            AddPlugRegion();

            InitRegionSettingsPage();

            // Matches on code, so a saved code of "SPB" selects the region with code "SPB". The
            // Header then shows its name, overriding the default header set in
            // InitRegionSettingsPage.
            RegionListViewSelectedItem = RegionsCollection.Where(region => region.code.Equals(Properties.Settings.Default.Region)).FirstOrDefault();
            if (RegionListViewSelectedItem != null)
                Header = RegionListViewSelectedItem.name;

            // Replaces the command already created in InitRegionSettingsPage with one bound to the
            // same method.
            BackToSettingsMenuCommand = new RelayCommand(BackToSettingsMenu, obj => true);
        }

        private void AddPlugRegion()
        {
            // The placeholder has a name and IsPlug set but no code, and it is never added to
            // App.Config.regions.
            var defaultItem = new Region { name = "Не выбран", IsPlug = true };
            RegionsCollection.Insert(0, defaultItem);
        }

        public string RegionTextBoxText
        {
            get
            {
                return _regionTextBoxText;
            }
            set
            {
                _regionTextBoxText = value;
                OnPropertyChanged("RegionTextBoxText");
            }
        }

        private void InitProperties(object navigationService)
        {
            // The field is typed to the settings host's navigation service, so an argument of any
            // other type is stored as null.
            _navigationService = navigationService as NavigationService<SettingsComponentViewModel>;

            // Picks the first open window that is a NavigationViewWindow, or null if none is open.
            navigationViewWindow = Application.Current.Windows.Cast<Window>().Where(window => window as NavigationViewWindow != null).FirstOrDefault() as NavigationViewWindow;

            // Copies the list, so clearing or filtering this collection leaves App.Config.regions
            // intact.
            RegionsCollection = new ObservableCollection<Region>(App.Config.regions);
        }

        private void InitCommands()
        {
            SettingsChooseRegionPageLoaded = new RelayCommand(SettingsChooseRegionPage, obj => true);
            FindRegionCommand = new RelayCommand(FindRegionAction, obj => true);
            RegionListViewSelectionChangedCommand = new RelayCommand(RegionListViewSelectionChanged, obj => true);
        }

        public RelayCommand SettingsChooseRegionPageLoaded { get; set; }

        public RelayCommand RegionListViewSelectionChangedCommand { get; set; }

        /// <summary>
        /// Runs on page load and reselects by the name shown in Header. When Header still holds the
        /// default header text, the placeholder is selected instead. The list then scrolls to the
        /// selection, and for the placeholder the header goes back to the default text.
        /// </summary>
        private void SettingsChooseRegionPage(object obj)
        {
            RegionListViewSelectedItem = RegionsCollection.Where(region => region.name.Equals(Header)).FirstOrDefault();
            if (Header == "Выбор региона")
                RegionListViewSelectedItem = RegionsCollection.Where(region => region.name.Equals("Не выбран")).FirstOrDefault();
            if (RegionListViewSelectedItem != null)
            {
                var listView = obj as ListView;
                if (listView != null)
                {
                    listView.ScrollIntoView(RegionListViewSelectedItem);
                    Header = RegionListViewSelectedItem.name;

                    if(RegionListViewSelectedItem.name == "Не выбран")
                        Header = "Выбор региона";
                }
            }
            // Clears the search box on every load, even when no selection was found.
            RegionTextBoxText = string.Empty;
        }

        /// <summary>
        /// It is async void because a RelayCommand invokes it; callers cannot await it.
        /// </summary>
        private async void RegionListViewSelectionChanged(object obj)
        {
            var eventArgs = obj as SelectionChangedEventArgs;

            if (eventArgs == null) return;

            // Selection events that only remove items have no added item, so they are ignored.
            if (eventArgs.AddedItems.Count == 0) return;

            var selRegion = eventArgs.AddedItems[0];

            if (selRegion is Region region)
            {
                // Awaited first, so the metric and the navigation back happen only after any
                // region switch has finished.
                await CheckUpdateRegion(region);

                App.moduleAppMetrcia.SendSettings("регион", $"{region.name}:{region.code}");

                BackToSettingsMenu();
            }
        }

        private async Task CheckUpdateRegion(Region region)
        {
            // If the same region is chosen again, nothing is reloaded, but the metric is still
            // sent and the page still navigates back.
            if (Settings.Default.Region != region.code)
            {
                // update region "configuration"
                App.notificationService.ShowDialogLoader();

                Settings.Default.Region = region.code;
                // For the placeholder, the header shows the default text instead of the
                // placeholder's name.
                Header = region.name;

                if (region.name == "Не выбран")
                    Header = "Выбор региона";

                // Takes the first tz entry of the configured region with the new code. If no
                // configured region matches, FirstOrDefault yields the type's default value.
                Settings.Default.TimeZone = App.Config.regions.Where(c => c.code == Settings.Default.Region).Select(d => d.tz.FirstOrDefault()).FirstOrDefault();

                // make playlist change
                await ((Application.Current as App).RequestForCachedPlaylist());

                // Polls every 200 ms until App.CachedPlayList is non-null, with no timeout.
                while (App.CachedPlayList == null)
                    await Task.Delay(200);

                // Finds the route titled "MainPlayer" in the main window's navigation and casts
                // its view model to reach the playlist view model.
                var mainPlayer = ((navigationViewWindow.DataContext as NavigationViewWindowViewModel).NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault().RouteViewModel as MainPlayerViewModel);
                var tvChannelsVM = mainPlayer.PlaylistVM;
                tvChannelsVM.UpdatePlaylist();

                // Called after UpdatePlaylist, so channel selection runs against the refreshed
                // list.
                tvChannelsVM.ReChangeChannel();

                // Closes the loader that was opened at the start of the region change.
                App.notificationService.HideDialog();
            }
        }

        public string Header
        {
            get
            {
                return _header;
            }
            set
            {
                _header = value;
                OnPropertyChanged("Header");
            }
        }

        public Region RegionListViewSelectedItem
        {
            get
            {
                return _regionListViewSelectedItem;
            }
            set
            {
                _regionListViewSelectedItem = value;
                OnPropertyChanged("RegionListViewSelectedItem");
            }
        }

        public ObservableCollection<Region> Regions { get; set; }

        public RelayCommand FindRegionCommand { get; set; }

        public RelayCommand ShowRegionListView { get; set; }

        public RelayCommand CloseRegionsSettings { get; set; }

        public RelayCommand BackToSettingsMenuCommand { get; set; }

        public RelayCommand PageLoadedCommand { get; set; }

        /// <summary>
        /// Builds a second, unfiltered copy of the regions with its own placeholder. Search
        /// filtering never touches it.
        /// </summary>
        private void InitRegionSettingsPage()
        {
            Header = "Выбор региона";

            Regions = new ObservableCollection<Region>(App.Config.regions);

            AddNotSelectedRegion();

            RegionListViewSelectedItem = Regions.Where(region => region.code.Equals(Properties.Settings.Default.Region)).FirstOrDefault();

            // The placeholder's name never becomes the header, so the default header text stays.
            if (RegionListViewSelectedItem != null && RegionListViewSelectedItem.name != "Не выбран")
                Header = RegionListViewSelectedItem.name;

            ShowRegionListView = new RelayCommand(ShowRegionListView_Action, obj => true);
            FindRegionCommand = new RelayCommand(FindRegionAction, obj => true);
            BackToSettingsMenuCommand = new RelayCommand(BackToSettingsMenu, obj => true);
            PageLoadedCommand = new RelayCommand(PageLoaded, obj => true);
        }

        private void PageLoaded(object obj)
        {
            // Resyncs with the saved setting each time the page loads, since another page may have
            // changed it.
            RegionListViewSelectedItem = Regions.Where(region => region.code.Equals(Properties.Settings.Default.Region)).FirstOrDefault();
            if (RegionListViewSelectedItem != null && RegionListViewSelectedItem.name != "Не выбран")
                Header = RegionListViewSelectedItem.name;

        }

        private void AddNotSelectedRegion()
        {
            var defaultItem = new Region { name = "Не выбран", IsPlug = true };
            Regions.Insert(0, defaultItem);
        }

        /// <summary>
        /// Scrolls to whatever the ListView has selected; the command parameter must be that
        /// ListView.
        /// </summary>
        private void ShowRegionListView_Action(object obj)
        {
            (obj as ListView).ScrollIntoView((obj as ListView).SelectedItem);
        }

        /// <summary>
        /// Handles TextChanged from the search box. An empty text restores every configured region
        /// plus the placeholder. Otherwise it keeps names that contain the trimmed text, ignoring
        /// case, and drops the placeholder; for example, " lake " matches "North Lake".
        /// </summary>
        private void FindRegionAction(object obj)
        {
            var e = obj as TextChangedEventArgs;
            TextBox searchBox = e.OriginalSource as TextBox;

            RegionsCollection.Clear();

            if (string.IsNullOrEmpty(searchBox.Text))
            {
                foreach (var region in App.Config.regions)
                {
                    RegionsCollection.Add(region);
                }
                AddPlugRegion();
            }
            else
            {
                IEnumerable<Region> filteredCollection = App.Config.regions
                .Where(x => x.name.ToLower().Contains(searchBox.Text.Trim().ToLower()));

                RegionsCollection.Clear();

                foreach (var region in filteredCollection)
                {
                    RegionsCollection.Add(region);
                }
            }

            // Restores the cached selection only if the refilled list still contains it.
            if(RegionsCollection.Contains(RegionListViewSelectedItem_Cache))
                RegionListViewSelectedItem = RegionListViewSelectedItem_Cache;
        }

        /// <summary>
        /// The optional parameter lets this serve both as a command target and as a direct call.
        /// FirstOrDefault passes null if no model is titled "SettingsMenu".
        /// </summary>
        private void BackToSettingsMenu(object obj = null)
        {
            _navigationService.NavigateTo(_navigationService.NavigationModels.Where(model => model.Title == "SettingsMenu").FirstOrDefault());
        }
    }
}
