/*
 * Holds bindable time-display texts for the program guide. Setting TimeText also derives
 * MenuTimeText, and change notifications are raised for both.
 */
using System.Runtime.CompilerServices;

namespace TelvoZo
{
    public class TimeTvProgramItem : BaseViewModel
    {
        private string _menutimeText;

        public string MenuTimeText
        {
            get => _menutimeText;
            set
            {
                // Only the exact local-time label maps to the local-time caption; any other value,
                // null included, yields the Moscow-time caption.
                if (value == "По местному времени")
                {
                    _menutimeText = "Местное время -";
                }
                else
                {
                    _menutimeText = "Московское время -";
                }
                OnPropertyChanged("MenuTimeText");

            }
        }

        private string _timeText;

        public string TimeText
        {
            get => _timeText;
            set
            {
                _timeText = value;

                // Passes the raw value on, so the menu caption is derived from it and raises its
                // own notification first.
                MenuTimeText = value;

                OnPropertyChanged("TimeText");
            }
        }

        private string _timeTicker;

        public string TimeTicker
        {
            get => _timeTicker;
            set
            {
                _timeTicker = value;
                OnPropertyChanged("TimeTicker");
            }
        }
    }
}
