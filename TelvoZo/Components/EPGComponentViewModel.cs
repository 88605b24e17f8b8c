/*
 * Drives the programme-guide panel for the channel held in the shared ChannelContainer resource.
 * InitEPG downloads and caches the channel's guide once, marks ended programmes as archived or
 * not, and builds a view grouped by each programme's FilterData. SelectCurrentTvProgramm then
 * picks the programme to highlight, and every change of the selected programme also moves the day
 * selection to the matching group. Choosing a programme in the list runs ChangeTvProgramm, which
 * closes the panel, fetches that programme's playlist and hands it to the NavigationViewWindow
 * player. Metrics are sent only after playback starts, and a failed archive request restores the
 * previous programme.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TelvoZo.V4;
using Newtonsoft.Json;

namespace TelvoZo.Components
{
    public class EPGComponentViewModel : BaseViewModel
    {
        /// <summary>
        /// Found once in the constructor and then used for the player spinner, playback and
        /// Mediascope calls, so it must exist when this view model is created.
        /// </summary>
        private readonly NavigationViewWindow navigationViewWindow;

        /// <summary>
        /// Has no field of its own: each get and set goes through the application-wide
        /// ChannelContainer resource, so every view model reading that resource sees the same
        /// channel.
        /// </summary>
        public Channel CurrentChannel { 
            get 
            { 
                ChannelContainer channelContainer = (ChannelContainer)Application.Current.Resources["ChannelContainer"];
                return channelContainer.Channel;
            } 
            set 
            {
                ChannelContainer channelContainer = (ChannelContainer) Application.Current.Resources["ChannelContainer"];
                channelContainer.Channel = value;
            } 
        }

        /// <summary>
        /// Holds a day group from the grouped view built by FilterTvProgramms; its Name is the
        /// FilterData value shared by that day's programmes.
        /// </summary>
        private CollectionViewGroup _daysListViewSelectedItem;
        public CollectionViewGroup DaysListViewSelectedItem
        {
            get { return _daysListViewSelectedItem; }
            set { this._daysListViewSelectedItem = value; OnPropertyChanged("DaysListViewSelectedItem"); }
        }
        
        
        private TvProgramm _tvProgrammListViewSelectedItem;
        public TvProgramm TvProgrammListViewSelectedItem
        {
            get { return _tvProgrammListViewSelectedItem; }
            // The day group is synced before the change is announced, so listeners of
            // TvProgrammListViewSelectedItem already see the matching DaysListViewSelectedItem.
            set
            {
                this._tvProgrammListViewSelectedItem = value;
                SelectCurrentDaysListView();
                OnPropertyChanged("TvProgrammListViewSelectedItem");
            }
        }
        
        public RelayCommand SelectCurrentTvProgrammCommand { get;set; }
        
        public RelayCommand InitEPGCommand { get;set; }

        public RelayCommand EPGExitCommand { get; set; }
        
        public RelayCommand DaysListViewSelectionChangedCommand { get; set; }
        
        public RelayCommand TvProgrammListViewSelectionChangedCommand { get; set; }
        
        private NavigationService<NavigationViewWindowViewModel> _navigationService;
        
        /// <summary>
        /// The argument is cast with as, so any other type leaves _navigationService null. The
        /// window is looked up among the windows open at this moment.
        /// </summary>
        public EPGComponentViewModel(object navigationService)
        {
            _navigationService = navigationService as NavigationService<NavigationViewWindowViewModel>;
            
            this.navigationViewWindow =
                (NavigationViewWindow)Application.Current.Windows.Cast<Window>().Where(window => window is NavigationViewWindow)
                    .FirstOrDefault();
            
            // Every command uses a predicate that returns true, so none of them is ever disabled.
            SelectCurrentTvProgrammCommand = new RelayCommand(SelectCurrentTvProgramm, (obj) => true);
            InitEPGCommand = new RelayCommand(InitEPG, (obj) => true);
            EPGExitCommand = new RelayCommand(EPGExit, (obj) => true);
            TvProgrammListViewSelectionChangedCommand = 
                new RelayCommand(TvProgrammListViewSelectionChanged, (obj) => true);
            DaysListViewSelectionChangedCommand = 
                new RelayCommand(DaysListViewSelectionChanged, (obj) => true);
        }

        /// <summary>
        /// If the selected programme belongs to the newly chosen day, the list scrolls to it;
        /// otherwise it scrolls to that day's first programme. Items[0] assumes the group is not
        /// empty.
        /// </summary>
        private void DaysListViewSelectionChanged(object obj)
        {
            if (obj is ListView listView && DaysListViewSelectedItem != null)
            {
                if(TvProgrammListViewSelectedItem != null && DaysListViewSelectedItem.Name.ToString() == TvProgrammListViewSelectedItem.FilterData.ToString() )
                    listView.ScrollIntoView(TvProgrammListViewSelectedItem);
                else
                    listView.ScrollIntoView((DaysListViewSelectedItem.Items[0] as TvProgramm));
            }
        }
        
        /// <summary>
        /// Only the first newly added item is used, and only to scroll the sending list. The
        /// programme to play is read by ChangeTvProgramm from TvProgrammListViewSelectedItem, not
        /// from the event.
        /// </summary>
        private void TvProgrammListViewSelectionChanged(object obj)
        {
            if (obj is SelectionChangedEventArgs e)
            {
                if (e.AddedItems.Count == 0)
                    return;

                TvProgramm tvProgramm = e.AddedItems[0] as TvProgramm;

                if (tvProgramm != null)
                {
                    if (e.Source is ListView listViewSender)
                    {
                        listViewSender.ScrollIntoView(tvProgramm);
                    }

                    this.ChangeTvProgramm();
                }
            }
        }
        
        /// <summary>
        /// Async void, so callers cannot await it and its exceptions are not returned to them; the
        /// two stream requests are wrapped in try blocks for that reason.
        /// </summary>
        private async void ChangeTvProgramm()
        {
            TvProgramm tvProgramm = this.TvProgrammListViewSelectedItem;

            if (tvProgramm == null)
                return;
            
            // Start times are compared, so picking the programme that is already playing does
            // nothing.
            if (CurrentChannel.TvProgramm.timestart == tvProgramm.timestart)
                return;

            // A programme that is neither in the archive nor on air has nothing to play.
            if (!tvProgramm.IsArchive && !tvProgramm.IsOnline)
                return;
            
            // The panel is closed and the spinner shown before any request, so the user is back on
            // the player while the stream loads.
            this.EPGExit();
            this.navigationViewWindow.SetPlayerProgressRingVisibility(Visibility.Visible);
            this.navigationViewWindow.moduleMediascope.SendStopData(false);
            
            // The copy keeps the programme that was playing before CurrentChannel.TvProgramm is
            // replaced below; it is the rollback value on failure and the channel passed to the
            // watch metrics.
            Channel stopChannel = CurrentChannel.CreateDeepCopy();
            stopChannel.TvProgramm = CurrentChannel.TvProgramm;
            
            CurrentChannel.TvProgrammProgress = 0;
            CurrentChannel.TvProgramm = tvProgramm;
            
            // A live programme is turned into an archive one here, so playback always goes through
            // the archive branch with the programme's own start time.
            if (tvProgramm.IsOnline)
            {
                tvProgramm.IsOnline = false;
                tvProgramm.IsArchive = true;
            }
                
            if (tvProgramm.IsArchive)
            {
                string requestStream = null;
                string uri;

                try
                {
                    // The playlist name is built from the start time and the channel's
                    // TvProgrammDuration; with timestart 1000 and duration 3600 it is url_archive
                    // followed by index-1000-3600.m3u8.
                    uri = String.Format("{0}index-{1}-{2}.m3u8",CurrentChannel.url_archive,tvProgramm.timestart.ToString(),CurrentChannel.TvProgrammDuration.ToString());
                    requestStream = (await App.appRequest.requestStream.PerformRequestStream(uri)).ToString();
                }
                catch (Exception)
                {
                    // On a failed request the spinner is hidden and the channel gets back the
                    // programme it was playing.
                    this.navigationViewWindow.SetPlayerProgressRingVisibility(Visibility.Collapsed);
                    CurrentChannel.TvProgramm = stopChannel.TvProgramm;
                    return;
                }
                
                // Metrics and Mediascope start data are sent only if the playlist was parsed and
                // playback began; on false the method ends without restoring the old programme.
                if (this.navigationViewWindow.ParseAndPlayM3U8ToQualityList(requestStream, uri))
                {
                    App.moduleAppMetrcia.SendStartWatch(stopChannel);
                    App.moduleAppMetrcia.ChannelSourceController("список передач");
                    App.moduleAppMetrcia.SendChannelRedirect();

                    // FTS carries the archive programme's start time; the live branch below sends
                    // 0.
                    this.navigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = tvProgramm.timestart;
                    this.navigationViewWindow.moduleMediascope.SendStartData(false);
                }
            }
            else if (tvProgramm.IsOnline)
            {
                App.moduleAppMetrcia.PreviousChannel = stopChannel;
            
                string requestStream = null;

                try
                {
                    // The live branch refreshes the channel's current programme before asking for
                    // the channel's live url.
                    CurrentChannel.UpdateCurrentTvProgramm();
                    requestStream = (await App.appRequest.requestStream.PerformRequestStream(CurrentChannel.url)).ToString();
                }
                catch (Exception)
                {
                    this.navigationViewWindow.SetPlayerProgressRingVisibility(Visibility.Collapsed);
                    return;
                }
                
                if (this.navigationViewWindow.ParseAndPlayM3U8ToQualityList(requestStream, CurrentChannel.url))
                {
                    App.moduleAppMetrcia.SendStartWatch(stopChannel);
                    App.moduleAppMetrcia.ChannelSourceController("список передач");
                    App.moduleAppMetrcia.SendChannelRedirect();

                    this.navigationViewWindow.moduleMediascope.mediascopeParams.paramsStore.FTS = 0;
                    this.navigationViewWindow.moduleMediascope.SendStartData(false);
                }
            }
        }

        /// <summary>
        /// Called when a programme ends: selecting the following programme also moves the day
        /// selection, then it is played. With no next programme the selection becomes null and
        /// ChangeTvProgramm returns at once.
        /// </summary>
        public void StartNextTvProgrammAfterEnd()
        {
            TvProgrammListViewSelectedItem = this.getNextTvProgramm();
            this.ChangeTvProgramm();
        }

        /// <summary>
        /// Walks the flattened guide comparing by reference and returns the item after the selected
        /// one. It returns null when nothing is selected, the selection is not in the source, or it
        /// is the last item.
        /// </summary>
        private TvProgramm getNextTvProgramm()
        {
            TvProgramm currentTvProgramm = TvProgrammListViewSelectedItem;
            TvProgramm nextTvProgramm = null;
            if (currentTvProgramm != null)
            {
                IEnumerator<TvProgramm> tvProgrammsEnumerator = (CurrentChannel.ChannelEpg.CollectionViewSource.Source as IEnumerable<TvProgramm>).GetEnumerator();
                while (tvProgrammsEnumerator.MoveNext())
                {
                    if (tvProgrammsEnumerator.Current == currentTvProgramm)
                    {
                        if (tvProgrammsEnumerator.MoveNext())
                        {
                            nextTvProgramm = tvProgrammsEnumerator.Current;
                        }
                        break;
                    }
                }
            }

            return nextTvProgramm;
        }
        
        /// <summary>
        /// The parameter is optional so the method serves both as EPGExitCommand's handler and as a
        /// direct call. It restores the player chrome for windowed or full-screen mode and then
        /// navigates to the MainPlayer route.
        /// </summary>
        private void EPGExit(object obj = null)
        {
            NavigationModel mainPlayer = _navigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault();
            MainPlayerViewModel mainPlayerViewModel = mainPlayer.RouteViewModel as MainPlayerViewModel;
            PlayerViewModel playerViewModel = mainPlayerViewModel.CurrentVM;

            if (!playerViewModel.IsFullScreenMode)
            {
                playerViewModel.NavigationViewWindow.navigationView.IsPaneOpen = false;
                Utils.FadeIn(playerViewModel.NavigationViewWindow.navigationView, 100);
                playerViewModel.NavigationViewWindow.controlsEpgPacksContainer.Margin = new Thickness(48, 0, 0, 0);
                playerViewModel.NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.Player;
            }
            else
            {
                playerViewModel.NavigationViewWindow.TitleBar.TitleBarMode = ETitleBarMode.PlayerFullScreen;
            }

            (playerViewModel.NavigationViewWindow.DataContext as NavigationViewWindowViewModel)
                .NavigationService.NavigateTo(mainPlayer);
        }

        /// <summary>
        /// Highlights the programme to show when the guide opens: normally the one on air, but
        /// while the channel plays an archive programme, the entry with the same Timestart.
        /// Afterwards the channel's programme is aligned with the selection and the passed list
        /// scrolls to it.
        /// </summary>
        private void SelectCurrentTvProgramm(object obj)
        {
            App.moduleAppMetrcia.SendEPG();
            
            // The view also calls this when ChannelEpg is set, before its grouped view exists.
            if (CurrentChannel.ChannelEpg?.CollectionViewSource == null)
                return;
            
            IEnumerable<TvProgramm> tvProgramms = CurrentChannel.ChannelEpg.CollectionViewSource.Source as IEnumerable<TvProgramm>;
            if (tvProgramms != null)
            {
                // On air means strictly inside the interval: a programme from 10:00 to 11:00
                // matches at 10:30 but not at exactly 10:00 or 11:00.
                TvProgramm currentTvProgramm = tvProgramms
                    .FirstOrDefault(item => (item.Timestart < App.AppDateTime) && (item.Timestop > App.AppDateTime));
                if (currentTvProgramm != null)
                    currentTvProgramm.IsOnline = true;
                
                // When the on-air programme is already selected, the selection is replaced by the
                // entry matching what the channel is playing, which may differ if an archive
                // programme is running.
                if (TvProgrammListViewSelectedItem != currentTvProgramm)
                {
                    if (!CurrentChannel.TvProgramm.IsArchive)
                    {
                        TvProgrammListViewSelectedItem = currentTvProgramm;
                    }
                    else
                    {
                        TvProgrammListViewSelectedItem = tvProgramms.FirstOrDefault(item => item.Timestart.Equals(CurrentChannel.TvProgramm.Timestart));
                    }
                }
                else
                {
                    TvProgrammListViewSelectedItem = tvProgramms.FirstOrDefault(item => item.Timestart.Equals(CurrentChannel.TvProgramm.Timestart));
                }
            }
            else
            {
                TvProgrammListViewSelectedItem = tvProgramms.FirstOrDefault(item => (item.Timestart < App.AppDateTime) && (item.Timestop > App.AppDateTime));
            }
            
            // The channel's programme is replaced only when start times differ, so an entry
            // matching the playing programme leaves it untouched.
            if(TvProgrammListViewSelectedItem != null)
                if (CurrentChannel.TvProgramm.timestart != TvProgrammListViewSelectedItem.timestart)
                    CurrentChannel.TvProgramm = TvProgrammListViewSelectedItem;
            
            if(obj is ListView listView)
                listView.ScrollIntoView(TvProgrammListViewSelectedItem);
        }
        
        /// <summary>
        /// Picks the day group whose Name string equals the selection's FilterData; if several
        /// match, the last one wins. Nothing changes when the grouped view is not built yet or
        /// nothing is selected.
        /// </summary>
        private void SelectCurrentDaysListView()
        {
            if (CurrentChannel.ChannelEpg.CollectionViewSource != null )
            {
                foreach (var item in CurrentChannel.ChannelEpg.CollectionViewSource.View.Groups)
                {
                    if ((TvProgrammListViewSelectedItem != null) && (item as CollectionViewGroup).Name.ToString() == TvProgrammListViewSelectedItem.FilterData)
                        DaysListViewSelectedItem = (item as CollectionViewGroup);
                }
            }
        }

        string _loadingText = "Загрузка телепрограммы...";

        private Visibility _loaderVisibility;

        public Visibility LoaderVisibility
        {
            get { return _loaderVisibility; }
            set { _loaderVisibility = value; OnPropertyChanged("LoaderVisibility"); }
        }

        public string LoadingText
        {
            get { return _loadingText; }
            set { _loadingText = value; OnPropertyChanged("LoadingText"); }
        }

        /// <summary>
        /// The guide is downloaded only while the channel has no ChannelEpg, so reopening the panel
        /// reuses the cached guide. The grouped view is rebuilt on every call, including cached
        /// ones.
        /// </summary>
        private async void InitEPG(object obj)
        {
            if (this.CurrentChannel.ChannelEpg == null)
            {
                LoadingText = "Загрузка телепрограммы...";
                LoaderVisibility = Visibility.Visible;
                var requestEpgStream = await App.appRequest.requestEpg.PerformRequestEpg(CurrentChannel);
                ChannelEpg channelEpg = null;
                try
                {
                    if (requestEpgStream != null)
                        channelEpg = JsonConvert.DeserializeObject<ChannelEpg>(requestEpgStream.ToString());
                }
                catch (JsonException) { }

                // No answer, an unreadable one and one without a guide all count as a failure.
                if (channelEpg?.epg == null) {
                    LoadingText = "Не удалось загрузить телепрограмму , попробуйте позже";
                    LoaderVisibility = Visibility.Hidden;
                    App.moduleAppMetrcia.SendEPG();
                    return;
                }
                
                // Archive flags are set only for channels with a positive day_archive; otherwise
                // the guide is stored as received.
                if (CurrentChannel.day_archive > 0)
                {
                    foreach (var epg in channelEpg.epg)
                    {
                        // The day matching today's date is also exposed as the channel's current
                        // list.
                        if (App.AppDateTime.Date.Equals(epg.Date))
                        {
                            CurrentChannel.current = epg.data;
                        }

                        // Days back from today: today on the 10th and a guide day on the 8th gives
                        // 2, kept when day_archive is 2 or more; future days give negative counts
                        // and are skipped.
                        int tvProgrammDayCount = (App.AppDateTime.Date - epg.Date).Days;
                        
                        if (tvProgrammDayCount >= 0 && tvProgrammDayCount <= CurrentChannel.day_archive)
                        {
                            foreach (var tvProgramm in epg.data)
                            {
                                // Only programmes that have already ended get an archive flag;
                                // running and future ones keep the values from the download.
                                if (tvProgramm.Timestop < App.AppDateTime)
                                {
                                    double countHoursFromNow = (App.AppDateTime - tvProgramm.Timestart).TotalHours;
                                    // The limit is counted in hours from the programme's start:
                                    // with day_archive 3 the limit is 72, so a programme that
                                    // started 80 hours ago is not archived and one from 50 hours
                                    // ago is.
                                    if (countHoursFromNow > (24 * CurrentChannel.day_archive))
                                    {
                                        tvProgramm.IsArchive = false;
                                    }
                                    else
                                    {
                                        tvProgramm.IsArchive = true;
                                    }
                                }
                            }
                        }
                    }
                }
                CurrentChannel.ChannelEpg = channelEpg;
            }
            CurrentChannel.ChannelEpg.CollectionViewSource = FilterTvProgramms();
        }

        /// <summary>
        /// Flattens all days into one sequence and groups it by FilterData, giving the day groups
        /// that SelectCurrentDaysListView and DaysListViewSelectionChanged rely on.
        /// </summary>
        private CollectionViewSource FilterTvProgramms()
        {
            IEnumerable<TvProgramm> tvProgramms = CurrentChannel.ChannelEpg.epg.SelectMany((epg) => epg.data);
            CollectionViewSource collectionViewSource = new CollectionViewSource() { Source = tvProgramms };
            PropertyGroupDescription propertyGroupDescription = new PropertyGroupDescription("FilterData");
            collectionViewSource.GroupDescriptions.Add(propertyGroupDescription);
            return collectionViewSource;
        }
    }
}
