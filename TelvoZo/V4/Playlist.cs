/*
 * Playlist page from the service: channels with paging fields, plus a full channel list and its
 * public subset, both kept out of JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace TelvoZo.V4
{
    public class Playlist : IPrototype<Playlist>
    {
        /// <summary>
        /// Memberwise clone: the copy refers to the same channel lists and Channel objects.
        /// </summary>
        public Playlist CreateDeepCopy()
        {
            return (Playlist)this.MemberwiseClone();
        }

        public List<Channel> channels { get; set; }

        [JsonIgnore]
        private List<Channel> _channelsAll;
        [JsonIgnore]
        public List<Channel> channelsAll
        {
            get => _channelsAll;
            set
            {
                _channelsAll = value;
            }
        }
        [JsonIgnore]
        public List<Channel> channelsFree
        {
            // Built anew on each read; 10 channels with 3 public yield a new list of 3.
            get => this.channelsAll.Where(ch => ch.@public).ToList();
        }
        public int valid { get; set; }
        public string source { get; set; }
        public int total { get; set; }
        public List<object> paid_packs { get; set; }
        public string cacheKey { get; set; }
        public int limit { get; set; }
        public int page { get; set; }

        public object tag { get; set; }

        private int _utimezone;
        public int utimezone 
        { 
            get => _utimezone;
            set 
            { 
                // Runs before the value is stored, so Utils receives it on every assignment,
                // including one from JSON.
                Utils.SetCurrentTimeZone(value);
                _utimezone = value;
            } 
        }
    }
}
