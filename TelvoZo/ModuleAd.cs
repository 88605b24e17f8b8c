/*
 * Chooses which ad to show on the current channel and keeps its rotation position between calls.
 * GetBlockForShow rebuilds grouping lists from the configured ads (distinct sort values,
 * channel-targeted ads, and untargeted ads keyed by sort). It then picks the candidate list for
 * the channel and steps adsIndex through it to set adActive and CanPlayAds. sort, adsIndex and
 * adError carry over between calls. StartShowAdsTimer runs a DispatcherTimer of epg_timer seconds
 * that stops on its first tick and sets CanPlayAds. Per-channel settings come from
 * config.ads_channels, with ads_channels_defaults as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Web.WebView2.Wpf;
using static TelvoZo.V4.Config;
using System.Windows.Threading;

namespace TelvoZo
{
    public class ModuleAd
    {
        public WebView2 WebView;

        public TelvoZo.V4.Config config;

        public List<Ad> Ads;

        /// <summary>
        /// Distinct sort values of Ads in first-seen order, built once by SetLists.
        /// </summary>
        public List<int> sorts;

        public Dictionary<int, List<Ad>> DictionaryWithAds_NoTarget;

        public List<Ad> Ads_WithTarget;

        /// <summary>
        /// Used as a sort value when picking untargeted groups, and compared with sorts.Count while
        /// searching; reset to 0 when the rotation wraps.
        /// </summary>
        public int sort;
        /// <summary>
        /// Position in the current candidate list of the next ad to take.
        /// </summary>
        public int adsIndex;
        public bool CanPlayAds;

        public ChannelStore ChannelStore = Singleton<ChannelStore>.Instance;

        public DispatcherTimer showAdsTimer;

        /// <summary>
        /// Ad to leave out of the next candidate list; cleared once it has been removed.
        /// </summary>
        public Ad adError;

        public Ad adActive;

        public bool AdComplete;

        public int epg_timer;

        public bool FirstStart = true;

        public int ShowBlocksCounter;

        public ModuleAd(WebView2 webView)
        {
            this.WebView = webView;

            this.config = App.Config;

            this.Ads = this.config.ads;

            // Interval, in seconds, for the show timer.
            this.epg_timer = this.config.ads_global.preroll.epg_timer.Value;
        }

        public void GetBlockForShow(bool target)
        {
            // Cleared first so that FindBlockForShow's loop picks a fresh ad.
            this.adActive = null;

            if (this.Ads == null || this.Ads.Count == 0)
            {
                return;
            }

            this.SetLists();

            // For untargeted requests this may advance sort until it matches a configured group.
            var adsForCurrentChannel = this.GetAdsForCurrentChannel(target);

            if (adsForCurrentChannel.Count == 0)
            {
                // Having no candidate ads for this channel counts as a finished ad cycle.
                this.AdComplete = true;

                return;
            }

            this.FindBlockForShow(adsForCurrentChannel);

            // Once a group with a non-zero sort has been gone through, the rotation restarts from
            // the first group and first ad.
            if (this.adActive.sort > 0 && this.adsIndex >= adsForCurrentChannel.Count)
            {
                this.sort = 0;
                this.adsIndex = 0;
            }

            if (this.adActive == null)
            {
                this.showAdsTimer.Stop();

                return;
            }

            this.CanPlayAds = true;
        }

        private void FindBlockForShow(List<Ad> AdsForCurrentChannel)
        {
            // Takes the ad at adsIndex, wrapping to 0 past the end, then advances the index. For
            // example, with 3 candidates and adsIndex 3, it takes item 0 and leaves adsIndex at 1.
            // Callers pass a non-empty list.
            while (this.adActive == null)
            {
                if (this.sort >= sorts.Count())
                {
                    this.sort = 0;
                }

                if (adsIndex >= AdsForCurrentChannel.Count())
                {
                    this.adsIndex = 0;
                }

                this.adActive = AdsForCurrentChannel[adsIndex];

                adsIndex++;
            }
        }

        private List<Ad> GetAdsForCurrentChannel(bool target)
        {
            List<Ad> AdsForCurrentChannel = null;

            // Targeted lookups finish in one pass because FindAll returns a list, empty or not.
            // Untargeted lookups step sort upward until it equals a value in sorts; for example,
            // sorts [0, 2] with sort 1 moves sort to 2 and returns the group for 2.
            while (AdsForCurrentChannel == null)
            {
                if (target)
                {
                    AdsForCurrentChannel = this.Ads_WithTarget.FindAll(ad => ad.channels.Contains(this.ChannelStore.ChannelID));
                }
                else
                {
                    if (this.sorts.Contains(this.sort))
                    {
                        AdsForCurrentChannel = this.DictionaryWithAds_NoTarget[sort];
                    }
                    else
                    {
                        this.sort++;
                    }
                }

                if (this.adError != null && AdsForCurrentChannel != null)
                {
                    // The ad is removed only from this call's list. Targeted candidates are a
                    // fresh FindAll result and untargeted groups are rebuilt by every SetLists
                    // call, so the ad can appear again later.
                    AdsForCurrentChannel.Remove(this.adError);

                    this.adError = null;
                }
            }

            return AdsForCurrentChannel;
        }

        private void SetLists()
        {
            // sorts and Ads_WithTarget are built only once, so later changes to Ads don't reach
            // them; the untargeted dictionary is rebuilt on every call.
            if (this.sorts == null)
            {
                this.sorts = Ads.Select(ad => ad.sort).Distinct().ToList();
            }
            
            if (this.Ads_WithTarget == null)
            {
                this.Ads_WithTarget = new List<Ad>(Ads.FindAll(adPredicate => adPredicate.channels.Count > 0));
            }

            this.DictionaryWithAds_NoTarget = new Dictionary<int, List<Ad>>();

            for (int i = 0; i < this.sorts.Count; i++)
            {
                // Ads with an empty channels list are untargeted; each sort value gets its own
                // list.
                var ads = this.Ads.FindAll(adPredicate => adPredicate.sort == sorts[i] && adPredicate.channels.Count == 0);

                if (!this.DictionaryWithAds_NoTarget.ContainsKey(sorts[i]))
                {
                    this.DictionaryWithAds_NoTarget.Add(sorts[i], ads);
                }
            }
        }

        public bool CurrentChannelAllowNotTargetAds()
        {
            bool allowNotTargetAds;
            // Channel-specific settings win when the channel ID is a key in ads_channels;
            // otherwise the defaults apply.
            if (this.config.ads_channels.ContainsKey(this.ChannelStore.ChannelID))
            {
                allowNotTargetAds = this.config.ads_channels[this.ChannelStore.ChannelID].allow_not_target_ads.Value;
            }
            else
            {
                allowNotTargetAds = this.config.ads_channels_defaults.allow_not_target_ads;
            }

            return allowNotTargetAds;
        }

        public bool CurrentChannel_AllowFirstStart()
        {
            bool allow_first_start;
            // Same lookup as above, for whether ads may play on first start.
            if (this.config.ads_channels.ContainsKey(this.ChannelStore.ChannelID))
            {
                allow_first_start = this.config.ads_channels[this.ChannelStore.ChannelID].allow_first_start.Value;
            }
            else
            {
                allow_first_start = this.config.ads_channels_defaults.allow_first_start;
            }

            return allow_first_start;
        }

        public int CurrentChannel_AdsCount()
        {
            var ads_count = 0;
            // Same lookup again, giving the ad count; it stays 0 only if the chosen setting is 0.
            if (this.config.ads_channels.ContainsKey(this.ChannelStore.ChannelID))
            {
                ads_count = this.config.ads_channels[this.ChannelStore.ChannelID].ads_count.Value;
            }
            else
            {
                ads_count = this.config.ads_channels_defaults.ads_count;
            }

            return ads_count;
        }

        public void StartShowAdsTimer()
        {
            try
            {
                // The timer is created and wired once; later calls stop and restart it, so the
                // countdown starts again from the full interval.
                if (this.showAdsTimer == null)
                {
                    this.showAdsTimer = new DispatcherTimer();

                    this.showAdsTimer.Tick += this.GetAdsTimer_Tick;

                    // The interval is fixed when the timer is created, so later epg_timer changes
                    // don't affect it.
                    this.showAdsTimer.Interval = TimeSpan.FromSeconds(this.epg_timer);

                }
                else
                {
                    if (this.showAdsTimer.IsEnabled)
                    {
                        this.showAdsTimer.Stop();
                    }

                }

                this.showAdsTimer.Start();
            }
            catch (Exception ex)
            {
                // Exceptions are caught and only their message is read, so callers never see a
                // failure from this method.
                var message = ex.Message;
            }
        }

        public void GetAdsTimer_Tick(object sender, object e)
        {
            if (this.showAdsTimer != null)
            {
                // Stopping here makes each start produce a single tick.
                if (this.showAdsTimer.IsEnabled)
                {
                    this.showAdsTimer.Stop();
                }
            }

            if (this.Ads != null)
            {
                // Playback is allowed only when an ad list exists.
                this.CanPlayAds = true;
            }
        }

    }
}
