using System;
using System.IO;
using System.Linq;
using System.Reflection;
using SyndicateMod;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyndicateMod.Tests
{
    /// <summary>The host stand-in, started once for the test run, as `dotnet run --project stubs/Host` starts it.</summary>
    public static class TestHost
    {
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

        static TestHost() { HostProgram.Start(); }

        public static SyndicateGUI Gui => UnityEngine.Object.FindObjectOfType<SyndicateGUI>();

        /// <summary>Runs host commands and returns what they printed.</summary>
        public static string Run(params string[] lines)
        {
            var output = new StringWriter();
            foreach (string line in lines) HostProgram.Run(line, output);
            return output.ToString();
        }

        public static string[] Screen() => Run("frames 1", "screen").Split('\n', StringSplitOptions.RemoveEmptyEntries);

        /// <summary>Closes the menu and windows, clears the toasts, the pet mode and the search; the accent as at start.</summary>
        public static SyndicateGUI Reset()
        {
            SyndicateGUI gui = Gui;
            foreach (string flag in new[] { "_showMenu", "_showColorPickerWindow", "_showLobbyHostSearchWindow", "_showPetHandWindow", "_isEditingHexInput", "_isEditingLobbyHostSearch" })
                Set(gui, flag, false);
            Notifications.Clear();
            PetHandFeatures.Stop();
            LobbyHostSearchFeature.SearchQuery = "";
            gui.ActiveColorPickerTarget = SyndicateGUI.ColorPickerTarget.GuiAccent;
            gui.AccentColor = new Color32(0x3B, 0x82, 0xF6, 0xFF);
            Run("frames 1");
            return gui;
        }

        public static System.Collections.Generic.List<SyndicateGUI.WatermarkNotificationItem> Notifications =>
            (System.Collections.Generic.List<SyndicateGUI.WatermarkNotificationItem>)Get(typeof(SyndicateGUI), "_activeNotifications");

        /// <summary>Clicks the middle of the nth box or label drawn with exactly this text.</summary>
        public static void Click(string text, int nth = 0)
        {
            string[] box = Screen().Select(l => l.Split(' ', 6)).Where(p => (p[0] == "box" || p[0] == "label") && p.Length == 6 && p[5].Trim() == text).ElementAt(nth);
            float x = float.Parse(box[1]) + float.Parse(box[3]) / 2f, y = float.Parse(box[2]) + float.Parse(box[4]) / 2f;
            Run($"click {x} {y}");
        }

        /// <summary>Shows the menu if it is hidden, and opens a window from it.</summary>
        public static void Open(string window)
        {
            if (!Screen().Any(l => l.EndsWith(" " + window))) Run("key Insert");
            Click(window);
        }

        public static object Get(object target, string name) =>
            (target as Type ?? target.GetType()).GetField(name, Any).GetValue(target is Type ? null : target);

        public static void Set(object target, string name, object value) =>
            (target as Type ?? target.GetType()).GetField(name, Any).SetValue(target is Type ? null : target, value);

        public static object Call(object target, string name, params object[] args) =>
            (target as Type ?? target.GetType()).GetMethod(name, Any).Invoke(target is Type ? null : target, args);

        public static string Hex(Color c) { Color32 c32 = c; return $"#{c32.r:X2}{c32.g:X2}{c32.b:X2}"; }
    }
}
