/*
 * Publishes the player's current game state to the local Discord client as Rich Presence over its
 * IPC named pipe. A background worker started by Initialize wakes every two seconds, or at once
 * when _wakeEvent is set. On each pass it connects by handshake if needed, then sends a
 * SET_ACTIVITY frame built from the volatile cached fields that UpdateCachedGameData fills from
 * the game-state readers. SetEnabled and Shutdown also touch the pipe, writer and reader from
 * other threads, so the methods that use them are synchronized on the type. The _last* fields
 * suppress frames whose content has not changed since the previous send.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;

using InnerNet;

// We use named pipes to communicate directly with Discord.

namespace SyndicateMod
{
    public static class DiscordRpcManager
    {
        private const string CLIENT_ID = "YOUR_DISCORD_CLIENT_ID";
        private const string LARGE_IMAGE_URL = "https://files.catbox.moe/v7ipfz.jpg";

        private const string LARGE_TEXT = "Syndicate";
        private const string DETAILS = "Playing with Syndicate 1.5";

        /// <summary>
        /// Set together by TryConnect after a successful handshake and cleared together by
        /// Disconnect; _isConnected is true only while they hold a live connection.
        /// </summary>
        private static NamedPipeClientStream _pipeStream;
        private static BinaryWriter _writer;
        private static BinaryReader _reader;
        private static bool _isConnected = false;
        /// <summary>
        /// Keeps WorkerLoop running; Shutdown clears it so the woken worker leaves its loop instead
        /// of reconnecting.
        /// </summary>
        private static bool _isRunning = false;

        /// <summary>
        /// Unix seconds taken when the worker starts, sent as the activity start so the shown
        /// elapsed time counts from that moment.
        /// </summary>
        private static long _startTime = 0;

        /// <summary>
        /// Content of the last sent activity. A built state is never empty and a player count is at
        /// least 1, so resetting these to "" and -1 forces the next UpdatePresence to send a full
        /// frame.
        /// </summary>
        private static string _lastState = "";
        private static int _lastCur = -1;
        private static int _lastMax = -1;
        private static bool _lastHasParty = false;

        /// <summary>
        /// Both readers catch their own exceptions and return defaults, so _cachedDataReady becomes
        /// true on the first call; the worker sends nothing before that.
        /// </summary>
        public static void UpdateCachedGameData()
        {
            try
            {
                var (state, hasParty) = ReadGameStateSafe();
                var (count, maxPlayers) = ReadPlayerCountsSafe();

                _cachedState = state;
                _cachedHasParty = hasParty;
                _cachedPlayerCount = count;
                _cachedMaxPlayers = maxPlayers;
                _cachedDataReady = true;
            }
            catch { }
        }

        /// <summary>
        /// Starts the worker only when none is running. After Shutdown, a later call starts a new
        /// worker and takes a new start time.
        /// </summary>
        public static void Initialize()
        {
            if (_isRunning) return;
            _isRunning = true;
            _startTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            _workerThread = new Thread(WorkerLoop) { IsBackground = true, Name = "SyndicateDiscordRPC" };
            _workerThread.Start();
        }

        /// <summary>
        /// Resets the last-sent values so the next pass resends presence even if the state matches
        /// what was last shown. Enabling refreshes the cache and wakes the worker so presence
        /// appears without the two-second wait. Disabling clears and closes the pipe on a
        /// thread-pool task, so the caller does not block on pipe writes.
        /// </summary>
        public static void SetEnabled(bool enabled)
        {
            _lastState = "";
            _lastCur = -1;
            _lastMax = -1;
            _lastHasParty = false;

            if (enabled)
            {
                UpdateCachedGameData();
                if (!_isRunning) Initialize();
                _wakeEvent.Set();
            }
            else
            {
                Task.Run(() =>
                {
                    ClearPresence();
                    Disconnect();
                });
                // The woken worker also clears and disconnects on its next pass if
                // SyndicateGUI.DiscordRpcActive is false and it still holds a connection.
                _wakeEvent.Set();
            }
        }

        /// <summary>
        /// Presence is cleared before the pipe is closed because ClearPresence writes nothing once
        /// Disconnect has run.
        /// </summary>
        public static void Shutdown()
        {
            _isRunning = false;
            try
            {
                ClearPresence();
                Disconnect();
            }
            catch { }

            _wakeEvent.Set();
        }

        /// <summary>
        /// Each Set releases one WaitOne in WorkerLoop early and then resets, so several Set calls
        /// made before the worker waits collapse into one early wake.
        /// </summary>
        private static readonly AutoResetEvent _wakeEvent = new AutoResetEvent(false);
        private static Thread _workerThread;

        /// <summary>
        /// Each pass either connects and sends when SyndicateGUI.DiscordRpcActive is true, or
        /// clears and disconnects when it is false and a connection exists. Any exception drops the
        /// connection, and the next pass tries again.
        /// </summary>
        private static void WorkerLoop()
        {
            while (_isRunning)
            {
                try
                {
                    if (SyndicateGUI.DiscordRpcActive)
                    {
                        if (!_isConnected) TryConnect();

                        // Waiting for the first UpdateCachedGameData keeps the initial default
                        // cache values from being published.
                        if (_isConnected && _cachedDataReady)
                        {
                            UpdatePresence();
                        }
                    }
                    else
                    {
                        if (_isConnected)
                        {
                            ClearPresence();
                            Disconnect();
                        }
                    }
                }
                catch
                {
                    Disconnect();
                }

                // Sleeps up to 2000 ms unless _wakeEvent is set; when no Discord pipe answers,
                // this also spaces out reconnect attempts.
                _wakeEvent.WaitOne(2000);
            }
        }

        /// <summary>
        /// Tries discord-ipc-0 through discord-ipc-9 in order and keeps the first pipe whose
        /// handshake reply has opcode 1. Each failed pipe is disposed before the next index is
        /// tried. If none succeeds, the manager stays disconnected and the worker retries on its
        /// next pass.
        /// </summary>
        private static bool TryConnect()
        {
            for (int i = 0; i < 10; i++)
            {
                NamedPipeClientStream stream = null;
                try
                {
                    string pipeName = $"discord-ipc-{i}";
                    stream = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut);
                    // Waits at most 100 ms per pipe, so scanning all ten costs about a second at
                    // most.
                    stream.Connect(100); // Fast timeout

                    var writer = new BinaryWriter(stream);
                    var reader = new BinaryReader(stream);

                    // Handshake is required first
                    string handshake = $"{{\"v\":1,\"client_id\":\"{CLIENT_ID}\"}}";
                    // A frame is an opcode, the payload length, then the UTF-8 JSON; BinaryWriter
                    // writes each integer as four little-endian bytes. Opcode 0 marks the
                    // handshake.
                    byte[] bytes = Encoding.UTF8.GetBytes(handshake);
                    writer.Write(0);
                    writer.Write(bytes.Length);
                    writer.Write(bytes);
                    writer.Flush();

                    // The reply has the same layout; its payload is read and discarded, and only
                    // the opcode decides success.
                    int op = reader.ReadInt32();
                    int len = reader.ReadInt32();
                    reader.ReadBytes(len);

                    if (op == 1) // Success
                    {
                        _pipeStream = stream;
                        _writer = writer;
                        _reader = reader;
                        _isConnected = true;

                        // A new connection starts with empty last-sent values, so its first
                        // UpdatePresence always sends, even if the previous connection showed the
                        // same state.
                        _lastState = "";
                        _lastCur = -1;
                        _lastMax = -1;
                        _lastHasParty = false;

                        return true;
                    }
                    else
                    {
                        stream.Dispose();
                    }
                }
                catch { stream?.Dispose(); }
            }
            _isConnected = false;
            return false;
        }

        // Shutdown and SetEnabled reach the pipe from other threads than the worker, so its users take turns.
        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void Disconnect()
        {
            // Works when nothing is open: each dispose is null-conditional with its exceptions
            // swallowed, and the fields end up null so the next TryConnect starts fresh. The
            // last-sent values are reset so whatever connection follows resends presence.
            _isConnected = false;
            _lastState = "";
            _lastCur = -1;
            _lastMax = -1;
            _lastHasParty = false;
            try { _writer?.Dispose(); } catch { }
            try { _reader?.Dispose(); } catch { }
            try { _pipeStream?.Dispose(); } catch { }
            _writer = null;
            _reader = null;
            _pipeStream = null;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void ClearPresence()
        {
            if (!_isConnected || _writer == null) return;
            try
            {
                // A SET_ACTIVITY with a null activity for this process id removes the presence.
                // The nonce is a fresh 32-hex-digit GUID string, so each command carries a
                // distinct id, and opcode 1 marks a normal frame after the handshake.
                int pid = Process.GetCurrentProcess().Id;
                string nonce = Guid.NewGuid().ToString("N");
                string json = $"{{\"cmd\":\"SET_ACTIVITY\",\"args\":{{\"pid\":{pid},\"activity\":null}},\"nonce\":\"{nonce}\"}}";
                byte[] b = Encoding.UTF8.GetBytes(json);
                _writer.Write(1);
                _writer.Write(b.Length);
                _writer.Write(b);
                _writer.Flush();
            }
            catch { }
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private static void UpdatePresence()
        {
            // Writes the activity as one opcode-1 frame and consumes the reply; any write or read
            // failure closes the connection for the worker to reopen later.
            if (!_isConnected || _writer == null) return;

            // Each cached field is read once so the change check, the saved values and the JSON
            // all agree even if UpdateCachedGameData runs meanwhile.
            string state     = _cachedState;
            int    cur       = _cachedPlayerCount;
            int    max       = _cachedMaxPlayers;
            bool   hasParty  = _cachedHasParty;

            // For example, "In Lobby: Polus" with 4 of 15 players on two passes in a row is
            // written only the first time.
            if (state == _lastState && cur == _lastCur && max == _lastMax && hasParty == _lastHasParty)
                return;

            // Saved before the write; if the write fails, Disconnect resets them, so the next
            // connection does not treat the frame as delivered.
            _lastState  = state;
            _lastCur    = cur;
            _lastMax    = max;
            _lastHasParty = hasParty;

            int pid = Process.GetCurrentProcess().Id;
            string nonce = Guid.NewGuid().ToString("N");
            var sb = new StringBuilder();
            sb.Append($"{{\"cmd\":\"SET_ACTIVITY\",\"args\":{{\"pid\":{pid}");
            sb.Append(",\"activity\":{");
            // EscapeJson returns each value already wrapped in quotes.
            sb.Append($"\"details\":{EscapeJson(DETAILS)},");
            sb.Append($"\"state\":{EscapeJson(state)},");
            sb.Append("\"assets\":{");
            sb.Append($"\"large_image\":{EscapeJson(LARGE_IMAGE_URL)},");
            sb.Append($"\"large_text\":{EscapeJson(LARGE_TEXT)}");
            sb.Append("},");

            // Present only in a lobby or a match; size is [current, max], for example [4,15].
            if (hasParty)
            {
                sb.Append($"\"party\":{{\"id\":\"syndicate_party\",\"size\":[{cur},{max}]}},");
            }

            sb.Append("\"buttons\":[");
            sb.Append("{\"label\":\"Discord\",\"url\":\"https://dsc.gg/syndicatemod\"},");
            sb.Append("{\"label\":\"Website\",\"url\":\"https://modsite.example\"}");
            sb.Append("],");
            // Uses the fixed _startTime so the elapsed time keeps running across updates instead
            // of restarting with each state change.
            sb.Append($"\"timestamps\":{{\"start\":{_startTime}}}");
            sb.Append("}}");
            sb.Append($",\"nonce\":{EscapeJson(nonce)}}}");

            string json = sb.ToString();
            byte[] bytes = Encoding.UTF8.GetBytes(json);

            try
            {
                _writer.Write(1);
                _writer.Write(bytes.Length);
                _writer.Write(bytes);
                _writer.Flush();

                // Reads one reply frame: the opcode is ignored, and the length tells how many
                // payload bytes to skip, leaving the stream at the next frame boundary.
                if (_reader != null)
                {
                    _reader.ReadInt32();
                    int resLen = _reader.ReadInt32();
                    if (resLen > 0) _reader.ReadBytes(resLen);
                }
            }
            catch
            {
                Disconnect();
            }
        }
        /// <summary>
        /// Returns the first map name found from these sources in order: the ship object's type,
        /// its GameObject name, its Type value, the map id in the game options, and the tutorial
        /// map id when not joined. If none gives a name, it returns "The Skeld". Each step has its
        /// own catch, so a failure moves on to the next source.
        /// </summary>
        private static string ReadMapNameSafe()
        {
            try
            {
                if (ShipStatus.Instance != null)
                {
                    var shipStatus = ShipStatus.Instance;
                    try
                    {
                        if (shipStatus.TryCast<FungleShipStatus>() != null) return "The Fungle";
                        if (shipStatus.TryCast<AirshipStatus>() != null) return "The Airship";
                        if (shipStatus.TryCast<PolusShipStatus>() != null) return "Polus";
                        if (shipStatus.TryCast<MiraShipStatus>() != null) return "MIRA HQ";
                        if (shipStatus.TryCast<SkeldShipStatus>() != null) return "The Skeld";
                    }
                    catch { }

                    try
                    {
                        // Case-insensitive substring match on the object's name; the first listed
                        // word found wins, and a null name becomes "" so that no word matches.
                        string name = shipStatus.gameObject != null ? shipStatus.gameObject.name : shipStatus.name;
                        name = name ?? "";
                        if (name.IndexOf("Fungle", StringComparison.OrdinalIgnoreCase) >= 0) return "The Fungle";
                        if (name.IndexOf("Airship", StringComparison.OrdinalIgnoreCase) >= 0) return "The Airship";
                        if (name.IndexOf("Polus", StringComparison.OrdinalIgnoreCase) >= 0) return "Polus";
                        if (name.IndexOf("Mira", StringComparison.OrdinalIgnoreCase) >= 0) return "MIRA HQ";
                        if (name.IndexOf("Dleks", StringComparison.OrdinalIgnoreCase) >= 0) return "Dleks";
                        if (name.IndexOf("Skeld", StringComparison.OrdinalIgnoreCase) >= 0) return "The Skeld";
                    }
                    catch { }

                    try
                    {
                        // Only values 1, 2 and 3 are named here; any other value falls through to
                        // the options lookup.
                        int typeId = (int)shipStatus.Type;
                        switch (typeId)
                        {
                            case 1: return "MIRA HQ";
                            case 2: return "Polus";
                            case 3: return "The Fungle";
                        }
                    }
                    catch { }
                }

                try
                {
                    var gom = GameOptionsManager.Instance;
                    if (gom != null)
                    {
                        // If either options object exists, the method returns from it, so the
                        // normal and hide-and-seek checks run only when both are null. Ids 0 to 5
                        // map to names, and any other id gives "The Skeld".
                        var options = gom.CurrentGameOptions ?? gom.currentGameOptions;
                        if (options != null)
                        {
                            return options.MapId switch
                            {
                                0 => "The Skeld",
                                1 => "MIRA HQ",
                                2 => "Polus",
                                3 => "Dleks",
                                4 => "The Airship",
                                5 => "The Fungle",
                                _ => "The Skeld"
                            };
                        }

                        if (gom.currentNormalGameOptions != null)
                        {
                            int mapId = gom.currentNormalGameOptions.MapId;
                            return mapId switch
                            {
                                0 => "The Skeld",
                                1 => "MIRA HQ",
                                2 => "Polus",
                                3 => "Dleks",
                                4 => "The Airship",
                                5 => "The Fungle",
                                _ => "The Skeld"
                            };
                        }

                        if (gom.currentHideNSeekGameOptions != null)
                        {
                            int mapId = gom.currentHideNSeekGameOptions.MapId;
                            return mapId switch
                            {
                                0 => "The Skeld",
                                1 => "MIRA HQ",
                                2 => "Polus",
                                3 => "Dleks",
                                4 => "The Airship",
                                5 => "The Fungle",
                                _ => "The Skeld"
                            };
                        }
                    }
                }
                catch { }

                try
                {
                    // Consulted only in the NotJoined state; the tutorial map id uses the same
                    // id-to-name table.
                    if (AmongUsClient.Instance != null && AmongUsClient.Instance.GameState == InnerNetClient.GameStates.NotJoined)
                    {
                        int tutId = AmongUsClient.Instance.TutorialMapId;
                        return tutId switch
                        {
                            0 => "The Skeld",
                            1 => "MIRA HQ",
                            2 => "Polus",
                            3 => "Dleks",
                            4 => "The Airship",
                            5 => "The Fungle",
                            _ => "The Skeld"
                        };
                    }
                }
                catch { }
            }
            catch { }
            return "The Skeld";
        }

        /// <summary>
        /// Written by UpdateCachedGameData and read by the worker thread; volatile keeps each read
        /// current across threads.
        /// </summary>
        private static volatile string _cachedState       = "Main Menu";
        private static volatile bool   _cachedHasParty    = false;
        private static volatile int    _cachedPlayerCount = 1;
        private static volatile int    _cachedMaxPlayers  = 15;
        private static volatile bool   _cachedDataReady   = false;

        /// <summary>
        /// Starts from which scene objects exist, then lets the client's connection state override
        /// that guess. Joined but not started means lobby, started means playing, and not joined or
        /// ended means neither. For example, joined before the start with the map read as Polus
        /// gives ("In Lobby: Polus", true). Any other state keeps the object-based guess, and the
        /// menu result has no party.
        /// </summary>
        private static (string state, bool hasParty) ReadGameStateSafe()
        {
            try
            {
                bool isLobby    = LobbyBehaviour.Instance != null;
                bool isPlaying  = ShipStatus.Instance != null && LobbyBehaviour.Instance == null;

                if (AmongUsClient.Instance != null)
                {
                    var gameState = AmongUsClient.Instance.GameState;

                    if (gameState == InnerNetClient.GameStates.Joined && !AmongUsClient.Instance.IsGameStarted)
                    {
                        isLobby   = true;
                        isPlaying = false;
                    }
                    else if (gameState == InnerNetClient.GameStates.Started || AmongUsClient.Instance.IsGameStarted)
                    {
                        isPlaying = true;
                        isLobby   = false;
                    }
                    else if (gameState == InnerNetClient.GameStates.NotJoined ||
                             gameState == InnerNetClient.GameStates.Ended)
                    {
                        isLobby   = false;
                        isPlaying = false;
                    }
                }

                if (isLobby)
                {
                    string mapLobby = ReadMapNameSafe();
                    return ($"In Lobby: {mapLobby}", true);
                }
                else if (isPlaying)
                {
                    string map = ReadMapNameSafe();
                    return ($"Playing: {map}", true);
                }

                return ("Main Menu", false);
            }
            catch
            {
                return ("Main Menu", false);
            }
        }

        /// <summary>
        /// The current count comes from GameData when it reports more than zero players, otherwise
        /// from the player-control list. The maximum comes from the options when it is positive.
        /// Missing sources keep the defaults 1 and 15, and an exception keeps whatever was read
        /// before it.
        /// </summary>
        private static (int cur, int max) ReadPlayerCountsSafe()
        {
            int cur = 1;
            int max = 15;
            try
            {
                if (GameData.Instance != null && GameData.Instance.PlayerCount > 0)
                {
                    cur = GameData.Instance.PlayerCount;
                }
                else if (PlayerControl.AllPlayerControls != null && PlayerControl.AllPlayerControls.Count > 0)
                {
                    cur = PlayerControl.AllPlayerControls.Count;
                }

                if (GameOptionsManager.Instance != null && GameOptionsManager.Instance.CurrentGameOptions != null)
                {
                    int optMax = GameOptionsManager.Instance.CurrentGameOptions.MaxPlayers;
                    if (optMax > 0) max = optMax;
                }
            }
            catch { }

            return (cur, max);
        }

        /// <summary>
        /// Returns the text wrapped in double quotes, with quotes, backslashes and control
        /// characters escaped: a"b becomes "a\"b", and null becomes an empty quoted string.
        /// </summary>
        private static string EscapeJson(string s)
        {
            if (s == null) return "\"\"";
            var sb = new StringBuilder();
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"':  sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        if (c < 32) sb.Append($"\\u{((int)c):x4}");
                        else sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
            return sb.ToString();
        }
    }
}
