/*
 * Holds the app, device and channel values that MediascopeParams puts into each payload, around a
 * ChannelStore created together with it. The identity, version and OS strings are computed on
 * first read and then reused. FTS is plain state that ModuleMediascope sets.
 */
using System;
using System.Reflection;

namespace TelvoZo
{
    public class ParamsStore
    {
        public ChannelStore channelStore;
        /// <summary>
        /// Read from the application settings when the object is created; Guid.Empty means no id
        /// has been stored yet.
        /// </summary>
        Guid _uid = Properties.Settings.Default.Mediascope_Guid;

        string _AppVersion = string.Empty;
        string _os = string.Empty;

        public ParamsStore()
        {
            channelStore = new ChannelStore();
        }

        /// <summary>
        /// On first use without a stored id, a new GUID is generated and written to the settings
        /// object, so later reads and instances created afterwards get the same value.
        /// </summary>
        public string UID
        {
            get
            {
                if (_uid == Guid.Empty)
                {
                    Properties.Settings.Default.Mediascope_Guid = System.Guid.NewGuid();
                    _uid = Properties.Settings.Default.Mediascope_Guid;
                }

                return _uid.ToString();
            }
        }

        public string APPN
        {
            get
            {
                return ("melvedex.windows");
            }
        }

        public string AppVersion
        {
            get
            {
                // Cached from the executing assembly's version the first time it is read.
                if (string.IsNullOrEmpty(_AppVersion))
                {
                    _AppVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                }

                return _AppVersion;
            }
        }

        public string OS
        {
            get
            {
                if (string.IsNullOrEmpty(_os))
                {
                    _os = $"Windows {Utils.GetOSVersion()}";
                }

                return _os;
            }
        }

        public string ChannelID
        {
            get
            {
                // String form of the channel store's id; MediascopeParams adds a prefix to it for
                // ad events.
                return channelStore.ChannelID.ToString();
            }
        }

        public string ChannelName
        {
            get
            {
                return channelStore.ChannelName;
            }
        }

        public string ChannelAddress
        {
            get
            {
                return channelStore.ChannelAddress;
            }
        }

        public bool? IsFederalChannel
        {
            get
            {
                return channelStore.IsFederalChannel;
            }
        }

        /// <summary>
        /// 0 means no start time; ModuleMediascope fills it on START and resets it on PAUSE and
        /// STOP.
        /// </summary>
        public int FTS
        {
            get;
            set;
        }

        public int TYPE
        {
            get
            {
                return channelStore.ChannelViewType;
            }
        }

        /// <summary>
        /// Returns null, and DeviceModel does the same, so the device name and model keys carry
        /// null values.
        /// </summary>
        public string DeviceName
        {
            get
            {
                return null;
            }
        }

        public string DeviceModel
        {
            get
            {
                return null;
            }
        }
    }
}
