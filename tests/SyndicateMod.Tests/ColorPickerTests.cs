/*
 * Tests of the colour picker window, driven through TestHost, which resets the GUI, opens windows
 * by menu name, clicks labels, runs scripted input commands and reads private fields and the drawn
 * screen. They check that typed hex text, presses on the saturation/value square and hue bar, and
 * swatch clicks all set the accent colour. They also check that on the World tab a swatch tints
 * the camera and leaves the accent alone. Every test starts with TestHost.Reset so picker state
 * does not carry over from an earlier test.
 */
using UnityEngine;
using Xunit;

namespace SyndicateMod.Tests
{
    public class ColorPickerTests
    {
        /// <summary>
        /// The picker window rect is read from a private field, so the later clicks are offsets
        /// from its top-left corner and follow the window wherever it is placed.
        /// </summary>
        private static Rect Window(SyndicateGUI gui) => (Rect)TestHost.Get(gui, "_colorPickerWindowRect");

        [Fact]
        public void TypingAHexColourSetsTheAccent()
        {
            SyndicateGUI gui = TestHost.Reset();
            TestHost.Open("Color Picker");
            TestHost.Click("#3B82F6");
            // Seven backspaces remove the seven characters of "#3B82F6", the default hex shown in
            // the field.
            for (int i = 0; i < 7; i++) TestHost.Run("key Backspace");
            // The typed text contains a stray 'z', and the assertion expects "#22C55E", so the
            // field must drop the non-hex character before Return applies the six remaining
            // digits.
            TestHost.Run("type #22C5z5E", "key Return");
            Assert.Equal("#22C55E", TestHost.Hex(gui.AccentColor));
            Assert.Contains(TestHost.Screen(), l => l.StartsWith("label") && l.EndsWith(" #22C55E"));
        }

        [Fact]
        public void TryParseHexTakesSixHexDigitsWithAnOptionalHash()
        {
            TestHost.Reset();
            bool Parse(string text, out Color c)
            {
                // The reflective call passes the out parameter through this array, so args[1]
                // holds the parsed Color afterwards.
                object[] args = { text, null };
                bool ok = (bool)TestHost.Call(typeof(SyndicateGUI), "TryParseHex", args);
                c = (Color)args[1];
                return ok;
            }
            Assert.True(Parse("#22C55E", out Color color));
            Assert.Equal("#22C55E", TestHost.Hex(color));
            Assert.True(Parse("0a0b0c", out color));
            Assert.Equal("#0A0B0C", TestHost.Hex(color));
            // Rejected inputs cover five and seven digits, a doubled hash, the non-hex 'G', free
            // text, empty and null.
            foreach (string bad in new[] { "#22C55", "#22C55E0", "##22C55E", "22C55G", "not a colour", "", null })
                Assert.False(Parse(bad, out _));
        }

        [Fact]
        public void SvAndHuePressesRoundTripThroughHsvAndRebuildTheAccentOnRelease()
        {
            SyndicateGUI gui = TestHost.Reset();
            TestHost.Open("Color Picker");
            Rect w = Window(gui);
            // sv is the top of the saturation/value square, and hue the top of the hue bar 91
            // pixels below it.
            float x = w.x + 12f, sv = w.y + 38f, hue = sv + 91f;
            // The hue is clicked first so that the following square press builds its colour with
            // hue 0.5. The expected result means offset 118 on the bar gives hue 0.5, and offsets
            // 59 and 17 in the square give saturation 0.25 and value 0.8.
            TestHost.Run($"click {x + 118} {hue + 7}", $"click {x + 59} {sv + 17}");
            Assert.Equal(TestHost.Hex(Color.HSVToRGB(0.5f, 0.25f, 0.8f)), TestHost.Hex(gui.AccentColor));
            // The watermark accent line texture must be rebuilt with the new accent colour.
            Assert.Equal(gui.AccentColor, ((Texture2D)TestHost.Get(gui, "_watermarkAccentLineTex")).GetPixel(1, 1));

            // Switching to World and back to GUI reloads the picker from the accent, and the test
            // expects the same HSV back to two decimals, so RGB to HSV round-trips.
            TestHost.Click("World");
            TestHost.Click("GUI");
            Assert.Equal(0.5f, (float)TestHost.Get(gui, "_pickerHue"), 2);
            Assert.Equal(0.25f, (float)TestHost.Get(gui, "_pickerSat"), 2);
            Assert.Equal(0.8f, (float)TestHost.Get(gui, "_pickerVal"), 2);
        }

        [Fact]
        public void SwatchClickAppliesAndOutlinesItAndWorldTintsTheCamera()
        {
            SyndicateGUI gui = TestHost.Reset();
            TestHost.Open("Color Picker");
            Rect w = Window(gui);
            // sx, sy is the top-left corner of the swatch clicked below, and the click lands 13
            // and 9 pixels inside it.
            float sx = w.x + 42f, sy = w.y + 203f;
            TestHost.Run($"click {sx + 13} {sy + 9}");
            Assert.Equal("#22C55E", TestHost.Hex(gui.AccentColor));
            // The selected swatch is marked by a 26-by-2 box drawn at its top-left corner.
            Assert.Contains($"box {sx} {sy} 26 2 ", TestHost.Screen());

            TestHost.Click("World");
            Assert.Contains(TestHost.Screen(), l => l.EndsWith(" World Tint Color"));
            // On the World tab the click 22 pixels higher picks a colour that goes to the camera
            // tint, while the accent keeps its earlier value.
            TestHost.Run($"click {sx + 13} {sy - 13}");
            Assert.Contains("camera #6366F1", TestHost.Screen());
            Assert.Equal("#22C55E", TestHost.Hex(gui.AccentColor));
        }
    }
}
