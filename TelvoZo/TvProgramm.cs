/*
 * A bindable TV programme whose archive and online flags exclude each other. Setting either flag
 * to true clears the other. IsEnabled is computed from the two flags and is re-announced whenever
 * either one changes.
 */
using System.ComponentModel;
using System.Windows;

namespace TelvoZo
{
    public class TvProgramm : INotifyPropertyChanged
    {
        public string id { get; set; }
        public string type { get; set; }
        public TvProgrammAttributes attributes { get; set; }

        private bool isArchive;
        public bool IsArchive
        {
            get => isArchive;
            set
            {
                isArchive = value;
                // Setting IsOnline to false does not touch IsArchive, so the two setters do not
                // recurse endlessly.
                if (isArchive)
                    IsOnline = false;
                OnPropertyChanged();
                // IsEnabled has no setter, so listeners are told here that its computed value may
                // have changed.
                OnPropertyChanged("IsEnabled");
            }
        }
        private bool isOnline;
        public bool IsOnline
        {
            get
            {
                return isOnline;
            }
            set
            {
                isOnline = value;
                if (isOnline)
                    IsArchive = false;
                OnPropertyChanged();
                OnPropertyChanged("IsEnabled");
            }
        }
        public bool IsEnabled
        {
            get
            {
                // Enabled when the programme is either archived or on air; a future programme has
                // both flags false.
                if (IsArchive || IsOnline)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// A plain property that raises no change notification; Channel.TvProgrammProgress writes
        /// it for archived programmes.
        /// </summary>
        public double TvProgrammProgress { get; set; } // для отображения в прогресс баре текущего эфира (TVGuide)

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
