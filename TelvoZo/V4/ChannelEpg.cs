/*
 * One channel's guide, stored as dated Epg days, plus a WPF CollectionViewSource for display that
 * JSON serialization skips.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Windows.Data;

namespace TelvoZo.V4
{
    public class ChannelEpg : BaseViewModel
    {
        public string epgCacheKey { get; set; }
        public System.Collections.Generic.List<Epg> epg { get; set; }
        public string source { get; set; }

        [JsonIgnore]
        private CollectionViewSource _collectionViewSource;
        [JsonIgnore]
        public CollectionViewSource CollectionViewSource 
        {
            get => _collectionViewSource;
            set 
            { 
                _collectionViewSource = value;
                OnPropertyChanged("CollectionViewSource");
            } 
        }

        /// <summary>
        /// Flattens every day's programmes in list order and returns the first one that strictly
        /// spans App.AppDateTime, or null; a programme ending exactly now doesn't count.
        /// </summary>
        public TvProgramm GetCurrentTvProgramm()
        {
            return epg
                .SelectMany(e => e.data, (e, tp) => new { epg = e, tp = tp })
                .Where(c => c.tp.Timestart < App.AppDateTime && c.tp.Timestop > App.AppDateTime)
                .Select(c => c.tp)
                .FirstOrDefault();
        }
    }
}
