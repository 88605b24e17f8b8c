/*
 * Loads a playlist from a saved JSON file or from a fresh request, and publishes it through App's
 * static fields and the static Playlist field. The constructor decides once whether the saved copy
 * is usable; SetPlaylist then reads that file or calls UpdatePlaylist, which downloads, records
 * the validity stamp and time zone in settings, and rewrites the file.
 */
using TelvoZo.V4;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace TelvoZo
{
    public class PlaylistCache : CacheBase
    {
        private bool IsPlaylistValid;
        public static Playlist Playlist;
        public PlaylistCache()
        {
            // Validity is decided only here, so a later change to settings is seen only by a new
            // instance.
            IsPlaylistValid = CheckValidPlaylist();
        }

        private bool CheckValidPlaylist()
        {
            if (!String.IsNullOrEmpty(Properties.Settings.Default.Playlist_JSONFilePath) && File.Exists(Properties.Settings.Default.Playlist_JSONFilePath) && new FileInfo(Properties.Settings.Default.Playlist_JSONFilePath).Length > 0)
            {
                // The saved copy counts only while the current zone equals the stored one and App
                // time is before the stored Unix stamp; a stamp one hour ahead gives true, one
                // already passed gives false.
                if (App.CurrentTimeZone == Properties.Settings.Default.Playlist_TimeZone && App.AppDateTime < Utils.UnixTimeStampToDateTime(Properties.Settings.Default.Playlist_ValidTimeStamp))
                {
                    return true;
                }
                return false;
            }
            return false;
        }
        public async Task SetPlaylist(bool useCache = true)
        {
            if (!useCache || !IsPlaylistValid) 
            { 
                await UpdatePlaylist();
            } else {
                try
                {
                    App.CachedPlayList = JsonConvert.DeserializeObject<Playlist>(File.ReadAllText(Properties.Settings.Default.Playlist_JSONFilePath));
                    App.PlaylistLoaded = true;
                    App.PlaylistError = false;
                }
                catch (JsonException)
                {
                    // A corrupt or cut saved copy is replaced by a fresh download.
                    await UpdatePlaylist();
                }
            }
            // Playlist is assigned even when null, so a failed download clears it too.
            Playlist = App.CachedPlayList;
            if (App.CachedPlayList == null)
            {
                return;
            }
            // The two lines leave two separate lists holding the same Channel objects, so adding
            // or removing in one list leaves the other unchanged.
            App.CachedPlayList.channelsAll = new List<Channel>(App.CachedPlayList.channels);
            App.CachedPlayList.channels = new List<Channel>(App.CachedPlayList.channelsAll);
        }

        public void WritePlaylistToJson(string jsonPlaylist)
        {
            string cacheDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TelvoZo.Cache");
            Directory.CreateDirectory(cacheDir);
            string result = Path.Combine(cacheDir, "Playlist.json");
            File.WriteAllText(result, jsonPlaylist);
            Properties.Settings.Default.Playlist_JSONFilePath = result;
        }

        public async Task UpdatePlaylist()
        {
            try
            {
                var playlistJson = await App.appRequest.requestPlaylist.PerformPlaylist();
                App.CachedPlayList = JsonConvert.DeserializeObject<Playlist>(playlistJson.ToString());
                Properties.Settings.Default.Playlist_ValidTimeStamp = App.CachedPlayList.valid;
                Properties.Settings.Default.Playlist_TimeZone = App.CachedPlayList.utimezone;
                WritePlaylistToJson(playlistJson.ToString());
                App.PlaylistError = false;
                App.PlaylistLoaded = true;
            }
            catch(Exception) 
            {
                // Any failure, including a failed file write, leaves no playlist and sets the
                // error flag.
                App.CachedPlayList = null;
                App.PlaylistError = true;
                App.PlaylistLoaded = false;
            }
        }
    }
}
