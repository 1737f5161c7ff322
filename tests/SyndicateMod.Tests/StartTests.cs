/*
 * Checks that after menu presence is set and 30 host frames run, nothing printed mentions game
 * presence and a drawn label shows the bold white version text with 60 FPS.
 */
using System;
using System.IO;
using Xunit;

namespace SyndicateMod.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadPatchesTheGameAndTheGuiDrawsTheWatermark()
        {
            TestHost.Reset();
            var console = new StringWriter();
            TextWriter old = Console.Out;
            // Console output is redirected so that what the run prints can be checked, and the
            // finally block restores the old writer even if the run throws.
            Console.SetOut(console);
            try
            {
                DiscordManager.Instance.SetInMenus();
                TestHost.Run("frames 30");
            }
            finally { Console.SetOut(old); }

            Assert.DoesNotContain("game presence", console.ToString());
            Assert.Contains(TestHost.Screen(), l => l.StartsWith("label ") && l.Contains("<b><color=#FFFFFF>Syndicate v1.5.0</color></b>") && l.Contains("60 FPS"));
        }
    }
}
