// Stand-in for the game (global namespace, InnerNet, AmongUs.GameOptions, AmongUs.Data) and for
// Hazel: the objects, fields and methods the plug-in reads, calls or patches, with plain state.
// The methods that the plug-in patches are NoInlining, so that inlining never bypasses a patch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.Json;
using AmongUs.GameOptions;
using Il2CppInterop.Runtime.InteropTypes;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using InnerNet;
using TMPro;
using UnityEngine;

namespace Hazel { public class Connection { } }

namespace InnerNet
{
    public class ClientData
    {
        public int Id;
        public PlayerControl Character;
    }

    public class InnerNetClient : MonoBehaviour
    {
        public enum GameStates { NotJoined, Joined, Started, Ended }
        public static int CurrentClient;
        public GameStates GameState = GameStates.NotJoined;
        public int HostId = -1;
        public int Ping;
        public int TutorialMapId;
        public Hazel.Connection connection;
        public readonly List<ClientData> allClients = new List<ClientData>();
        public bool IsGameStarted => GameState == GameStates.Started;
        public ClientData GetClient(int id) => allClients.Find(c => c.Id == id);
    }
}

namespace AmongUs.GameOptions
{
    public enum RoleTypes { Crewmate = 0, Impostor = 1, Scientist = 2, Engineer = 3, GuardianAngel = 4, Shapeshifter = 5 }

    public class IGameOptions : Il2CppObjectBase
    {
        public byte MapId;
        public int MaxPlayers = 15;
    }

    public class NormalGameOptions : IGameOptions { }
    public class HideNSeekGameOptions : IGameOptions { }
}

namespace AmongUs.Data
{
    public class CustomizationData { public string Name = ""; }
    public class PlayerData { public CustomizationData Customization = new CustomizationData(); }
    public static class DataManager { public static PlayerData Player = new PlayerData(); }
}

public class DestroyableSingleton<T> : MonoBehaviour where T : DestroyableSingleton<T>
{
    private static T _instance;
    public static T Instance => _instance != null && !_instance.destroyed ? _instance : (_instance = FindObjectOfType<T>());
}

public class AmongUsClient : InnerNetClient
{
    public static AmongUsClient Instance => FindObjectOfType<AmongUsClient>();
}

public class PlayerOutfit { public int ColorId = -1; }

public class RoleBehaviour : MonoBehaviour { public RoleTypes Role; }

public class ShapeshifterRole : RoleBehaviour
{
    public bool Shifted;
    public void RevertPlayerToNormal(bool animate, bool resetCooldown) => Shifted = false;
}

public class PlayerInfo
{
    public string PlayerName = "";
    public byte PlayerId;
    public bool Disconnected, IsDead;
    public RoleBehaviour Role;
    public PlayerOutfit DefaultOutfit = new PlayerOutfit();
}

/// <summary>A pet: while enabled it trails its owner, as the game's own pet does.</summary>
public class PetBehaviour : MonoBehaviour
{
    public PlayerControl Owner;

    private void FixedUpdate()
    {
        if (Owner == null) return;
        Vector3 spot = Owner.transform.position + new Vector3(-0.5f, 0f);
        transform.position = Vector3.MoveTowards(transform.position, spot, 4f * Time.deltaTime);
    }
}

public class CosmeticsLayer
{
    public int ColorId = -1;
    public PetBehaviour currentPet;
}

public class PlayerControl : MonoBehaviour
{
    public static PlayerControl LocalPlayer;
    public static Il2CppSystem.Collections.Generic.List<PlayerControl> AllPlayerControls = new Il2CppSystem.Collections.Generic.List<PlayerControl>();
    public PlayerInfo Data;
    public byte PlayerId;
    public int OwnerId;
    public PlayerOutfit CurrentOutfit = new PlayerOutfit();
    public CosmeticsLayer cosmetics = new CosmeticsLayer();

    public void RejectShapeshift() => (Data?.Role as ShapeshifterRole)?.RevertPlayerToNormal(false, false);
    /// <summary>
    /// Unlike the game's Rpc methods, this sends no message to other clients. It only reverts the
    /// shift locally through RejectShapeshift.
    /// </summary>
    public void RpcRejectShapeshift() => RejectShapeshift();
    /// <summary>
    /// No message goes to other clients, and canOverride is ignored. The role is only set locally
    /// through RoleManager, and nothing is set when no RoleManager is found.
    /// </summary>
    public void RpcSetRole(RoleTypes role, bool canOverride) => DestroyableSingleton<RoleManager>.Instance?.SetRole(this, role);
}

public class GameData : MonoBehaviour
{
    public static GameData Instance => FindObjectOfType<GameData>();
    public int PlayerCount => PlayerControl.AllPlayerControls.FindAll(p => p.Data != null && !p.Data.Disconnected).Count;
}

public class GameOptionsManager
{
    public static GameOptionsManager Instance;
    public IGameOptions currentGameOptions;
    public NormalGameOptions currentNormalGameOptions;
    public HideNSeekGameOptions currentHideNSeekGameOptions;
    public IGameOptions CurrentGameOptions => currentGameOptions;
}

public enum SystemTypes { Hallway = 0, Reactor = 3, Electrical = 7, Ventilation = 44 }

public class ISystemType : Il2CppObjectBase { }

public class VentilationSystem : ISystemType
{
    public Dictionary<byte, byte> PlayersCleaningVents = new Dictionary<byte, byte>();
}

public class Vent : MonoBehaviour { public int Id; }

public class ShipStatus : MonoBehaviour
{
    public enum MapType { Ship = 0, Hq = 1, Pb = 2, Fungle = 3 }
    public static ShipStatus Instance => FindObjectOfType<ShipStatus>();
    public MapType Type;
    public Dictionary<SystemTypes, ISystemType> Systems = new Dictionary<SystemTypes, ISystemType>();
    public Il2CppReferenceArray<Vent> AllVents = new Il2CppReferenceArray<Vent>(new Vent[0]);
}

public class SkeldShipStatus : ShipStatus { }
public class MiraShipStatus : ShipStatus { }
public class PolusShipStatus : ShipStatus { }
public class AirshipStatus : ShipStatus { }
public class FungleShipStatus : ShipStatus { }

public class LobbyBehaviour : MonoBehaviour
{
    public static LobbyBehaviour Instance => FindObjectOfType<LobbyBehaviour>();
}

public static class Palette
{
    public static Color32[] PlayerColors =
    {
        new Color32(198, 17, 17, 255), new Color32(19, 46, 210, 255), new Color32(17, 128, 45, 255),
        new Color32(238, 84, 187, 255), new Color32(240, 125, 13, 255), new Color32(246, 246, 87, 255),
        new Color32(63, 71, 78, 255), new Color32(215, 225, 241, 255), new Color32(107, 47, 188, 255),
        new Color32(113, 73, 30, 255), new Color32(56, 255, 221, 255), new Color32(80, 240, 57, 255),
    };
}

public class RoleEffectAnimation : MonoBehaviour
{
    public PlayerControl Target;

    public void Play(PlayerControl target)
    {
        Target = target;
        transform.position = target.transform.position;
    }
}

public class RoleManager : DestroyableSingleton<RoleManager>
{
    public RoleEffectAnimation shapeshiftAnim;

    public void SetRole(PlayerControl target, RoleTypes role)
    {
        RoleBehaviour r = role == RoleTypes.Shapeshifter ? target.gameObject.AddComponent<ShapeshifterRole>() : target.gameObject.AddComponent<RoleBehaviour>();
        r.Role = role;
        target.Data.Role = r;
    }
}

/// <summary>The game's own Discord presence: each call prints what the game would show.</summary>
public class DiscordManager : DestroyableSingleton<DiscordManager>
{
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetInMenus() => Console.WriteLine("game presence: In Menus");
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetPlayingGame() => Console.WriteLine("game presence: In Game");
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetHowToPlay() => Console.WriteLine("game presence: How To Play");
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetInLobbyClient() => Console.WriteLine("game presence: In Lobby");
    [MethodImpl(MethodImplOptions.NoInlining)] public void SetInLobbyHost() => Console.WriteLine("game presence: Hosting a Lobby");
    [MethodImpl(MethodImplOptions.NoInlining)] public void FixedUpdate() => Console.WriteLine("game presence: update");
}

public class GameListing
{
    public string HostName = "";
    public string TrueHostName = "";
}

public class GameContainer : MonoBehaviour { public GameListing gameListing; }

/// <summary>The "find a game" screen: ten containers, 0.75 apart; those without a listing are hidden.</summary>
public class FindAGameManager : MonoBehaviour
{
    public const int ContainerCount = 10;
    public const float Spacing = 0.75f, TopY = 2f;
    public Il2CppReferenceArray<GameContainer> gameContainers;
    public TextMeshPro matchesFoundText;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        if (gameContainers != null) return;
        var containers = new GameContainer[ContainerCount];
        for (int i = 0; i < ContainerCount; i++)
        {
            var go = new GameObject("GameContainer" + i);
            go.transform.parent = transform;
            containers[i] = go.AddComponent<GameContainer>();
        }
        gameContainers = new Il2CppReferenceArray<GameContainer>(containers);
        var text = new GameObject("MatchesFound");
        text.transform.parent = transform;
        matchesFoundText = text.AddComponent<TextMeshPro>();
        ResetContainers();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator CoShow()
    {
        gameObject.SetActive(true);
        return Array.Empty<object>().GetEnumerator();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetContainers()
    {
        for (int i = 0; i < gameContainers.Length; i++)
        {
            gameContainers[i].gameListing = null;
            gameContainers[i].gameObject.SetActive(false);
            gameContainers[i].transform.localPosition = new Vector3(0f, TopY - i * Spacing);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void HandleList(List<GameListing> games)
    {
        ResetContainers();
        for (int i = 0; i < gameContainers.Length && i < games.Count; i++)
        {
            gameContainers[i].gameListing = games[i];
            gameContainers[i].gameObject.SetActive(true);
        }
        matchesFoundText.text = $"{games.Count} games";
    }
}

public enum DisconnectReasons { ExitGame = 0, GameFull = 1, GameStarted = 2, GameNotFound = 3, IncorrectVersion = 5, Banned = 6, Kicked = 7, Custom = 8, ServerRequest = 18, ServerFull = 19, InternalServerError = 21 }

public class HttpMatchmakerManager : DestroyableSingleton<HttpMatchmakerManager>
{
    public class MatchmakerFailure
    {
        public DisconnectReasons Reason;
        public string CustomDisconnect = "";
        public bool ShouldGoOffline;
    }

    /// <summary>Reads a failed response: a JSON body names the reason; any other body throws.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public MatchmakerFailure BundleFailureInfo(int status, string body)
    {
        using JsonDocument doc = JsonDocument.Parse(body);
        JsonElement root = doc.RootElement;
        return new MatchmakerFailure
        {
            Reason = Enum.Parse<DisconnectReasons>(root.GetProperty("reason").GetString(), true),
            CustomDisconnect = root.TryGetProperty("message", out JsonElement m) ? m.GetString() : "",
            ShouldGoOffline = status >= 500
        };
    }
}
