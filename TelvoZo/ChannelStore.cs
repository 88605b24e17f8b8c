/*
 * Exposes the channel held in the app-wide "ChannelContainer" resource and derives read-only
 * details from it. Every property looks that resource up again on each access, so setting
 * CurrentChannel changes what all the others return. If the resource is missing or is not a
 * ChannelContainer, the cast gives null and any access throws.
 */
using System;
using System.Collections.Generic;
using TelvoZo.V4;

namespace TelvoZo
{
    public class ChannelStore
    {
        public Channel CurrentChannel {
            get {
                var container = (App.Current.Resources["ChannelContainer"] as ChannelContainer);
                return container.Channel;
            }
            set {
                var container = (App.Current.Resources["ChannelContainer"] as ChannelContainer);
                container.Channel = value;
            }
        }

        public string ChannelAddress { 
            get {
                return this.CurrentChannel.address;
            } 
        }

        /// <summary>
        /// Nullable fields fall back to their type's default here and in the next properties: a
        /// missing our_id gives 0, a missing is_federal gives false and a missing stimezone gives
        /// 0.
        /// </summary>
        public int ChannelID
        {
            get
            {
                return this.CurrentChannel.our_id.GetValueOrDefault();
            }
        }

        public string ChannelName
        {
            get
            {
                return this.CurrentChannel.name_ru;
            }
        }

        public Boolean IsFederalChannel
        {
            get
            {
                return this.CurrentChannel.is_federal.GetValueOrDefault();
            }
        }

        public int ChannelStreamTimezone
        {
            get
            {
                return this.CurrentChannel.stimezone.GetValueOrDefault();
            }
        }

        /// <summary>
        /// Returns 3 when the channel's programme is flagged as archive and 1 otherwise, including
        /// when TvProgramm is null.
        /// </summary>
        public int ChannelViewType
        {
            get
            {
                if (this.CurrentChannel.TvProgramm?.IsArchive ?? false)
                {
                    return 3;
                }
                else
                {
                    return 1;
                }
            }
        }

        public TelvoZo.V4.TvProgramm ChannelTvProgramm
        {
            get {
                return this.CurrentChannel.TvProgramm;
            }
        }
    }
}
