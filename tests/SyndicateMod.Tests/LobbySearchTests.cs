/*
 * Tests of host-name search over the lobby list. The filter shows or hides each game entry, stacks
 * the shown ones again and reports a match count. Screen lines read "game index shown|hidden y
 * name", and a "/" in the games command gives an entry a second name that the search also checks.
 * The tests cover a query set before the list arrives, the sanitizer, and typing into the search
 * window.
 */
using System.Linq;
using Xunit;

namespace SyndicateMod.Tests
{
    public class LobbySearchTests
    {
        [Fact]
        public void HandleListOnAShownScreenKeepsTheQueryFilter()
        {
            TestHost.Reset();
            // The query is set before the list is handled, so the filter must be applied as the
            // list arrives.
            LobbyHostSearchFeature.SearchQuery = "bo";
            // "Carl/Bobby" is displayed as Carl but matches "bo" through its second name. The
            // coloured Bob matches once its tags are ignored.
            string[] screen = TestHost.Run("games Alice <color=#FF0000>Bob</color> Carl/Bobby Dave", "screen").Split('\n');
            // Shown entries are stacked again from 2.00 in steps of 0.75, Bob then Carl. Hidden
            // ones keep their own slots: Alice at 2.00, Dave fourth at -0.25.
            Assert.Contains("game 0 hidden 2.00 Alice", screen);
            Assert.Contains("game 1 shown 2.00 <color=#FF0000>Bob</color>", screen);
            Assert.Contains("game 2 shown 1.25 Carl", screen);
            Assert.Contains("game 3 hidden -0.25 Dave", screen);
            Assert.Contains("found Found: 2", screen);
        }

        [Fact]
        public void SanitizeForSearchDropsTagsAndInvisibleCharacters()
        {
            // Rich-text tags, a zero-width space, a soft hyphen and a word joiner are all removed.
            Assert.Equal("Bob", LobbyHostSearchFeature.SanitizeForSearch("<color=#FF0000>B\u200Bo\u00ADb</color>\u2060"));
            // A no-break space becomes a normal space, and the leading space and trailing tab are
            // trimmed.
            Assert.Equal("A B", LobbyHostSearchFeature.SanitizeForSearch(" A\u00A0B\t"));
        }

        [Fact]
        public void WindowQueryMatchesEitherNameAndAnEmptyQueryRestoresTheLayout()
        {
            TestHost.Reset();
            TestHost.Run("games Alice B\u200Bob Zed/Bobcat Bobby/Carl");
            TestHost.Open("Lobby Host Search");
            // Clicking the placeholder text focuses the search field so that typing goes into it.
            TestHost.Click("<color=#555C6E>Search host nickname...</color>");
            string[] Games() => TestHost.Screen().Where(l => l.StartsWith("game ") || l.StartsWith("found ")).ToArray();

            TestHost.Run("type bob");
            // Bobby, the third shown match, stacks at 0.50, and the unmatched Alice keeps 2.00.
            Assert.Equal(new[] { "game 0 hidden 2.00 Alice", "game 1 shown 2.00 B\u200Bob", "game 2 shown 1.25 Zed", "game 3 shown 0.50 Bobby" }, Games().Take(4));
            Assert.Contains("found Found: 3", Games());

            // The query "bobc" now matches only Zed through Bobcat, which moves up to the top
            // slot.
            TestHost.Run("type c");
            Assert.Contains("game 2 shown 2.00 Zed", Games());
            Assert.Contains("found Found: 1", Games());

            // Backspace goes back to "bob", and the count returns to three.
            TestHost.Run("key Backspace");
            Assert.Contains("found Found: 3", Games());

            // Index 1 picks the second "✕" on screen, which clears the query.
            TestHost.Click("✕", 1);
            Assert.Equal("", LobbyHostSearchFeature.SearchQuery);
            // With an empty query every entry is shown in the original layout.
            Assert.Equal(new[] { "game 0 shown 2.00 Alice", "game 1 shown 1.25 B\u200Bob", "game 2 shown 0.50 Zed", "game 3 shown -0.25 Bobby" }, Games().Take(4));

            TestHost.Run("paste " + new string('x', 40));
            // A 40-character paste is cut to 32 characters.
            Assert.Equal(32, LobbyHostSearchFeature.SearchQuery.Length);
        }
    }
}
