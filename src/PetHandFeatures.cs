/*
 * Runs one pet mode at a time, all in shared static state. Every entry point goes through Begin,
 * which calls Stop first, so starting a mode always ends the previous one and restores its pet.
 * Update must be called each frame to move or reshape the pet. DrawJoystick must be called from
 * OnGUI; it writes _knob, which Update reads in manual mode.
 */
using UnityEngine;

namespace SyndicateMod
{
    /// <summary>
    /// Steers the local player's pet, one mode at a time: Follow (Chase) trails a player, Pet
    /// (Grab) goes to a player and holds on, Manual follows an on-screen joystick, and Distort
    /// wobbles the pet's scale. While a mode steers the pet, the pet's own following is switched
    /// off; Stop hands the pet back as it was.
    /// </summary>
    public static class PetHandFeatures
    {
        /// <summary>
        /// On says a mode runs. With On set and Manual and Distort both false, Update chases or
        /// grabs by whichever target id is set.
        /// </summary>
        public static bool On, Manual, Distort;
        public static float JoystickRadius = 50f;

        /// <summary>
        /// Marks "no player chosen" for both _followId and _grabId.
        /// </summary>
        private const byte NoTarget = byte.MaxValue;
        private const float FollowSpeed = 3f, GrabSpeed = 12f, ManualSpeed = 4f;
        private static readonly Vector2 DefaultJoystickPos = new Vector2(160f, 880f);

        private static Vector2 _joystickPos = DefaultJoystickPos;
        /// <summary>
        /// Knob offset from the joystick centre in GUI pixels, at most JoystickRadius long.
        /// </summary>
        private static Vector2 _knob;
        private static Vector2 _baseDragOffset;
        private static bool _draggingKnob, _draggingBase;
        private static byte _followId = NoTarget, _grabId = NoTarget;
        private static PetBehaviour _pet;
        /// <summary>
        /// Scale captured at Begin. Stop restores it, and Distort scales from it so the wobble
        /// never compounds.
        /// </summary>
        private static Vector3 _petScale;

        public static bool HasPet(PlayerControl player)
        {
            return player != null && player.cosmetics != null && player.cosmetics.currentPet != null;
        }

        public static bool IsFollow(byte id) => On && _followId == id;
        public static bool IsTarget(byte id) => On && _grabId == id;

        public static void ToggleManual()
        {
            // A second call while Manual runs stops it. While another mode runs, Begin ends that
            // mode and switches to Manual.
            if (On && Manual) Stop();
            else if (Begin(true)) Manual = true;
        }

        public static void ToggleDistort()
        {
            if (On && Distort) Stop();
            else if (Begin(false)) Distort = true;
        }

        public static void Chase(PlayerControl player)
        {
            // Chase and Grab do not toggle: calling again restarts with the new player.
            if (player != null && Begin(true)) _followId = player.PlayerId;
        }

        public static void Grab(PlayerControl player)
        {
            if (player != null && Begin(true)) _grabId = player.PlayerId;
        }

        public static void ResetJoystickPos()
        {
            // Drag flags are left as they are.
            _joystickPos = DefaultJoystickPos;
            _knob = Vector2.zero;
        }

        // Ends the mode that ran, then takes the local pet for a new one.
        private static bool Begin(bool steer)
        {
            // Stop must run first so a distorted scale is restored before it is captured as the
            // new base. When the player has no pet, everything stays stopped.
            Stop();
            PlayerControl local = PlayerControl.LocalPlayer;
            if (!HasPet(local)) return false;
            _pet = local.cosmetics.currentPet;
            _petScale = _pet.transform.localScale;
            // Steering modes switch off PetBehaviour so its own movement doesn't fight the
            // position writes. Distort keeps it on, so the pet still follows.
            _pet.enabled = !steer;
            On = true;
            return true;
        }

        public static void Stop()
        {
            if (_pet != null)
            {
                _pet.enabled = true;
                _pet.transform.localScale = _petScale;
            }
            _pet = null;
            On = Manual = Distort = false;
            _followId = _grabId = NoTarget;
            _knob = Vector2.zero;
            _draggingKnob = _draggingBase = false;
        }

        /// <summary>The per-frame work: moves or wobbles the local pet for the mode that runs.</summary>
        public static void Update()
        {
            if (!On) return;
            // Ends the mode if the pet was destroyed or the local player's pet changed.
            if (_pet == null || PlayerControl.LocalPlayer?.cosmetics?.currentPet != _pet)
            {
                Stop();
                return;
            }

            Transform t = _pet.transform;
            if (Distort)
            {
                // Each axis factor swings between 0.65 and 1.35. The y axis runs 1.3 times faster,
                // so the axes drift out of phase; at time 0, x is 1 and y is 1.35.
                float w = Time.time * 8f;
                t.localScale = new Vector3(_petScale.x * (1f + 0.35f * Mathf.Sin(w)), _petScale.y * (1f + 0.35f * Mathf.Cos(w * 1.3f)), _petScale.z);
            }
            else if (Manual)
            {
                Vector2 dir = _knob / JoystickRadius;
                // y is negated because GUI y grows downward. A knob at (0, -50) with radius 50
                // gives dir (0, -1), moving the pet up 4 units per second.
                t.position = t.position + new Vector3(dir.x, -dir.y) * (ManualSpeed * Time.deltaTime);
            }
            else
            {
                bool grab = _grabId != NoTarget;
                PlayerControl target = SyndicateGUI.FindPlayerControlById(grab ? _grabId : _followId);
                if (target == null || target.Data == null || target.Data.Disconnected)
                {
                    Stop();
                    return;
                }
                // Follow aims half a unit left of the target at 3 units per second. Grab sits on
                // the target at 12, and MoveTowards never overshoots.
                Vector3 goal = grab ? target.transform.position : target.transform.position + new Vector3(-0.5f, 0f);
                t.position = Vector3.MoveTowards(t.position, goal, (grab ? GrabSpeed : FollowSpeed) * Time.deltaTime);
            }
        }

        /// <summary>
        /// The manual mode's joystick: a drag on the knob steers the pet, a drag on the ring
        /// around it moves the joystick on screen; the knob springs back on release.
        /// </summary>
        public static void DrawJoystick(GUIStyle baseStyle, GUIStyle knobStyle)
        {
            float r = JoystickRadius;
            // With the default radius of 50, the knob radius is 20.
            float knobR = Mathf.Max(10f, r * 0.4f);
            Event ev = Event.current;
            if (ev != null)
            {
                Vector2 m = ev.mousePosition;
                Rect knobRect = new Rect(_joystickPos.x + _knob.x - knobR, _joystickPos.y + _knob.y - knobR, knobR * 2f, knobR * 2f);
                if (ev.type == EventType.MouseDown && ev.button == 0)
                {
                    // The knob is tested first, so a press on it drags the knob, not the ring.
                    if (knobRect.Contains(m)) _draggingKnob = true;
                    else if (Vector2.Distance(m, _joystickPos) <= r) { _draggingBase = true; _baseDragOffset = m - _joystickPos; }
                    if (_draggingKnob || _draggingBase) ev.Use();
                }
                else if (_draggingKnob || _draggingBase)
                {
                    // Polling the button also ends a drag whose MouseUp never reached this
                    // handler.
                    bool held = ev.type != EventType.MouseUp && Input.GetMouseButton(0);
                    if (!held)
                    {
                        _draggingKnob = _draggingBase = false;
                        _knob = Vector2.zero;
                    }
                    else if (ev.type == EventType.MouseDrag || ev.type == EventType.Repaint)
                    {
                        if (_draggingKnob) _knob = Vector2.ClampMagnitude(m - _joystickPos, r);
                        else _joystickPos = new Vector2(Mathf.Clamp(m.x - _baseDragOffset.x, r, Screen.width - r), Mathf.Clamp(m.y - _baseDragOffset.y, r, Screen.height - r));
                    }
                }
            }

            GUI.Box(new Rect(_joystickPos.x - r, _joystickPos.y - r, r * 2f, r * 2f), "", baseStyle);
            GUI.Box(new Rect(_joystickPos.x + _knob.x - knobR, _joystickPos.y + _knob.y - knobR, knobR * 2f, knobR * 2f), "", knobStyle);
        }
    }
}
