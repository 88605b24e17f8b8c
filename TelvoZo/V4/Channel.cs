/*
 * Channel record read from the service's JSON, with bindable wrappers that raise PropertyChanged
 * so the UI follows changes. NameRu and Image write the same lower-case members and notify, while
 * assigning name_ru or image directly raises nothing. UpdateCurrentTvProgrammAsync picks the
 * programme on air from the current list or, failing that, from ChannelEpg. Assigning TvProgramm
 * then derives the titles and duration that the bindings show. CreateDeepCopy hands out a copy
 * that has no subscribers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace TelvoZo.V4 {

    public class Channel : INotifyPropertyChanged, IPrototype<Channel>
    {
        public int? our_id { get; set; }
        public string name_ru { get; set; }
        public Stream stream { get; set; }
        public string NameRu
        {
            get => name_ru;
            set
            {
                name_ru = value;
                OnPropertyChanged("NameRu");
            }
        }
        public string address { get; set; }
        public string url { get; set; }
        public string url_archive { get; set; }
        private bool _public;
        /// <summary>
        /// Every write, including one from deserialization, also sets the lock flag to the opposite
        /// value and notifies IsLock without going through its setter; for example, public true
        /// gives IsLock false.
        /// </summary>
        public bool @public {
            get => _public;
            set {
                _public = value;
                isLock = !value;
                OnPropertyChanged("IsLock");
            }
        }
        public string image { get; set; }
        public string Image
        {
            get => image;
            set
            {
                image = value;
                OnPropertyChanged("Image");
            }
        }
        public int tvprogram { get; set; }
        public bool is_foreign { get; set; }
        public int region_code { get; set; }
        public int sort { get; set; }
        public bool with_archive { get; set; }
        public int? day_archive { get; set; }
        public bool? is_federal { get; set; }
        public List<int> categories { get; set; }
        public int category { get; set; }
        public bool promo { get; set; }
        public bool fav { get; set; }
        public bool hasEpg { get; set; }
        public bool hidden { get; set; }
        public List<TvProgramm> current { get; set; }

        private TvProgramm _nextTvProgramm;
        private TvProgramm tvProgramm { get; set; }
        /// <summary>
        /// Assigning a programme derives ProgrammTitle, the "channel: title" caption and the
        /// duration in seconds, so 19:00 to 20:30 gives 5400. The programme is marked online when
        /// it strictly spans App.AppDateTime. Assigning null only notifies and leaves the derived
        /// values as they were.
        /// </summary>
        public TvProgramm TvProgramm
        {
            get => tvProgramm;
            set
            {
                tvProgramm = value;

                if(value != null)
                {
                    ProgrammTitle = tvProgramm.title;
                    ChannelWithProgrammTitle = name_ru + ": " + tvProgramm.title;
                    TvProgrammDuration = (tvProgramm.Timestop - tvProgramm.Timestart).TotalSeconds;
                    if (tvProgramm.Timestart < App.AppDateTime && tvProgramm.Timestop > App.AppDateTime)
                        tvProgramm.IsOnline = true;
                }
                OnPropertyChanged("TvProgramm");
            }
        }
        public TvProgramm NextTvProgramm 
        { 
            get => _nextTvProgramm;
            set 
            { 
                _nextTvProgramm = value;
                OnPropertyChanged("NextTvProgramm");
            } 
        }

        /// <summary>
        /// Fire-and-forget entry for callers that cannot await; it runs the same update.
        /// </summary>
        public async void UpdateCurrentTvProgramm()
        {
            await UpdateCurrentTvProgrammAsync();
        }

        /// <summary>
        /// Contains no await, so the whole update finishes before the task is returned.
        /// </summary>
        public async Task UpdateCurrentTvProgrammAsync()
        {
            // Empty channel id
            if (this.our_id == 0)
                return;

            // Selected TvProgramm
            if(this.current != null && this.current.Count > 0)
            {
                // Takes the first entry that strictly spans now; if none does, TvProgramm becomes
                // null and the guide fallback below runs.
                this.TvProgramm = this.current.FirstOrDefault(item => item.Timestart < App.AppDateTime && item.Timestop > App.AppDateTime);

                // When nothing is on air or the match is the last entry, NextTvProgramm keeps its
                // previous value.
                int indexSelected = this.current.IndexOf(this.TvProgramm);
                if(indexSelected >= 0 && indexSelected < current.Count - 1)
                {
                    NextTvProgramm = current[indexSelected + 1];
                };
            }
            else if (this.TvProgramm != null && this.TvProgramm.Timestop <= App.AppDateTime)
            {
                // An ended programme is dropped, so the guide is checked again.
                this.TvProgramm = null;
            }

            // Runs after either branch, so the guide is also the source when current is empty and
            // the old programme has ended or was never set.
            if (this.TvProgramm == null && this.ChannelEpg != null)
            {
                this.TvProgramm = this.ChannelEpg.GetCurrentTvProgramm();
            }
            
            if (this.TvProgramm != null)
            {
                // Also covers a programme kept from an earlier call, which did not pass through
                // the setter's on-air check this time.
                this.TvProgramm.IsOnline = true;

                // Seconds since start, read against TvProgrammDuration: a start of 19:00 with now
                // at 19:45 gives 2700 of 5400.
                TvProgrammProgress = (App.AppDateTime - tvProgramm.Timestart).TotalSeconds;
            }
            else
            {
                // A fixed no-programme caption and zero duration stand in when no source has a
                // programme.
                this.ProgrammTitle = "Нет телепрограммы";
                this.TvProgrammDuration = 0;
            }
        }

        public List<int> pack { get; set; }
        private string programmTitle;
        public string ProgrammTitle
        {
            get => programmTitle;
            set 
            {
                programmTitle = value;
                OnPropertyChanged("ProgrammTitle");
            } 
        }
        private bool isSelected;
        public bool IsSelected 
        { 
            get => isSelected;
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        double tvProgrammProgress;
        public double TvProgrammProgress
        {
            get => tvProgrammProgress;
            set
            {
                tvProgrammProgress = value;
                OnPropertyChanged("TvProgrammProgress");
            }
        }

        double tvProgrammDuration;
        public double TvProgrammDuration
        {
            get => tvProgrammDuration;
            set
            {
                tvProgrammDuration = value;
                OnPropertyChanged("TvProgrammDuration");
            }
        }
        
        private string channelWithProgrammTitle;
        public string ChannelWithProgrammTitle
        {
            get => channelWithProgrammTitle;
            set 
            {
                channelWithProgrammTitle = value;
                OnPropertyChanged("ChannelWithProgrammTitle");
            }
        }

        private bool? isLock;
        public bool? IsLock
        {
            get => isLock;
            set
            {
                isLock = value;
                OnPropertyChanged("IsLock");

            }
        }

        private ChannelEpg _channelEpg;
        public ChannelEpg ChannelEpg 
        { 
            get => _channelEpg;
            set 
            { 
                _channelEpg = value;
                OnPropertyChanged("ChannelEpg");
            } 
        }

        private bool isFavorite;
        public bool IsFavorite
        {
            get => isFavorite;
            set 
            {
                isFavorite = value;
                OnPropertyChanged("IsFavorite");
            }
        }

        private bool isEnabled;
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Every setter here passes its name explicitly; the caller-name default applies only to
        /// calls made without an argument.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        // Time offset
        [JsonProperty]
        public int? stimezone { get; set; }

        public Channel CreateDeepCopy()
        {
            // The copy shares the programme objects and lists, which its callers rely on, but
            // not the source's PropertyChanged subscribers.
            Channel copy = (Channel)this.MemberwiseClone();
            copy.PropertyChanged = null;
            return copy;
        }
    }
}
