/*
 * Holds a channel's descriptive data and its list of streams, and picks one stream per channel:
 * the one whose time_zone text equals "UTC+03:00", or else the first in the list.
 */
using System.Collections.Generic;
using System.Linq;
namespace TelvoZo {
    public class ChannelStream {
        public int id {
            get;
            set;
        }

        public string time_zone {
            get;
            set;
        }

        public int archive_hours {
            get;
            set;
        }
        public string content_type {
            get;
            set;
        }
    }

    public class ChannelAttributes {
        public string name {
            get;
            set;
        }
        public string image_url {
            get;
            set;
        }

        public string description {
            get;
            set;
        }

        public ChannelStream streamByTimezone {
            get {
                string timezone = "UTC+03:00";
                // The match is exact and case-sensitive, and it keeps the first stream that
                // matches. The getter needs a non-empty streams list, because with no match it
                // reads streams[0].
                ChannelStream channelStream = streams.Where(st => st.time_zone.Equals(timezone)).FirstOrDefault();
                if (channelStream == null) {
                    channelStream = streams[0];
                }
                return channelStream;
            }
        }

        public List<ChannelStream> streams {
            get;
            set;
        }
    }
}
