/*
 * Backs the setting that chooses whether TV programme times are shown in local or Moscow time. It
 * offers two list items: local time at index 0 and Moscow time at index 1. The constructor starts
 * a one-second timer and selects an item from Settings.Default.UseLocalTime. Setting the selection
 * writes the time-zone settings, applies them through Utils, sends a metric and navigates back.
 * _navigationService is assigned last, so the initial selection made during construction does not
 * navigate.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using TelvoZo.Properties;

namespace TelvoZo.Components
{
    public class SettingsChooseTimeTvProgrammViewModel : BaseViewModel
    {
        private NavigationService<SettingsComponentViewModel> _navigationService;

        private TimeTvProgramItem _timeTvProgrammSelectedItem;

        private DateTime _localDateTime;

        private DateTime _moscowDateTime;

        private DispatcherTimer _timer;

        public RelayCommand BackToSettingsMenuCommand { get; set; }

        public TimeTvProgramItem TimeTvProgrammSelectedItem
        {
            get
            {
                return _timeTvProgrammSelectedItem;
            }
            set
            {
                // During construction _navigationService is still null, so only later changes made
                // by the user navigate back.
                if (_timeTvProgrammSelectedItem != value && _navigationService != null)
                {
                    BackToSettingsMenu();
                }
                _timeTvProgrammSelectedItem = value;
                ChangeTimeTvProgramm();
                // Compared by reference with item 0, so any other value, null included, is
                // reported as Moscow time.
                App.moduleAppMetrcia.SendSettings("время", _timeTvProgrammSelectedItem == TimeTvProgrammListViewItems[0] ? "местное" : "московское");
                OnPropertyChanged("TimeTvProgrammSelectedItem");
            }
        }

        private void ChangeTimeTvProgramm()
        {
            if (_timeTvProgrammSelectedItem != null)
            {
                if (_timeTvProgrammSelectedItem.TimeText == "По местному времени")
                {
                    // Uses only the whole-hour part of the base offset, so a zone at UTC+5:30
                    // counts as 5. For UTC+5, 3 - 5 = -2, so dateTimeFromLocal is two hours behind
                    // the local clock.
                    var offsetFromLocalToMoscow = 3 - TimeZoneInfo.Local.BaseUtcOffset.Hours;

                    var dateTimeFromLocal = DateTime.Now.AddHours(offsetFromLocalToMoscow);

                    // Rounded, since the two times are read milliseconds apart.
                    var offsetTimeDifference = (int)Math.Round((Utils.GetLocalMoscowDataTime() - dateTimeFromLocal).TotalHours);

                    // Continuing the UTC+5 example, if Utils reports the same Moscow time, the
                    // difference is 0 and TimeZone becomes 5. If Utils reports one hour later, the
                    // difference is 1 and TimeZone becomes 4.
                    Settings.Default.TimeZone = TimeZoneInfo.Local.BaseUtcOffset.Hours - offsetTimeDifference;

                    Settings.Default.UseLocalTime = true;
                    // TimeComboBox stores the index of the chosen list item: 0 for local time, 1
                    // for Moscow time.
                    Settings.Default.TimeComboBox = 0;
                }
                else
                {
                    // Moscow time is stored as a fixed offset of 3 hours.
                    Settings.Default.TimeZone = 3;
                    Settings.Default.UseLocalTime = false;
                    Settings.Default.TimeComboBox = 1;
                }
                
                // Applies whichever time zone value was just stored.
                Utils.SetCurrentTimeZone(Settings.Default.TimeZone);
            }
        }

        public DateTime LocalDateTime
        {
            get
            {
                return _localDateTime;
            }
            set
            {
                _localDateTime = value;
                OnPropertyChanged("LocalDateTime");
            }
        }

        public DateTime MoscowDateTime
        {
            get
            {
                return _moscowDateTime;
            }
            set
            {
                _moscowDateTime = value;
                OnPropertyChanged("MoscowDateTime");
            }
        }

        public ObservableCollection<TimeTvProgramItem> TimeTvProgrammListViewItems { get; set; }

        public SettingsChooseTimeTvProgrammViewModel(object navigationService)
        {
            BackToSettingsMenuCommand = new RelayCommand(BackToSettingsMenu, obj => true);

            // Runs before _navigationService is set, so selecting the saved item does not trigger
            // BackToSettingsMenu.
            InitTimeTvProgrammSettings();

            _navigationService = navigationService as NavigationService<SettingsComponentViewModel>;
        }

        private void BackToSettingsMenu(object obj = null)
        {
            _navigationService.NavigateTo(_navigationService.NavigationModels.Where(model => model.Title == "SettingsMenu").FirstOrDefault());
        }

        private void InitTimeTvProgrammSettings()
        {
            InitTimer();

            Init_TimeTvProgrammListViewItems();
        }

        private void InitTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(1);

            // The lambda captures this local copy and advances it by one second per tick. The
            // displayed local clock therefore counts from App.AppDateTime, not from the system
            // clock.
            DateTime appdatetime_backup = App.AppDateTime;
            // DispatcherTimer ticks on the UI thread, so the bound properties and items can be
            // updated here directly.
            _timer.Tick += (sender, e) =>
            {
                appdatetime_backup = appdatetime_backup.AddSeconds(1.0);

                LocalDateTime = appdatetime_backup;

                MoscowDateTime = Utils.GetLocalMoscowDataTime();

                // The offset comes from the machine's local zone, unless the DateTime's Kind is
                // Utc, in which case it is zero.
                var localOffset = new DateTimeOffset(LocalDateTime).Offset;

                // Looks up a Windows time zone ID; the call throws TimeZoneNotFoundException if
                // the ID is not found.
                var moscowOffset = TimeZoneInfo.FindSystemTimeZoneById("Russian Standard Time").BaseUtcOffset;

                // When the local zone has Moscow's base offset, both tickers show the app time.
                if (localOffset == moscowOffset)
                {
                    LocalDateTime = appdatetime_backup;
                    MoscowDateTime = appdatetime_backup;
                }

                // Items 0 and 1 exist because Init_TimeTvProgrammListViewItems runs right after
                // the timer is started.
                TimeTvProgrammListViewItems[0].TimeTicker = LocalDateTime.ToString("HH:mm") ?? "";
                TimeTvProgrammListViewItems[1].TimeTicker = MoscowDateTime.ToString("HH:mm") ?? "";
            };
            _timer.Start();
        }

        private void Init_TimeTvProgrammListViewItems()
        {
            TimeTvProgrammListViewItems = new ObservableCollection<TimeTvProgramItem>();
            TimeTvProgrammListViewItems.Add(new TimeTvProgramItem
            {
                TimeText = "По местному времени"
            });

            TimeTvProgrammListViewItems.Add(new TimeTvProgramItem
            {
                TimeText = "По московскому времени"
            });

            // Setting the selection here also rewrites the time-zone settings through the property
            // setter.
            if (Settings.Default.UseLocalTime)
            {
                TimeTvProgrammSelectedItem = TimeTvProgrammListViewItems[0];
            }
            else
            {
                TimeTvProgrammSelectedItem = TimeTvProgrammListViewItems[1];
            }
        }
    }
}
