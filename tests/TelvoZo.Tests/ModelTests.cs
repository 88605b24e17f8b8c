/*
 * Checks how JSON and settings data map onto the update and favourites models: a release's Version
 * is the revision after the third dot, and FavoriteList turns the settings strings into channel
 * ids.
 */
using System.Collections.Specialized;
using Newtonsoft.Json;
using TelvoZo;
using TelvoZo.V4;
using Xunit;

namespace TelvoZo.Tests
{
    public class ModelTests
    {
        [Fact]
        public void UpdateCheck_ComparesTheRevisionOfEachRelease()
        {
            var update = JsonConvert.DeserializeObject<Update>(
                "{\"critical_release\":{\"version\":\"v1.4.2.57\"},\"stable_release\":{\"version\":\"v1.4.2\"}}");

            Assert.Equal(57, update.critical_release.Version);
            // Without a revision a release never counts as newer than the running build.
            Assert.Equal(-1, update.stable_release.Version);
        }

        [Fact]
        public void Favorites_FromTheSettingsCollection_AreChannelIds()
        {
            // Duplicates are kept in order, and a null collection gives an empty list.
            var favorites = new StringCollection { "15", "7", "15" };

            Assert.Equal(new[] { 15, 7, 15 }, new FavoriteList(favorites).data);
            Assert.Empty(new FavoriteList(null).data);
        }

        [Fact]
        public void FavoriteAnswer_DataIsTheListOfFavouriteIds()
        {
            // The same data field holds the ids when the list is read from a JSON answer.
            var answer = JsonConvert.DeserializeObject<FavoriteList>("{\"success\":true,\"message\":\"\",\"data\":[3,7]}");

            Assert.True(answer.success);
            Assert.Equal(new[] { 3, 7 }, answer.data);
        }
    }
}
