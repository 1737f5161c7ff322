// Stand-in host program: plays the part of BepInEx (finds the [BepInPlugin] class and calls its
// Load), of Unity (runs the frames of the player loop with the input it is given) and of the game
// (its singletons, the "find a game" screen, players, game states and the matchmaker). It reads
// one command a line from standard input; see README.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using AmongUs.Data;
using AmongUs.GameOptions;
using BepInEx;
using BepInEx.Unity.IL2CPP;
using InnerNet;
using UnityEngine;

public static class HostProgram
{
    private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static void Main()
    {
        Start();
        string line;
        while ((line = Console.ReadLine()) != null)
            if (!Run(line, Console.Out)) break;
    }

    /// <summary>Makes the game's singletons in the main menu, then loads the plug-in as BepInEx does.</summary>
    public static void Start()
    {
        Paths.PluginPath = Path.Combine(AppContext.BaseDirectory, "BepInEx", "plugins");
        Directory.CreateDirectory(Paths.PluginPath);
        DataManager.Player.Customization.Name = "Guest";
        new GameObject("AmongUsClient").AddComponent<AmongUsClient>();
        new GameObject("GameData").AddComponent<GameData>();
        new GameObject("DiscordManager").AddComponent<DiscordManager>();
        new GameObject("HttpMatchmakerManager").AddComponent<HttpMatchmakerManager>();
        new GameObject("RoleManager").AddComponent<RoleManager>().shapeshiftAnim = new GameObject("ShapeshiftAnim").AddComponent<RoleEffectAnimation>();
        new GameObject("Main Camera").AddComponent<Camera>();
        GameOptionsManager.Instance = new GameOptionsManager { currentGameOptions = new NormalGameOptions { MaxPlayers = 15 } };

        // Unlike the BepInEx chainloader, which scans the DLLs under the plugins folder, this
        // loads the assembly named SyndicateMod directly and creates only the first type carrying
        // [BepInPlugin]; the plug-in folder made above is never read here.
        Type plugin = Assembly.Load("SyndicateMod").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
        ((BasePlugin)Activator.CreateInstance(plugin)).Load();
        DiscordManager.Instance.SetInMenus();
    }

    private static void Frames(int n)
    {
        for (int i = 0; i < n; i++) EngineLoop.Frame();
    }

    private static void Mouse(EventType type, Vector2 at, Vector2 delta = default)
    {
        EngineLoop.Mouse = at;
        EngineLoop.Queue(new Event(type) { mousePosition = at, delta = delta });
    }

    private static float F(string s) => float.Parse(s, Inv);
    private static string F2(float v) => v.ToString("0.00", Inv);

    private static PlayerControl Player(string name) => PlayerControl.AllPlayerControls.FirstOrDefault(p => p.Data.PlayerName == name)
        ?? throw new ArgumentException("no player " + name);

    /// <summary>Runs one command; false after quit.</summary>
    public static bool Run(string line, TextWriter output)
    {
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return true;
        try
        {
            switch (a[0])
            {
                case "frames": Frames(int.Parse(a[1])); break;
                case "click":
                    EngineLoop.MouseHeld = true;
                    Mouse(EventType.MouseDown, new Vector2(F(a[1]), F(a[2])));
                    Frames(1);
                    EngineLoop.MouseHeld = false;
                    Mouse(EventType.MouseUp, EngineLoop.Mouse);
                    Frames(1);
                    break;
                case "drag":
                    Vector2 from = new Vector2(F(a[1]), F(a[2])), to = new Vector2(F(a[3]), F(a[4]));
                    EngineLoop.MouseHeld = true;
                    Mouse(EventType.MouseDown, from);
                    Frames(1);
                    for (int i = 1; i <= 10; i++)
                    {
                        Vector2 last = EngineLoop.Mouse;
                        Mouse(EventType.MouseDrag, from + (to - from) * (i / 10f), from + (to - from) * (i / 10f) - last);
                        Frames(1);
                    }
                    Frames(5);
                    EngineLoop.MouseHeld = false;
                    Mouse(EventType.MouseUp, to);
                    Frames(1);
                    break;
                case "key":
                    KeyCode key = Enum.Parse<KeyCode>(a[1], true);
                    EngineLoop.KeysDown.Add(key);
                    EngineLoop.Queue(new Event(EventType.KeyDown) { keyCode = key });
                    Frames(1);
                    break;
                case "type":
                    foreach (char c in line.Substring(line.IndexOf(' ') + 1))
                        EngineLoop.Queue(new Event(EventType.KeyDown) { character = c });
                    Frames(1);
                    break;
                case "paste":
                    GUIUtility.systemCopyBuffer = line.Substring(line.IndexOf(' ') + 1);
                    EngineLoop.KeysDown.Add(KeyCode.V);
                    EngineLoop.Queue(new Event(EventType.KeyDown) { keyCode = KeyCode.V, modifiers = EventModifiers.Control });
                    Frames(1);
                    break;
                case "scroll":
                    Mouse(EventType.ScrollWheel, new Vector2(F(a[1]), F(a[2])), new Vector2(0f, F(a[3])));
                    Frames(1);
                    break;
                case "screen": Screen(output); break;
                case "games": Games(a.Skip(1)); break;
                case "players": Players(a.Skip(1).ToArray()); break;
                case "pet": SetPet(a[1] == "on"); break;
                case "move": Player(a[1]).transform.position = new Vector3(F(a[2]), F(a[3])); break;
                case "kill": Player(a[1]).Data.IsDead = true; break;
                case "leave": Player(a[1]).Data.Disconnected = true; break;
                case "menu": SetState(InnerNetClient.GameStates.NotJoined, -1); break;
                case "lobby": SetState(InnerNetClient.GameStates.Joined, int.Parse(a[1])); break;
                case "play": SetState(InnerNetClient.GameStates.Started, int.Parse(a[1])); break;
                case "wait":
                    for (int i = (int)(F(a[1]) * 60f); i > 0; i--)
                    {
                        // Frames here are paced by a fixed 16 ms sleep at 60 per second of the
                        // argument, so "wait 0.5" runs (int)(0.5 * 60) = 30 frames; Unity's real
                        // frame timing is not modelled.
                        Thread.Sleep(16);
                        Frames(1);
                    }
                    break;
                case "matchmaker":
                    var f = HttpMatchmakerManager.Instance.BundleFailureInfo(int.Parse(a[1]), string.Join(' ', a.Skip(2)));
                    output.WriteLine($"failure: {f.Reason} go-offline={f.ShouldGoOffline.ToString().ToLowerInvariant()} {f.CustomDisconnect}");
                    break;
                case "quit":
                    foreach (GameObject go in EngineLoop.Live.ToArray()) UnityEngine.Object.Destroy(go);
                    return false;
                default: Console.Error.WriteLine("unknown command: " + a[0]); break;
            }
        }
        catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is ArgumentException)
        {
            Console.Error.WriteLine($"bad command '{line}': {ex.Message}");
        }
        return true;
    }

    /// <summary>What the last Repaint drew, then the world lines.</summary>
    private static void Screen(TextWriter output)
    {
        foreach (string drawn in EngineLoop.Drawn) output.WriteLine(drawn);
        Color32 bg = Camera.main.backgroundColor;
        output.WriteLine($"camera #{bg.r:X2}{bg.g:X2}{bg.b:X2}");
        FindAGameManager find = UnityEngine.Object.FindObjectOfType<FindAGameManager>();
        if (find != null)
        {
            for (int i = 0; i < find.gameContainers.Length; i++)
            {
                GameContainer c = find.gameContainers[i];
                output.WriteLine($"game {i} {(c.gameObject.activeSelf ? "shown" : "hidden")} {F2(c.transform.localPosition.y)} {c.gameListing?.HostName}".TrimEnd());
            }
            output.WriteLine("found " + find.matchesFoundText.text);
        }
        foreach (PlayerControl p in PlayerControl.AllPlayerControls)
            output.WriteLine($"player {p.Data.PlayerName} {F2(p.transform.position.x)} {F2(p.transform.position.y)}");
        PetBehaviour pet = PlayerControl.LocalPlayer?.cosmetics.currentPet;
        if (pet != null)
            output.WriteLine($"pet {F2(pet.transform.position.x)} {F2(pet.transform.position.y)} {F2(pet.transform.localScale.x)}");
    }

    /// <summary>Opens the "find a game" screen as the game does (Start, then CoShow) and lists the games.</summary>
    private static void Games(IEnumerable<string> names)
    {
        FindAGameManager find = UnityEngine.Object.FindObjectOfType<FindAGameManager>();
        if (find == null)
        {
            find = new GameObject("FindAGameManager").AddComponent<FindAGameManager>();
            find.Start();
            find.CoShow();
        }
        var games = new List<GameListing>();
        foreach (string arg in names)
        {
            // HOSTNAME/TRUENAME; the slash of a closing tag does not split.
            string[] parts = Regex.Split(Regex.Unescape(arg), "(?<!<)/");
            games.Add(new GameListing { HostName = parts[0], TrueHostName = parts.Length > 1 ? parts[1] : parts[0] });
        }
        find.HandleList(games);
        Frames(1);
    }

    /// <summary>A lobby of these players: the first is the local player and the host, with a pet.</summary>
    private static void Players(string[] names)
    {
        SetPet(false);
        foreach (PlayerControl old in PlayerControl.AllPlayerControls) UnityEngine.Object.Destroy(old.gameObject);
        PlayerControl.AllPlayerControls.Clear();
        AmongUsClient.Instance.allClients.Clear();
        for (int i = 0; i < names.Length; i++)
        {
            PlayerControl p = new GameObject(names[i]).AddComponent<PlayerControl>();
            p.PlayerId = (byte)i;
            p.OwnerId = i + 1;
            p.Data = new PlayerInfo { PlayerName = names[i], PlayerId = (byte)i };
            p.CurrentOutfit.ColorId = p.Data.DefaultOutfit.ColorId = p.cosmetics.ColorId = i % Palette.PlayerColors.Length;
            p.transform.position = new Vector3(i * 1.5f, 0f);
            PlayerControl.AllPlayerControls.Add(p);
            AmongUsClient.Instance.allClients.Add(new ClientData { Id = p.OwnerId, Character = p });
        }
        PlayerControl.LocalPlayer = PlayerControl.AllPlayerControls.FirstOrDefault();
        AmongUsClient.Instance.HostId = PlayerControl.LocalPlayer?.OwnerId ?? -1;
        SetPet(true);
        Frames(1);
    }

    private static void SetPet(bool on)
    {
        PlayerControl local = PlayerControl.LocalPlayer;
        if (local == null) return;
        if (!on && local.cosmetics.currentPet != null)
        {
            UnityEngine.Object.Destroy(local.cosmetics.currentPet.gameObject);
            local.cosmetics.currentPet = null;
        }
        else if (on && local.cosmetics.currentPet == null)
        {
            PetBehaviour pet = new GameObject("Pet").AddComponent<PetBehaviour>();
            pet.Owner = local;
            pet.transform.position = local.transform.position + new Vector3(-0.5f, 0f);
            local.cosmetics.currentPet = pet;
        }
    }

    /// <summary>Menu, lobby or game on a map (0 to 5), set as the game does, then the game's own Discord call.</summary>
    private static void SetState(InnerNetClient.GameStates state, int map)
    {
        AmongUsClient.Instance.GameState = state;
        if (LobbyBehaviour.Instance != null) UnityEngine.Object.Destroy(LobbyBehaviour.Instance.gameObject);
        if (ShipStatus.Instance != null) UnityEngine.Object.Destroy(ShipStatus.Instance.gameObject);
        if (map >= 0) GameOptionsManager.Instance.currentGameOptions.MapId = (byte)map;
        if (state == InnerNetClient.GameStates.Joined)
        {
            new GameObject("Lobby").AddComponent<LobbyBehaviour>();
            DiscordManager.Instance.SetInLobbyHost();
        }
        else if (state == InnerNetClient.GameStates.Started)
        {
            GameObject ship = new GameObject(new[] { "SkeldShip", "MiraShip", "PolusShip", "DleksShip", "Airship", "FungleShip" }[map] + "(Clone)");
            ShipStatus s = map switch
            {
                1 => ship.AddComponent<MiraShipStatus>(),
                2 => ship.AddComponent<PolusShipStatus>(),
                3 => ship.AddComponent<ShipStatus>(),
                4 => ship.AddComponent<AirshipStatus>(),
                5 => ship.AddComponent<FungleShipStatus>(),
                _ => ship.AddComponent<SkeldShipStatus>(),
            };
            s.Type = map switch { 1 => ShipStatus.MapType.Hq, 2 => ShipStatus.MapType.Pb, 5 => ShipStatus.MapType.Fungle, _ => ShipStatus.MapType.Ship };
            s.Systems[SystemTypes.Ventilation] = new VentilationSystem();
            var vents = new Vent[3];
            for (int i = 0; i < vents.Length; i++)
            {
                vents[i] = new GameObject("Vent" + i).AddComponent<Vent>();
                vents[i].Id = i;
                vents[i].transform.position = new Vector3(i * 10f, 5f);
            }
            s.AllVents = new Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<Vent>(vents);
            DiscordManager.Instance.SetPlayingGame();
        }
        else DiscordManager.Instance.SetInMenus();
        Frames(1);
    }
}
