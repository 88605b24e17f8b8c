using Newtonsoft.Json;
using System;
using System.Net.Http;

namespace TelvoZo
{
    public class Release
    {
        public string version { get; set; }
        public string detail { get; set; }
        public string url { get; set; }
        public int id { get; set; }
        public DateTime released_at { get; set; }
        public int Version
        {
            get { 
                // Takes the revision of the text after the first 'v', so "v1.4.2.57" gives 57 (-1
                // without a fourth part). A version string without 'v' makes the index throw.
                return new Version(this.version.Split(new char[] { 'v' })[1]).Revision; 
            }
        }
    }

    public class Update
    {
        public string app_id { get; set; }
        public Release latest_release { get; set; }
        public Release stable_release { get; set; }
        public Release critical_release { get; set; }
    }
}
