/*
 * Sets TELVOZO_API_URL and checks that the playlist and EPG addresses are built on it, while the
 * update and IPTV-info addresses keep their own host.
 */
using System;
using TelvoZo.Shared.Modules;
using Xunit;

namespace TelvoZo.Tests
{
    public class ApiUrlTests
    {
        [Fact]
        public void ServiceAddresses_FollowTheSetting_ExceptTheTwoOwnHosts()
        {
            // Read once, when API_URL is first used; no other test touches it.
            Environment.SetEnvironmentVariable("TELVOZO_API_URL", "http://127.0.0.1:5080");

            Assert.Equal("http://127.0.0.1:5080/api/v4/playlist", API_URL.PLAYLIST);
            Assert.Equal("http://127.0.0.1:5080/api/v4/epg", API_URL.EPG);
            // These two must not pick up the overridden host.
            Assert.DoesNotContain("127.0.0.1", API_URL.UPDATE);
            Assert.DoesNotContain("127.0.0.1", API_URL.INFO_IPTV);
        }
    }
}
