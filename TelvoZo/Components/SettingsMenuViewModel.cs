/*
 * Backs the settings menu. A selection in the menu list either navigates the settings component to
 * a sub-page (region, programme time, video quality) or flips one of two toggles. The read-only
 * properties read the sub-page view models through their navigation models to show the current
 * region, programme time and quality. Both toggles write straight to Properties.Settings.Default
 * in their setters. The paid-channel toggle takes effect after a 500 ms DispatcherTimer: the
 * channel list is rebuilt on a worker thread, the player's playlist is refreshed on the UI thread,
 * and a metrics event is sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace TelvoZo.Components
{
    public class SettingsMenuViewModel : BaseViewModel
    {
        private NavigationService<SettingsComponentViewModel> _navigationService;

        private NavigationViewWindow navigationViewWindow;

        public RelayCommand SettingsSelectionChangedCommand { get; set; }

        public SettingsMenuViewModel(object navigationService)
        {
            _navigationService = navigationService as NavigationService<SettingsComponentViewModel>;
            navigationViewWindow = Application.Current.Windows.Cast<Window>().Where(window => window is NavigationViewWindow).FirstOrDefault() as NavigationViewWindow;

            SettingsSelectionChangedCommand = new RelayCommand(SettingsSelectionChanged, obj => true);

            // Инициализируем отображение платных каналов
            ShowPaidChannelsToogle = Properties.Settings.Default.ShowPaidChannels;

            // Both toggles are set through their setters, which write the loaded values back to
            // Settings and raise PropertyChanged; no timer or metrics run, since only the Action
            // methods start those.
            SaveQualityToogleIsOn = Properties.Settings.Default.SaveQualitySettings;
        }

        private void SettingsSelectionChanged(object obj)
        {
            if (obj is SelectionChangedEventArgs e)
            {
                // Items are matched by their string Tag. Toggle rows are deselected at once so
                // that clicking the same row again raises SelectionChanged and flips the toggle
                // back.
                if (e.AddedItems.Count == 0) return;
                if (e.AddedItems[0] is ListViewItem item)
                {
                    if (item.Tag as String == "ChooseRegion")
                    {
                        NavigationModel nm = _navigationService.NavigationModels.Where(model => model.Title == "ChooseRegion").FirstOrDefault();
                        _navigationService.NavigateTo(nm);
                    }
                    if (item.Tag as String == "ChooseTimeTvProgramm")
                    {
                        NavigationModel nm = _navigationService.NavigationModels.Where(model => model.Title == "ChooseTimeTvProgramm").FirstOrDefault();
                        _navigationService.NavigateTo(nm);
                    }
                    if (item.Tag as String == "QualityVideo")
                    {
                        NavigationModel nm = _navigationService.NavigationModels.Where(model => model.Title == "QualityVideo").FirstOrDefault();
                        _navigationService.NavigateTo(nm);
                    }
                    if (item.Tag as String == "PaidChannelsToogle")
                    {
                        item.IsSelected = false;
                        ShowPaidChannelsToogleAction();
                    }
                    if (item.Tag as String == "SaveQualityToogle")
                    {
                        item.IsSelected = false;
                        SaveQualityToogleAction();
                    }
                }
            }
        }

        public TimeTvProgramItem TimeTvProgrammSelectedItem
        {
            get
            {
                // The value is read from the ChooseTimeTvProgramm view model on every get, so it
                // always reflects that page's current choice.
                SettingsChooseTimeTvProgrammViewModel tvProgramVM = _navigationService.NavigationModels.Where(model => model.Title == "ChooseTimeTvProgramm").FirstOrDefault().RouteViewModel as SettingsChooseTimeTvProgrammViewModel;
                return tvProgramVM.TimeTvProgrammSelectedItem;
            }
        }

        public string SelectedRegion
        {
            get
            {
                SettingsChooseRegionViewModel regionVM = _navigationService.NavigationModels.Where(model => model.Title == "ChooseRegion").FirstOrDefault().RouteViewModel as SettingsChooseRegionViewModel;
                // A selected region's name takes priority. Otherwise the header is returned,
                // except when it still equals the literal "Выбор региона", which is shown as "Не
                // выбран".
                if (regionVM.RegionListViewSelectedItem != null)
                {
                    return regionVM.RegionListViewSelectedItem.name;
                }
                else
                {
                    if (regionVM.Header == "Выбор региона")
                    {
                        return "Не выбран";
                    }
                    else
                    {
                        return regionVM.Header;
                    }
                }
            }
        }

        public string QualityFullName
        {
            get
            {
                SettingsQualityVideoViewModel qualityVM = _navigationService.NavigationModels.Where(model => model.Title == "QualityVideo").FirstOrDefault().RouteViewModel as SettingsQualityVideoViewModel;
                // This getter also writes the quality name into Settings, so reading the property
                // overwrites the saved value with the sub-page's current choice.
                Properties.Settings.Default.QualityFullname = qualityVM.QualitySelectedItem.fullname.ToString();
                return Properties.Settings.Default.QualityFullname;
            }
        }

        // Показывать платные каналы
        private bool _showPaidChannelsToogle;
        /// <summary>
        /// Every set, including the one in the constructor, stores the value in Settings; no Save
        /// call is made here.
        /// </summary>
        public bool ShowPaidChannelsToogle
        {
            get { return _showPaidChannelsToogle; }
            set
            {
                _showPaidChannelsToogle = value;
                Properties.Settings.Default.ShowPaidChannels = _showPaidChannelsToogle;
                OnPropertyChanged();
            }
        }

        // Таймер на 500 мс для отображения платных каналов, используется для того, чтобы анимация тогла успевала отрабатывать
        private DispatcherTimer ShowPaidChannelTimer;

        /// <summary>
        /// The toggle flips at once so the switch animates, and the costly channel reload waits for
        /// the timer.
        /// </summary>
        private void ShowPaidChannelsToogleAction()
        {
            if (ShowPaidChannelsToogle == true)
            {
                ShowPaidChannelsToogle = false;
            }
            else
            {
                ShowPaidChannelsToogle = true;
            }

            ShowPaidChannelsToogleActionOnChange();
        }

        private void ShowPaidChannelsToogleActionOnChange()
        {
            // The timer and its handler are created only once, on first use. A click while the
            // timer is running restarts it, so clicks less than 500 ms apart produce one reload
            // using the last state. For example, on, off, on in quick succession reloads once,
            // with paid channels shown.
            if (ShowPaidChannelTimer == null)
            {
                ShowPaidChannelTimer = new DispatcherTimer();
                ShowPaidChannelTimer.Tick += async delegate (object sender, EventArgs e)
                {
                    // The timer is stopped first so the handler runs once per start.
                    ShowPaidChannelTimer.Stop();
                    App.notificationService.ShowDialogLoader();

                    // The channel lists are rebuilt off the UI thread, and the toggle value is
                    // read when the task runs, not when the user clicked.
                    await Task.Run(() =>
                    {
                        if (ShowPaidChannelsToogle == true)
                        {
                            // channels receives a new copy of channelsAll or channelsFree, so
                            // later changes to channels leave the source lists untouched.
                            App.CachedPlayList.channels = new List<TelvoZo.V4.Channel>(App.CachedPlayList.channelsAll);
                        }
                        else
                        {
                            App.CachedPlayList.channels = new List<TelvoZo.V4.Channel>(App.CachedPlayList.channelsFree);
                        }
                        (Application.Current as App).UpdateChannelsTvProgrammAndFavorite();

                        UpdatePlaylistPaidChannels();
                    });

                    // The loader stays visible for 500 ms after the reload before it is hidden and
                    // the new state is sent to metrics.
                    await Task.Delay(500);
                    App.notificationService.HideDialog();
                    App.moduleAppMetrcia.SendSettings("отображение платных каналов", ShowPaidChannelsToogle ? "вкл" : "выкл");
                };
                ShowPaidChannelTimer.Interval = TimeSpan.FromMilliseconds(500);
            }
            else if (ShowPaidChannelTimer.IsEnabled)
            {
                ShowPaidChannelTimer.Stop();
            }
            ShowPaidChannelTimer.Start();
        }

        private void UpdatePlaylistPaidChannels()
        {
            // Dispatcher.Invoke runs the playlist update on the UI thread and blocks the worker
            // task until it finishes.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                NavigationViewWindowViewModel mainVM = (navigationViewWindow.DataContext as NavigationViewWindowViewModel);
                // The playlist is reached through the main window's MainPlayer navigation model
                // and its PlaylistVM.
                NavigationModel nm = mainVM.NavigationService.NavigationModels.Where(model => model.Title == "MainPlayer").FirstOrDefault();
                MainPlayerViewModel mwm = nm.RouteViewModel as MainPlayerViewModel;
                TvChannelsViewModel tvVM = mwm.PlaylistVM;
                tvVM.UpdatePlaylist();
            }));
        }

        // Запоминать качество
        private bool _saveQualityToogleIsOn;
        public bool SaveQualityToogleIsOn
        {
            get { return _saveQualityToogleIsOn; }
            set
            {
                _saveQualityToogleIsOn = value;
                Properties.Settings.Default.SaveQualitySettings = _saveQualityToogleIsOn;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the paid-channel toggle, this toggle has no deferred work: it flips, saves to
        /// Settings through the setter and reports to metrics at once.
        /// </summary>
        private void SaveQualityToogleAction()
        {
            if (SaveQualityToogleIsOn == true)
            {
                SaveQualityToogleIsOn = false;
            }
            else
            {
                SaveQualityToogleIsOn = true;
            }
            App.moduleAppMetrcia.SendSettings("запоминать качество", SaveQualityToogleIsOn ? "вкл" : "выкл");
        }
    }
}
