// Stand-in for the M3USharp library (NuGet M3USharp): reads the variant streams of an HLS master
// playlist, the only part TelvoZo uses (NavigationViewWindow.ParseAndPlayM3U8ToQualityList).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace M3USharp
{
    public class StreamInfo
    {
        /// <summary>The URI line that follows the #EXT-X-STREAM-INF tag.</summary>
        public string Path { get; set; }

        /// <summary>Height from RESOLUTION=WxH; 0 when the tag has no resolution.</summary>
        public int ResolutionHeight { get; set; }
    }

    public class M3UFile
    {
        public List<StreamInfo> Streams { get; } = new List<StreamInfo>();
    }

    public static class M3UReader
    {
        static readonly Regex Resolution = new Regex(@"(?:^|,)RESOLUTION=(\d+)x(\d+)", RegexOptions.IgnoreCase);

        /// <summary>One StreamInfo per #EXT-X-STREAM-INF entry, in playlist order.</summary>
        public static M3UFile Parse(string content)
        {
            var file = new M3UFile();
            StreamInfo pending = null;
            foreach (var raw in content.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0)
                    continue;
                if (line.StartsWith("#EXT-X-STREAM-INF:", StringComparison.OrdinalIgnoreCase))
                {
                    var m = Resolution.Match(line.Substring("#EXT-X-STREAM-INF:".Length));
                    pending = new StreamInfo { ResolutionHeight = m.Success ? int.Parse(m.Groups[2].Value) : 0 };
                }
                else if (pending != null && !line.StartsWith("#"))
                {
                    pending.Path = line;
                    file.Streams.Add(pending);
                    pending = null;
                }
            }
            return file;
        }
    }
}
