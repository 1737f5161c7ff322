/*
 * Tests of BundleFailureInfo on the matchmaker manager. A status 526 with an HTML body becomes a
 * Custom disconnect with a readable message and no switch to offline. A 503 with a JSON reason and
 * message keeps both and does go offline.
 */
using Xunit;

namespace SyndicateMod.Tests
{
    public class MatchmakerTests
    {
        [Fact]
        public void AThrowOnABadResponseBecomesTheCustomFailure()
        {
            TestHost.Reset();
            var failure = HttpMatchmakerManager.Instance.BundleFailureInfo(526, "<html>bad gateway</html>");
            Assert.Equal(DisconnectReasons.Custom, failure.Reason);
            // The message names the status code, tags it as SSL and suggests switching region or
            // retrying.
            Assert.Equal("Matchmaker server error (526/SSL). Try switching region or retry.", failure.CustomDisconnect);
            Assert.False(failure.ShouldGoOffline);
        }

        [Fact]
        public void AWellFormedResponsePassesThroughUntouched()
        {
            TestHost.Reset();
            var failure = HttpMatchmakerManager.Instance.BundleFailureInfo(503, "{\"reason\":\"ServerFull\",\"message\":\"Servers are full\"}");
            Assert.Equal(DisconnectReasons.ServerFull, failure.Reason);
            Assert.Equal("Servers are full", failure.CustomDisconnect);
            Assert.True(failure.ShouldGoOffline);
        }
    }
}
