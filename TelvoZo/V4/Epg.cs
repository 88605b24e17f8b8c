/*
 * One guide day: its date string, title and programmes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Threading;

namespace TelvoZo.V4
{
    public class Epg
    {
        public string date { get; set; }
        public DateTime Date 
        { 
            // Parsed on every read; a date not in the exact dd.MM.yyyy form throws
            // FormatException.
            get { return DateTime.ParseExact(date, "dd.MM.yyyy", CultureInfo.InvariantCulture); }
        }
        public string title { get; set; }
        public List<TvProgramm> data { get; set; }
        public bool current { get; set; }
    }
}
