/*
 * Tests of the Discord rich presence manager. One test plays the Discord side of the IPC pipe from
 * end to end, and the others call private helpers by reflection to check the map name, the state
 * text and JSON escaping. Game state is staged with TestHost commands such as "lobby", "play" and
 * "menu". Each test that changes state goes back to the menu in a finally block, so the next test
 * starts from the main menu.
 */
using System.IO;
using System.IO.Pipes;
using System.Text;
using Xunit;

namespace SyndicateMod.Tests
{
    public class DiscordTests
    {
        [Fact]
        public void PresenceReachesThePipeWithTheLobbyStateAndPartySize()
        {
            TestHost.Reset();
            // Three players in a lobby on map 2 should be reported as "In Lobby: Polus" with a
            // party size of 3 out of 15.
            TestHost.Run("players Ann Bob Cy", "lobby 2");
            try
            {
                // The server is created on "discord-ipc-0" before presence is enabled, so the
                // manager's connection attempt finds a listener.
                using var server = new NamedPipeServerStream("discord-ipc-0", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                DiscordRpcManager.SetEnabled(true);
                // The manager gets up to 15 seconds to connect.
                Assert.True(server.WaitForConnectionAsync().Wait(15000));
                var reader = new BinaryReader(server);
                var writer = new BinaryWriter(server);
                // Reads one frame: a 32-bit opcode, a 32-bit payload length, then that many UTF-8
                // bytes, all little-endian as BinaryReader reads them.
                string Read(out int op)
                {
                    op = reader.ReadInt32();
                    return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                }
                // The first frame is the handshake, opcode 0, carrying the client id.
                Assert.Contains("\"client_id\"", Read(out int op));
                Assert.Equal(0, op);
                // The test answers with a READY event in an opcode 1 frame and only then reads the
                // activity frame.
                byte[] ready = Encoding.UTF8.GetBytes("{\"evt\":\"READY\"}");
                writer.Write(1);
                writer.Write(ready.Length);
                writer.Write(ready);
                writer.Flush();

                // The next frame, also opcode 1, carries the activity with the lobby state and
                // party size.
                string activity = Read(out op);
                Assert.Equal(1, op);
                Assert.Contains("\"state\":\"In Lobby: Polus\"", activity);
                Assert.Contains("\"size\":[3,15]", activity);
            }
            finally { TestHost.Run("menu"); }
        }

        [Fact]
        public void MapNameComesFromTheShipOrTheOptionsMapId()
        {
            TestHost.Reset();
            // ReadMapNameSafe is private and static, so it is reached through TestHost.Call.
            string Map() => (string)TestHost.Call(typeof(DiscordRpcManager), "ReadMapNameSafe");
            try
            {
                TestHost.Run("play 2");
                Assert.Equal("Polus", Map());
                TestHost.Run("play 3");
                Assert.Equal("Dleks", Map());
                // The ship object is renamed to a plain "Ship", and the expected name then follows
                // the ship's Type, Fungle.
                ShipStatus.Instance.gameObject.name = "Ship";
                ShipStatus.Instance.Type = ShipStatus.MapType.Fungle;
                Assert.Equal("The Fungle", Map());
                // With no ship on the menu, MapId 4 in the current game options must give "The
                // Airship".
                TestHost.Run("menu");
                GameOptionsManager.Instance.currentGameOptions.MapId = 4;
                Assert.Equal("The Airship", Map());
            }
            finally { TestHost.Run("menu"); }
        }

        [Fact]
        public void StateIsMainMenuLobbyOrPlaying()
        {
            TestHost.Reset();
            (string, bool) State() => ((string, bool))TestHost.Call(typeof(DiscordRpcManager), "ReadGameStateSafe");
            try
            {
                // The bool is true both in a lobby and in play, and false on the main menu.
                TestHost.Run("lobby 1");
                Assert.Equal(("In Lobby: MIRA HQ", true), State());
                TestHost.Run("play 5");
                Assert.Equal(("Playing: The Fungle", true), State());
                TestHost.Run("menu");
                Assert.Equal(("Main Menu", false), State());
            }
            finally { TestHost.Run("menu"); }
        }

        [Fact]
        public void EscapeJsonQuotesAndEscapes()
        {
            Assert.Equal("\"a\\\"b\\\\c\\n\\u0001\"", TestHost.Call(typeof(DiscordRpcManager), "EscapeJson", "a\"b\\c\n\u0001"));
            // Wrapping null in an array passes it as the single argument; a null input gives an
            // empty quoted string.
            Assert.Equal("\"\"", TestHost.Call(typeof(DiscordRpcManager), "EscapeJson", new object[] { null }));
        }
    }
}
