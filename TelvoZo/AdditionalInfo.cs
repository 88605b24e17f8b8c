using System.Net.Http;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace TelvoZo
{
    /// <summary>
    /// Diagnostic details for an error report. Every field is a string, so times, addresses and
    /// hardware values are held as text in whatever form they were set, and stay null when unset.
    /// </summary>
    public class AdditionalInfo // начало класса "AdditionalInfo"
    {
        /// <summary>
        /// Server time is a string, so no time zone or format is enforced here.
        /// </summary>
        public string SERVER_DATETIME { // переменная с сервер временем
            get;
            set;
        }

        /// <summary>
        /// The IP is kept as text rather than IPAddress, so no format check happens when it is set.
        /// </summary>
        public string REMOTE_IP { // переменная с айпи
            get;
            set;
        }

        public string COUNTRY { // переменная с страну
            get;
            set;
        }

        public string CITY { // переменная с городом
            get;
            set;
        }

        public string REGION { // переменная с регионом
            get;
            set;
        }

        public string REGION_CODE { // переменная с кодом региона
            get;
            set;
        }

        public string AS { // переменная с AS
            get;
            set;
        }

        public string ORG { // переменная с ORG
            get;
            set;
        }

        public string USER_AGENT { // переменная юзерагента
            get;
            set;
        }

        public string SERVER_NAME { // переменная с именем серверов
            get;
            set;
        }

        public string CDNStatus { // переменная с состоянием CDN
            get;
            set;
        }

        public string caching { // переменная с состоянием кеширования
            get;
            set;
        }

        public string APP_VERSION { // переменная с версией приложения
            get;
            set;
        }

        public string OS_VERSION { // переменная с версией ОС
            get;
            set;
        }

        public string CHANNEL_ERROR { // переменная с ошибкой
            get;
            set;
        }

        public string CPU { // переменная с процессором
            get;
            set;
        }

        public string MOTHERBOARD { // переменная с материнской платой
            get;
            set;
        }

        public string RAM { // переменная с оперативной памятью
            get;
            set;
        }

        public string GPU { // переменная с видеокартой
            get;
            set;
        }
    }
}
