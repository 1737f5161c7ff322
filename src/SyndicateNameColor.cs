using System.Text.RegularExpressions;

namespace SyndicateMod
{
    /// <summary>Player names as the overlay shows them.</summary>
    public static class SyndicateNameColor
    {
        private static readonly Regex RichTagRegex = new Regex("<[^>]+>", RegexOptions.Compiled);

        /// <summary>The name with its rich-text tags removed.</summary>
        public static string Strip(string name)
        {
            return string.IsNullOrEmpty(name) ? "" : RichTagRegex.Replace(name, "");
        }

        /// <summary>The name without tags and invisible characters; "Player" when nothing is left.</summary>
        public static string SanitizePlayerName(string name)
        {
            string clean = LobbyHostSearchFeature.SanitizeForSearch(name);
            return clean.Length > 0 ? clean : "Player";
        }
    }
}
