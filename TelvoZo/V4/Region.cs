/*
 * Region entry from the service that notifies when its name changes; FirstLetter and IsPlug are
 * kept out of JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace TelvoZo.V4
{
    public class Region : BaseViewModel
    {
        public int code { get; set; }
        [JsonIgnore]
        private string _name;
        public string name 
        { 
            get => _name;
            set 
            {
                _name = value;
                OnPropertyChanged("name");
            } 
        }
        public int channel { get; set; }
        public List<int> tz { get; set; }
        [JsonIgnore]
        public char FirstLetter 
        { 
            get 
            { 
                // That one fixed name gives a space; any other name gives its first character, and
                // an empty name makes First throw.
                if (name == "Не выбран")
                {
                    return ' ';
                }
                return name.First();
            }
        }
        [JsonIgnore]
        public bool IsPlug { get; set; }
    }
}
