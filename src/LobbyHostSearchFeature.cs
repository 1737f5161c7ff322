/*
 * Filters the game-list screen's rows by host name and closes the gaps left by hidden rows.
 * ApplyHostFilter sanitizes the query and both host names, then shows matches at consecutive row
 * slots and hides the rest. The slot spacing is measured from the first two rows by DetectLayout.
 * Harmony postfixes reset that measurement when the list is started, shown or reset, remove any
 * child named SearchBoxObjectName, and reapply a nonempty SearchQuery after CoShow and HandleList.
 * A finalizer on BundleFailureInfo turns an exception there into a custom failure result.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;

using HarmonyLib;

using UnityEngine;

using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace SyndicateMod
{
    // ============================================================
    // LOBBY HOST SEARCH FUNCTIONALITY
    // ============================================================
    public static class LobbyHostSearchFeature
    {
        /// <summary>
        /// When false, ApplyHostFilter shows every row whatever SearchQuery holds.
        /// </summary>
        public static bool Enabled = true;
        public static string SearchQuery = "";

        public const string SearchBoxObjectName = "SyndicateHostSearchBox";

        /// <summary>
        /// Row pitch and first-row Y used to place rows; 0.75 stays when fewer than two rows are
        /// measured or the measured gap is 0.1 or less.
        /// </summary>
        private static float _detectedSpacing = 0.75f;
        private static float _baseY = 0f;
        private static bool _baseYDetected = false;

        private static readonly Regex RichTextRegex = new Regex(@"<.*?>", RegexOptions.Compiled);
        public static string SanitizeForSearch(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            // The lazy match removes each tag separately, so "<b>a</b>" leaves "a"; a lone "<"
            // with no closing ">" stays.
            value = RichTextRegex.Replace(value, string.Empty);
            StringBuilder sb = new StringBuilder(value.Length);
            for(int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                if (char.IsControl(ch))
                {
                    continue;
                }

                UnicodeCategory category = char.GetUnicodeCategory(ch);
                if (category == UnicodeCategory.Format)
                {
                    continue;
                }

                if (ch == '\u200B' || ch == '\u200C' || ch == '\u200D' || ch == '\u200E' || ch == '\u200F' ||
                    ch == '\u00AD' || ch == '\uFEFF' || ch == '\u2060' || ch == '\u2061' || ch == '\u2062' || ch == '\u2063' || ch == '\u2064')
                {
                    continue;
                }

                if (ch == '\u00A0')
                {
                    sb.Append(' ');
                    continue;
                }

                sb.Append(ch);
            }

            return sb.ToString().Trim();
        }

        public static void ResetLayoutDetection()
        {
            _baseYDetected = false;
        }

        /// <summary>
        /// Null becomes "". If a game-list screen is active, the filter applies at once; otherwise
        /// the CoShow and HandleList postfixes apply the stored query later.
        /// </summary>
        public static void SetSearchQuery(string query)
        {
            SearchQuery = query ?? "";

            FindAGameManager findGame = UnityEngine.Object.FindObjectOfType<FindAGameManager>();
            if (findGame != null && findGame.isActiveAndEnabled)
            {
                ApplyHostFilter(findGame, SearchQuery);
            }
        }

        /// <summary>
        /// The query is sanitized the same way as the names, so tags or invisible characters in it
        /// do not block a match. Containers without a listing are always hidden.
        /// </summary>
        public static void ApplyHostFilter(FindAGameManager screen, string query)
        {
            if (screen == null || screen.gameContainers == null) return;

            try
            {
                Il2CppReferenceArray<GameContainer> containers = screen.gameContainers;
                if (containers.Length == 0) return;

                DetectLayout(containers);

                string q = SanitizeForSearch(query ?? "");
                bool doSearch = Enabled && q.Length > 0;

                int visibleIndex = 0;
                for (int i = 0; i < containers.Length; i++)
                {
                    GameContainer cont = containers[i];
                    if (cont == null) continue;

                    GameListing listing = cont.gameListing;
                    if (listing == null)
                    {
                        cont.gameObject.SetActive(false);
                        continue;
                    }

                    // With search off or an empty query, each container with a listing is shown at
                    // the slot of its own index, undoing earlier packing.
                    if (!doSearch)
                    {
                        cont.gameObject.SetActive(true);
                        Transform t = cont.transform;
                        Vector3 p = t.localPosition;
                        t.localPosition = new Vector3(p.x, _baseY - (i * _detectedSpacing), p.z);
                        visibleIndex++;
                        continue;
                    }

                    string trueName  = SanitizeForSearch(listing.TrueHostName ?? "");
                    string hostName  = SanitizeForSearch(listing.HostName ?? "");

                    // Case-insensitive substring match against either name: the query "bo" matches
                    // the host "Bob".
                    bool match = trueName.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                 hostName.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0;

                    if (!match)
                    {
                        cont.gameObject.SetActive(false);
                        continue;
                    }

                    cont.gameObject.SetActive(true);
                    Transform ct = cont.transform;
                    Vector3 cp = ct.localPosition;
                    // Matches are packed upward: with base Y 2.0 and spacing 0.75, matches at
                    // indexes 1 and 4 land at 2.0 and 1.25.
                    ct.localPosition = new Vector3(cp.x, _baseY - (visibleIndex * _detectedSpacing), cp.z);
                    visibleIndex++;
                }

                // The count appears only while searching and equals the number of matching rows.
                if (doSearch && screen.matchesFoundText != null)
                {
                    screen.matchesFoundText.text = $"Found: {visibleIndex}";
                }
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Syndicate] ApplyHostFilter error: " + ex.Message);
            }
        }

        /// <summary>
        /// Measures only once until ResetLayoutDetection: the base Y from the first container and
        /// the spacing from its gap to the second. Measuring after ApplyHostFilter had moved rows
        /// would read shifted positions, which is why the one-time flag exists.
        /// </summary>
        private static void DetectLayout(Il2CppReferenceArray<GameContainer> containers)
        {
            try
            {
                if (!_baseYDetected && containers != null && containers.Length > 0 && containers[0] != null)
                {
                    _baseY = containers[0].transform.localPosition.y;
                    if (containers.Length > 1 && containers[1] != null)
                    {
                        float y0 = containers[0].transform.localPosition.y;
                        float y1 = containers[1].transform.localPosition.y;
                        float diff = Mathf.Abs(y0 - y1);
                        if (diff > 0.1f) _detectedSpacing = diff;
                    }
                    _baseYDetected = true;
                }
            }
            catch { }
        }
    }

    // ============================================================
    // FIND A GAME PATCHES & HOOKS
    // ============================================================
    [HarmonyPatch(typeof(FindAGameManager), nameof(FindAGameManager.Start))]
    internal static class FindAGameManagerStartPatch
    {
        /// <summary>
        /// Clears the layout measurement for the newly started screen and destroys any leftover
        /// child named SearchBoxObjectName.
        /// </summary>
        public static void Postfix(FindAGameManager __instance)
        {
            LobbyHostSearchFeature.ResetLayoutDetection();
            if (__instance != null)
            {
                Transform t = __instance.transform.Find(LobbyHostSearchFeature.SearchBoxObjectName);
                if (t != null) UnityEngine.Object.Destroy(t.gameObject);
            }
        }
    }

    [HarmonyPatch(typeof(FindAGameManager), nameof(FindAGameManager.CoShow))]
    internal static class FindAGameManagerCoShowPatch
    {
        public static void Postfix(FindAGameManager __instance)
        {
            // Same reset and cleanup when the screen is shown, then reapplies a stored query to
            // the rows already present.
            LobbyHostSearchFeature.ResetLayoutDetection();
            if (__instance != null)
            {
                Transform t = __instance.transform.Find(LobbyHostSearchFeature.SearchBoxObjectName);
                if (t != null) UnityEngine.Object.Destroy(t.gameObject);

                if (!string.IsNullOrEmpty(LobbyHostSearchFeature.SearchQuery))
                {
                    LobbyHostSearchFeature.ApplyHostFilter(__instance, LobbyHostSearchFeature.SearchQuery);
                }
            }
        }
    }

    [HarmonyPatch(typeof(FindAGameManager), nameof(FindAGameManager.HandleList))]
    internal static class FindAGameManagerHandleListPatch
    {
        /// <summary>
        /// Runs after a new list has been handled, so the newly filled rows are filtered too.
        /// </summary>
        public static void Postfix(FindAGameManager __instance)
        {
            if (__instance != null && !string.IsNullOrEmpty(LobbyHostSearchFeature.SearchQuery))
            {
                LobbyHostSearchFeature.ApplyHostFilter(__instance, LobbyHostSearchFeature.SearchQuery);
            }
        }
    }

    [HarmonyPatch(typeof(FindAGameManager), nameof(FindAGameManager.ResetContainers))]
    internal static class FindAGameManagerResetContainersPatch
    {
        public static void Postfix()
        {
            // The containers were rebuilt, so the next filter must measure the layout again.
            LobbyHostSearchFeature.ResetLayoutDetection();
        }
    }

    [HarmonyPatch(typeof(HttpMatchmakerManager), nameof(HttpMatchmakerManager.BundleFailureInfo))]
    internal static class BundleFailureInfoSafetyPatch
    {
        /// <summary>
        /// Harmony passes in any exception thrown by BundleFailureInfo. Replacing __result with a
        /// custom failure that does not go offline, then returning null, keeps the exception from
        /// the caller. With no exception, returning null leaves the original result in place.
        /// </summary>
        public static Exception Finalizer(Exception __exception, ref HttpMatchmakerManager.MatchmakerFailure __result)
        {
            if (__exception != null)
            {
                try
                {
                    UnityEngine.Debug.LogWarning("[Syndicate] Prevented HttpMatchmakerManager.BundleFailureInfo crash: " + __exception.Message);
                    __result = new HttpMatchmakerManager.MatchmakerFailure
                    {
                        Reason = DisconnectReasons.Custom,
                        CustomDisconnect = "Matchmaker server error (526/SSL). Try switching region or retry.",
                        ShouldGoOffline = false
                    };
                }
                catch { }
                
                return null; // Suppress the exception
            }
            return null;
        }
    }
}
