/*
 * Builds the key/value payload for one measurement event from fixed constants and from a shared
 * ParamsStore that holds the app and channel data. GetParams first records the requested view type
 * in view_type, then fills the dictionary from the properties below. Properties that read
 * view_type, such as IDLC, therefore see the current call's type. DATA events drop the
 * channel-specific keys and force TYPE to 4, and other events may tag IDLC for ad playback.
 * ModuleMediascope sets ParamsStore.FTS and the channel data before it calls GetParams.
 */
using System.Collections.Generic;

namespace TelvoZo
{
    public class MediascopeParams
    {
        /// <summary>
        /// Public so callers can set FTS and reach the channel store; every channel-dependent
        /// property below reads through it.
        /// </summary>
        public ParamsStore 		paramsStore;

        /// <summary>
        /// Holds the last view type passed to GetParams and starts as STOP; IDLC reads it, so its
        /// result depends on the most recent GetParams call.
        /// </summary>
        private EViewType 		view_type;

        public MediascopeParams() 
        {
            view_type = EViewType.STOP;
            paramsStore = new ParamsStore();
        }

        public Dictionary<string,object> GetParams(EViewType view_type, bool IsAdData)
        {
            // This has to run before the initializer below, because IDLC is evaluated inside it
            // and returns TMS only when view_type is DATA.
            VIEW = view_type;

            var mediascopeParams = new Dictionary<string,object>
            {
                {"CID", CID},				//id системы
                {"URLC", URLC},				//url канала
                {"TYP", TYP},				//тип веб-сайта (сайт)
                {"TMS", TMS},				//идентификатор системы
                {"UIDC", UIDC},				//тип unique identifier браузера (мы присваиваем 2)
                {"UIDT", UIDT},				//тип unique identifier устройства (мы присваиваем 3)
                {"UID" , UID},				//unique identifier браузера (идентификатор браузера/приложения)
                {"HID" , HID},				//unique identifier устройства (идентификатор устройства)
                {"APPN" , APPN },			//наименование приложения, является обязательным параметром, должен соответствовать ТЗ
                {"APPV" , APPV },			//версия приложения, является обязательным параметром, должен соответствовать ТЗ
                {"OS" , OS },				//версия ОС, является обязательным параметром, должен соответствовать ТЗ
                {"IDC",IDC},				//unique id системы Mediascope
                {"IDLC", IDLC},				//id канала
                {"VER",VER},
                {"MEDIA" , MEDIA },			//имя канала
                {"TYPE" , TYPE},			//тип канала: федеральный или региональный
                {"VIEW" , (int)VIEW},		//цифровой код действия
                {"FTS" , FTS},				//date время открытия события, при начале новых событий, нужно указывать начало
                {"DVID" , DVID},			//тип device
                {"DVT" , DVT},				//unique device identifier
                {"DVI",DVI},				//код операционной системы: Windows (7)
                {"DVN" , DVN},				//название устройства
                {"DVM" , DVM}				//модель устройства
            };

            // This tests the parameter, which now equals the field. Example: a DATA event starts
            // with 23 keys and ends with 18, with IDLC equal to TMS and TYPE equal to 4 whatever
            // the channel type; IsAdData is ignored in this branch.
            if (view_type == EViewType.DATA) 
            {
                mediascopeParams.Remove("URLC");
                mediascopeParams.Remove("VER");
                mediascopeParams.Remove("MEDIA");
                mediascopeParams.Remove("VIEW");
                mediascopeParams.Remove("FTS");
                mediascopeParams["TYPE"] = 4;
            } 
            else 
            {
                if (IsAdData)
                {
                    // Ad events keep the channel's own id behind a prefix, so a ChannelID of "15"
                    // becomes "adv_15".
                    mediascopeParams["IDLC"] = "adv_" + IDLC;
                }
            }
            return mediascopeParams;
        }

        /// <summary>
        /// Falls back to the generated UID only when hard_id is exactly the empty string; in that
        /// case HID, UID and DVT all carry the same value.
        /// </summary>
        public string HID 
        {
            get {
                if(App.Config.hard_id == "")
                {
                    return paramsStore.UID;
                }
                else
                {
                    return App.Config.hard_id;
                }
            }
        }

        public string URL 
        {
            get 
            {
                return "https://tns-counter.ru/e/ec01";
            }
        }

        public string URLC
        {
            get 
            {
                return $"https://tv-portal.example/channel/{paramsStore.ChannelAddress}";
            }
        }

        public string CID 
        {
            get 
            {
                return "telvozo_tv";
            }
        }

        public int TYP 
        {
            get 
            {
                return 2;
            }
        }

        public string TMS
        {
            get 
            {
                return "telvozo_tv";
            }
        }

        int UIDC 
        {
            get 
            {
                return 2;
            }
        }

        int UIDT 
        {
            get {
                return 3;
            }
        }

        /// <summary>
        /// Null becomes an empty string here and in APPN, APPV and OS, whereas MEDIA, DVN and DVM
        /// pass null straight into the dictionary.
        /// </summary>
        object UID 
        {
            get {
                return paramsStore.UID ?? "";
            }
        }

        object APPN
        {
            get {
                return paramsStore.APPN ?? "";
            }
        }

        object APPV 
        {
            get {
                return paramsStore.AppVersion ?? "";
            }
        }

        object OS 
        {
            get {
                return paramsStore.OS ?? "";
            }
        }

        int IDC 
        {
            get {
                return 127;
            }
        }

        /// <summary>
        /// In DATA events the TMS value replaces the channel id.
        /// </summary>
        string IDLC 
        {
            get {
                if (view_type == EViewType.DATA) 
                {
                    return TMS;
                }
                
                return paramsStore.ChannelID;
            }
        }

        int VER 
        {
            get {
                return 0;
            }
        }

        object MEDIA 
        {
            get {
                return paramsStore.ChannelName;
            }
        }

        /// <summary>
        /// Gives the channel view type from the channel store; GetParams overwrites it with 4 for
        /// DATA events.
        /// </summary>
        public int TYPE 
        {
            get {
                return paramsStore.TYPE;
            }
        }

        EViewType VIEW 
        {
            get {
                return view_type;
            }
            set {
                view_type = value;
            }
        }

        /// <summary>
        /// Boxed copy of ParamsStore.FTS, which ModuleMediascope sets on start and resets to 0 on
        /// pause or stop.
        /// </summary>
        object FTS 
        {
            get {
                return paramsStore.FTS;
            }
        }

        int DVID 
        {
            get {
                return 0;
            }
        }

        object DVT 
        {
            get {
                return paramsStore.UID;
            }
        }

        int DVI 
        {
            get {
                return 7;
            }
        }

        /// <summary>
        /// ParamsStore.DeviceName and DeviceModel both return null, so DVN and DVM enter the
        /// payload as null values.
        /// </summary>
        string DVN 
        {
            get {
                return paramsStore.DeviceName;
            }
        }

        string DVM
        {
            get {
                return paramsStore.DeviceModel;
            }
        }
    }
}
