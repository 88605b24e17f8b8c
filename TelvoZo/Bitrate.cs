using System.Net.Http;
using System.Windows;
using System.Windows.Forms;
using Application = System.Windows.Application;

namespace TelvoZo
{
    /// <summary>
    /// One quality option; all three fields are strings that stay null until set, url included.
    /// </summary>
    public class Bitrate // начало класса "Bitrate"
    {
        public string fullname { // переменная с полным именем битрейта
            get;
            set;
        }

        public string name { // переменная с именем битрейта
            get;
            set;
        }

        public string url { // переменная с ссылкой на битрейт
            get;
            set;
        }
    }
}
