/*
 * Draws three draggable overlay windows and keeps the small readouts for frame rate, ping and the
 * local player's name. Each window method runs once per IMGUI pass: it lets HandleWindowDragging
 * move its rect, draws the frame, title and close button, lays out its rows top-down from a
 * running Y position, and finally consumes any mouse-down inside its rect. The colour picker edits
 * whichever colour ActiveColorPickerTarget selects through shared HSV fields, and resyncs them
 * after every change made outside a drag. The lobby search writes to
 * LobbyHostSearchFeature.SearchQuery, and the pet window forwards every button press to
 * PetHandFeatures.
 */
using AmongUs.Data;

using System;
using System.Collections.Generic;
using UnityEngine;

namespace SyndicateMod
{
    public partial class SyndicateGUI : MonoBehaviour
    {
        /// <summary>
        /// Drawn on every GUI pass while the picker is open. All mouse handling for the SV box and
        /// hue bar sits in one block below, so a single press starts at most one drag. Any
        /// exception is logged and the window stays open.
        /// </summary>
        private void DrawColorPickerWindow()
        {
            try
            {
                // Dragging is handled before anything is drawn, so the whole window is laid out
                // from the rect as it stands after this frame's move.
                HandleWindowDragging("color_picker", ref _colorPickerWindowRect, ref _isDraggingColorPickerWindow, ref _colorPickerWindowDragOffset, 34f);

                GUI.Box(_colorPickerWindowRect, "", _windowStyle ?? _cardStyle ?? GUI.skin.box);

                GUIStyle titleLabelStyle = new GUIStyle(_titleStyle ?? GUI.skin.label) { fontSize = 12, fontStyle = FontStyle.Bold };
                // The title width is fixed at 130 px, which leaves room for the GUI/World buttons
                // that sit to the left of the close button.
                string targetTitle = (ActiveColorPickerTarget == ColorPickerTarget.WorldColor) ? "World Tint Color" : "GUI Accent Color";
                GUI.Label(new Rect(_colorPickerWindowRect.x + 14f, _colorPickerWindowRect.y + 8f, 130f, 22f), targetTitle, titleLabelStyle);

                // ── Title-bar target group [GUI | World] ────────────────
                float groupBtnW = 44f;
                float groupBtnH = 18f;
                // Everything on the right of the title bar is placed relative to the close button.
                // With close at right-26, the group starts 94 px further left: GUI sits at
                // groupStartX and World at +48, so World ends 2 px before the close button.
                float closeBtnX = _colorPickerWindowRect.x + _colorPickerWindowRect.width - 26f;
                float groupStartX = closeBtnX - ((groupBtnW * 2f) + 6f);

                Rect guiBtnRect = new Rect(groupStartX, _colorPickerWindowRect.y + 7f, groupBtnW, groupBtnH);
                Rect worldBtnRect = new Rect(groupStartX + groupBtnW + 4f, _colorPickerWindowRect.y + 7f, groupBtnW, groupBtnH);

                bool guiActive = ActiveColorPickerTarget == ColorPickerTarget.GuiAccent;
                bool worldActive = ActiveColorPickerTarget == ColorPickerTarget.WorldColor;

                if (DrawButton(guiBtnRect, "GUI", guiActive))
                {
                    // Switching only happens when the target actually changes. It clears
                    // _lastSyncedColor and calls SyncHsvFromAccentColor, so the HSV cursors are
                    // reloaded from the newly chosen colour.
                    if (ActiveColorPickerTarget != ColorPickerTarget.GuiAccent)
                    {
                        ActiveColorPickerTarget = ColorPickerTarget.GuiAccent;
                        _lastSyncedColor = Color.clear;
                        SyncHsvFromAccentColor();
                    }
                }
                if (DrawButton(worldBtnRect, "World", worldActive))
                {
                    if (ActiveColorPickerTarget != ColorPickerTarget.WorldColor)
                    {
                        ActiveColorPickerTarget = ColorPickerTarget.WorldColor;
                        _lastSyncedColor = Color.clear;
                        SyncHsvFromAccentColor();
                    }
                }

                Rect closeBtnRect = new Rect(closeBtnX, _colorPickerWindowRect.y + 7f, 18f, 18f);
                // Closing returns at once, so nothing else is drawn or handled for this frame.
                if (DrawCloseButton(closeBtnRect))
                {
                    _showColorPickerWindow = false;
                    return;
                }

                GUI.Box(new Rect(_colorPickerWindowRect.x + 12f, _colorPickerWindowRect.y + 32f, _colorPickerWindowRect.width - 24f, 1f), "", _dividerStyle ?? GUI.skin.box);

                float pad = 12f;
                float startX = _colorPickerWindowRect.x + pad;
                float startY = _colorPickerWindowRect.y + 38f;
                float fullW = _colorPickerWindowRect.width - (pad * 2);

                // The sync runs on every frame before the cursors are placed. currentC is read
                // after it, so the preview, hex text and swatch highlight all reflect the same
                // colour.
                SyncHsvFromAccentColor();
                Color currentC = (ActiveColorPickerTarget == ColorPickerTarget.WorldColor) ? WorldColor : AccentColor;

                float svBoxH = 85f;
                float hueBarH = 14f;
                float previewH = 22f;
                float swatchCellH = 18f;
                float cellGap = 4f;

                Event ev = Event.current;
                // If there is no current event, the position is taken as the origin. No widget
                // below then counts as hovered, and every interaction branch is skipped because ev
                // is null.
                Vector2 mousePos = ev?.mousePosition ?? Vector2.zero;

                // ── Saturation/Value Picker Box ─────────────────────────────
                Rect svRect = new Rect(startX, startY, fullW, svBoxH);
                
                // The box is drawn one pixel larger on each side to form a border around the SV
                // area. The hue bar and the preview use the same pattern.
                GUI.Box(new Rect(svRect.x - 1, svRect.y - 1, svRect.width + 2, svRect.height + 2), "", _inputBoxStyle ?? _cardStyle);

                GUIStyle svBoxStyle = GetSvBoxStyle(_pickerHue);
                GUI.Box(svRect, "", svBoxStyle);

                // Saturation runs left to right and value runs bottom to top. With sat 0.5, val
                // 0.25 and a 200×85 box, the 12 px ring is centred 100 px in and 63.75 px down.
                float svCursorX = svRect.x + (_pickerSat * svRect.width);
                float svCursorY = svRect.y + ((1.0f - _pickerVal) * svRect.height);
                GUI.Box(new Rect(svCursorX - 6f, svCursorY - 6f, 12f, 12f), "", GetPickerRingStyle());

                // ── Hue Slider ──────────────────────────────────────────────
                Rect hueRect = new Rect(startX, svRect.yMax + 6f, fullW, hueBarH);
                GUI.Box(new Rect(hueRect.x - 1, hueRect.y - 1, hueRect.width + 2, hueRect.height + 2), "", _inputBoxStyle ?? _cardStyle);
                GUI.Box(hueRect, "", GetHueBarStyle());

                float hueCursorX = hueRect.x + (_pickerHue * hueRect.width);
                // Three nested boxes are drawn, white 6 px, black 4 px and white 2 px wide, so the
                // marker stays visible over any hue in the bar.
                DrawSolidBox(new Rect(hueCursorX - 3f, hueRect.y - 2f, 6f, hueRect.height + 4f), Color.white);
                DrawSolidBox(new Rect(hueCursorX - 2f, hueRect.y - 1f, 4f, hueRect.height + 2f), Color.black);
                DrawSolidBox(new Rect(hueCursorX - 1f, hueRect.y, 2f, hueRect.height), Color.white);

                // ── Mouse Input ─────────────────────────────────────────────
                if (ev != null)
                {
                    // A left press starts a drag in whichever of the two areas it hits, and
                    // applies that point at once. The SV box is checked first, and the event is
                    // consumed so nothing drawn later reacts to the same press.
                    if (ev.type == EventType.MouseDown && ev.button == 0)
                    {
                        if (svRect.Contains(mousePos))
                        {
                            _isDraggingSvPicker = true;
                            UpdateColorFromSv(mousePos, svRect);
                            ev.Use();
                        }
                        else if (hueRect.Contains(mousePos))
                        {
                            _isDraggingHuePicker = true;
                            UpdateColorFromHue(mousePos, hueRect);
                            ev.Use();
                        }
                    }
                    else if (ev.type == EventType.MouseUp || ev.rawType == EventType.MouseUp)
                    {
                        if (_isDraggingSvPicker || _isDraggingHuePicker)
                        {
                            // GUI styles are rebuilt only once the drag ends, and only for the
                            // accent target. During the drag only the HSV values change.
                            if (ActiveColorPickerTarget == ColorPickerTarget.GuiAccent)
                                EnsureStyles();
                        }
                        _isDraggingSvPicker = false;
                        _isDraggingHuePicker = false;
                    }
                }

                // While a drag is active, the live mouse button state is polled on every pass. The
                // drag keeps tracking the pointer even outside the box, and it ends with a style
                // rebuild when no MouseUp event reaches this code.
                if (_isDraggingSvPicker)
                {
                    if (Input.GetMouseButton(0))
                        UpdateColorFromSv(mousePos, svRect);
                    else
                    {
                        _isDraggingSvPicker = false;
                        if (ActiveColorPickerTarget == ColorPickerTarget.GuiAccent) EnsureStyles();
                    }
                }
                else if (_isDraggingHuePicker)
                {
                    if (Input.GetMouseButton(0))
                        UpdateColorFromHue(mousePos, hueRect);
                    else
                    {
                        _isDraggingHuePicker = false;
                        if (ActiveColorPickerTarget == ColorPickerTarget.GuiAccent) EnsureStyles();
                    }
                }

                // ── Color Preview Box / Copy / Hex Input ───────────────────────
                float previewRowY = hueRect.yMax + 8f;
                float previewW = 34f;
                Rect previewRect = new Rect(startX, previewRowY, previewW, previewH);

                GUI.Box(new Rect(previewRect.x - 1, previewRect.y - 1, previewRect.width + 2, previewRect.height + 2), "", _inputBoxStyle ?? _cardStyle);
                DrawSolidBox(previewRect, currentC);
                DrawRectOutline(previewRect, 1f, new Color(1f, 1f, 1f, 0.4f));

                float hexW = 30f;
                float hexInputW = 70f;
                GUI.Label(new Rect(previewRect.xMax + 5f, previewRowY + 2f, hexW, 18f), "HEX:", _hintStyle);
                Rect hexRect = new Rect(previewRect.xMax + 5f + hexW, previewRowY, hexInputW, previewH);

                // A click in the hex box starts editing, seeded with the current colour's hex. A
                // click elsewhere inside the window keeps editing active; only a click outside the
                // whole window ends it.
                if (ev != null && ev.type == EventType.MouseDown && ev.button == 0)
                {
                    if (hexRect.Contains(mousePos))
                    {
                        _isEditingHexInput = true;
                        _hexInputStr = ColorToHex(currentC);
                        ev.Use();
                    }
                    else if (_isEditingHexInput && !_colorPickerWindowRect.Contains(mousePos))
                    {
                        _isEditingHexInput = false;
                    }
                }

                if (ev != null && _isEditingHexInput && ev.type == EventType.KeyDown)
                {
                    // Backspace removes the last character and reapplies the shorter string, so
                    // the colour follows every edit, not just the final one.
                    if (IsBackspaceEvent(ev))
                    {
                        if (_hexInputStr.Length > 0)
                        {
                            _hexInputStr = _hexInputStr.Substring(0, _hexInputStr.Length - 1);
                            ApplyHexInput(_hexInputStr);
                        }
                    }
                    else if (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter || ev.keyCode == KeyCode.Escape)
                    {
                        // Enter and Escape both apply the buffer and leave edit mode. Escape does
                        // not restore the previous colour.
                        ApplyHexInput(_hexInputStr);
                        _isEditingHexInput = false;
                        ev.Use();
                    }
                    else if (IsTypedCharEvent(ev, out char c))
                    {
                        // Only hex digits are accepted, plus '#' as the very first character. The
                        // buffer is capped at 7 characters, which fits '#' followed by six digits.
                        // Letters are stored upper-case, and each accepted key reapplies the
                        // colour at once.
                        if (((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F') || (c == '#' && _hexInputStr.Length == 0)) && _hexInputStr.Length < 7)
                        {
                            _hexInputStr += char.ToUpperInvariant(c);
                            ApplyHexInput(_hexInputStr);
                            ev.Use();
                        }
                    }
                }

                GUI.Box(hexRect, "", _isEditingHexInput ? (_inputBoxFocusStyle ?? _cardStyle) : (_inputBoxStyle ?? _cardStyle));
                // While editing, the raw buffer is shown with a trailing underscore as a caret.
                // Otherwise the hex of the live colour is shown.
                string displayHexStr = _isEditingHexInput ? _hexInputStr + "_" : ColorToHex(currentC);
                GUI.Label(hexRect, displayHexStr, _textFieldStyle);

                float actionStartX = hexRect.xMax + 6f;
                // The Copy and Paste buttons share whatever width is left on the row after the
                // preview, label and hex box, which take 145 px. With fullW 236, availW is 91 and
                // each button is (91-4)/2 = 43.5 px wide. The width never drops below 42.
                float availW = fullW - (actionStartX - startX);
                float actionGap = 4f;
                float actionBtnW = Mathf.Max(42f, (availW - actionGap) / 2f);
                
                Rect copyBtnRect = new Rect(actionStartX, previewRowY, actionBtnW, previewH);
                Rect pasteBtnRect = new Rect(actionStartX + actionBtnW + actionGap, previewRowY, actionBtnW, previewH);

                if (DrawButton(copyBtnRect, "Copy"))
                {
                    string copyStr = ColorToHex(currentC);
                    GUIUtility.systemCopyBuffer = copyStr;
                    TriggerNotification("Color Copied", copyStr, NotificationType.Info, 4f);
                }
                if (DrawButton(pasteBtnRect, "Paste"))
                {
                    // Pasting ignores empty or unparsable clipboard text silently. A success
                    // applies the colour, resyncs HSV, rebuilds styles for the accent target and
                    // shows a notification.
                    string pasteStr = (GUIUtility.systemCopyBuffer ?? "").Trim();
                    if (!string.IsNullOrEmpty(pasteStr) && TryParseHex(pasteStr, out Color pastedC))
                    {
                        ApplyActivePickerColor(pastedC);
                        _lastSyncedColor = Color.clear;
                        SyncHsvFromAccentColor();
                        if (ActiveColorPickerTarget == ColorPickerTarget.GuiAccent) EnsureStyles();
                        TriggerNotification("Color Pasted", pasteStr, NotificationType.Success, 4f);
                    }
                }

                // ── Curated Swatch Row ──────────────────────
                float swatchStartY = previewRowY + previewH + 8f;
                // Eight swatches fit in each row, with seven 4 px gaps. With fullW 236, each cell
                // is (236-28)/8 = 26 px wide. Index 10 falls at row 1, column 2.
                float swatchSize = (fullW - (cellGap * 7)) / 8f;
                Color savedColor = GUI.color;

                for (int i = 0; i < CuratedPalette.Length; i++)
                {
                    int row = i / 8;
                    int col = i % 8;
                    Rect swatchRect = new Rect(startX + col * (swatchSize + cellGap), swatchStartY + row * (swatchCellH + cellGap), swatchSize, swatchCellH);
                    Color swColor = CuratedPalette[i];

                    bool isHovering = swatchRect.Contains(mousePos);
                    // A swatch counts as selected when every RGB channel is within 0.04 of the
                    // current colour; alpha is ignored. More than one swatch can be outlined as
                    // active at the same time.
                    bool isActive = Mathf.Abs(currentC.r - swColor.r) < 0.04f && Mathf.Abs(currentC.g - swColor.g) < 0.04f && Mathf.Abs(currentC.b - swColor.b) < 0.04f;

                    DrawSolidBox(swatchRect, swColor);

                    if (isActive)
                        DrawRectOutline(swatchRect, 2f, Color.white);
                    else if (isHovering)
                        DrawRectOutline(swatchRect, 1f, new Color(1f, 1f, 1f, 0.75f));
                    else
                        DrawRectOutline(swatchRect, 1f, new Color(0f, 0f, 0f, 0.4f));

                    if (ev != null && ev.type == EventType.MouseDown && ev.button == 0 && isHovering)
                    {
                        ApplyActivePickerColor(swColor);
                        _lastSyncedColor = Color.clear;
                        SyncHsvFromAccentColor();
                        if (ActiveColorPickerTarget == ColorPickerTarget.GuiAccent) EnsureStyles();
                        ev.Use();
                    }
                }
                // GUI.color is put back to the value saved before the loop, so any tint set while
                // drawing swatches does not leak into later GUI.
                GUI.color = savedColor;

                // This runs last, after every widget inside has handled the press. It then
                // consumes any remaining mouse-down over the window, so GUI drawn after this
                // window does not also receive the click.
                if (Event.current != null && Event.current.type == EventType.MouseDown &&
                    _colorPickerWindowRect.Contains(Event.current.mousePosition))
                    Event.current.Use();
            }
            catch (Exception ex) { Debug.LogError("[SyndicateGUI] DrawColorPickerWindow error: " + ex); }
        }

        /// <summary>
        /// Edits the lobby host search text directly in LobbyHostSearchFeature.SearchQuery and
        /// calls SetSearchQuery after each change. The window's height is recomputed on every
        /// frame. On an error the window is hidden, not just logged.
        /// </summary>
        private void DrawLobbyHostSearchWindow()
        {
            try
            {
                HandleWindowDragging("lobby_host_search", ref _lobbyHostSearchWindowRect, ref _isDraggingLobbyHostSearchWindow, ref _lobbyHostSearchWindowDragOffset, 34f);
                GUI.Box(_lobbyHostSearchWindowRect, "", _windowStyle);

                GUIStyle titleLabelStyle = new GUIStyle(_titleStyle ?? GUI.skin.label) { fontSize = 12, fontStyle = FontStyle.Bold };
                GUI.Label(new Rect(_lobbyHostSearchWindowRect.x + 14f, _lobbyHostSearchWindowRect.y + 8f, _lobbyHostSearchWindowRect.width - 45f, 22f), "Lobby Host Search", titleLabelStyle);

                Rect closeBtnRect = new Rect(_lobbyHostSearchWindowRect.x + _lobbyHostSearchWindowRect.width - 26f, _lobbyHostSearchWindowRect.y + 7f, 18f, 18f);
                if (DrawCloseButton(closeBtnRect))
                {
                    // Edit mode is cleared as well, so keystrokes are not captured after the
                    // window closes.
                    _showLobbyHostSearchWindow = false;
                    _isEditingLobbyHostSearch = false;
                    return;
                }

                GUI.Box(new Rect(_lobbyHostSearchWindowRect.x + 12f, _lobbyHostSearchWindowRect.y + 32f, _lobbyHostSearchWindowRect.width - 24f, 1f), "", _dividerStyle);

                float pad = 12f;
                float startX = _lobbyHostSearchWindowRect.x + pad;
                float startY = _lobbyHostSearchWindowRect.y + 40f;
                float contentW = _lobbyHostSearchWindowRect.width - (pad * 2);

                float boxH = 28f;
                Rect inputRect = new Rect(startX, startY, contentW, boxH);

                Event ev = Event.current;
                // Any mouse button counts here. A press inside the box starts editing, and a press
                // anywhere else, even inside the window, stops it.
                if (ev != null && ev.type == EventType.MouseDown)
                {
                    if (inputRect.Contains(ev.mousePosition))
                    {
                        _isEditingLobbyHostSearch = true;
                    }
                    else if (_isEditingLobbyHostSearch)
                    {
                        _isEditingLobbyHostSearch = false;
                    }
                }

                if (ev != null && _isEditingLobbyHostSearch && ev.type == EventType.KeyDown)
                {
                    // Paste is checked before the other key cases. Each non-control character is
                    // appended until the 32-character limit is reached, and SetSearchQuery is then
                    // called once with the result.
                    if (IsPasteEvent(ev, out string pasteStr))
                    {
                        foreach (char c in pasteStr ?? "")
                        {
                            if (!char.IsControl(c) && LobbyHostSearchFeature.SearchQuery.Length < 32)
                                LobbyHostSearchFeature.SearchQuery += c;
                        }
                        LobbyHostSearchFeature.SetSearchQuery(LobbyHostSearchFeature.SearchQuery);
                        ev.Use();
                    }
                    else if (IsBackspaceEvent(ev))
                    {
                        if (LobbyHostSearchFeature.SearchQuery.Length > 0)
                        {
                            LobbyHostSearchFeature.SearchQuery = LobbyHostSearchFeature.SearchQuery.Substring(0, LobbyHostSearchFeature.SearchQuery.Length - 1);
                            LobbyHostSearchFeature.SetSearchQuery(LobbyHostSearchFeature.SearchQuery);
                        }
                        // The backspace is consumed even when the query is already empty.
                        ev.Use();
                    }
                    else if (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter || ev.keyCode == KeyCode.Escape)
                    {
                        _isEditingLobbyHostSearch = false;
                        ev.Use();
                    }
                    else if (IsTypedCharEvent(ev, out char c) && LobbyHostSearchFeature.SearchQuery.Length < 32)
                    {
                        LobbyHostSearchFeature.SearchQuery += c;
                        LobbyHostSearchFeature.SetSearchQuery(LobbyHostSearchFeature.SearchQuery);
                        ev.Use();
                    }
                }

                GUI.Box(inputRect, "", _isEditingLobbyHostSearch ? (_inputBoxFocusStyle ?? _cardStyle) : (_inputBoxStyle ?? _cardStyle));

                float iconSz = 14f;
                Rect searchIconRect = new Rect(startX + 8f, startY + ((boxH - iconSz) / 2f), iconSz, iconSz);
                if (_iconSearchStyle != null)
                {
                    GUI.Box(searchIconRect, "", _iconSearchStyle);
                }
                else
                {
                    GUI.Label(searchIconRect, "🔍", _hintStyle ?? GUI.skin.label);
                }

                bool hasQuery = !string.IsNullOrEmpty(LobbyHostSearchFeature.SearchQuery);
                // The text area shrinks by 22 px only while there is a query, which leaves room
                // for the clear button.
                float clearBtnW = hasQuery ? 22f : 0f;
                Rect textRect = new Rect(startX + 26f, startY + 4f, contentW - 30f - clearBtnW, 20f);

                // The placeholder appears only when the query is empty and the box is not focused.
                // A focused empty box shows just the underscore caret.
                if (!hasQuery && !_isEditingLobbyHostSearch)
                {
                    GUIStyle placeholderStyle = _hintStyle ?? GUI.skin.label;
                    GUI.Label(textRect, "<color=#555C6E>Search host nickname...</color>", placeholderStyle);
                }
                else
                {
                    GUIStyle textStyle = _itemTitleStyle ?? GUI.skin.label;
                    GUI.Label(textRect, _isEditingLobbyHostSearch ? LobbyHostSearchFeature.SearchQuery + "_" : LobbyHostSearchFeature.SearchQuery, textStyle);
                }

                if (hasQuery)
                {
                    Rect clearRect = new Rect(startX + contentW - 24f, startY + 3f, 20f, 22f);
                    if (DrawButton(clearRect, "✕"))
                    {
                        // The clear button goes through SetSearchQuery("") instead of assigning
                        // SearchQuery directly.
                        LobbyHostSearchFeature.SetSearchQuery("");
                    }
                }

                // Advance cursor and finalize window height tightly
                startY += boxH + 12f;
                // The height is set to fit the single input row: 40 px header, 28 px box and 12 px
                // bottom padding, which gives 80 px.
                _lobbyHostSearchWindowRect.height = startY - _lobbyHostSearchWindowRect.y;

                if (Event.current != null && Event.current.type == EventType.MouseDown &&
                    _lobbyHostSearchWindowRect.Contains(Event.current.mousePosition))
                    Event.current.Use();
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[Syndicate] DrawLobbyHostSearchWindow error: " + ex.Message);
                // Clearing the show flag closes the window after any drawing error.
                _showLobbyHostSearchWindow = false;
            }
        }

        /// <summary>
        /// Lays out the pet window top-down: a no-pet hint, mode toggles, joystick size controls,
        /// then a scrollable list of other live players, each with Follow and Pet buttons. The
        /// window height is set from the final Y position on every frame, so it grows and shrinks
        /// with the player count.
        /// </summary>
        private void DrawPetHandWindow()
        {
            try
            {
                HandleWindowDragging("pet_hand", ref _petHandWindowRect, ref _isDraggingPetHandWindow, ref _petHandWindowDragOffset, 34f);
                // The frame is drawn only when _windowStyle exists. The other two windows fall
                // back to other styles, or pass it unchecked.
                if (_windowStyle != null) GUI.Box(_petHandWindowRect, "", _windowStyle);

                GUIStyle titleLabelStyle = new GUIStyle(_titleStyle ?? GUI.skin.label) { fontSize = 12, fontStyle = FontStyle.Bold };
                GUI.Label(new Rect(_petHandWindowRect.x + 14f, _petHandWindowRect.y + 8f, _petHandWindowRect.width - 45f, 22f), "Pet Hand", titleLabelStyle);

                Rect closeBtnRect = new Rect(_petHandWindowRect.x + _petHandWindowRect.width - 26f, _petHandWindowRect.y + 7f, 18f, 18f);
                if (DrawCloseButton(closeBtnRect))
                {
                    _showPetHandWindow = false;
                    return;
                }

                GUI.Box(new Rect(_petHandWindowRect.x + 12f, _petHandWindowRect.y + 32f, _petHandWindowRect.width - 24f, 1f), "", _dividerStyle);

                float pad = 12f;
                float startX = _petHandWindowRect.x + pad;
                float startY = _petHandWindowRect.y + 38f;
                float contentW = _petHandWindowRect.width - (pad * 2);

                PlayerControl local = PlayerControl.LocalPlayer;
                // The hint is informational only. The controls below are still drawn and still
                // usable when there is no pet.
                if (!PetHandFeatures.HasPet(local))
                {
                    GUI.Label(new Rect(startX, startY, contentW, 20f), "No pet equipped (equip a pet in wardrobe)", _hintStyle);
                    startY += 24f;
                }

                float btnH = 22f;
                float halfW = (contentW - 6f) / 2f;
                // A mode shows as active only when PetHandFeatures.On is also set, so the button
                // labels do not claim a mode after the feature has been stopped.
                bool manualActive = PetHandFeatures.On && PetHandFeatures.Manual;
                if (DrawButton(new Rect(startX, startY, halfW, btnH), manualActive ? "Manual: On" : "Manual Joystick", manualActive)) PetHandFeatures.ToggleManual();
                if (DrawButton(new Rect(startX + halfW + 6f, startY, halfW, btnH), "Stop", false, false, true)) PetHandFeatures.Stop();
                startY += btnH + 6f;

                bool distortActive = PetHandFeatures.On && PetHandFeatures.Distort;
                if (DrawButton(new Rect(startX, startY, contentW, btnH), distortActive ? "Pet Distort: On" : "Pet Distort", distortActive)) PetHandFeatures.ToggleDistort();
                startY += btnH + 6f;

                GUI.Box(new Rect(startX, startY, contentW, 1f), "", _dividerStyle);
                startY += 8f;

                float labelW = 125f;
                GUI.Label(new Rect(startX, startY + 1f, labelW, 20f), $"Joystick Size: {Mathf.RoundToInt(PetHandFeatures.JoystickRadius)}", _itemTitleStyle ?? GUI.skin.label);
                float smallBtnW = 20f;
                float xOffset = startX + labelW;
                // Each press changes the radius by 5 px, and the value is clamped to the range 25
                // to 90.
                if (DrawButton(new Rect(xOffset, startY, smallBtnW, 20f), "-")) PetHandFeatures.JoystickRadius = Mathf.Clamp(PetHandFeatures.JoystickRadius - 5f, 25f, 90f);
                xOffset += smallBtnW + 4f;
                if (DrawButton(new Rect(xOffset, startY, smallBtnW, 20f), "+")) PetHandFeatures.JoystickRadius = Mathf.Clamp(PetHandFeatures.JoystickRadius + 5f, 25f, 90f);
                xOffset += smallBtnW + 8f;
                // Reset Pos takes the rest of the row after the 125 px label and the two 20 px
                // buttons with their gaps (177 px in all), so resetW = contentW - 177.
                float resetW = contentW - (xOffset - startX);
                if (DrawButton(new Rect(xOffset, startY, resetW, 20f), "Reset Pos")) PetHandFeatures.ResetJoystickPos();
                startY += 26f;

                GUI.Box(new Rect(startX, startY, contentW, 1f), "", _dividerStyle);
                startY += 8f;

                Il2CppSystem.Collections.Generic.List<PlayerControl> players = PlayerControl.AllPlayerControls;
                List<PlayerControl> list = new List<PlayerControl>();
                if (players != null)
                {
                    for (int i = 0; i < players.Count; i++)
                    {
                        PlayerControl p = players[i];
                        // Null entries, the local player, entries without Data and disconnected
                        // players are all skipped. Dead players stay in the list and are tagged
                        // below.
                        if (p != null && p != local && p.Data != null && !p.Data.Disconnected)
                            list.Add(p);
                    }
                }

                if (list.Count == 0)
                {
                    GUI.Label(new Rect(startX, startY, contentW, 20f), "No other players in game", _hintStyle);
                    startY += 24f;
                }
                else
                {
                    float itemH = 26f;
                    float maxScrollH = 160f;
                    // The view grows with the list up to 160 px, then scrolls. With 8 players the
                    // content is 208 px, the view is 160 px, the scroll range is 0 to 48, and 6 px
                    // is reserved on the right.
                    float viewH = Mathf.Min(list.Count * itemH, maxScrollH);
                    float contentH = list.Count * itemH;

                    Rect scrollViewRect = new Rect(startX, startY, contentW, viewH);
                    Rect scrollContentRect = new Rect(0f, 0f, contentW - (contentH > viewH ? 6f : 0f), contentH);

                    Event ev = Event.current;
                    if (ev != null && scrollViewRect.Contains(ev.mousePosition) && ev.type == EventType.ScrollWheel)
                    {
                        // The wheel is handled by hand, since the scroll view has no scrollbars.
                        // Each unit of delta moves the list by 20 px, and the position is clamped
                        // on every frame, even without input.
                        _petHandScrollPos.y += ev.delta.y * 20f;
                        ev.Use();
                    }
                    _petHandScrollPos.y = Mathf.Clamp(_petHandScrollPos.y, 0f, Mathf.Max(0f, contentH - viewH));

                    _petHandScrollPos = GUI.BeginScrollView(scrollViewRect, _petHandScrollPos, scrollContentRect, GUIStyle.none, GUIStyle.none);

                    float itemY = 0f;
                    float innerW = scrollContentRect.width;
                    float actionBtnW = 68f;
                    for (int i = 0; i < list.Count; i++)
                    {
                        PlayerControl p = list[i];
                        if (p == null || p.Data == null) continue;

                        byte targetId = p.PlayerId;
                        string hex = GetPlayerColorHex(p);
                        string cleanName = SyndicateNameColor.Strip(p.Data.PlayerName);
                        string displayName = $"<color={hex}>{cleanName}</color>";
                        // A player is marked as host when the owning client id matches the
                        // client's HostId.
                        if (AmongUsClient.Instance != null && p.OwnerId == AmongUsClient.Instance.HostId)
                            displayName += " <color=#FFAA00>[H]</color>";
                        if (p.Data.IsDead) displayName += " <color=#888888>(Dead)</color>";

                        // The name gets whatever width is left after two 68 px buttons and their
                        // gaps. Rich text is enabled so the colour tags and markers render.
                        float textW = innerW - ((actionBtnW * 2f) + 8f);
                        GUIStyle nameStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleLeft, fontSize = 11, richText = true };
                        GUI.Label(new Rect(0f, itemY + 2f, textW, 22f), displayName, nameStyle);

                        bool isFollow = PetHandFeatures.IsFollow(targetId);
                        // Both buttons act as toggles. Pressing an active one calls Stop, and
                        // pressing an inactive one starts Chase or Grab for that player.
                        if (DrawButton(new Rect(textW, itemY + 1f, actionBtnW, 22f), "Follow", isFollow)) { if (isFollow) PetHandFeatures.Stop(); else PetHandFeatures.Chase(p); }

                        bool isTarget = PetHandFeatures.IsTarget(targetId);
                        if (DrawButton(new Rect(textW + actionBtnW + 4f, itemY + 1f, actionBtnW, 22f), "Pet", isTarget)) { if (isTarget) PetHandFeatures.Stop(); else PetHandFeatures.Grab(p); }

                        itemY += itemH;
                    }
                    GUI.EndScrollView();
                    startY += viewH + 6f;
                }

                // An extra 8 px is added below the last row as bottom padding.
                _petHandWindowRect.height = (startY - _petHandWindowRect.y) + 8f;

                if (Event.current != null && Event.current.type == EventType.MouseDown &&
                    _petHandWindowRect.Contains(Event.current.mousePosition))
                    Event.current.Use();
            }
            catch (Exception ex)
            {
                // Errors are logged by message only, and the window is hidden.
                Debug.LogWarning("[Syndicate] DrawPetHandWindow error: " + ex.Message);
                _showPetHandWindow = false;
            }
        }

        /// <summary>
        /// Meant to be called once per frame. Frames are counted on unscaled time and the readout
        /// is refreshed about every 0.35 s. For example, 21 frames in 0.35 s gives 60. The result
        /// is never below 1.
        /// </summary>
        private void UpdateWatermarkFps()
        {
            _fpsFrameCount++;
            _fpsUpdateTimer += Time.unscaledDeltaTime;
            if (_fpsUpdateTimer >= 0.35f)
            {
                _fpsDisplay = Mathf.Max(1, Mathf.RoundToInt(_fpsFrameCount / _fpsUpdateTimer));
                _fpsFrameCount = 0;
                _fpsUpdateTimer = 0f;
            }
        }

        /// <summary>
        /// A missing client or connection, or any exception, gives 0. Negative values are raised to
        /// 0.
        /// </summary>
        private int GetCurrentPing()
        {
            try
            {
                if (AmongUsClient.Instance != null && AmongUsClient.Instance.connection != null)
                {
                    return Mathf.Max(0, AmongUsClient.Instance.Ping);
                }
            }
            catch { }
            return 0;
        }

        /// <summary>
        /// Uses the in-game name first, then the saved customization name, then "Player". The
        /// chosen name is passed through SanitizePlayerName, and any exception returns "Player"
        /// unsanitized.
        /// </summary>
        private string GetLocalPlayerName()
        {
            try
            {
                string name = "Player";
                PlayerControl local = PlayerControl.LocalPlayer;
                if (local != null && local.Data != null && !string.IsNullOrEmpty(local.Data.PlayerName))
                {
                    name = local.Data.PlayerName;
                }
                else if (DataManager.Player?.Customization?.Name != null)
                {
                    name = DataManager.Player.Customization.Name;
                }
                return SyndicateNameColor.SanitizePlayerName(name);
            }
            catch { }
            return "Player";
        }

        // Starts at #3B82F6, the Info notification colour.
        public Color AccentColor = new Color(59f / 255f, 130f / 255f, 246f / 255f, 1f);
        public Color WorldColor = new Color(0.1f, 0.1f, 0.1f, 1f);
        public ColorPickerTarget ActiveColorPickerTarget = ColorPickerTarget.GuiAccent;

        // Two rows of eight swatches.
        public static readonly Color[] CuratedPalette =
        {
            new Color32(0x3B, 0x82, 0xF6, 0xFF), new Color32(0x63, 0x66, 0xF1, 0xFF), new Color32(0x8B, 0x5C, 0xF6, 0xFF), new Color32(0xEC, 0x48, 0x99, 0xFF),
            new Color32(0xEF, 0x44, 0x44, 0xFF), new Color32(0xF9, 0x73, 0x16, 0xFF), new Color32(0xF5, 0x9E, 0x0B, 0xFF), new Color32(0xEA, 0xB3, 0x08, 0xFF),
            new Color32(0x84, 0xCC, 0x16, 0xFF), new Color32(0x22, 0xC5, 0x5E, 0xFF), new Color32(0x10, 0xB9, 0x81, 0xFF), new Color32(0x14, 0xB8, 0xA6, 0xFF),
            new Color32(0x06, 0xB6, 0xD4, 0xFF), new Color32(0x0E, 0xA5, 0xE9, 0xFF), new Color32(0xF1, 0xF5, 0xF9, 0xFF), new Color32(0x64, 0x74, 0x8B, 0xFF),
        };

        // The picker's content is 236 px wide; the search window's height is recomputed to 80.
        private Rect _colorPickerWindowRect = new Rect(260f, 200f, 260f, 236f);
        private Rect _lobbyHostSearchWindowRect = new Rect(540f, 200f, 260f, 80f);
        private Rect _petHandWindowRect = new Rect(820f, 200f, 300f, 200f);
        private bool _showColorPickerWindow, _showLobbyHostSearchWindow, _showPetHandWindow;
        private bool _isDraggingColorPickerWindow, _isDraggingLobbyHostSearchWindow, _isDraggingPetHandWindow;
        private Vector2 _colorPickerWindowDragOffset, _lobbyHostSearchWindowDragOffset, _petHandWindowDragOffset;
        private string _draggingWindowId;
        private bool _isEditingHexInput, _isEditingLobbyHostSearch;
        private bool _isDraggingSvPicker, _isDraggingHuePicker;
        private float _pickerHue, _pickerSat, _pickerVal;
        private Color _lastSyncedColor = Color.clear;
        private string _hexInputStr = "";
        private Vector2 _petHandScrollPos;
        private int _fpsFrameCount;
        private float _fpsUpdateTimer;
        private int _fpsDisplay;

        /// <summary>
        /// Drags a window by its top titleHeight pixels, as DrawWatermarkHUD drags the watermark,
        /// and keeps it on screen. The press is not consumed, so title-bar buttons still get it.
        /// </summary>
        private void HandleWindowDragging(string id, ref Rect rect, ref bool dragging, ref Vector2 offset, float titleHeight)
        {
            Event ev = Event.current;
            if (ev == null) return;
            if (ev.type == EventType.MouseDown && ev.button == 0)
            {
                if (_draggingWindowId == null && new Rect(rect.x, rect.y, rect.width, titleHeight).Contains(ev.mousePosition))
                {
                    dragging = true;
                    _draggingWindowId = id;
                    offset = ev.mousePosition - new Vector2(rect.x, rect.y);
                }
            }
            else if (dragging && (ev.type == EventType.MouseUp || ((ev.type == EventType.MouseDrag || ev.type == EventType.Repaint) && !Input.GetMouseButton(0))))
            {
                dragging = false;
                _draggingWindowId = null;
            }
            else if (dragging && (ev.type == EventType.MouseDrag || ev.type == EventType.Repaint))
            {
                rect.x = Mathf.Clamp(ev.mousePosition.x - offset.x, 0f, Screen.width - rect.width);
                rect.y = Mathf.Clamp(ev.mousePosition.y - offset.y, 0f, Screen.height - rect.height);
            }
        }

        /// <summary>True when a left press lands inside; the press is then consumed.</summary>
        private bool DrawButton(Rect rect, string label, bool active = false, bool compact = false, bool danger = false)
        {
            GUIStyle style = new GUIStyle(active ? _buttonActiveStyle : danger ? _buttonDangerStyle : _buttonStyle) { fontSize = compact ? 10 : 11 };
            GUI.Box(rect, label, style);
            Event ev = Event.current;
            if (ev == null || ev.type != EventType.MouseDown || ev.button != 0 || !rect.Contains(ev.mousePosition)) return false;
            ev.Use();
            return true;
        }

        private bool DrawCloseButton(Rect rect)
        {
            if (!DrawButton(rect, "✕", false, false, true)) return false;
            // The press began a title-bar drag too; a closed window must not keep it.
            _isDraggingColorPickerWindow = _isDraggingLobbyHostSearchWindow = _isDraggingPetHandWindow = false;
            _draggingWindowId = null;
            return true;
        }

        private void DrawSolidBox(Rect rect, Color color)
        {
            Color old = GUI.color;
            GUI.color = color;
            GUI.Box(rect, "", _solidStyle);
            GUI.color = old;
        }

        private void DrawRectOutline(Rect rect, float thickness, Color color)
        {
            DrawSolidBox(new Rect(rect.x, rect.y, rect.width, thickness), color);
            DrawSolidBox(new Rect(rect.x, rect.yMax - thickness, rect.width, thickness), color);
            DrawSolidBox(new Rect(rect.x, rect.y + thickness, thickness, rect.height - thickness * 2f), color);
            DrawSolidBox(new Rect(rect.xMax - thickness, rect.y + thickness, thickness, rect.height - thickness * 2f), color);
        }

        private static bool IsBackspaceEvent(Event ev) => ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Backspace || ev.character == '\b');

        private static bool IsTypedCharEvent(Event ev, out char c)
        {
            c = ev.character;
            return ev.type == EventType.KeyDown && c != '\0' && !char.IsControl(c);
        }

        private static bool IsPasteEvent(Event ev, out string text)
        {
            bool paste = ev.type == EventType.KeyDown && ev.keyCode == KeyCode.V && (ev.control || ev.command);
            text = paste ? GUIUtility.systemCopyBuffer : null;
            return paste;
        }

        private static string ColorToHex(Color c)
        {
            Color32 c32 = c;
            return $"#{c32.r:X2}{c32.g:X2}{c32.b:X2}";
        }

        /// <summary>Six hex digits, '#' optional; anything else is false.</summary>
        private static bool TryParseHex(string text, out Color color)
        {
            color = Color.clear;
            string hex = (text ?? "").StartsWith("#") ? text.Substring(1) : (text ?? "");
            if (hex.Length != 6 || !uint.TryParse(hex, System.Globalization.NumberStyles.AllowHexSpecifier, null, out uint v)) return false;
            color = new Color32((byte)(v >> 16), (byte)(v >> 8), (byte)v, 255);
            return true;
        }

        private void ApplyHexInput(string text)
        {
            if (!TryParseHex(text, out Color c)) return;
            ApplyActivePickerColor(c);
            _lastSyncedColor = Color.clear;
            SyncHsvFromAccentColor();
        }

        /// <summary>Sets the colour that ActiveColorPickerTarget names; the world colour tints the main camera.</summary>
        private void ApplyActivePickerColor(Color c)
        {
            if (ActiveColorPickerTarget == ColorPickerTarget.WorldColor)
            {
                WorldColor = c;
                if (Camera.main != null) Camera.main.backgroundColor = c;
            }
            else AccentColor = c;
        }

        private void SyncHsvFromAccentColor()
        {
            if (_isDraggingSvPicker || _isDraggingHuePicker) return;
            Color target = ActiveColorPickerTarget == ColorPickerTarget.WorldColor ? WorldColor : AccentColor;
            if (target == _lastSyncedColor) return;
            Color.RGBToHSV(target, out _pickerHue, out _pickerSat, out _pickerVal);
            _lastSyncedColor = target;
        }

        private void UpdateColorFromSv(Vector2 mouse, Rect svRect)
        {
            _pickerSat = Mathf.Clamp01((mouse.x - svRect.x) / svRect.width);
            _pickerVal = 1f - Mathf.Clamp01((mouse.y - svRect.y) / svRect.height);
            ApplyPickerHsv();
        }

        private void UpdateColorFromHue(Vector2 mouse, Rect hueRect)
        {
            _pickerHue = Mathf.Clamp01((mouse.x - hueRect.x) / hueRect.width);
            ApplyPickerHsv();
        }

        // The synced colour is set too, so the next sync keeps the hue of a grey.
        private void ApplyPickerHsv()
        {
            _lastSyncedColor = Color.HSVToRGB(_pickerHue, _pickerSat, _pickerVal);
            ApplyActivePickerColor(_lastSyncedColor);
        }
    }
}
