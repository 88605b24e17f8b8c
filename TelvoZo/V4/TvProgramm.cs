/*
 * Guide entry whose start and stop arrive as Unix timestamps, converted on every read and compared
 * with App.AppDateTime to class it as past or future. IsOnline and IsArchive exclude each other.
 * IsEnabled is derived from them unless it has been switched off, and each change notifies
 * IsEnabled as well so bindings read it again.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

namespace TelvoZo.V4
{
    public class TvProgramm : INotifyPropertyChanged
    {
        public int epg_id { get; set; }
        public int timestart { get; set; }
        /// <summary>
        /// Start day in the same dd.MM.yyyy form that Epg.date is parsed with.
        /// </summary>
        public string FilterData
        {
            get
            {
                return this.Timestart.ToString("dd.MM.yyyy");
            }
        }
        public DateTime Timestart
        {
            get { return Utils.UnixTimeStampToDateTime(timestart); }
        }
        public int timestop { get; set; }
        public DateTime Timestop
        {
            get { return Utils.UnixTimeStampToDateTime(timestop); }
        }
        /// <summary>
        /// True once started, so a programme on air counts as past; at exactly App.AppDateTime
        /// neither this nor IsFutureTvProgramm is true.
        /// </summary>
        public bool IsPastTvProgramm
        {
            get
            {
                if (Timestart < App.AppDateTime)
                    return true;
                return false;
            }
        }
        public string TimestopTime => Timestop.ToString("HH:mm");
        public bool IsFutureTvProgramm
        {
            get
            {
                if (Timestart > App.AppDateTime)
                    return true;
                return false;
            }
        }

        private bool isArchive;
        public bool IsArchive 
        { 
            get => isArchive;
            set
            {
                // Setting true first clears IsOnline; that inner call passes false, so it does not
                // set IsArchive back and the pair never recurses.
                if (value == true)
                    IsOnline = false;

                if(value!=isArchive)
                {
                    isArchive = value;
                    OnPropertyChanged("IsArchive");
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        private bool isOnline;
        public bool IsOnline
        {
            get => isOnline;
            set
            {
                if (value == true)
                    IsArchive = false;

                if (value != isOnline)
                {
                    isOnline = value;
                    OnPropertyChanged("IsOnline");
                    OnPropertyChanged("IsEnabled");
                }
                
            }
        }

        /// <summary>
        /// Stored inverted, so the default false means no override.
        /// </summary>
        private bool isNotEnabled;
        public bool IsEnabled
        {
            get
            {
                if (isNotEnabled)
                    return false;

                if (IsArchive || IsOnline)
                    return true;
                return false;

            }
            set
            {
                // Setting true only lifts the override; the result still needs IsArchive or
                // IsOnline, so with neither set it reads false.
                isNotEnabled = !value;
                OnPropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Plain property with no change notification.
        /// </summary>
        public double TvProgrammProgress {get;set;}

        public string title { get; set; }
        public string desc { get; set; }
        public int cdnvideo { get; set; }
        public int? rating { get; set; }


        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
    }
}
