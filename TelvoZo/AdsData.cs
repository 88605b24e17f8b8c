/*
 * Groups advertising data: an ad list, per-key channel settings with defaults, global settings,
 * and untyped midroll and banner entries.
 */
using System.Collections.Generic;
using TelvoZo.V4;

namespace TelvoZo
{
	public class AdsData
	{
		public Ad[] ads { get; set; }

		public Dictionary<string, AdsChannels> ads_channels { get; set; }
		public AdsChannelsDefaults ads_channels_defaults { get; set; }
		public dynamic[] ads_midroll { get; set; }
		public AdsGlobal ads_global { get; set; }
		public dynamic[] ads_banners { get; set; }
	}
}
