/*
 * Checks that the exception page's update command runs the page-wide action on every call but
 * reruns a keyed action only while it registers itself again.
 */
using System;
using TelvoZo.Components;
using Xunit;

namespace TelvoZo.Tests
{
    public class ExceptionPageTests
    {
        [Fact]
        public void Update_RepeatsOnlyTheRetriesThatFailedAgain()
        {
            var page = new ExceptionPageComponentViewModel(null);
            int pageRetries = 0, playlistRetries = 0, channelRetries = 0;
            // Declared as null first so the lambda can refer to itself when it adds its key again.
            Action playlist = null;
            // The playlist keeps failing, so it adds its key again; the channel succeeds.
            playlist = () => { playlistRetries++; page.AddActionToUpdate("PLAYLIST", playlist); };
            page.SetUpdateAction(() => pageRetries++);
            page.AddActionToUpdate("PLAYLIST", playlist);
            page.AddActionToUpdate("CHANNEL", () => channelRetries++);

            page.UpdateCommand.Execute(null);
            page.UpdateCommand.Execute(null);

            // Two runs: page twice, playlist twice, channel only once.
            Assert.Equal(2, pageRetries);
            Assert.Equal(2, playlistRetries);
            Assert.Equal(1, channelRetries);
        }
    }
}
