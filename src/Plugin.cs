/*
 * Applies the assembly's Harmony patches, registers SyndicateGUI with IL2CPP before adding it as a
 * component, then starts Discord presence.
 */
using BepInEx;
using BepInEx.Unity.IL2CPP;
using HarmonyLib;
using Il2CppInterop.Runtime.Injection;

namespace SyndicateMod
{
    [BepInPlugin(Id, "Syndicate", "1.5.0")]
    public class SyndicatePlugin : BasePlugin
    {
        public const string Id = "com.syndicate.mod";

        public override void Load()
        {
            new Harmony(Id).PatchAll();
            ClassInjector.RegisterTypeInIl2Cpp<SyndicateGUI>();
            AddComponent<SyndicateGUI>();
            DiscordRpcManager.Initialize();
        }
    }
}
