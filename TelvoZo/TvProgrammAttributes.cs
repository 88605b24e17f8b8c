using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace TelvoZo
{
    /// <summary>
    /// One guide entry. Unset fields keep their defaults: null strings, rating 0 and
    /// DateTime.MinValue for both times.
    /// </summary>
    public class TvProgrammAttributes // начало класса "TvProgrammAttributes"
    {
        public string title { // переменная с деталями, название
            get;
            set;
        }

        public string detail { // переменная с деталями, описание
            get;
            set;
        }

        public int rating { // переменная с деталями, возрастное ограничение
            get;
            set;
        }

        /// <summary>
        /// Nothing here keeps start_at before finish_at.
        /// </summary>
        public DateTime start_at { // переменная с деталями, дата начала программы
            get;
            set;
        }

        public DateTime finish_at { // переменная с деталями, дата конца программы
            get;
            set;
        }
    }
}
