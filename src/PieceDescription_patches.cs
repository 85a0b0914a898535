/*
 * Adds a hotkey help panel beside the HUD's selected-piece info and lowers the piece description's
 * font cap while the hoe is in use. A postfix on Hud.SetupPieceInfo drives everything: it sets the
 * description size, asks for the panel text, and either hides the panel when that text is empty or
 * builds it lazily. The panel is built by cloning the description text object and the left panel's
 * background. The text is assembled from the configured key bindings for each kind of piece, and
 * cached by prefab name until any setting in the mod's ConfigFile changes. The panel, its text and
 * the saved description size are static and shared across calls.
 */
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

namespace MyDirtyHoe
{
    internal static class PieceDescription_Patches
    {
        /// <summary>
        /// ConfigFile whose SettingChanged event already clears Cache; it is compared by reference,
        /// so a replaced ConfigFile gets its own handler.
        /// </summary>
        private static ConfigFile _subscribed;

        private const string PanelName = "MyDirtyHoe_Hotkeys";
        /// <summary>
        /// Panel width in UI units; the height follows the left panel through the stretched
        /// vertical anchors.
        /// </summary>
        private const float PanelWidth = 300f;
        /// <summary>
        /// Horizontal gap between the left panel's right edge and this panel.
        /// </summary>
        private const float PanelGap = 8f;
        /// <summary>
        /// Inset of the text area from each panel edge.
        /// </summary>
        private const float PanelPadding = 10f;

        // auto-sizing range of the hotkey panel text
        private const float FontSize = 14f;
        /// <summary>
        /// Auto-sizing shrinks the text from 14 down to 8; text that still does not fit is
        /// truncated.
        /// </summary>
        private const float MinFontSize = 8f;

        // size cap of the description body while the hoe is in use
        private const float DescriptionFontSize = 18f;

        /// <summary>
        /// Created once by EnsurePanel and reused; stays null until EnsurePanel succeeds.
        /// </summary>
        private static RectTransform _panel;
        private static TMP_Text _panelText;

        // The description body and its own cap, so the cap can be restored when
        // the hoe is not in use, since the text object is reused for every piece.
        private static TMP_Text _description;
        /// <summary>
        /// Captured only when a different description object arrives.
        /// </summary>
        private static float _vanillaDescriptionSize;

        /// <summary>
        /// Caps the description at 18 for the hoe and otherwise restores the saved cap. For
        /// example, an object first seen with fontSizeMax 24 saves 24, gets 18 while hoeing, and
        /// gets 24 again afterwards.
        /// </summary>
        private static void SetDescriptionSize(TMP_Text description, bool hoe)
        {
            if (description == null)
                return;

            if (description != _description)
            {
                _description = description;
                _vanillaDescriptionSize = description.fontSizeMax;
            }

            float wanted = hoe ? DescriptionFontSize : _vanillaDescriptionSize;
            if (description.fontSizeMax != wanted)
                description.fontSizeMax = wanted;
        }

        /// <summary>
        /// An empty string means no panel; the postfix hides the panel whenever it gets one,
        /// including when BuildHotkeyText finds no lines for a piece.
        /// </summary>
        private static string GetPanelText(Piece piece)
        {
            if (piece == null || !MainConfig.modEnabled.Value || !MainConfig.showHotkeysInPieces.Value
                || !Selection_Patches.IsUsingHoe(Player.m_localPlayer))
                return "";

            return GetHotkeyText(piece);
        }

        // clones the left panel's own background and text object, so the panel
        // picks up the look the vanilla panel already has
        private static bool EnsurePanel(Hud hud)
        {
            // Unity's null check is also true for destroyed objects, so a destroyed panel is
            // rebuilt here.
            if (_panel != null && _panelText != null)
                return true;

            TMP_Text source = hud.m_pieceDescription;
            // With no SelectedInfo ancestor, FindAncestor yields the description's grandparent
            // instead.
            Transform left = source == null ? null : FindAncestor(source.transform, "SelectedInfo");
            // Returning false leaves _panel null, so the next postfix tries again.
            if (left == null)
                return false;

            GameObject panelObject = new GameObject(PanelName, typeof(RectTransform))
            {
                layer = left.gameObject.layer
            };
            _panel = panelObject.transform as RectTransform;

            // worldPositionStays false keeps the local layout values set below relative to the
            // left panel.
            _panel.SetParent(left, false);

            // anchored to the right edge of the left panel, pivot on its own left
            // edge, so it sits beside it with the same height
            _panel.anchorMin = new Vector2(1f, 0f);
            // Anchors at x 1 with y from 0 to 1 and a pivot at x 0 put the panel's left edge on
            // the left panel's right edge. The anchored offset then moves it 8 units right, and
            // sizeDelta (300, 0) gives it a width of 300 and the parent's full height.
            _panel.anchorMax = new Vector2(1f, 1f);
            _panel.pivot = new Vector2(0f, 0.5f);
            _panel.anchoredPosition = new Vector2(PanelGap, 0f);
            _panel.sizeDelta = new Vector2(PanelWidth, 0f);

            // borrow the background behind the left panel for this one too
            Transform background = left.Find("Bkg2");
            if (background != null)
            {
                // Cloned under the panel without keeping world position, then stretched below to
                // fill it exactly.
                GameObject bkg = UnityEngine.Object.Instantiate(background.gameObject, _panel, false);
                bkg.name = "Bkg2";

                RectTransform bgRect = bkg.transform as RectTransform;
                bgRect.anchorMin = Vector2.zero;
                bgRect.anchorMax = Vector2.one;
                bgRect.offsetMin = Vector2.zero;
                bgRect.offsetMax = Vector2.zero;
            }

            // the text is a clone of the description text object, copying its font,
            // colour and rich text setup
            _panelText = UnityEngine.Object.Instantiate(source.gameObject, _panel, false)
                .GetComponent<TMP_Text>();
            // The clone carries the description's current text and settings, which are overridden
            // next.
            _panelText.name = "hotkeys";

            RectTransform textRect = _panelText.rectTransform;
            textRect.anchorMin = Vector2.zero;
            textRect.anchorMax = Vector2.one;
            textRect.pivot = new Vector2(0.5f, 0.5f);
            // Insets of 10 on every side, so inside a 300-wide panel the text area is 280 wide.
            textRect.offsetMin = new Vector2(PanelPadding, PanelPadding);
            textRect.offsetMax = new Vector2(-PanelPadding, -PanelPadding);

            _panelText.enableAutoSizing = true;
            _panelText.fontSizeMin = MinFontSize;
            _panelText.fontSizeMax = FontSize;
            _panelText.fontSize = FontSize;
            _panelText.alignment = TextAlignmentOptions.MidlineLeft;
            _panelText.textWrappingMode = TextWrappingModes.Normal;
            _panelText.overflowMode = TextOverflowModes.Truncate;
            _panelText.richText = true;
            // Cleared so the copied description text never shows before the postfix assigns the
            // hotkey text.
            _panelText.text = "";

            return true;
        }

        // finds the named ancestor; falls back to the grandparent when none matches
        private static Transform FindAncestor(Transform transform, string name)
        {
            // The search starts at the transform itself, so it matches when that object is already
            // SelectedInfo.
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (t.name == name)
                    return t;
            }

            // Returns null when there is no parent or no grandparent.
            return transform.parent == null ? null : transform.parent.parent;
        }

        /// <summary>
        /// TerrainOp pieces that also get the shape hotkey line.
        /// </summary>
        private static readonly HashSet<string> ShapePieces = new HashSet<string>
        {
            "mm_flatten", "mm_cultivate_flatten", "mm_paved_flatten", "mm_raise", "mm_reset_terrain"
        };

        /// <summary>
        /// Hotkey text keyed by Utils.GetPrefabName of the piece's object name; empty results are
        /// stored too, so pieces without lines are not rebuilt.
        /// </summary>
        private static readonly Dictionary<string, string> Cache = new Dictionary<string, string>();

        // lines: "[key] label", keys in yellow, built from the configured bindings
        // and cached per piece until a setting changes
        private static string GetHotkeyText(Piece piece)
        {
            // Attaches the clearing handler once per ConfigFile instance.
            if (!ReferenceEquals(_subscribed, MyDirtyHoeMod.ConfigFile))
            {
                _subscribed = MyDirtyHoeMod.ConfigFile;
                // Any setting change empties the whole cache, not only the entries whose keys
                // changed.
                _subscribed.SettingChanged += (a, b) => Cache.Clear();
            }

            string name = Utils.GetPrefabName(piece.gameObject.name);
            if (!Cache.TryGetValue(name, out string text))
            {
                text = BuildHotkeyText(piece, name);
                Cache[name] = text;
            }

            return text;
        }

        /// <summary>
        /// Picks the first matching kind of piece and returns its lines, so the order matters.
        /// Ramp, road, planting and clutter pieces are tested before the reset piece, which in turn
        /// comes before the generic TerrainOp branch.
        /// </summary>
        private static string BuildHotkeyText(Piece piece, string name)
        {
            StringBuilder sb = new StringBuilder();

            if (name == RampTool.PieceName)
            {
                // The scroll label stands in for a key; AddLabelledLine still wraps it in
                // brackets.
                AddLine(sb, RampText.Get("hoe_key_scroll"), "hoe_key_ramp_paint");
                AddLine(sb, MainConfig.rampCancelKey.Value, "hoe_key_ramp_back");
                AddLine(sb, MainConfig.undoHotKey.Value, "hoe_key_undo");
                return sb.ToString();
            }
            if (name == RoadTool.PieceName)
            {
                AddLine(sb, RampText.Get("hoe_key_click"), "hoe_key_road_build");
                AddLine(sb, RampText.Get("hoe_key_scroll"), "hoe_key_road_width");
                // The paint line appears only when a modifier key is bound, shown as the modifier
                // plus scroll.
                if (MainConfig.roadPaintModKey.Value != KeyCode.None)
                    AddLine(sb, KeyName(MainConfig.roadPaintModKey.Value) + " + " + RampText.Get("hoe_key_scroll"), "hoe_key_road_paint");
                AddLine(sb, MainConfig.rampCancelKey.Value, "hoe_key_road_back");
                AddLine(sb, MainConfig.undoHotKey.Value, "hoe_key_undo");
                return sb.ToString();
            }
            if (PlantingCategory.IsPlantingPiece(piece))
            {
                AddLine(sb, MainConfig.rampCancelKey.Value, "hoe_key_plant_undo");
                return sb.ToString();
            }
            if (piece.GetComponent<ClutterBrush>() != null)
            {
                AddRadiusLines(sb);
                // The HD line appears only for brushes that name a prefab.
                if (!string.IsNullOrEmpty(piece.GetComponent<ClutterBrush>().PrefabName))
                    AddLine(sb, MainConfig.hdHotKey.Value, "hoe_key_hd");
                return sb.ToString();
            }

            if (name == TerrainReset_Patches.ResetPieceName)
            {
                AddRadiusLines(sb);
                AddLine(sb, MainConfig.shapeHotKey.Value, "hoe_key_shape");
                AddLine(sb, MainConfig.undoHotKey.Value, "hoe_key_undo");
                // The radius is formatted with 0.#, so 4 shows as 4 and 2.5 as 2.5; the line is
                // skipped when the shortcut has no main key.
                if (MainConfig.hotKey.Value.MainKey != KeyCode.None)
                    AddLabelledLine(sb, FormatShortcut(MainConfig.hotKey.Value),
                        RampText.Get("hoe_key_reset_hotkey", MainConfig.hotKeyRadius.Value.ToString("0.#")));
                return sb.ToString();
            }

            if (piece.GetComponent<TerrainOp>() != null)
            {
                AddRadiusLines(sb);
                if (ShapePieces.Contains(name))
                    AddLine(sb, MainConfig.shapeHotKey.Value, "hoe_key_shape");
                AddLine(sb, MainConfig.undoHotKey.Value, "hoe_key_undo");
                // The reset-tool line appears only when the modifier is bound, shown as the
                // modifier plus click.
                if (MainConfig.modKey.Value != KeyCode.None)
                    AddLine(sb, KeyName(MainConfig.modKey.Value) + " + " + RampText.Get("hoe_key_click"), "hoe_key_reset_tool");
                return sb.ToString();
            }

            // scalable landscape pieces
            if (LandscapeScale.IsScalable(name) && MainConfig.enableScaling.Value)
                AddScaleLines(sb);

            // Empty for unmatched pieces, and for scalable ones when scaling is off or no scale
            // keys are bound, so the panel is hidden.
            return sb.ToString();
        }

        private static void AddScaleLines(StringBuilder sb)
        {
            KeyCode up = MainConfig.scaleUpKey.Value;
            KeyCode down = MainConfig.scaleDownKey.Value;
            if (up == KeyCode.None && down == KeyCode.None)
                return;

            // same single-key rule as the increase/decrease radius pair
            bool paired = up != KeyCode.None && down != KeyCode.None;
            // Paired keys are joined as "=] [-" so that the brackets added later give "[=] [-]";
            // with only one key bound, only that key is shown.
            AddLine(sb, paired ? KeyName(up) + "] [" + KeyName(down) : KeyName(up != KeyCode.None ? up : down), "hoe_key_scale");

            KeyCode x = MainConfig.scaleXModifier.Value;
            KeyCode y = MainConfig.scaleYModifier.Value;
            AddLine(sb, x, "hoe_key_scale_x");
            AddLine(sb, y, "hoe_key_scale_y");
            // The Z line needs both modifiers, shown as the X modifier plus the Y modifier.
            if (x != KeyCode.None && y != KeyCode.None)
                AddLine(sb, KeyName(x) + " + " + KeyName(y), "hoe_key_scale_z");

            AddLine(sb, MainConfig.scaleResetKey.Value, "hoe_key_scale_reset");
        }

        private static void AddRadiusLines(StringBuilder sb)
        {
            // The scroll line is prefixed by its modifier when one is bound; for example, LeftAlt
            // gives "LAlt + " followed by the scroll label.
            if (MainConfig.useScrollWheel.Value)
            {
                string scroll = RampText.Get("hoe_key_scroll");
                AddLine(sb, MainConfig.scrollModKey.Value == KeyCode.None
                    ? scroll
                    : KeyName(MainConfig.scrollModKey.Value) + " + " + scroll,
                    "hoe_key_radius");
            }

            // both keys bound: one combined line, otherwise one line per bound key
            KeyCode up = MainConfig.increaseHotKey.Value;
            KeyCode down = MainConfig.decreaseHotKey.Value;
            // The joined text becomes "[up] [down]" once AddLabelledLine adds the outer brackets.
            if (up != KeyCode.None && down != KeyCode.None)
            {
                AddLine(sb, KeyName(up) + "] [" + KeyName(down), "hoe_key_radius");
                return;
            }

            AddLine(sb, up, "hoe_key_radius_up");
            AddLine(sb, down, "hoe_key_radius_down");
        }

        // an unbound key simply has no line rather than a marker
        private static void AddLine(StringBuilder sb, KeyCode key, string token)
        {
            if (key != KeyCode.None)
                AddLine(sb, KeyName(key), token);
        }

        private static void AddLine(StringBuilder sb, KeyboardShortcut key, string token)
        {
            // A shortcut with no main key produces no line, whatever its modifiers.
            if (key.MainKey != KeyCode.None)
                AddLine(sb, FormatShortcut(key), token);
        }

        private static void AddLine(StringBuilder sb, string keys, string token)
        {
            // The label comes from RampText.Get for the token.
            AddLabelledLine(sb, keys, RampText.Get(token));
        }

        private static void AddLabelledLine(StringBuilder sb, string keys, string label)
        {
            // A newline is added only between lines, so the result has no leading or trailing
            // break.
            if (sb.Length > 0) sb.Append('\n');
            // For example, keys "G" give "<color=yellow>[G]</color> " followed by the label, as
            // TextMeshPro rich text.
            sb.Append("<color=yellow>[").Append(keys).Append("]</color> ").Append(label);
        }

        private static string FormatShortcut(KeyboardShortcut key)
        {
            // Modifiers come first, then the main key: LeftControl with Z gives "LCtrl + Z".
            var parts = key.Modifiers.Select(KeyName).Concat(new[] { KeyName(key.MainKey) });
            return string.Join(" + ", parts);
        }

        private static string KeyName(KeyCode key)
        {
            // Mouse buttons and punctuation get short names; other keys fall through to the rules
            // below.
            switch (key)
            {
                case KeyCode.Mouse0: return "LMB";
                case KeyCode.Mouse1: return "RMB";
                case KeyCode.Mouse2: return "MMB";
                case KeyCode.Period: return ".";
                case KeyCode.Comma: return ",";
                case KeyCode.Minus: return "-";
                case KeyCode.Equals: return "=";
                case KeyCode.Plus: return "+";
                case KeyCode.LeftBracket: return "[";
                case KeyCode.RightBracket: return "]";
                case KeyCode.Slash: return "/";
                case KeyCode.Backslash: return "\\";
                case KeyCode.Semicolon: return ";";
                case KeyCode.Quote: return "'";
                case KeyCode.BackQuote: return "`";
            }

            string s = key.ToString();
            // Number-row keys drop their prefix: Alpha1 gives "1".
            if (s.StartsWith("Alpha"))
                return s.Substring(5);
            // Keypad5 gives "Num5".
            if (s.StartsWith("Keypad"))
                return "Num" + s.Substring(6);

            // Shortens the side words and Control: LeftShift gives LShift and RightControl gives
            // RCtrl.
            return s.Replace("Left", "L").Replace("Right", "R").Replace("Control", "Ctrl");
        }

        // description size and hotkey panel are updated together in one postfix
        [HarmonyPatch(typeof(Hud), "SetupPieceInfo")]
        private static class Hud_SetupPieceInfo_Patch
        {
            /// <summary>
            /// Runs after every SetupPieceInfo call; piece may be null, which restores the
            /// description cap and hides the panel.
            /// </summary>
            private static void Postfix(Hud __instance, Piece piece)
            {
                // The size rule ignores showHotkeysInPieces, so the description shrinks even when
                // the panel is turned off.
                SetDescriptionSize(__instance.m_pieceDescription,
                    piece != null && MainConfig.modEnabled.Value && Selection_Patches.IsUsingHoe(Player.m_localPlayer));

                string text = GetPanelText(piece);
                if (text.Length == 0)
                {
                    if (_panel != null)
                        _panel.gameObject.SetActive(false);
                    return;
                }

                // If no host panel can be found, nothing is shown and the next call retries.
                if (!EnsurePanel(__instance))
                    return;

                // Assigned only on change; since strings come from the cache, equal text is
                // common.
                if (_panelText.text != text)
                    _panelText.text = text;

                _panel.gameObject.SetActive(true);
            }
        }
    }
}
