// Stand-in for the Yandex AppMetrica Windows SDK (namespace Yandex.Metrica). Nothing is sent
// anywhere: each reported event is appended to events.log in the folder set with
// YandexMetricaFolder.SetCurrent, so a user can see what would have been reported.
using System;
using System.IO;

namespace Yandex.Metrica
{
    public static class YandexMetricaFolder
    {
        internal static string Current;

        public static void SetCurrent(string path)
        {
            Current = path;
        }
    }

    public static class YandexMetrica
    {
        static readonly object sync = new object();
        static string apiKey;

        public static void Activate(string apiKey)
        {
            YandexMetrica.apiKey = apiKey;
        }

        /// <summary>Appends "time, name, json" to events.log; does nothing before Activate.</summary>
        public static void ReportEvent(string name, string json)
        {
            if (apiKey == null)
                return;
            var folder = YandexMetricaFolder.Current ?? AppContext.BaseDirectory;
            lock (sync)
            {
                File.AppendAllText(Path.Combine(folder, "events.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {name}{Environment.NewLine}{json}{Environment.NewLine}");
            }
        }
    }
}
