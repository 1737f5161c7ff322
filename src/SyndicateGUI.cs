using System;
using System.Collections.Generic;
using AmongUs.GameOptions;
using UnityEngine;
using System.Collections;


namespace SyndicateMod
{
    public partial class SyndicateGUI : MonoBehaviour
    {
        private enum AntiVoteKickStage
        {
            Idle = 0,
            Disconnect,
            WaitDisconnected,
            Rejoin,
            WaitJoined
        }
        private enum AutoKickStage
        {
            Idle = 0,
            SendVote,   // 먼저 한번 보팅
            Disconnect, // 보팅 다음 연결 해제
            WaitDisconnected,
            Rejoin,
            WaitJoined
        }

        public enum ColorPickerTarget
        {
            GuiAccent  = 0,
            ChatAccent = 1,
            WorldColor = 2,
        }

        // 변신 해제 후 저장해둔 역할 복원
        private IEnumerator RevertAllMorphsCoroutine(List<PlayerControl> list)
        {
            _isMorphingInProgress = true;
            try
            {
                if (ShipStatus.Instance == null) yield break;

                RoleEffectAnimation shapeshiftAnim = DestroyableSingleton<RoleManager>.Instance?.shapeshiftAnim;

                for (int i = 0; i < list.Count; i++)
                {
                    PlayerControl pc = list[i];
                    if (pc == null || pc.Data == null || pc.Data.Disconnected) continue;

                    try { pc.RpcRejectShapeshift(); } catch { }
                    try { pc.RejectShapeshift(); } catch { }
                    try
                    {
                        var shapeshifter = pc.Data.Role as ShapeshifterRole;
                        if (shapeshifter != null)
                        {
                            shapeshifter.RevertPlayerToNormal(true, false);
                        }
                    }
                    catch { }

                    if (shapeshiftAnim != null)
                    {
                        PlayRoleEffect(shapeshiftAnim, pc);
                    }

                    float wait = 0.1f;
                    while (wait > 0f)
                    {
                        wait -= Time.deltaTime;
                        yield return null;
                    }
                }

                float settle = 0.35f;
                while (settle > 0f)
                {
                    settle -= Time.deltaTime;
                    yield return null;
                }

                foreach (KeyValuePair<byte, RoleTypes> saved in _morphSavedRoles)
                {
                    PlayerControl target = FindPlayerControlById(saved.Key);
                    if (target == null || target.Data == null || target.Data.Disconnected || saved.Value == RoleTypes.Shapeshifter) continue;

                    try { DestroyableSingleton<RoleManager>.Instance?.SetRole(target, saved.Value); } catch { }
                    try { target.RpcSetRole(saved.Value, false); } catch { }

                    yield return null;
                }

                _morphSavedRoles.Clear();
                _morphSavedAppearances.Clear();
            }
            finally
            {
                _isMorphingInProgress = false;
                UpdateWinCriteriaLock();
            }
        }

        // Read by DiscordRpcManager's worker thread.
        public static volatile bool DiscordRpcActive = true;

        private readonly Dictionary<byte, RoleTypes> _morphSavedRoles = new Dictionary<byte, RoleTypes>();
        private readonly Dictionary<byte, PlayerOutfit> _morphSavedAppearances = new Dictionary<byte, PlayerOutfit>();
        private bool _isMorphingInProgress;
        // Holds the win criteria while morphs are being reverted.
        private bool _winCriteriaLocked;

        private Rect _menuWindowRect = new Rect(12f, 200f, 230f, 200f);
        private bool _showMenu, _isDraggingMenuWindow;
        private Vector2 _menuWindowDragOffset;
        private float _discordCacheTimer;

        // The constructor IL2CPP's class injection needs.
        public SyndicateGUI(IntPtr ptr) : base(ptr) { }

        private void Update()
        {
            UpdateWatermarkFps();
            if (Input.GetKeyDown(KeyCode.Insert)) _showMenu = !_showMenu;

            // Game objects are read here on the main thread; the presence thread reads the cache.
            _discordCacheTimer -= Time.unscaledDeltaTime;
            if (_discordCacheTimer <= 0f)
            {
                _discordCacheTimer = 1f;
                DiscordRpcManager.UpdateCachedGameData();
            }
            PetHandFeatures.Update();
        }

        private void OnGUI()
        {
            EnsureStyles();
            DrawWatermarkHUD();
            if (_showMenu) DrawMenuWindow();
            if (_showColorPickerWindow) DrawColorPickerWindow();
            if (_showLobbyHostSearchWindow) DrawLobbyHostSearchWindow();
            if (_showPetHandWindow) DrawPetHandWindow();
            if (PetHandFeatures.On && PetHandFeatures.Manual) PetHandFeatures.DrawJoystick(_cardStyle, _switchKnobOnStyle);
        }

        private void OnDestroy()
        {
            DiscordRpcManager.Shutdown();
        }

        /// <summary>
        /// The menu, shown and hidden by Insert: the theme and Glass toggles, the Discord RPC
        /// switch, and the buttons that open the three windows.
        /// </summary>
        private void DrawMenuWindow()
        {
            HandleWindowDragging("menu", ref _menuWindowRect, ref _isDraggingMenuWindow, ref _menuWindowDragOffset, 34f);
            GUI.Box(_menuWindowRect, "", _windowStyle);

            float x = _menuWindowRect.x + 12f;
            float w = _menuWindowRect.width - 24f;
            float y = _menuWindowRect.y;
            GUI.Label(new Rect(x + 2f, y + 8f, w - 70f, 22f), "Syndicate", _titleStyle);

            Rect themeRect = new Rect(_menuWindowRect.xMax - 80f, y + 7f, 68f, 20f);
            if (DrawButton(themeRect, _isDarkTheme ? "     Dark" : "     Light"))
            {
                _isDarkTheme = !_isDarkTheme;
                TriggerNotification("Dark Theme", _isDarkTheme ? "Enabled" : "Disabled");
            }
            GUI.Box(new Rect(themeRect.x + 6f, themeRect.y + 3f, 14f, 14f), "", _isDarkTheme ? _moonIconStyle : _sunIconStyle);
            GUI.Box(new Rect(x, y + 32f, w, 1f), "", _dividerStyle);
            y += 42f;

            if (DrawButton(new Rect(x, y, w, 24f), "Glass", _isGlassTheme))
            {
                _isGlassTheme = !_isGlassTheme;
                TriggerNotification("Glass", _isGlassTheme ? "Enabled" : "Disabled");
            }
            y += 32f;

            GUI.Label(new Rect(x, y, w - 44f, 20f), "Discord RPC", _itemTitleStyle);
            Rect track = new Rect(x + w - 36f, y, 36f, 20f);
            GUI.Box(track, "", DiscordRpcActive ? _switchTrackOnStyle : _switchTrackOffStyle);
            GUI.Box(new Rect(DiscordRpcActive ? track.xMax - 18f : track.x + 2f, track.y + 2f, 16f, 16f), "", _switchKnobOnStyle);
            Event ev = Event.current;
            if (ev != null && ev.type == EventType.MouseDown && ev.button == 0 && track.Contains(ev.mousePosition))
            {
                DiscordRpcActive = !DiscordRpcActive;
                DiscordRpcManager.SetEnabled(DiscordRpcActive);
                TriggerNotification("Discord RPC", DiscordRpcActive ? "Enabled" : "Disabled");
                ev.Use();
            }
            y += 30f;

            if (DrawButton(new Rect(x, y, w, 24f), "Color Picker", _showColorPickerWindow)) _showColorPickerWindow = true;
            y += 28f;
            if (DrawButton(new Rect(x, y, w, 24f), "Lobby Host Search", _showLobbyHostSearchWindow)) _showLobbyHostSearchWindow = true;
            y += 28f;
            if (DrawButton(new Rect(x, y, w, 24f), "Pet Hand", _showPetHandWindow)) _showPetHandWindow = true;
            y += 32f;

            _menuWindowRect.height = y - _menuWindowRect.y;
            if (Event.current != null && Event.current.type == EventType.MouseDown && _menuWindowRect.Contains(Event.current.mousePosition))
                Event.current.Use();
        }

        internal static PlayerControl FindPlayerControlById(byte id)
        {
            var players = PlayerControl.AllPlayerControls;
            if (players == null) return null;
            for (int i = 0; i < players.Count; i++)
                if (players[i] != null && players[i].PlayerId == id) return players[i];
            return null;
        }

        private static void PlayRoleEffect(RoleEffectAnimation anim, PlayerControl player)
        {
            try { anim.Play(player); } catch { }
        }

        private void UpdateWinCriteriaLock()
        {
            _winCriteriaLocked = _isMorphingInProgress;
        }
	}
}
