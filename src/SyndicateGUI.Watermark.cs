/*
 * Draws a draggable on-screen watermark and, beneath or above it, a stack of fading toast
 * notifications, and provides helpers for building notification text and colored player names.
 * Notifications are queued into the shared `_activeNotifications` list by the static Trigger
 * methods, which may run on any thread and therefore lock that list. `DrawWatermarkHUD`, called
 * during IMGUI, draws the watermark and then calls `DrawWatermarkNotifications`, which prunes
 * expired items and animates the rest. Each accepted notification also queues a sound on the
 * thread pool. The sound comes from embedded or on-disk WAV bytes, or else from an MP3 located
 * once and played by alias.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BepInEx;
using UnityEngine;
using System.Collections.Generic;
using InnerNet;

namespace SyndicateMod
{
    public partial class SyndicateGUI : MonoBehaviour
    {
        /// <summary>
        /// Called once per IMGUI event, so it runs for input events as well as repaints; the drag
        /// logic and the drawing both depend on that.
        /// </summary>
        private void DrawWatermarkHUD()
        {
            // Both styles are needed for measuring and drawing; without them neither the watermark
            // nor the notifications are drawn.
            if (_watermarkBgStyle == null || _watermarkTextStyle == null) return;

            // Keeps the single-line watermark from wrapping or being cut off when the measured
            // width is tight.
            _watermarkTextStyle.wordWrap = false;
            _watermarkTextStyle.clipping = TextClipping.Overflow;

            Event evt = Event.current;
            if (evt != null)
            {
                // The drag starts only on a left click inside the current rectangle. The offset is
                // stored so the box keeps its grab point: a click at (50,20) on a box at (40,10)
                // gives offset (10,10), and moving the mouse to (300,200) then places the box at
                // (290,190).
                if (evt.type == EventType.MouseDown && evt.button == 0)
                {
                    if (_watermarkRect.Contains(evt.mousePosition))
                    {
                        _isDraggingWatermark = true;
                        _watermarkDragOffset = evt.mousePosition - new Vector2(_watermarkRect.x, _watermarkRect.y);
                        // Consuming the event stops other IMGUI controls from also reacting to the
                        // click that started the drag.
                        evt.Use();
                    }
                }
                else if (evt.type == EventType.MouseUp && evt.button == 0)
                {
                    if (_isDraggingWatermark)
                    {
                        _isDraggingWatermark = false;
                        evt.Use();
                    }
                }
                else if (_isDraggingWatermark)
                {
                    // Repaint is handled as well as MouseDrag so the position keeps tracking the
                    // cursor on frames where no drag event arrives. The live button state ends the
                    // drag if the release happened outside the IMGUI event stream.
                    if (evt.type == EventType.MouseDrag || evt.type == EventType.Repaint)
                    {
                        if (Input.GetMouseButton(0))
                        {
                            Vector2 mousePos = evt.mousePosition;
                            // The clamp keeps the whole box on screen using the width measured on
                            // the previous call.
                            _watermarkRect.x = Mathf.Clamp(mousePos.x - _watermarkDragOffset.x, 0f, Screen.width - _watermarkRect.width);
                            _watermarkRect.y = Mathf.Clamp(mousePos.y - _watermarkDragOffset.y, 0f, Screen.height - _watermarkRect.height);
                        }
                        else
                        {
                            _isDraggingWatermark = false;
                        }
                    }
                }
            }

            // These checks reset an off-screen position to the top-left margin instead of clamping
            // it. For example, a box left at x = 1900 after the screen shrinks to 1280 wide jumps
            // back to x = 12.
            if (_watermarkRect.x < 0f) _watermarkRect.x = 12f;
            if (_watermarkRect.y < 0f) _watermarkRect.y = 12f;
            if (_watermarkRect.x > Screen.width - 40) _watermarkRect.x = 12f;
            if (_watermarkRect.y > Screen.height - 30) _watermarkRect.y = 12f;

            string playerName = GetLocalPlayerName();
            int ping = GetCurrentPing();
            string fpsStr = $"{_fpsDisplay} FPS";
            string pingStr = ping > 0 ? $"{ping} ms" : "0 ms";

            // A ping of zero or less gets a neutral theme color. Otherwise there are three bands:
            // below 80, 80 to 149, and 150 or more, so 79 and 80 fall in different bands.
            string pingColor = ping <= 0 ? (_isDarkTheme ? "#8E929E" : "#71747E") : (ping < 80 ? "#34D399" : (ping < 150 ? "#FBBF24" : "#F87171"));
            string separatorHex = _isGlassTheme
                ? (_isDarkTheme ? "#6C7284" : "#9498A6")
                : (_isDarkTheme ? "#525664" : "#A6A9B4");
            string modNameHex = _isDarkTheme ? "#FFFFFF" : "#111113";
            string playerNameHex = _isGlassTheme
                ? (_isDarkTheme ? "#C2C6D8" : "#555866")
                : (_isDarkTheme ? "#A4A8B6" : "#626570");
            string statHex = _isGlassTheme
                ? (_isDarkTheme ? "#E8ECF8" : "#24262C")
                : (_isDarkTheme ? "#D6D9E3" : "#2E3036");

            string modName = "Syndicate v1.5.0";
            // The rich string carries the per-segment colors for display, while `calcText` holds
            // the same words without tags for measuring.
            string watermarkText = $"<b><color={modNameHex}>{modName}</color></b> <color={separatorHex}>|</color> <color={playerNameHex}>{playerName}</color> <color={separatorHex}>|</color> <color={statHex}>{fpsStr}</color> <color={separatorHex}>|</color> <color={pingColor}>{pingStr}</color>";
            string calcText = $"{modName} | {playerName} | {fpsStr} | {pingStr}";

            // Width is the measured untagged text, rounded up, plus 24 px of padding. Height is
            // fixed at 28, so the box resizes each call as the name, frame rate or ping change
            // length.
            float textWidth = Mathf.Ceil(_watermarkTextStyle.CalcSize(new GUIContent(calcText)).x) + 24f;
            float textHeight = 28f;

            _watermarkRect.width = textWidth;
            _watermarkRect.height = textHeight;

            // The box is drawn before the label so the text sits on top of the background.
            GUI.Box(_watermarkRect, "", _watermarkBgStyle);

            GUI.Label(_watermarkRect, watermarkText, _watermarkTextStyle);

            // Notifications are drawn after the watermark because their position depends on the
            // rectangle just sized and moved above.
            DrawWatermarkNotifications();
        }

        /// <summary>
        /// Returns a `#RRGGBB` string for the player's color id. On a null player, an id outside
        /// the palette or any exception, it falls back to white.
        /// </summary>
        public static string GetPlayerColorHex(PlayerControl player)
        {
            try
            {
                if (player != null)
                {
                    int colorId = -1;

                    // The id is looked up in three places: the current outfit first, then the
                    // default outfit, then cosmetics. A later source is consulted only while the
                    // id is still negative, so an id of 0 from the current outfit is kept.
                    if (player.CurrentOutfit != null)
                    {
                        colorId = player.CurrentOutfit.ColorId;
                    }

                    if (colorId < 0 && player.Data != null && player.Data.DefaultOutfit != null)
                    {
                        colorId = player.Data.DefaultOutfit.ColorId;
                    }

                    if (colorId < 0 && player.cosmetics != null)
                    {
                        colorId = player.cosmetics.ColorId;
                    }

                    if (Palette.PlayerColors != null && colorId >= 0 && colorId < Palette.PlayerColors.Length)
                    {
                        Color c = Palette.PlayerColors[colorId];
                        // Dark colors are lightened so names stay readable on the overlay. The
                        // luminance uses weights 0.299, 0.587 and 0.114; for example, gray 0.2 on
                        // all channels gives 0.2, which is below 0.35, so it is blended 40% toward
                        // white to 0.52, about 133 (0x85) per channel.
                        float luminance = 0.299f * c.r + 0.587f * c.g + 0.114f * c.b;
                        if (luminance < 0.35f)
                        {
                            c = Color.Lerp(c, Color.white, 0.4f);
                        }
                        Color32 c32 = c;
                        return $"#{c32.r:X2}{c32.g:X2}{c32.b:X2}";
                    }
                }
            }
            catch { }
            return "#FFFFFF";
        }

        /// <summary>
        /// Accepts already-formatted rich text and derives the plain text itself. The plain text is
        /// used to detect duplicates and to measure the width.
        /// </summary>
        public static void TriggerRichNotification(string richMessage, NotificationType type = NotificationType.Info, float duration = 4f)
        {
            try
            {
                // Removes anything between angle brackets, then drops the bracket markers and
                // pipes. A null message is treated as empty.
                string plainText = Regex.Replace(richMessage ?? "", "<[^>]+>", "");
                plainText = plainText.Replace("[!]", "").Replace("[+]", "").Replace("[*]", "").Replace("|", "").Trim();
                TriggerRawNotification(richMessage ?? "", plainText, type, duration);
            }
            catch { }
        }

        /// <summary>
        /// Finds an MP3 file to play and caches the first hit in `_extractedSoundPath`. A cached
        /// path is reused only while the file still exists, otherwise the search runs again. The
        /// search order is the plugin folder, then the `mod/obj` and `obj` folders under the app
        /// base directory, then an embedded resource, and finally the working directory. If none is
        /// found it returns null.
        /// </summary>
        public static string GetNotificationSoundPath()
        {
            if (_extractedSoundPath != null && File.Exists(_extractedSoundPath))
            {
                return _extractedSoundPath;
            }

            try
            {
                string bepinexPath = Path.Combine(Paths.PluginPath, "Notification.mp3");
                if (File.Exists(bepinexPath))
                {
                    return _extractedSoundPath = bepinexPath;
                }
            }
            catch { }

            try
            {
                string baseDir = AppDomain.CurrentDomain.BaseDirectory;
                string modObj = Path.Combine(baseDir, "mod", "obj", "Notification.mp3");
                if (File.Exists(modObj)) return _extractedSoundPath = modObj;
                string directObj = Path.Combine(baseDir, "obj", "Notification.mp3");
                if (File.Exists(directObj)) return _extractedSoundPath = directObj;
            }
            catch { }

            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                string[] resourceNames = asm.GetManifestResourceNames();
                string foundResource = null;
                for (int i = 0; i < resourceNames.Length; i++)
                {
                    // The resource is matched by suffix, ignoring case, because manifest resource
                    // names carry a namespace prefix. The first match wins.
                    if (resourceNames[i].EndsWith("Notification.mp3", StringComparison.OrdinalIgnoreCase))
                    {
                        foundResource = resourceNames[i];
                        break;
                    }
                }

                if (foundResource != null)
                {
                    using (Stream stream = asm.GetManifestResourceStream(foundResource))
                    {
                        if (stream != null)
                        {
                            // The resource is written to a fixed temp file name, and that file is
                            // overwritten every time this step is reached.
                            string tempFile = Path.Combine(Path.GetTempPath(), "Syndicate_Notification_Sound_v3.mp3");
                            using (FileStream fs = new FileStream(tempFile, FileMode.Create, FileAccess.Write))
                            {
                                stream.CopyTo(fs);
                            }
                            if (File.Exists(tempFile))
                            {
                                return _extractedSoundPath = tempFile;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("[Syndicate] Failed to extract sound resource: " + e.Message);
            }

            // This last check resolves against the process working directory, and the full path is
            // stored so later lookups do not depend on it.
            if (File.Exists("Notification.mp3")) return _extractedSoundPath = Path.GetFullPath("Notification.mp3");
            return null;
        }

        /// <summary>
        /// Loads WAV bytes from an embedded resource first, then from the plugin folder, the app
        /// base directory and the working directory. Only a successful load is cached; a null
        /// result causes the full search again on the next call.
        /// </summary>
        private static byte[] GetOriginalNotificationWavBytes()
        {
            if (_originalNotificationWavBytes != null) return _originalNotificationWavBytes;
            try
            {
                Assembly asm = Assembly.GetExecutingAssembly();
                string[] resourceNames = asm.GetManifestResourceNames();
                for (int i = 0; i < resourceNames.Length; i++)
                {
                    if (resourceNames[i].EndsWith("Notification.wav", StringComparison.OrdinalIgnoreCase))
                    {
                        using (Stream stream = asm.GetManifestResourceStream(resourceNames[i]))
                        {
                            if (stream != null)
                            {
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    stream.CopyTo(ms);
                                    return _originalNotificationWavBytes = ms.ToArray();
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            try
            {
                string bepinexWav = Path.Combine(Paths.PluginPath, "Notification.wav");
                if (File.Exists(bepinexWav)) return _originalNotificationWavBytes = File.ReadAllBytes(bepinexWav);

                string exeDirWav = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Notification.wav");
                if (File.Exists(exeDirWav)) return _originalNotificationWavBytes = File.ReadAllBytes(exeDirWav);

                if (File.Exists("Notification.wav")) return _originalNotificationWavBytes = File.ReadAllBytes("Notification.wav");
            }
            catch { }
            return null;
        }

        /// <summary>
        /// Used for duplicate detection and width measurement. It returns an empty string for null
        /// or empty input, so callers never get null.
        /// </summary>
        public static string StripRichTags(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            string cleaned = _richTagRegex.Replace(text, "");
            return cleaned.Replace("[!]", "").Replace("[+]", "").Replace("[*]", "").Replace("|", "").Trim();
        }

        /// <summary>
        /// Returns the given player unchanged if not null. Otherwise it looks up the client
        /// numbered `InnerNetClient.CurrentClient`, using its character, or else the player whose
        /// `OwnerId` matches. It returns null when the id is 0 or less, when nothing matches, or on
        /// any exception.
        /// </summary>
        public static PlayerControl ResolveCurrentSender(PlayerControl player = null)
        {
            if (player != null) return player;
            try
            {
                if (AmongUsClient.Instance != null && InnerNetClient.CurrentClient > 0)
                {
                    ClientData c = AmongUsClient.Instance.GetClient(InnerNetClient.CurrentClient);
                    if (c != null && c.Character != null) return c.Character;
                    if (PlayerControl.AllPlayerControls != null)
                    {
                        for (int i = 0; i < PlayerControl.AllPlayerControls.Count; i++)
                        {
                            PlayerControl pc = PlayerControl.AllPlayerControls[i];
                            if (pc != null && pc.OwnerId == InnerNetClient.CurrentClient) return pc;
                        }
                    }
                }
            }
            catch { }
            return null;
        }

        /// <summary>
        /// A null player is resolved through `ResolveCurrentSender`. If that also fails, the method
        /// returns a fixed `Unknown` tag.
        /// </summary>
        public static string FormatPlayerColoredName(PlayerControl player)
        {
            if (player == null)
                player = ResolveCurrentSender();
            if (player == null) return "<color=#FF5555>Unknown</color>";

            // The data name is preferred, falling back to the object name and then to `Player`
            // when the object name is null.
            string playerName = (player.Data != null && !string.IsNullOrEmpty(player.Data.PlayerName))
                ? player.Data.PlayerName
                : (player.name ?? "Player");

            string colorHex = GetPlayerColorHex(player);
            return $"<color={colorHex}>{playerName}</color>";
        }

        /// <summary>
        /// Returns another player linked to a vent, or null. A negative `ventId` matches any vent
        /// in the first step and skips the second step.
        /// </summary>
        public static PlayerControl FindVentTrollPlayer(int ventId)
        {
            try
            {
                PlayerControl local = PlayerControl.LocalPlayer;
                if (local == null) return null;

                if (ShipStatus.Instance != null && ShipStatus.Instance.Systems != null &&
                    ShipStatus.Instance.Systems.TryGetValue(SystemTypes.Ventilation, out var vSys) && vSys != null)
                {
                    VentilationSystem ventilationSystem = vSys.TryCast<VentilationSystem>();
                    if (ventilationSystem != null && ventilationSystem.PlayersCleaningVents != null)
                    {
                        // `PlayersCleaningVents` is read as player id to vent id. The first
                        // non-local player cleaning the matching vent is returned; the local
                        // player is always skipped.
                        foreach (var kvp in ventilationSystem.PlayersCleaningVents)
                        {
                            if (ventId >= 0 && kvp.Value != (byte)ventId) continue;

                            byte playerId = kvp.Key;
                            var playerList = PlayerControl.AllPlayerControls;
                            if (playerList != null)
                            {
                                for (int i = 0; i < playerList.Count; i++)
                                {
                                    PlayerControl p = playerList[i];
                                    if (p != null && p.PlayerId == playerId && p != local) return p;
                                }
                            }
                        }
                    }
                }

                // When nobody is cleaning the vent, this falls back to proximity: the nearest
                // living, non-local player less than 4 units from that vent's position.
                if (ventId >= 0 && ShipStatus.Instance != null && ShipStatus.Instance.AllVents != null)
                {
                    Vent targetVent = null;
                    var allVents = ShipStatus.Instance.AllVents;
                    foreach (Vent v in allVents)
                    {
                        if (v != null && v.Id == ventId)
                        {
                            targetVent = v;
                            break;
                        }
                    }

                    if (targetVent != null)
                    {
                        Vector2 ventPos = targetVent.transform.position;
                        PlayerControl closestPlayer = null;
                        // The 4.0 start value is the search radius; a player exactly 4 units away
                        // does not count.
                        float minDist = 4.0f;

                        var playerList = PlayerControl.AllPlayerControls;
                        if (playerList != null)
                        {
                            for (int i = 0; i < playerList.Count; i++)
                            {
                                PlayerControl p = playerList[i];
                                if (p != null && p != local && p.Data != null && !p.Data.IsDead)
                                {
                                    float dist = Vector2.Distance(p.transform.position, ventPos);
                                    if (dist < minDist)
                                    {
                                        minDist = dist;
                                        closestPlayer = p;
                                    }
                                }
                            }
                        }

                        if (closestPlayer != null) return closestPlayer;
                    }
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Calls within 0.25 s of the last accepted one are dropped. For example, calls at 1.00 s
        /// and 1.10 s play once, and a call at 1.30 s plays again.
        /// </summary>
        public static void PlayNotificationSound()
        {
            float currentTime = Time.unscaledTime;
            if (currentTime - _lastSoundPlayTime < 0.25f) return;
            _lastSoundPlayTime = currentTime;

            // Loading and playback run on a thread-pool thread, so file access and extraction
            // never block the frame that raised the notification.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try { PlayNotificationSoundInternal(); } catch { }
            });
        }

        private static void PlayNotificationSoundInternal()
        {
            try
            {
                // Embedded or on-disk WAV bytes take priority, and the MP3 route is used only when
                // none are found.
                byte[] wavBytes = GetOriginalNotificationWavBytes();
                if (wavBytes != null && wavBytes.Length > 0)
                {
                    PlaySound(wavBytes, IntPtr.Zero, 5u);
                    return;
                }
            }
            catch { }

            try
            {
                // The MP3 path search runs only once per session, even when it finds nothing, so a
                // missing file does not trigger repeated disk scans.
                if (!_soundPathSearched)
                {
                    _cachedSoundPath = GetNotificationSoundPath();
                    _soundPathSearched = true;
                }

                if (!string.IsNullOrEmpty(_cachedSoundPath) && File.Exists(_cachedSoundPath))
                {
                    // The alias is closed before reopening so the next open can reuse the same
                    // alias name. The open result must be 0 before `play` is sent.
                    mciSendString("close notif_sound", null, 0, IntPtr.Zero);
                    if (mciSendString("open \"" + _cachedSoundPath + "\" type mpegvideo alias notif_sound", null, 0, IntPtr.Zero) == 0)
                    {
                        mciSendString("play notif_sound from 0", null, 0, IntPtr.Zero);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Adds a notification to the shared list and plays the sound. Both the duplicate check and
        /// the trimming happen under the list lock, so they are consistent with concurrent callers
        /// and with drawing.
        /// </summary>
        public static void TriggerRawNotification(string richMessage, string plainText, NotificationType type = NotificationType.Info, float duration = 4f)
        {
            try
            {
                float now = Time.unscaledTime;
                lock (_activeNotifications)
                {
                    for (int i = 0; i < _activeNotifications.Count; i++)
                    {
                        WatermarkNotificationItem existing = _activeNotifications[i];
                        // A notification whose plain text matches one shown less than 2 s ago is
                        // dropped, and no sound plays for it.
                        if (existing.PlainText == plainText && (now - existing.StartTime) < 2.0f)
                        {
                            return;
                        }
                    }

                    WatermarkNotificationItem newNotif = new WatermarkNotificationItem
                    {
                        PlainText = plainText,
                        RichMessage = richMessage,
                        Type = type,
                        StartTime = now,
                        Duration = duration
                    };

                    // The list holds at most four items; the oldest is evicted first, so a fifth
                    // notification replaces the one added earliest.
                    if (_activeNotifications.Count >= 4)
                    {
                        _activeNotifications.RemoveAt(0);
                    }
                    _activeNotifications.Add(newNotif);
                }

                PlayNotificationSound();
            }
            catch { }
        }

        /// <summary>
        /// Builds the rich message from a title and details, then hands it to
        /// `TriggerRawNotification`. Errors are logged as warnings rather than thrown.
        /// </summary>
        public static void TriggerNotification(string title, string details, NotificationType type = NotificationType.Info, float duration = 4f)
        {
            try
            {
                string cleanDetails = details?.Trim() ?? "";

                // Any casing of `Enabled`, `Enable`, `Disabled` or `Disable` is normalized to
                // `Enable` or `Disable`, which selects the toggle layout below.
                if (string.Equals(cleanDetails, "Enabled", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(cleanDetails, "Enable", StringComparison.OrdinalIgnoreCase))
                {
                    cleanDetails = "Enable";
                }
                else if (string.Equals(cleanDetails, "Disabled", StringComparison.OrdinalIgnoreCase) ||
                         string.Equals(cleanDetails, "Disable", StringComparison.OrdinalIgnoreCase))
                {
                    cleanDetails = "Disable";
                }

                string defaultHex = type == NotificationType.Danger ? "#ffffffff" :
                                    type == NotificationType.Warning ? "#f5f3f1ff" :
                                    type == NotificationType.Success ? "#fafafaff" : "#3B82F6";

                // There are four layouts. Title only gives the colored title; details only gives
                // the details. A toggle gives the title followed by a colored `Enable` or
                // `Disable`. Otherwise it is `title: details`, for example `Speed: 2x`. A title
                // that already contains a color tag is kept as is. A null title with empty details
                // throws and is only logged.
                string fullRich;
                if (string.IsNullOrEmpty(cleanDetails))
                {
                    fullRich = title.Contains("<color=") ? title : $"<color={defaultHex}>{title}</color>";
                }
                else if (string.IsNullOrEmpty(title))
                {
                    fullRich = cleanDetails;
                }
                else if (cleanDetails == "Enable" || cleanDetails == "Disable")
                {
                    string toggleHex = (cleanDetails == "Enable") ? "#feffffff" : "#fcf9f9ff";
                    string coloredTitle = title.Contains("<color=") ? title : $"<color={defaultHex}>{title}</color>";
                    fullRich = $"{coloredTitle} <color={toggleHex}>{cleanDetails}</color>";
                }
                else
                {
                    string coloredTitle = title.Contains("<color=") ? title : $"<color={defaultHex}>{title}</color>";
                    fullRich = coloredTitle + ": " + cleanDetails;
                }

                string plainText = StripRichTags(fullRich);
                TriggerRawNotification(fullRich, plainText, type, duration);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Syndicate] Notification error: " + ex.Message);
            }
        }

        /// <summary>
        /// Takes a finished message. If it has no color tag, the stripped text is wrapped in a
        /// white color tag so the alpha fading still finds a color to rewrite.
        /// </summary>
        public static void TriggerNotification(string fullRichMessage, NotificationType type = NotificationType.Info, float duration = 4f)
        {
            try
            {
                string plainText = StripRichTags(fullRichMessage ?? "");
                TriggerRawNotification((fullRichMessage ?? "").Contains("<color=") ? fullRichMessage : "<color=#FFFFFF>" + plainText + "</color>", plainText, type, duration);
            }
            catch { }
        }

        /// <summary>
        /// Removes expired items, then draws each remaining one at the watermark's x. The stack
        /// grows downward or upward from the watermark, with each item animated by its own age.
        /// </summary>
        private void DrawWatermarkNotifications()
        {
            if (_watermarkBgStyle == null || _watermarkTextStyle == null) return;

            float now = Time.unscaledTime;

            lock (_activeNotifications)
            {
                // Iterating backward keeps indices valid while items are removed in place. An item
                // with age equal to or greater than its duration is removed.
                for (int i = _activeNotifications.Count - 1; i >= 0; i--)
                {
                    WatermarkNotificationItem n = _activeNotifications[i];
                    if ((now - n.StartTime) >= n.Duration)
                    {
                        _activeNotifications.RemoveAt(i);
                    }
                }
            }

            if (_activeNotifications.Count == 0) return;

            // The stack grows upward when the watermark is within 140 px of the bottom edge, for
            // example at y above 940 on a 1080-high screen. The first item then sits 32 px above
            // the watermark.
            bool stackUpwards = _watermarkRect.y > Screen.height - 140f;
            float stackStartY = stackUpwards ? (_watermarkRect.y - 32f) : (_watermarkRect.y + _watermarkRect.height + 6f);

            Color oldColor = GUI.color;

            lock (_activeNotifications)
            {
                for (int i = 0; i < _activeNotifications.Count; i++)
                {
                    WatermarkNotificationItem notif = _activeNotifications[i];
                    float age = now - notif.StartTime;
                    float remaining = notif.Duration - age;
                    string plainText = notif.PlainText;

                    // The width is measured only when `CachedWidth` is zero or less. It is the
                    // plain text size plus 24 px, clamped between 80 px and the screen width minus
                    // 24, and empty text is measured as `Notification`.
                    if (notif.CachedWidth <= 0f)
                    {
                        Vector2 textSize = _watermarkTextStyle.CalcSize(new GUIContent(plainText.Length > 0 ? plainText : "Notification"));
                        notif.CachedWidth = Mathf.Clamp(textSize.x + 24f, 80f, Screen.width - 24f);
                    }

                    float notifWidth = notif.CachedWidth;
                    float notifHeight = 26f;

                    float targetX = _watermarkRect.x;
                    // Items are aligned to the watermark's left edge, then pushed left so they end
                    // 12 px from the right edge, and never start left of 12 px.
                    if (targetX + notifWidth > Screen.width - 12f)
                    {
                        targetX = Screen.width - notifWidth - 12;
                    }
                    if (targetX < 12f) targetX = 12f;

                    // The entry slide takes 0.35 s with a cubic ease-out, and the fade-in takes
                    // 0.18 s. At age 0.175 s the slide is 0.875 done and the opacity is already at
                    // its maximum.
                    float inT = Mathf.Clamp01(age / 0.35f);
                    float easeOutT = 1f - Mathf.Pow(1f - inT, 3f);

                    float opacity = Mathf.Clamp01(age / 0.18f);
                    // The exit is keyed to the remaining time over the last 0.28 s and squared.
                    // With 0.14 s left, the factor is 0.25: alpha is multiplied by 0.25 and the
                    // item is shifted left by 0.75 × 45 = 33.75 px.
                    float outT = Mathf.Clamp01(remaining / 0.28f);
                    float easeInT = outT * outT;
                    float finalAlpha = opacity * easeInT;

                    // The slide starts at least 150 px to the left, or farther for wide or
                    // right-placed items, so new items enter from off the left side.
                    float slideDist = Mathf.Max(targetX + notifWidth + SlideOffscreenMargin, 150f);
                    float slideX = -(1f - easeOutT) * slideDist;

                    float offsetX = -(1f - easeInT) * 45f;

                    float animatedX = targetX + slideX + offsetX;
                    float animatedY = stackStartY;

                    Rect popupRect = new Rect(animatedX, animatedY, notifWidth, notifHeight);

                    // The alpha is applied both to the tint and to the content color. The original
                    // tint is restored after the loop so later IMGUI drawing is not faded.
                    GUI.color = new Color(oldColor.r, oldColor.g, oldColor.b, oldColor.a * finalAlpha);
                    GUI.contentColor = new Color(1f, 1f, 1f, finalAlpha);
                    GUI.Box(popupRect, "", _watermarkBgStyle);

                    _watermarkTextStyle.normal.textColor = new Color(1f, 1f, 1f, finalAlpha);
                    // The explicit color tags in the message would ignore the faded content color,
                    // so the alpha is written into each tag.
                    string labelToDraw = ApplyAlphaToRichText(notif.RichMessage, finalAlpha);
                    GUI.Label(popupRect, labelToDraw, _watermarkTextStyle);

                    // Each item moves the next one by its 26 px height plus a 6 px gap, in the
                    // chosen direction.
                    if (stackUpwards)
                    {
                        stackStartY -= (notifHeight + 6f);
                    }
                    else
                    {
                        stackStartY += (notifHeight + 6f);
                    }
                }
            }

            GUI.contentColor = Color.white;
            GUI.color = oldColor;
        }

        /// <summary>
        /// Converts alpha from 0 to 1 into a two-digit hex byte and rewrites each `_hexColorRegex`
        /// match as a color tag of its first group followed by that byte. For example, alpha 0.25
        /// rounds to 64, which is `40`, so a first group of `FFFFFF` becomes
        /// `&lt;color=#FFFFFF40&gt;`.
        /// </summary>
        private static string ApplyAlphaToRichText(string richText, float alpha)
        {
            if (string.IsNullOrEmpty(richText)) return "";

            int alphaInt = Mathf.RoundToInt(alpha * 255f);
            alphaInt = Mathf.Clamp(alphaInt, 0, 255);
            string hexAlpha = alphaInt.ToString("X2");

            return _hexColorRegex.Replace(richText, m => $"<color=#{m.Groups[1].Value}{hexAlpha}>");
        }

        public enum NotificationType { Info, Success, Warning, Danger }

        /// <summary>
        /// One toast. A class, so the drawing loop can cache its measured width through the
        /// reference it reads from the list.
        /// </summary>
        public class WatermarkNotificationItem
        {
            public string PlainText;
            public string RichMessage;
            public NotificationType Type;
            public float StartTime;
            public float Duration;
            public float CachedWidth;
        }

        // Extra slide distance past a toast's own right edge, so it enters from fully off screen.
        private const float SlideOffscreenMargin = 12f;

        private static readonly List<WatermarkNotificationItem> _activeNotifications = new List<WatermarkNotificationItem>();
        // Far in the past, so the first notification's sound is not taken for a repeat.
        private static float _lastSoundPlayTime = -10f;
        private static string _extractedSoundPath;
        private static string _cachedSoundPath;
        private static bool _soundPathSearched;
        private static byte[] _originalNotificationWavBytes;
        private static readonly Regex _richTagRegex = new Regex("<[^>]+>", RegexOptions.Compiled);
        // A <color=#RRGGBB> or <color=#RRGGBBAA> tag; group 1 is RRGGBB.
        private static readonly Regex _hexColorRegex = new Regex("<color=#([0-9A-Fa-f]{6})(?:[0-9A-Fa-f]{2})?>", RegexOptions.Compiled);

        private Rect _watermarkRect = new Rect(12f, 12f, 300f, 28f);
        private bool _isDraggingWatermark;
        private Vector2 _watermarkDragOffset;

        // winmm.dll: the notification sound needs Windows; elsewhere the call throws and the
        // callers' catch keeps it silent.
        [DllImport("winmm.dll", SetLastError = true)]
        private static extern bool PlaySound(byte[] sound, IntPtr hmod, uint flags);

        [DllImport("winmm.dll", CharSet = CharSet.Unicode)]
        private static extern int mciSendString(string command, StringBuilder returnValue, int returnLength, IntPtr hwndCallback);
    }
}
