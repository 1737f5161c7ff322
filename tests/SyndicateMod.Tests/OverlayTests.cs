/*
 * Tests of the overlay GUI outside the colour picker. They cover window and menu toggling, the
 * toast queue with its repeat filter, its rich-text layouts and its fade, and the style textures
 * rebuilt after an accent change. They also cover sound file lookup and how a player's colour, the
 * current sender and a vent target are resolved. Static members of SyndicateGUI are called
 * directly through the static using, and private ones through TestHost's reflection helpers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using UnityEngine;
using Xunit;
using static SyndicateMod.SyndicateGUI;

namespace SyndicateMod.Tests
{
    public class OverlayTests
    {
        [Fact]
        public void MenuOpensAndClosesAWindow()
        {
            TestHost.Reset();
            TestHost.Open("Lobby Host Search");
            Assert.Contains(TestHost.Screen(), l => l.EndsWith(" Lobby Host Search") && l.StartsWith("label"));
            // The ✕ closes the window. Insert then hides the menu, so its Color Picker entry is
            // gone as well.
            TestHost.Click("✕");
            Assert.DoesNotContain(TestHost.Screen(), l => l.EndsWith(" Lobby Host Search") && l.StartsWith("label"));
            TestHost.Run("key Insert");
            Assert.DoesNotContain(TestHost.Screen(), l => l.EndsWith(" Color Picker"));
        }

        [Fact]
        public void ToastsDropRepeatsWithinTwoSecondsAndKeepFour()
        {
            TestHost.Reset();
            // Five different toasts push T1 out so that four remain, and the T5 sent at once again
            // is dropped as a repeat.
            for (int i = 1; i <= 5; i++) TriggerNotification("T" + i, "");
            TriggerNotification("T5", "");
            Assert.Equal(new[] { "T2", "T3", "T4", "T5" }, TestHost.Notifications.Select(n => n.PlainText));

            // After 125 frames the repeat window has passed, so a second T5 is accepted.
            TestHost.Run("frames 125");
            TriggerNotification("T5", "");
            Assert.Equal(2, TestHost.Notifications.Count(n => n.PlainText == "T5"));
        }

        [Fact]
        public void TriggerNotificationLayouts()
        {
            TestHost.Reset();
            // A title alone takes the accent colour and details alone stay plain. The detail
            // "enabled" comes out as a coloured "Enable" after the title, and a Warning uses
            // another title colour followed by ": details".
            TriggerNotification("Title", "");
            TriggerNotification("", "Details only");
            TriggerNotification("Glass", "enabled");
            TriggerNotification("Speed", "2x", NotificationType.Warning);
            Assert.Equal(new[]
            {
                "<color=#3B82F6>Title</color>",
                "Details only",
                "<color=#3B82F6>Glass</color> <color=#feffffff>Enable</color>",
                "<color=#f5f3f1ff>Speed</color>: 2x",
            }, TestHost.Notifications.Select(n => n.RichMessage));
        }

        [Fact]
        public void DrawnToastFadesInThenIsGoneAfterItsDuration()
        {
            TestHost.Reset();
            TriggerNotification("Fade", "");
            string Toast() => TestHost.Screen().FirstOrDefault(l => l.Contains(">Fade<"));
            // The fade shows in the alpha byte of the colour tag: 18 just after the toast is
            // triggered, FF after 30 frames, and the toast is gone 240 frames later.
            Assert.Contains("<color=#3B82F618>Fade</color>", Toast());
            TestHost.Run("frames 30");
            Assert.Contains("<color=#3B82F6FF>Fade</color>", Toast());
            TestHost.Run("frames 240");
            Assert.Null(Toast());
        }

        [Fact]
        public void AccentChangeRebuildsTheStylesWithTheBrightAccentKnobRule()
        {
            SyndicateGUI gui = TestHost.Reset();
            gui.AccentColor = new Color(0.95f, 0.95f, 0.95f);
            // One frame lets the GUI pick up the new accent and rebuild its textures.
            TestHost.Run("frames 1");
            // For a near-white accent the test expects a dark switch knob, red below 0.3. For (1,
            // 0.9, 0.5) it expects a light one.
            Assert.True(((Texture2D)TestHost.Get(gui, "_switchKnobOnTex")).GetPixel(8, 8).r < 0.3f);
            Assert.Equal(gui.AccentColor, ((Texture2D)TestHost.Get(gui, "_watermarkAccentLineTex")).GetPixel(1, 1));

            gui.AccentColor = new Color(1f, 0.9f, 0.5f);
            TestHost.Run("frames 1");
            Assert.True(((Texture2D)TestHost.Get(gui, "_switchKnobOnTex")).GetPixel(8, 8).r > 0.8f);
        }

        [Fact]
        public void ChevronPointingDownHasItsApexBelowItsArms()
        {
            // Unity's GetPixel counts y from the bottom, so an opaque pixel at row 5 and a clear
            // one at row 10 put the apex below the arms.
            var tex = (Texture2D)TestHost.Call(typeof(SyndicateGUI), "MakeChevronTexture", 16, 16, Color.white, true);
            Assert.True(tex.GetPixel(7, 5).a > 0.5f);
            Assert.Equal(0f, tex.GetPixel(7, 10).a);
        }

        [Fact]
        public void SoundIsLookedUpEmbeddedFirstThenInThePluginFolder()
        {
            TestHost.Reset();
            string wav = Path.Combine(Paths.PluginPath, "Notification.wav"), mp3 = Path.Combine(Paths.PluginPath, "Notification.mp3");
            File.WriteAllBytes(wav, new byte[] { 1, 2, 3 });
            File.WriteAllBytes(mp3, new byte[] { 4 });
            try
            {
                // Both cached fields are cleared so the lookup runs again instead of returning an
                // earlier result.
                TestHost.Set(typeof(SyndicateGUI), "_originalNotificationWavBytes", null);
                TestHost.Set(typeof(SyndicateGUI), "_extractedSoundPath", null);
                byte[] found = (byte[])TestHost.Call(typeof(SyndicateGUI), "GetOriginalNotificationWavBytes");
                // A 3-byte wav sits in the plugin folder, yet the bytes start with "RIFF", so the
                // embedded sound is used first.
                Assert.Equal("RIFF", Encoding.ASCII.GetString(found, 0, 4));
                Assert.Equal(mp3, GetNotificationSoundPath());
                File.Delete(mp3);
                // With only the wav left the path is null, so the path lookup uses the mp3 file
                // alone.
                Assert.Null(GetNotificationSoundPath());
            }
            finally { File.Delete(wav); File.Delete(mp3); }
        }

        [Fact]
        public void PlayerColorHexFallsBackThroughTheOutfitsToWhite()
        {
            TestHost.Reset();
            TestHost.Run("players Ann Bob");
            PlayerControl bob = PlayerControl.AllPlayerControls[1];
            // The colour comes from CurrentOutfit, then Data.DefaultOutfit, then cosmetics, and an
            // id of -1 skips to the next. An unknown id such as 99, or a null player, gives white.
            bob.CurrentOutfit.ColorId = 4;
            Assert.Equal("#F07D0D", GetPlayerColorHex(bob));
            bob.CurrentOutfit.ColorId = -1;
            bob.Data.DefaultOutfit.ColorId = 6;
            Assert.Equal("#8C9195", GetPlayerColorHex(bob));
            bob.Data.DefaultOutfit.ColorId = -1;
            bob.cosmetics.ColorId = 4;
            Assert.Equal("#F07D0D", GetPlayerColorHex(bob));
            bob.cosmetics.ColorId = 99;
            Assert.Equal("#FFFFFF", GetPlayerColorHex(bob));
            Assert.Equal("#FFFFFF", GetPlayerColorHex(null));
        }

        [Fact]
        public void CurrentSenderResolvesByClientThenOwnerAndFormatsTheName()
        {
            TestHost.Reset();
            TestHost.Run("players Ann Bob");
            PlayerControl bob = PlayerControl.AllPlayerControls[1];
            try
            {
                // Client 0 matches no player, so the name formatted for a null sender is a red
                // "Unknown".
                InnerNet.InnerNetClient.CurrentClient = 0;
                Assert.Equal("<color=#FF5555>Unknown</color>", FormatPlayerColoredName(null));
                InnerNet.InnerNetClient.CurrentClient = bob.OwnerId;
                Assert.Same(bob, ResolveCurrentSender());
                // With the client's Character cleared, the sender is still found by matching the
                // owner id.
                AmongUsClient.Instance.GetClient(bob.OwnerId).Character = null;
                Assert.Same(bob, ResolveCurrentSender());
                Assert.Equal($"<color={GetPlayerColorHex(bob)}>Bob</color>", FormatPlayerColoredName(null));
                // No player belongs to client 9, so no sender is resolved.
                InnerNet.InnerNetClient.CurrentClient = 9;
                Assert.Null(ResolveCurrentSender());
            }
            finally { InnerNet.InnerNetClient.CurrentClient = 0; }
        }

        [Fact]
        public void VentTrollIsTheCleaningPlayerElseTheNearestLivePlayerUnderFourUnits()
        {
            TestHost.Reset();
            TestHost.Run("players Ann Bob Cy", "play 0", "move Bob 10 3", "move Cy 10 4");
            PlayerControl bob = PlayerControl.AllPlayerControls[1], cy = PlayerControl.AllPlayerControls[2];
            var vents = (VentilationSystem)ShipStatus.Instance.Systems[SystemTypes.Ventilation];
            try
            {
                // These keys and vent ids make Bob the expected result for vent 2 and also for -1.
                vents.PlayersCleaningVents[0] = 1;
                vents.PlayersCleaningVents[1] = 2;
                Assert.Same(bob, FindVentTrollPlayer(2));
                Assert.Same(bob, FindVentTrollPlayer(-1));
                // With no one cleaning vent 1 except the first player, the nearest live other
                // player, Cy, is expected.
                vents.PlayersCleaningVents.Clear();
                vents.PlayersCleaningVents[0] = 1;
                Assert.Same(cy, FindVentTrollPlayer(1));
                TestHost.Run("kill Cy");
                // Once Cy is dead Bob is next. Moved to (10, 9), Bob is out of range and nothing
                // is returned.
                Assert.Same(bob, FindVentTrollPlayer(1));
                TestHost.Run("move Bob 10 9");
                Assert.Null(FindVentTrollPlayer(1));
            }
            finally { TestHost.Run("menu"); }
        }
    }
}
