using HarmonyLib;

namespace SyndicateMod
{
    [HarmonyPatch(typeof(DiscordManager), nameof(DiscordManager.SetInMenus))]
    internal static class DiscordManager_SetInMenus_Patch
    {
        public static bool Prefix() 
        {
            // Prevent the game from overwriting our RPC while in the main menu
            return false;
        }
    }

    [HarmonyPatch(typeof(DiscordManager), nameof(DiscordManager.SetPlayingGame))]
    internal static class DiscordManager_SetPlayingGame_Patch
    {
        public static bool Prefix()
        {
            // Prevent the game from overwriting our RPC while in a game
            return false;
        }
    }

    [HarmonyPatch(typeof(DiscordManager), nameof(DiscordManager.SetHowToPlay))]
    internal static class DiscordManager_SetHowToPlay_Patch
    {
        public static bool Prefix()
        {
            // Prevent the game from overwriting our RPC during How To Play
            return false;
        }
    }

    [HarmonyPatch(typeof(DiscordManager), nameof(DiscordManager.SetInLobbyClient))]
    internal static class DiscordManager_SetInLobbyClient_Patch
    {
        public static bool Prefix()
        {
            // Prevent the game from overwriting our RPC while in a client lobby
            return false;
        }
    }

    [HarmonyPatch(typeof(DiscordManager), nameof(DiscordManager.SetInLobbyHost))]
    internal static class DiscordManager_SetInLobbyHost_Patch
    {
        public static bool Prefix()
        {
            // Prevent the game from overwriting our RPC while in a host lobby
            return false;
        }
    }

    [HarmonyPatch(typeof(DiscordManager), nameof(DiscordManager.FixedUpdate))]
    internal static class DiscordManager_FixedUpdate_Patch
    {
        public static bool Prefix()
        {
            // Skip the game's own per-frame Discord update
            return false;
        }
    }
}
