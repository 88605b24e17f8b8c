/*
 * Picks one ad from the configured list for the current channel and asks the hosted page to play
 * it through script calls into a WebView2 control. Construction starts the flow at once.
 * PlayAds_HandleChannel chooses the channel-targeted or the untargeted pool, and
 * GetAdsIncludeModule groups that pool by sort value and rotates through the groups and their ads.
 * The chosen ad goes to the page; when none is found, AdComplete resets the state. The rotation
 * position (sort, AdsIndex) and the error flags are fields, so they carry over from one selection
 * to the next.
 */
using TelvoZo.Shared.Modules;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TelvoZo
{
    public class ModuleAdTest
    {
        public V4.Config Config = App.Config;

        /// <summary>
        /// Set true by SendEventsAndPlayAd and EndGetAd and false by AdComplete; when it is false,
        /// PlayAds_HandleChannel only clears dontHandleChannel.
        /// </summary>
        public bool CanPlayAds = false;
        public bool dontHandleChannel = false;

        public Ad Ad = null;
        /// <summary>
        /// Acts as a re-entry guard: it is true from the start of PlayAds_HandleChannel until
        /// AdComplete clears it.
        /// </summary>
        public bool adplayed = false;
        public bool AllBlocksIsError;
        /// <summary>
        /// Holds an index into the list of distinct sort values, not a sort value; together with
        /// AdsIndex it keeps the rotation position between selections.
        /// </summary>
        public int sort = 0;
        public int AdsIndex = 0;
        public bool AdExistSort;

        /// <summary>
        /// A fresh store owned by this object; its ChannelID drives both the targeting check and
        /// the pool filter.
        /// </summary>
        public ChannelStore channelStore = new ChannelStore();
        public DispatcherTimer getAdsTimer;
        /// <summary>
        /// Counts exceptions caught during selection; once it equals the number of configured ads,
        /// every block is treated as failed.
        /// </summary>
        public int NEW_GetAdsTimer_Tick_Counter;

        public bool AdError;
        public WebView2 webView;
        public ModuleAdTest (WebView2 webView)
        {
            this.webView = webView;
            SendEventsAndPlayAd();
        }
        /// <summary>
        /// CanPlayAds is set before the nested checks, so both checks pass and
        /// PlayAds_HandleChannel runs.
        /// </summary>
        private void SendEventsAndPlayAd()
        {            
            CanPlayAds = true;
            if (CanPlayAds == true) 
            {
                if (CanPlayAds == true) 
                {
                    dontHandleChannel = true;
                    PlayAds_HandleChannel();
                }
            }
        }
        /// <summary>
        /// When the channel disallows untargeted ads, only ads that list this channel are
        /// considered; otherwise only ads with an empty channel list are. A found ad goes to the
        /// page, and finding none ends the cycle through AdComplete so that a later call can try
        /// again.
        /// </summary>
        private async void PlayAds_HandleChannel()
        {
            if (adplayed == true) 
            {
                return;
            }

            adplayed = true;
            if(CanPlayAds == true)
            {
                dontHandleChannel = true;
                if(CheckChannel_AllowNotTargetAds() == false)
                {
                    // Cleared first because GetAdsIncludeModule keeps looping only while Ad is
                    // null.
                    this.Ad = null;
						
                    GetAdsIncludeModule("target");
                    if(this.Ad != null)
                    {
                        PlayAds_YandexSDK();
                    }
                    else 
                    {
                        AdComplete ();
                        dontHandleChannel = false;
                    }
                }
                else 
                {
                    this.Ad = null;
                    dontHandleChannel = false;

                    GetAdsIncludeModule("not_target");
                    if (this.Ad != null)
                    {
                        PlayAds_YandexSDK();
                    }
                    else
                    {
                        AdComplete();
                        dontHandleChannel = false;
                    }
                }
            }
            else 
            {
                dontHandleChannel = false;
            }
        }
        /// <summary>
        /// A per-channel entry wins, and its nullable flag counts as false when unset; channels
        /// without an entry use the global default.
        /// </summary>
        private Boolean CheckChannel_AllowNotTargetAds()
        {			
            if (App.Config.ads_channels.ContainsKey(channelStore.ChannelID))
            {
                return App.Config.ads_channels[channelStore.ChannelID].allow_not_target_ads.GetValueOrDefault();
            }
            return App.Config.ads_channels_defaults.allow_not_target_ads;
        }
        /// <summary>
        /// Returns its result through this.Ad rather than a return value. Nothing happens when ads
        /// is null, and when offline it skips selection but still calls EndGetAd.
        /// </summary>
        private void GetAdsIncludeModule(string target)
        {			
            if (Config.ads != null)
            {				
                if (Utils.IsInternetAvailable)
                {					
                    string exceptionMessage = null;
                    // Distinct keeps first-seen order: ad sorts 1, 0, 1, 2 give sorts [1, 0, 2],
                    // and the sort field indexes this list.
                    var sorts = Config.ads.Select(ad => ad.sort).Distinct().ToList();
                    Dictionary<int, Ad[]> dictionary = new Dictionary<int, Ad[]>();

                    for (int i = 0; i < sorts.Count; i++)
                    {
                        if (!dictionary.ContainsKey(sorts[i]))
                        {
                            if (target == "target")
                            {
                                // Groups with no match get no key; for example, matches in sort
                                // values 0 and 2 only give keys {0, 2}.
                                var ads = Config.ads.FindAll(adPredicate => adPredicate.sort == sorts[i] && adPredicate.channels.Count > 0 && adPredicate.channels.Contains(channelStore.ChannelID));
                                AddAdsToDictionary(dictionary, sorts[i], ads);
                            }
                            else if (target == "not_target")
                            {
                                var ads = Config.ads.FindAll(adPredicate => adPredicate.sort == sorts[i] && adPredicate.channels.Count == 0);
                                AddAdsToDictionary(dictionary, sorts[i], ads);
                            }
                        }
                    }


                    // Runs until an ad is chosen or every block is marked failed; the
                    // empty-dictionary return below leaves the method without calling EndGetAd.
                    while (this.Ad == null && AllBlocksIsError == false)
                    {
                        Ad NAd = null;
                        
                        if (sort >= sorts.Count() )
                        {
                            sort = 0;
                        }
                        if (dictionary.Count == 0)
                        {							
                            return;
                        }
                        // sort is an index into sorts, not a sort value itself; a group with no
                        // matching ads has no key.
                        List<Ad> currentAds = dictionary.ContainsKey(sorts[sort]) ? dictionary[sorts[sort]].ToList() : null;
                        // The inner loop advances sort, wrapping at the end, until it reaches a
                        // group that has a key; one exists because the dictionary is not empty
                        // here. Example: with sorts [0, 1, 2] and keys {0, 2}, sort 1 moves to 2.
                        if (currentAds == null || currentAds.Count == 0)
                        {
                            //if dictionary is no more isset, then increase sorts and load new ad or default Ad
                            while (currentAds == null)
                            {
                                sort++;
                                AllBlocksIsError = false;
                                
                                if (sort >= sorts.Count())
                                {
                                    sort = 0;
                                }
                                if (dictionary.ContainsKey(sorts[sort]))
                                {
                                    currentAds = dictionary[sorts[sort]].ToList();
                                }
                            }
                            
                        }
                        else
                        {
                            // This is the only place it is set. If the first group tried had no
                            // key and the flag is still false, NAd stays null, AllBlocksIsError
                            // ends the loop, and EndGetAd clears that flag again.
                            AdExistSort = true;
                        }
                        //if dictionary exists, then get next value or return to first and take new ad
                        if (AdExistSort)
                        {
                            // Rotates round-robin within the group: with two ads and AdsIndex 2,
                            // it wraps to 0, takes the first ad and leaves AdsIndex at 1.
                            if (AdsIndex >= currentAds.Count())
                            {
                                AdsIndex = 0;
                            }

                            NAd = currentAds[AdsIndex];
                            AdsIndex++;
                        }
                        // The finally block runs before each continue, so its resets apply even
                        // after an ad is chosen; continue then rechecks the loop condition.
                        try
                        {
                            
                            if (NAd != null)
                            {
                                this.Ad = NAd;
                                exceptionMessage = null;
                                // Going through a group with a non-zero sort resets the
                                // rotation to the first group and first ad.
                                if (NAd.sort > 0 && AdsIndex >= currentAds.Count)
                                {
                                    AdsIndex = 0;
                                    sort = 0;
                                }
                            }
                            else
                            {
                                AllBlocksIsError = true;
                            }

                            continue;
                        }
                        catch (Exception ex)
                        {
                            exceptionMessage = ex.Message;
                            NEW_GetAdsTimer_Tick_Counter++;
                            if (NEW_GetAdsTimer_Tick_Counter == Config.ads.Count)
                            {
                                NEW_GetAdsTimer_Tick_Counter = 0;
                                AllBlocksIsError = true;
                            }

                            continue;
                        }
                        finally
                        {
                            //if ads of current dictionary is ended, then Adsindex and sort are reset
                            if (AdsIndex >= currentAds.Count())
                            {
                                // Reached only once the group is used up. A single configured ad
                                // restarts at the first group. With several groups, a recorded
                                // error moves to the next group once the error count reaches the
                                // group size, and clears Ad so that the loop picks again;
                                // otherwise it returns to the first group. Example: sorts [0, 1],
                                // group 0 with two ads, AdsIndex 2 and no error give sort 0 and
                                // AdsIndex 0, and the chosen ad stays.
                                if (Config.ads.Count == 1)
                                {
                                    AdsIndex = 0;
                                    sort = 0;
                                }
                                else if (sorts.Count > 1)
                                {
                                    if (!String.IsNullOrWhiteSpace(exceptionMessage) || AdError == true)
                                    {
                                        if (NEW_GetAdsTimer_Tick_Counter >= currentAds.Count)
                                        {
                                            sort = sort + 1;
                                            this.Ad = null;
                                            AllBlocksIsError = false;
                                            AdError = false;
                                        }
                                        else
                                        {
                                            sort = 0;
                                            AllBlocksIsError = false;
                                            AdError = false;
                                        }
                                        AdsIndex = 0;
                                    }
                                    else
                                    {
                                        AllBlocksIsError = false;
                                        sort = 0;
                                        AdsIndex = 0;
                                    }
                                }
                                else
                                {
                                    AllBlocksIsError = false;
                                    sort = 0;
                                    AdsIndex = 0;
                                }
                            }
                        }
                    }
                }
				EndGetAd();
            }
        }
        /// <summary>
        /// Skips empty lists, so every key has at least one ad; a repeated key would make Add
        /// throw, and the distinct sorts together with the caller's ContainsKey check rule that
        /// out.
        /// </summary>
        public void AddAdsToDictionary(Dictionary<int, Ad[]> dictionary, int key, List<Ad> ads)
        {
            if (ads.Count > 0)
            {
                dictionary.Add(key, ads.ToArray());
            }
        }
        /// <summary>
        /// With no ad, it clears the error flag for the next attempt and stops getAdsTimer if one
        /// is set; otherwise it marks ads as playable.
        /// </summary>
        private void EndGetAd()
        {
            if (this.Ad == null)
            {
                AllBlocksIsError = false;
                getAdsTimer?.Stop();
                return;
            }            
            CanPlayAds = true;
        }
        /// <summary>
        /// Each value is escaped with JavaScriptStringEncode so that it sits inside a single-quoted
        /// script literal. Ads whose type_sdk matches the literal below also pass their code as a
        /// third argument, and the others pass only url and type.
        /// </summary>
        private async void PlayAds_YandexSDK()
        {
            if (this.Ad != null)
            {
                string addvar;
                string url = System.Web.HttpUtility.JavaScriptStringEncode(this.Ad.url);
                string typeSdk = System.Web.HttpUtility.JavaScriptStringEncode(this.Ad.type_sdk);
                if (this.Ad.type_sdk == "yandex")
                {
                    addvar = "YANDEX_NEW_PlayAds_MAIN('" + url + "','" + typeSdk + "','" + System.Web.HttpUtility.JavaScriptStringEncode(this.Ad.code) + "')";
                    await webView.ExecuteScriptAsync(addvar);
                    return;
                }
                else
                {
                    addvar = "YANDEX_NEW_PlayAds_MAIN('" + url + "' , '" + typeSdk + "')";
                }               
                await webView.ExecuteScriptAsync(addvar);
            }
        }
        /// <summary>
        /// Clears the counters, the flags and Ad so that PlayAds_HandleChannel can run again. It
        /// tells the page to stop ads without awaiting the script and restarts getAdsTimer when one
        /// exists.
        /// </summary>
        private void AdComplete()
        {
            NEW_GetAdsTimer_Tick_Counter = 0;
            adplayed = false;
            dontHandleChannel = false;
            AdError = false;
            AllBlocksIsError = false;
            this.Ad = null;
            webView.ExecuteScriptAsync("stopAds()");
            CanPlayAds = false;
            if (getAdsTimer != null)
            {
                getAdsTimer.Start();
            }
        }
    }

}
