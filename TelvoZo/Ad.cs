using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace TelvoZo
{
    /// <summary>
    /// Ad placement settings. Unset ints stay 0, strings null and enable_cache false.
    /// </summary>
    public class Ad // начало класса "Ad"
    {
        public int id { // переменная с id рекламы
            get;
            set;
        }

        public string url { // переменная со ссылкой для рекламы
            get;
            set;
        } 
        
        /// <summary>
        /// is_onl and is_arh are ints, not bools, so values other than 0 and 1 can be stored.
        /// </summary>
        public int is_onl { // переменная со значением онлайна
            get;
            set;
        }

        public int is_arh { // переменная со значением архива
            get;
            set;
        }

        public string type_sdk { // переменная с типом сдк 
            get;
            set;
        }

        public string type_identity { // переменная с типом определения пользователя
            get;
            set;
        }

        public int type_block { // переменная с блоками 
            get;
            set;
        }

        public int type_device { // переменная с типом устройства
            get;
            set;
        }

        public int orientation { // переменная с типом оринтации 
            get;
            set;
        }

        public string code { // переменная с кодом 
            get;
            set;
        }

        public bool enable_cache { // переменная с включенный кэшем
            get;
            set;
        }

        public int window { // переменная с типом окна 
            get;
            set;
        }

        /// <summary>
        /// channels stays null until set, so code reading it must handle null as well as an empty
        /// list.
        /// </summary>
        public List<int> channels { // переменная где хранятся каналы 
            get;
            set;
        }

        public int sort { // переменная с типом сортировки 
            get;
            set;
        }
    }
}
