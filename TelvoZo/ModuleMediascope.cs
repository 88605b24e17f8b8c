/*
 * Sends viewing events to a counter endpoint: START, PAUSE and STOP on demand, and HEARTBEAT and
 * DATA events from two 30-second WPF timers. Each send builds its payload through
 * MediascopeParams. The start time FTS lives in the shared ParamsStore; it is set on start and
 * cleared on pause or stop. IsStartData and IsPauseData decide when a start is sent again and when
 * a stop is allowed. Every public method does nothing when the module was created disabled.
 */
using System;
using System.Windows.Threading;

namespace TelvoZo
{
    public class ModuleMediascope
    {
        Mediascope          		mediascope;
        public MediascopeParams     mediascopeParams;
    
        ParamsStore         		paramsStore;
        ChannelStore        		channelStore;
        DispatcherTimer             intervalHeatBeat;
        DispatcherTimer             intervalAuditorData;

        private bool enabled;
        private bool IsStartData;
        private bool IsPauseData;

        public ModuleMediascope(bool enabled)
        {
            this.enabled = enabled;
            IsStartData = false;
            mediascope = new Mediascope();
            mediascopeParams = new MediascopeParams();

            // These are the same objects that MediascopeParams reads, so FTS set here and channel
            // data placed in channelStore reach every payload.
            paramsStore = mediascopeParams.paramsStore;
            channelStore = paramsStore.channelStore;
        }

        public void SendStartData(bool IsAdData = false)
        {                    
            if (enabled == true)
            {
                // Repeated starts are ignored until a pause or stop; after a pause, the same path
                // resumes with a fresh START.
                if (IsStartData == false || IsPauseData == true) 
                {
                    IsStartData = true;
                    IsPauseData = false;

                    // 0 means no start time is set; a non-zero value is kept as it is.
                    if (mediascopeParams.paramsStore.FTS == 0) 
                    {
                        if (channelStore.ChannelTvProgramm != null) 
                        {
                            // An online programme uses the app's current time as a Unix timestamp.
                            // Otherwise the value is the programme start plus its progress cast to
                            // int; for example, timestart 1000 and progress 42.7 give 1042.
                            if (channelStore.ChannelTvProgramm.IsOnline) 
                            {
                                mediascopeParams.paramsStore.FTS = Utils.DateTimeToUnixTimeStamp (App.AppDateTime);
                            }
                            else 
                            {						
                                mediascopeParams.paramsStore.FTS = channelStore.ChannelTvProgramm.timestart + (int) channelStore.ChannelTvProgramm.TvProgrammProgress;
                            }
                        }
                        else 
                        {
                            mediascopeParams.paramsStore.FTS = Utils.DateTimeToUnixTimeStamp (App.AppDateTime);
                        }
                    }					
                    // The heartbeat starts only after START is sent, and its IsAdData is fixed
                    // when the timer is created.
                    mediascope.SendData (mediascopeParams.URL.ToString (), mediascopeParams.GetParams (EViewType.START, IsAdData));
                    StartHeartBeatTimer (IsAdData);
                }
            }
        }

        public void SendStopData(bool IsAdData = false)
        {
            // Paused sessions count as started, so pausing and then stopping still sends STOP. The
            // heartbeat stops first so that no HEARTBEAT follows, and clearing FTS makes the next
            // start compute a new time.
            if (enabled == true && IsStartData == true) 
            {
                StopHeartBeatTimer (IsAdData);
                mediascope.SendData(mediascopeParams.URL.ToString(), mediascopeParams.GetParams(EViewType.STOP, IsAdData));
                mediascopeParams.paramsStore.FTS = 0;
                IsStartData = false;
                IsPauseData = false;
            }
        }

        /// <summary>
        /// Sent even when no start was sent; it leaves the state paused, so the next SendStartData
        /// passes its gate.
        /// </summary>
        public void SendPauseData(bool IsAdData = false)
        {
            if (enabled == true) 
            {
                mediascope.SendData (mediascopeParams.URL.ToString (), mediascopeParams.GetParams (EViewType.PAUSE, IsAdData));
                StopHeartBeatTimer (IsAdData);
                mediascopeParams.paramsStore.FTS = 0;							
                IsStartData = true;
                IsPauseData = true;
            }
        }

        public void StartHeartBeatTimer(bool IsAdData = false)
        {            
            if (enabled == true)
            {
                // A running timer is kept as it is, so a second call with a different IsAdData
                // changes nothing until StopHeartBeatTimer drops it.
                if (intervalHeatBeat == null) 
                {
                    StopHeartBeatTimer (IsAdData);			
                    intervalHeatBeat = new DispatcherTimer();
                    intervalHeatBeat.Tick += (sender, e) => 
                    {
                        SendHeartBeatAction(IsAdData);	
                    };
                    intervalHeatBeat.Interval = TimeSpan.FromSeconds(30);
                    intervalHeatBeat.Start();
                }
            }
        }

        public void StopHeartBeatTimer(bool IsAdData = false)
        {
            if(enabled == true)
            {
                if (intervalHeatBeat != null)
                {
                    intervalHeatBeat.Stop ();
                    intervalHeatBeat.Tick -= (sender, e) => 
                    {
                        SendHeartBeatAction (IsAdData);		
                    };
                    // Dropping the reference is what lets StartHeartBeatTimer create a new timer.
                    intervalHeatBeat = null;
                }
            }
        }

        private void SendHeartBeatAction(bool IsAdData = false)
        {
            mediascope.SendData(mediascopeParams.URL.ToString(), mediascopeParams.GetParams(EViewType.HEARTBEAT, IsAdData));
        }

        /// <summary>
        /// Follows the heartbeat timer's pattern but sends DATA events every 30 seconds.
        /// </summary>
        public void StartAuditorTimer(bool IsAdData = false)
        {            
            if(enabled == true)
            {
                if (intervalAuditorData == null) {

                    StopAuditorTimer(IsAdData);				
                    intervalAuditorData = new DispatcherTimer();
                    intervalAuditorData.Tick += (sender, e) => 
                    {
                        SendAuditData (IsAdData);	
                    };
                    intervalAuditorData.Interval = TimeSpan.FromSeconds(30);
                    intervalAuditorData.Start();
                }
            }
        }

        public void StopAuditorTimer(bool IsAdData = false)
        {
            if (enabled == true) 
            {
                if (intervalAuditorData != null) 
                {
                    intervalAuditorData.Stop();
                    intervalAuditorData.Tick -= (sender, e) => 
                    {
                        SendAuditData(IsAdData);
                    };
                    intervalAuditorData = null;
                }
            }
        }

        /// <summary>
        /// For DATA events GetParams ignores IsAdData, so the flag does not change this payload.
        /// </summary>
        public void SendAuditData(bool IsAdData = false)
        {
            if(enabled == true)
            {
                mediascope.SendData(mediascopeParams.URL.ToString(), mediascopeParams.GetParams(EViewType.DATA, IsAdData));
            }
        }
    }
}
