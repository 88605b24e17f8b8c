/*
 * Reports viewing, ad, subscription, settings, programme guide and error events to Yandex
 * AppMetrica. Each sender builds its event payload from nested dictionaries, serializes it to JSON
 * and mirrors it to a web-view console logger. The senders first pass one shared gate: the module
 * must be enabled, the SDK must have been activated (in the constructor or later through
 * Activate), and the internet must be available. Watch time is counted by a one-second dispatcher
 * timer that SendStartWatch starts; it reports every 60 counted seconds, and a channel switch
 * between 30 and 60 seconds reports the previous channel's time early. Callers set the channel
 * source, subscription source and current pack beforehand, and SendChannelRedirect and
 * SendBuyingSubscribe read them.
 */
using TelvoZo.Properties;
using TelvoZo.V4;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Yandex.Metrica;

namespace TelvoZo
{
    public class ModuleAppMetrica
    {
        /// <summary>
        /// Supplies the channel, stream and profile values used in the payloads; it is created in
        /// the constructor before any activation attempt.
        /// </summary>
        AppStore appStore = null;
        /// <summary>
        /// User-level switch that both activation and sending require; clearing it stops sending
        /// through the gate but does not undo an activation that already happened.
        /// </summary>
        private bool enabled = false;
        /// <summary>
        /// Set once activation succeeds, which keeps Activate from repeating the SDK setup.
        /// </summary>
        private bool IsAppMetricaActive = false;
        public string SendToDev_Source = string.Empty;
        /// <summary>
        /// Built by the first allowed SendStartWatch and kept running afterwards; it ticks on the
        /// dispatcher of the thread that created it.
        /// </summary>
        public DispatcherTimer metrikaWathTimeTimer = null;
        public V4.Channel PreviousChannel;
        /// <summary>
        /// Seconds watched since the last report or switch; the tick resets it at 60 and StartTimer
        /// resets it on channel switches.
        /// </summary>
        public int metrikaWathTimeSeconds = 0;
        /// <summary>
        /// Source label for the next SendChannelRedirect, set through ChannelSourceController and
        /// emptied after each redirect report.
        /// </summary>
        public string ChannelSource = null;
        /// <summary>
        /// Becomes nonzero once a last-channel source has been recorded, after which further
        /// last-channel sources are relabelled as the channel list.
        /// </summary>
        public int counterAppMetrica = 0;
        private V4.Pack CurrentPack;

        LoggerWebViewConsole loggerWebViewConsole = new LoggerWebViewConsole();
        /// <summary>
        /// Where a subscription purchase started; only the two values checked in
        /// SendBuyingSubscribe add a source entry to the purchase report.
        /// </summary>
        private string SubscribeSource = string.Empty;

        public void SetEnabled(bool enabled)
        {
            this.enabled = enabled;
        }

        public bool GetEnabled()
        {
            return enabled;
        }

        public void SetAppMetricaActive(bool isActive)
        {
            IsAppMetricaActive = isActive;
        }

        public bool GetAppMetricaIsActive()
        {
            return IsAppMetricaActive;
        }

        private bool GetIsInternetAvailable()
        {
            return Utils.IsInternetAvailable;
        }

        /// <summary>
        /// Enabling at construction tries activation right away; if the internet is unavailable
        /// then, the module stays inactive and every gated sender does nothing until a later
        /// Activate succeeds.
        /// </summary>
        public ModuleAppMetrica(bool enabled)
        {
            SetEnabled(enabled);
            appStore = new AppStore();
            if (GetEnabled())
            {
                Activate();
            }
        }

        public void Activate()
        {
            // All three conditions must hold, and the active flag turns repeat calls into no-ops,
            // so SDK setup runs at most once per instance.
            if (GetEnabled() && !GetAppMetricaIsActive() && GetIsInternetAvailable())
            {
                // добавление папки для работы appmetrica
                var helpPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelvoZo.YandexMetricaFolder");
                // The per-user working folder under local application data is created on the first
                // activation and reused on later runs.
                if (!Directory.Exists(helpPath))
                {
                    Directory.CreateDirectory(helpPath);
                }
                YandexMetricaFolder.SetCurrent(helpPath);
                YandexMetrica.Activate("YOUR_APPMETRICA_API_KEY");
                // Set only after both SDK calls return; if either throws, the flag stays false and
                // a later Activate call tries again.
                SetAppMetricaActive(true);
            }
        }

        /// <summary>
        /// Builds a two-level object keyed by the lower-cased enum name, then by domain, with the
        /// status code as the value; a hypothetical type named Foo with domain d and status 200
        /// serializes to {"foo": {"d": "200"}}.
        /// </summary>
        public void SendConnect(E_METRIC_CONNECT_TYPE type, string domain, string statusCode)
        {
            if (IsAllowSendEvents())
            {
                string key = domain;
                string value = statusCode;

                var jsonSource = new Dictionary<string, object>
                {
                    { type.ToString().ToLower(), new Dictionary<string, object>
                        {
                            { key, value }
                        }
                    }
                };
                // Indented formatting puts line breaks into the reported event payload as well as
                // into the console log, since the same string goes to both.
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);

                YandexMetrica.ReportEvent("Connect", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Connect", json);
            }
        }

        /// <summary>
        /// Shared gate for the senders: enabled, activated and online. Internet availability is
        /// read on every call, so events raised while offline are skipped here, not held for later.
        /// </summary>
        bool IsAllowSendEvents()
        {
            return GetEnabled() && GetAppMetricaIsActive() && GetIsInternetAvailable();
        }
        /// <summary>
        /// The distribution name becomes a key with an empty object as its value, giving
        /// {"microsoft store": {}} for store builds.
        /// </summary>
        public void SendVersionName(bool IsStoreVersion)
        {
            if (IsAllowSendEvents())
            {
                var versionname = IsStoreVersion ? "microsoft store" : "лендинг";
                var jsonSource = new Dictionary<string, object>
                {
                    { versionname, new Dictionary<string, object>
                        {

                        }
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);

                YandexMetrica.ReportEvent("Версия приложения", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Версия приложения", json);
            }
        }

        /// <summary>
        /// The exception message becomes the key and the stack trace the value; an exception that
        /// was never thrown has a null stack trace, which serializes as null.
        /// </summary>
        public void SendMetricaException(Exception e)
        {
            if (IsAllowSendEvents())
            {
                var jsonSource = new Dictionary<string, string>
                {
                    {
                        e.Message,e.StackTrace
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("exception", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica exception", json);
            }
        }
        /// <summary>
        /// Snapshots the profile values from appStore under one key; the theme and language entries
        /// are fixed strings, not read from settings.
        /// </summary>
        public void SendProfile()
        {
            if (IsAllowSendEvents())
            {
                var jsonSource = new Dictionary<string, Dictionary<string, object>>
                {
                    { "Профиль", new Dictionary<string, object>
                        {
                            {"подписка", appStore.Subscription },
                            {"авторизация", appStore.IsUserAuth},
                            {"регион", appStore.RegionName },
                            {"время", appStore.TimeType },
                            {"тема","темная" },
                            {"качество",appStore.QualityName },
                            {"таймзона пользователя", appStore.UserTimezone},
                            {"платформа", appStore.Platform},
                            {"язык", "ru" },
                            {"отображение закрытых каналов", appStore.ShowCloseChannels},
                            {"запоминать качество видео", appStore.SaveVideoQuality},
                        }
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Профиль", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Профиль", json);

            }
        }

        /// <summary>
        /// Reports the start of viewing for appStore's current channel, then passes previousChannel
        /// to StartTimer so that a switch can report its partial watch time; passing null restarts
        /// the count instead.
        /// </summary>
        public void SendStartWatch(V4.Channel previousChannel = null)
        {
            if (IsAllowSendEvents())
            {
                // Clearing the cache makes TimeZoneInfo.Local follow a system time zone change
                // made while the app runs. Only the whole-hour part of the base offset is sent, so
                // UTC+5:30 reports 5, UTC-3:30 reports -3, and daylight saving is ignored.
                TimeZoneInfo.ClearCachedData();
                var jsonSource = new Dictionary<string, Dictionary<string, string>>
                {
                    {
                        "summary", new Dictionary<string, string>
                        {
                            { "поток",appStore.StreamFlowMode},
                            {"таймзона польз",TimeZoneInfo.Local.BaseUtcOffset.Hours.ToString() },
                            { "платформа","windows"},{ "программа",appStore.StreamTelecast},
                            { "тип плеера","стандартный"},
                            { "режим",appStore.StreamShowMode },
                            { "id канала",appStore.ChannelID }
                        }
                    },
                    {
                        appStore.ChannelName + ":" + appStore.ChannelID, new Dictionary<string, string>
                        {
                            { "режим",appStore.StreamShowMode },
                            { "тип плеера","стандартный"},
                            {"профиль","основной" },
                        }
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Старт просмотра", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Старт просмотра", json);

                // Timer handling runs after the start report, so any early report for the previous
                // channel follows the new channel's start event.
                StartTimer(previousChannel);
            }
        }

        /// <summary>
        /// The first call only creates and starts the timer and returns; the counter needs no reset
        /// then because it is still 0.
        /// </summary>
        private void StartTimer(V4.Channel previousChannel)
        {
            if (metrikaWathTimeTimer == null)
            {
                metrikaWathTimeTimer = new DispatcherTimer();
                metrikaWathTimeTimer.Tick += MetrikaWathTimeTimer_Tick;
                metrikaWathTimeTimer.Interval = TimeSpan.FromSeconds(1);
                metrikaWathTimeTimer.Start();
                return;
            }

            // условие на переключение канала меджу 30 и 60 секунд
            if (previousChannel != null && metrikaWathTimeSeconds > 30 && metrikaWathTimeSeconds < 60)
            {
                // A switch after more than 30 but fewer than 60 counted seconds reports the
                // previous channel now; at 45 the report goes out and counting restarts at 0. At
                // 30 or fewer nothing is sent and the counter keeps running, so the new channel
                // inherits those seconds. A value of 60 never reaches this point because the tick
                // resets it.
                metrikaWathTimeSeconds = 0;
                SendWathTime(previousChannel);
                return;
            }

            if (previousChannel == null)
            {
                // Without a previous channel the count restarts, so a fresh start never reports
                // seconds from before it.
                metrikaWathTimeSeconds = 0;
            }
        }

        /// <summary>
        /// Seconds count only while sending is allowed, so time spent offline or disabled is not
        /// counted. Every 60 counted seconds, the watch time of appStore's current channel is
        /// reported and the count restarts from 0.
        /// </summary>
        private void MetrikaWathTimeTimer_Tick(object sender, object e)
        {
            if (IsAllowSendEvents())
            {
                metrikaWathTimeSeconds++;

                if (metrikaWathTimeSeconds == 60)
                {
                    metrikaWathTimeSeconds = 0;
                    SendWathTime(appStore.CurrentChannel);
                }
            }
        }

        /// <summary>
        /// The summary takes quality and display mode from the saved settings, and the time zone
        /// and id from channel, which must not be null. The second top-level key is built from
        /// appStore's channel name and id.
        /// </summary>
        public void SendWathTime(V4.Channel channel)
        {
            if (IsAllowSendEvents())
            {
                TimeZoneInfo.ClearCachedData();
                var jsonSource = new Dictionary<string, Dictionary<string, string>>
                {
                    {
                        "summary", new Dictionary<string, string>
                        {
                            {"качество",Settings.Default.Quality},
                            {"ориентация","горизонтальная" },
                            {"поток",appStore.StreamFlowMode},
                            {"таймзона польз",TimeZoneInfo.Local.BaseUtcOffset.Hours.ToString() },
                            { "таймзона потока",channel.stimezone.ToString()},
                            {"отображение",Settings.Default.TopMost ? "окно" : "видео"},
                            { "платформа",appStore.Platform},
                            { "id канала",channel.our_id.ToString()}
                        }
                    },
                    {
                        appStore.ChannelName + ":" + appStore.ChannelID, new Dictionary<string, string>
                        {
                            {"качество",Settings.Default.Quality},
                            {"поток",appStore.StreamFlowMode},
                            {"таймзона польз",TimeZoneInfo.Local.BaseUtcOffset.Hours.ToString() },
                            { "таймзона потока",channel.stimezone.ToString()},
                            {"отображение",Settings.Default.TopMost ? "окно" : "видео"}
                        }
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Время просмотра", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Время просмотра", json);
                // Cleared only when a report is actually sent.
                PreviousChannel = null;
            }
        }

        /// <summary>
        /// Sets the label reported on the next redirect. The first last-channel source is kept as
        /// is and bumps the counter; later ones are reported as the channel list. Every other
        /// value, search included, passes through unchanged.
        /// </summary>
        public void ChannelSourceController(string channelsource)
        {
            var listChannel = "список каналов";
            var lastChannel = "последний канал";
            var search = "поиск";

            if (channelsource == lastChannel && counterAppMetrica == 0)
            {
                ChannelSource = lastChannel;
                counterAppMetrica++;
            }
            else if (channelsource == lastChannel && counterAppMetrica != 0)
            {
                ChannelSource = listChannel;
            }
            else if (channelsource == search)
            {
                ChannelSource = channelsource;
            }
            else
            {
                ChannelSource = channelsource;
            }
        }

        /// <summary>
        /// The channel's name:id key maps directly to the stream show mode string, not to an
        /// object. ChannelSource is emptied after sending, so a redirect with no new
        /// ChannelSourceController call reports an empty source.
        /// </summary>
        public void SendChannelRedirect()
        {
            if (IsAllowSendEvents())
            {

                var jsonSource = new Dictionary<string, object>()
                {
                    {"summary",new Dictionary<string,object>
                                {
                                { "платформа", "windows" },
                                { "программа" ,appStore.StreamTelecast },
                                { "id канала" , appStore.ChannelID },
                                { "источник" , ChannelSource }
                                }
                    },
                    {appStore.ChannelName + ":" + appStore.ChannelID,appStore.StreamShowMode }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Переход на канал", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Переход на канал", json);
                ChannelSource = string.Empty;
            }
        }

        /// <summary>
        /// The channel becomes a name:id key with a null value, so the payload has the shape
        /// {"источник": source, "name:id": null}.
        /// </summary>
        public void SendFavoriteAction(string eventFavotite, string fromAddtoFavorite, V4.Channel channel)
        {
            if (IsAllowSendEvents())
            {
                var jsonSource = new Dictionary<string, object>()
                {
                    {
                        "источник", fromAddtoFavorite
                    },
                    {
                       string.Format("{0}:{1}",channel.name_ru, channel.our_id), null
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Избранное", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Избранное", json);
            }
        }

        /// <summary>
        /// The percent string is the key and the ad's type:id is the value; activeAd must not be
        /// null.
        /// </summary>
        public void SendInspectionPercent(string percent, Ad activeAd)
        {
            if (IsAllowSendEvents())
            {
                var jsonSource = new Dictionary<string, object>()
                {
                    {
                        percent, string.Format("{0}:{1}",activeAd.type_identity, activeAd.id)
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Показ рекламы", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Показ рекламы", json);
            }
        }

        /// <summary>
        /// Same shape as the percent report, with the event type as the key.
        /// </summary>
        public void SendShowAdEvent(string eventType, Ad adActive)
        {
            if (IsAllowSendEvents())
            {
                var jsonSource = new Dictionary<string, object>()
                {
                    {
                        eventType, string.Format("{0}:{1}", adActive.type_identity, adActive.id)
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Показ рекламы", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Показ рекламы", json);
            }
        }

        public void SendSlot(ModuleAd moduleAd, string slotType, string streamType, string reasonType, string reason)
        {
            if (IsAllowSendEvents())
            {
                // Block presence starts as whether any ads are loaded at all.
                var blockValue = moduleAd.Ads != null && moduleAd.Ads.Any() ? "есть" : "нет";
                // For channels that do not accept non-targeted ads, presence is recomputed from
                // the ads that list the current channel id, and a reason of type реклама is
                // replaced by that result. With ads loaded but none listing the channel, both the
                // block and the reason become нет.
                if (!moduleAd.CurrentChannelAllowNotTargetAds())
                {
                    blockValue = moduleAd.Ads != null && moduleAd.Ads.Where(ad => ad.channels.Contains(moduleAd.ChannelStore.ChannelID)).Any() ? "есть" : "нет";

                    if (reasonType == "реклама") {
                        reason = blockValue; }
                }

                var jsonSource = new Dictionary<string, object>()
                {
                    {
                        "слот", new Dictionary<string, Dictionary<string,string>>()
                            {
                                { slotType,
                                    new Dictionary<string, string>()

                                        {
                                            {"блок",blockValue},
                                            {"режим",streamType},
                                            {"положение блока","пре"},
                                            {"канал",appStore.ChannelName + ":" + appStore.ChannelID},
                                            {reasonType,reason }
                                        }

                                }
                            }

                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Показ рекламы", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Показ рекламы", json);
            }
        }

        /// <summary>
        /// Sends a single status string for a slot type under one слот key.
        /// </summary>
        public void SendSlotShowAdStatus(string slotType, string status)
        {
            if (IsAllowSendEvents())
            {
                var jsonSource = new Dictionary<string, Dictionary<string, string>>()
                {
                    {
                         "слот", new Dictionary<string, string>()
                         {
                             { slotType, status }
                         }
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Показ рекламы", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Показ рекламы", json);
            }
        }

        /// <summary>
        /// Skipped when no ad is active. The mode is онлайн when the current channel has no
        /// programme or the programme is online, and архив otherwise. The ad's type:id maps to the
        /// channel's name:id.
        /// </summary>
        public void SendAdShown(ModuleAd moduleAd)
        {
            if (IsAllowSendEvents() && moduleAd.adActive != null)
            {
                var jsonSource = new Dictionary<string, Dictionary<string, string >>
                {
                    { "показан", new Dictionary<string, string>()
                    {
                        { "режим",appStore.CurrentChannel.TvProgramm == null || appStore.CurrentChannel.TvProgramm.IsOnline ? "онлайн" :"архив"},
                        { "тип блока","видео"},
                        { "положение блока","пре"},
                        {string.Format("{0}:{1}",moduleAd.adActive.type_identity, moduleAd.adActive.id), string.Format("{0}:{1}",appStore.CurrentChannel.name_ru,appStore.CurrentChannel.our_id)}
                    } }
                };

                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Показ рекламы", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Показ рекламы", json);
            }
        }

        public void YandexSDK_TryPlayAdError(Ad adActive, string msg)
        {
            if (IsAllowSendEvents() && adActive != null)
            {
                // msg must contain the marker. The error is the segment after its first
                // occurrence, up to any second one, and a message without the marker throws
                // IndexOutOfRangeException.
                var error = msg.Split(new string[] { "YANDEX_FromTryPlay_ad.error " }, StringSplitOptions.None)[1];
                var jsonSource = new Dictionary<string, List<Dictionary<string, string[]>>>
                {
                    {
                        "ошибка показа",
                            new List<Dictionary<string, string[]>>()
                    {
                        new Dictionary<string, string[]>{
                            { string.Format("{0}:{1}",adActive.type_identity, adActive.id), new string[]{error}}
                        }
                    }
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Показ рекламы", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Показ рекламы", json);
            }
        }

        /// <summary>
        /// Differs from the try-play report only in the marker split off msg.
        /// </summary>
        public void YandexSDK_AdError(Ad adActive, string msg)
        {
            if (IsAllowSendEvents() && adActive != null)
            {
                var error = msg.Split(new string[] { "YANDEX_ad.error " }, StringSplitOptions.None)[1];
                var jsonSource = new Dictionary<string, List<Dictionary<string, string[]>>>
                {
                    {
                        "ошибка показа",
                            new List<Dictionary<string, string[]>>()
                    {
                        new Dictionary<string, string[]>{
                            { string.Format("{0}:{1}",adActive.type_identity, adActive.id), new string[]{error}}
                        }
                    }
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Показ рекламы", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Показ рекламы", json);
            }
        }

        public void YandexSDK_ErrorLoad(Ad adActive, string msg)
        {
            if (IsAllowSendEvents() && adActive != null)
            {
                // Same parsing with the load marker; the entry is keyed by the ad type alone,
                // without the id, under ошибка загрузки.
                var error = msg.Split(new string[] { "YANDEX_errorload " }, StringSplitOptions.None)[1];
                var jsonSource = new Dictionary<string, List<Dictionary<string, string[]>>>
                {
                    {
                        "ошибка загрузки",
                            new List<Dictionary<string, string[]>>()
                    {
                        new Dictionary<string, string[]>{
                            { adActive.type_identity, new string[]{error}}
                        }
                    }
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Показ рекламы", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Показ рекламы", json);
            }
        }

        /// <summary>
        /// userAction defaults to null, which serializes as a null value under the event key.
        /// </summary>
        public void SendFuncPlayer(string userEvent, string userAction = null)
        {
            if (IsAllowSendEvents())
            {
                var jsonSource = new Dictionary<string, object>
                {
                    { userEvent, userAction }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Плеер ТВ", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Плеер ТВ", json);
            }
        }

        /// <summary>
        /// Each call reports one setting name and value next to a fixed platform entry.
        /// </summary>
        public void SendSettings(string setting, string value)
        {
            if (IsAllowSendEvents())
            {
                var jsonSource = new Dictionary<string, object>
                {
                    {"платформа", "windows"},
                    {setting, value}
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Настройки", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Настройки", json);

            }
        }

        public void SendSupportTicket(CheckBox[] listboxes)
        {
        }

        public void SendSupportOpen(string source)
        {
            if (IsAllowSendEvents())
            {
                var jsonSource = new Dictionary<string, string>
                {
                    {
                        "источник",source
                    }
                };
                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Сообщить о проблеме", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Сообщить о проблеме", json);
            }
        }

        public void SendBuyingSubscribe(bool IsSuccess)
        {
            // Source and pack come from fields set earlier through SetSubscribeSource and
            // SetCurrentPack, not from arguments.
            var source = SubscribeSource;
            var pack = CurrentPack;

            if (IsAllowSendEvents())
            {
                // On success, a list source reports the pack's name:id, a channel source reports
                // appStore's channel, and any other source leaves покупка as an empty object. A
                // list purchase gives {"покупка": {"источник": {"список подписок": "name:id"}}}.
                // On failure, an empty ошибка billing object is sent.
                if (IsSuccess)
                {
                    var jsonSource = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
                    var purchase = new Dictionary<string, Dictionary<string, string>>();
                    if (source == "список подписок")
                    {
                        // pack must be set for this source because its name and id are read.
                        purchase.Add("источник", new Dictionary<string, string>()
                        {
                            { source, string.Format("{0}:{1}",pack.name_ru,pack.id) }
                        });
                    }
                    else if (source == "канал")
                    {
                        purchase.Add("источник", new Dictionary<string, string>()
                        {
                            { source, appStore.ChannelName + ":" + appStore.ChannelID }
                        });
                    }
                    jsonSource.Add("покупка", purchase);
                    var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                    YandexMetrica.ReportEvent("Покупка подписки", json);
                    LoggerWebView(loggerWebViewConsole, "AppMetrica Покупка подписки", json);
                }
                else
                {
                    var jsonSource = new Dictionary<string, Dictionary<string, string>>()
                        {
                            { "ошибка billing", new Dictionary<string, string>
                                {

                                }
                            }
                        };
                    var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                    YandexMetrica.ReportEvent("Покупка подписки", json);
                    LoggerWebView(loggerWebViewConsole, "AppMetrica Покупка подписки", json);
                }
            }
        }

        public void SetSubscribeSource(string source)
        {
            SubscribeSource = source;
        }

        public void SetCurrentPack(V4.Pack pack)
        {
            CurrentPack = pack;
        }

        public Pack GetCurrentPack()
        {
            return CurrentPack;
        }

        public void SendEPG()
        {

            // dayCounter is the whole-day offset of the programme's filter date from today, so one
            // day ahead gives 1 and one day back gives -1. FilterData must be in dd.MM.yyyy form,
            // and this runs before the send gate, so a malformed or missing value throws even when
            // reporting is off.
            DateTime currentdate = DateTime.Today;
            DateTime filterdata = DateTime.ParseExact(appStore.CurrentChannel.TvProgramm.FilterData, "dd.MM.yyyy", null);
            TimeSpan difference = filterdata - currentdate;
            var dayCounter = difference.Days;

            if (IsAllowSendEvents())
            {
                var jsonSource = new Dictionary<string, object>();
                var channelDayOffset = new Dictionary<string, string>
                {
                    { "просмотр",dayCounter.ToString() }
                };

                string programExist = string.Empty;

                // No EPG gives отсутствует; a positive day_archive gives с архивом; zero, negative
                // or null gives без архива.
                if (appStore.CurrentChannel.ChannelEpg == null)
                {
                    programExist = "отсутствует";
                }
                else
                {
                    if (appStore.CurrentChannel.day_archive != null)
                    {
                        programExist = appStore.CurrentChannel.day_archive > 0 ? "с архивом" : "без архива";

                    }
                    else
                    {
                        programExist = "без архива";
                    }
                }

                jsonSource.Add("источник", "плеер");

                jsonSource.Add("отображение", programExist);
                // The day offset is attached under the channel's name:id key only when the channel
                // has an EPG.
                if (appStore.CurrentChannel.ChannelEpg != null)
                {
                    jsonSource.Add(appStore.ChannelName + ":" + appStore.ChannelID, channelDayOffset);
                }

                var json = JsonConvert.SerializeObject(jsonSource, Formatting.Indented);
                YandexMetrica.ReportEvent("Телепрограмма", json);
                LoggerWebView(loggerWebViewConsole, "AppMetrica Телепрограмма", json);
            }
        }

        /// <summary>
        /// Being async void, the method lets callers continue without waiting for the console
        /// write; an exception from the write is raised on the synchronization context instead of
        /// being returned to the caller.
        /// </summary>
        public async void LoggerWebView(LoggerWebViewConsole loggerWebViewConsole, string loggermetrica, string json)
        {
            await loggerWebViewConsole.ConsoleLogWebView(loggermetrica, json);
        }
    }
}
