/*
 * Each frame Update checks that the ramp piece is selected, keeps a snapped cursor taken from the
 * placement ghost, and draws the preview for the current stage. OnPlaceClicked moves through the
 * stages: it stores the start, then the end, and on the third click builds a fresh plan, checks
 * access, applies it through RampTerrain and resets. The stage, the two points and the cached plan
 * with its width are static state shared by the per-frame path and the click path. Stepping back
 * and leaving the piece both clear the cached plan, so an old plan is never reused.
 */
using HarmonyLib;
using System;
using UnityEngine;
using Jotunn;

namespace MyDirtyHoe
{
    // The ramp as a piece: while it is selected, three clicks set the start,
    // the end and the width, and the third click writes the ramp into the
    // terrain. The cancel key steps back one stage; the mouse wheel cycles
    // the ground finish.
    internal static class RampTool
    {
        internal const string PieceName = "mm_ramp";

        /// <summary>
        /// Reads the player's private placement ghost, whose position TryGetCursor snaps to a
        /// vertex.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, GameObject> PlacementGhost =
            AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");

        /// <summary>
        /// Stays null when headless or after a failed creation; previewFailed stops EnsurePreview
        /// from trying again every frame.
        /// </summary>
        private static RampPreview preview;
        private static bool previewFailed;
        private static bool active;

        /// <summary>
        /// Stays false while the piece menu is open or key presses are ignored, even though the
        /// ramp piece is still selected.
        /// </summary>
        internal static bool IsActive =>
            active && !Hud.IsPieceSelectionVisible() && !TerrainReset_Patches.IgnoreKeyPresses();

        /// <summary>
        /// True once a start point has been placed.
        /// </summary>
        internal static bool IsPlacing => IsActive && stage != Stage.Start;

        internal static bool IsRampPiece(Piece piece)
        {
            // Compares by prefab name rather than by reference.
            return piece != null && Utils.GetPrefabName(piece.gameObject.name) == PieceName;
        }

        private enum Stage
        {
            Start,
            End,
            Width
        }

        /// <summary>
        /// Start, end, plan and width persist between frames and clicks until ResetStages or a step
        /// back clears them; a planWidth of -1 means no cached width.
        /// </summary>
        private static Stage stage = Stage.Start;
        private static Vector3 startPoint;
        private static Vector3 endPoint;
        private static RampPlan plan;
        private static int planWidth = -1;
        /// <summary>
        /// Set by the mouse wheel so that Deactivate saves the config once, not on every scroll.
        /// </summary>
        private static bool paintChanged;
        /// <summary>
        /// The last good snapped cursor, reused while the ghost is briefly missing; ResetStages
        /// clears hasCursor.
        /// </summary>
        private static Vector3 lastCursor;
        private static bool hasCursor;

        private static string PaintName(MainConfig.RampPaint paint)
        {
            // The token is built from the lowercase enum name, so Paved looks up
            // "ramp_paint_paved".
            return RampText.Get("ramp_paint_" + paint.ToString().ToLowerInvariant());
        }

        internal static void Dispose()
        {
            // Leaves previewFailed as it is, so EnsurePreview can create a new preview later.
            preview?.Dispose();
            preview = null;
        }

        // --- Per frame -------------------------------------------------------

        internal static void Update()
        {
            Player player = Player.m_localPlayer;
            // Counts as selected only in place mode with the ramp piece chosen.
            bool selected = IsRampPiece(player != null && player.InPlaceMode() ? player.GetSelectedPiece() : null);

            if (!selected)
            {
                // Deactivates only on the change from active, so the reset and the config save
                // happen once.
                if (active)
                {
                    Deactivate();
                }
                return;
            }

            active = true;

            // The stage and points survive while the menu is open; only the preview is hidden.
            if (Hud.IsPieceSelectionVisible())
            {
                preview?.Hide();
                return;
            }

            // The step back runs before drawing, so this frame already shows the earlier stage.
            EnsurePreview();
            HandleStepBack();
            HandlePaintScroll(player);

            // When the ghost disappears for a moment, keep drawing at the last
            // cursor, but mark it as stale so nothing reads as buildable.
            bool live = true;
            if (TryGetCursor(player, out Vector3 snapped))
            {
                lastCursor = snapped;
                hasCursor = true;
            }
            else if (hasCursor)
            {
                snapped = lastCursor;
                live = false;
            }
            else
            {
                // With no cursor yet, there is nothing to draw.
                preview?.Hide();
                return;
            }

            switch (stage)
            {
                case Stage.Start:
                    preview?.ShowPoint(snapped);
                    return;
                case Stage.End:
                    UpdateEndStage(snapped, live);
                    return;
                default:
                    UpdateWidthStage(snapped, live);
                    return;
            }
        }

        // --- Input -----------------------------------------------------------

        // The game fires this once per place click. Returning false stops the
        // click from placing the piece itself.
        internal static bool OnPlaceClicked(Player player)
        {
            // Only the two point clicks use the game's placement status; the width click is
            // checked through the plan and CheckAccess instead.
            if (stage == Stage.Start || stage == Stage.End)
            {
                switch (player.GetPlacementStatus())
                {
                    case Player.PlacementStatus.Valid:
                        break;
                    case Player.PlacementStatus.PrivateZone:
                        player.Message(MessageHud.MessageType.Center, "$msg_privatezone");
                        return false;
                    case Player.PlacementStatus.NoBuildZone:
                        player.Message(MessageHud.MessageType.Center, "$msg_nobuildzone");
                        return false;
                    default:
                        player.Message(MessageHud.MessageType.Center, "$msg_invalidplacement");
                        return false;
                }
            }

            Vector3 cursor;
            // Reads the cursor at click time rather than lastCursor, so a stale cursor can't be
            // built at.
            if (!TryGetCursor(player, out cursor))
            {
                player.Message(MessageHud.MessageType.Center, RampText.Get("ramp_err_terrain"));
                return false;
            }

            switch (stage)
            {
                case Stage.Start:
                    startPoint = cursor;
                    stage = Stage.End;
                    PlayPointEffect(cursor);
                    return false;
                case Stage.End:
                    string reason;
                    // Zero half-width and zero shoulder here, but IsLineAllowed builds its own
                    // plan with the configured shoulder.
                    if (!IsLineAllowed(new RampShape(startPoint, cursor, 0f, 0f), out reason))
                    {
                        player.Message(MessageHud.MessageType.Center, reason);
                        return false;
                    }

                    endPoint = cursor;
                    stage = Stage.Width;
                    // Clears the cached plan so the width stage builds one for the new end point.
                    plan = null;
                    planWidth = -1;
                    PlayPointEffect(cursor);
                    return false;
                default:
                    // A fresh plan reads the current terrain and finish; the cached preview plan
                    // may hold the finish from before a scroll.
                    RampPlan built = BuildWidthPlan(cursor, true);
                    if (!built.IsValid)
                    {
                        player.Message(MessageHud.MessageType.Center, built.Reason);
                        return false;
                    }

                    string access;
                    // Access is checked only on this final click, not while previewing.
                    if (!RampTerrain.CheckAccess(built.Shape, out access))
                    {
                        player.Message(MessageHud.MessageType.Center, access);
                        return false;
                    }

                    RampTerrain.Apply(built);
                    PlayPointEffect(cursor);
                    player.Message(MessageHud.MessageType.TopLeft, RampText.Get("ramp_built"));
                    ResetStages();
                    // Only a successful build returns true; every other path returns false.
                    return true;
            }
        }

        // --- Stage updates ---------------------------------------------------

        private static void UpdateEndStage(Vector3 snapped, bool live)
        {
            // A stale cursor never draws as valid, and the reason text is not needed for drawing.
            bool valid = live && IsLineAllowed(new RampShape(startPoint, snapped, 0f, 0f), out _);
            preview?.ShowLine(startPoint, snapped, valid);
        }

        /// <summary>
        /// Length and slope repeat BuildPlan's first checks so their messages come early. A plan
        /// with only the shoulder around the line then checks the height window and vertex count.
        /// The End stage runs this every frame.
        /// </summary>
        private static bool IsLineAllowed(RampShape line, out string reason)
        {
            reason = string.Empty;

            // Among the cheap checks, for the same reason as the build.
            if (line.Length < RampTerrain.MinLength)
            {
                reason = RampText.Get("ramp_err_short");
                return false;
            }

            float maximum = MainConfig.rampMaxSlope.Value;
            if (line.SlopeDegrees > maximum)
            {
                reason = RampText.Get("ramp_err_slope", line.SlopeDegrees.ToString("F0"), maximum.ToString("F0"));
                return false;
            }

            RampPlan linePlan = RampTerrain.BuildPlan(new RampShape(line.Start, line.End, 0f, MainConfig.rampShoulderWidth.Value));
            if (!linePlan.IsValid)
            {
                reason = linePlan.Reason;
                return false;
            }

            return true;
        }

        private static void UpdateWidthStage(Vector3 snapped, bool live)
        {
            // Uses the cached plan unless the rounded width has changed.
            RampPlan current = BuildWidthPlan(snapped, false);
            preview?.ShowShape(current.Shape, current.IsValid && live);
        }

        // The width is twice the cursor's distance from the line, clamped to
        // the configured range. The plan is only rebuilt when that whole-metre
        // width changes, or when a fresh one is asked for.
        private static RampPlan BuildWidthPlan(Vector3 cursor, bool fresh = false)
        {
            // In the XZ plane, side is the line direction turned a quarter, so offset is the
            // cursor's signed distance from the line. With start (0,0,0), end (10,0,0) and the
            // cursor at z = 2.3, offset is 2.3, twice that is 4.6, and the width rounds to 5 if
            // inside the range.
            Vector3 line = endPoint - startPoint;
            Vector2 direction = new Vector2(line.x, line.z).normalized;
            Vector2 side = new Vector2(-direction.y, direction.x);
            float offset = Vector2.Dot(new Vector2(cursor.x - startPoint.x, cursor.z - startPoint.z), side);

            float minWidth = MainConfig.rampMinWidth.Value;
            // Keeps the clamp range ordered even if the maximum is set below the minimum.
            float maxWidth = Mathf.Max(minWidth, MainConfig.rampMaxWidth.Value);
            int width = Mathf.RoundToInt(Mathf.Clamp(Mathf.Abs(offset) * 2f, minWidth, maxWidth));

            if (fresh || plan == null || width != planWidth)
            {
                planWidth = width;
                // RampShape takes the half width, so a width of 5 passes 2.5.
                plan = RampTerrain.BuildPlan(new RampShape(startPoint, endPoint, width * 0.5f, MainConfig.rampShoulderWidth.Value));
            }

            return plan;
        }

        private static bool TryGetCursor(Player player, out Vector3 snapped)
        {
            snapped = default(Vector3);
            // An inactive or missing ghost gives false, and Update then falls back to lastCursor.
            GameObject ghost = PlacementGhost(player);
            return ghost != null && ghost.activeSelf && RampTerrain.TrySnapToVertex(ghost.transform.position, out snapped);
        }

        private static void HandleStepBack()
        {
            // There is nothing to step back from at Start.
            if (stage == Stage.Start || TerrainReset_Patches.IgnoreKeyPresses() ||
                !TerrainReset_Patches.CheckKeyDown(MainConfig.rampCancelKey.Value))
            {
                return;
            }

            // Width goes back to End and End to Start; the old start point stays until the next
            // click overwrites it.
            stage = stage == Stage.Width ? Stage.End : Stage.Start;
            plan = null;
            planWidth = -1;
        }

        private static void HandlePaintScroll(Player player)
        {
            float scroll = Input.mouseScrollDelta.y;
            if (scroll == 0f || TerrainReset_Patches.IgnoreKeyPresses())
            {
                return;
            }

            int count = Enum.GetValues(typeof(MainConfig.RampPaint)).Length;
            // Adding count before the modulo keeps the index from going negative: with 4 finishes,
            // scrolling down from 0 gives (0 - 1 + 4) % 4 = 3.
            int next = ((int)MainConfig.rampPaint.Value + (scroll > 0f ? 1 : -1) + count) % count;
            // The cached width plan keeps its old finish until the width changes; the final
            // click's fresh plan uses the new one.
            MainConfig.rampPaint.Value = (MainConfig.RampPaint)next;
            paintChanged = true;
            player.Message(MessageHud.MessageType.Center, RampText.Get("ramp_paint_changed", PaintName(MainConfig.rampPaint.Value)));
        }

        private static void PlayPointEffect(Vector3 position)
        {
            // Plays nothing when buildHoe is null.
            AddPrefabs.buildHoe?.Create(position, Quaternion.identity, null, 1f);
        }

        private static void EnsurePreview()
        {
            // One failed attempt is enough; headless instances never create a preview.
            if (preview != null || previewFailed || MyDirtyHoeMod.IsHeadless())
            {
                return;
            }

            RampPreview created = new RampPreview();
            if (created.IsUsable)
            {
                preview = created;
                return;
            }

            previewFailed = true;
            Jotunn.Logger.LogWarning("[MyDirtyHoe] No shader available for the ramp preview; the ramp will work without it.");
        }

        private static void ResetStages()
        {
            stage = Stage.Start;
            plan = null;
            planWidth = -1;
            // Clearing hasCursor stops the next session from drawing at an old cursor.
            hasCursor = false;
        }

        private static void Deactivate()
        {
            active = false;
            ResetStages();
            preview?.Hide();

            // Saves the config only if the finish was changed during this session.
            if (paintChanged)
            {
                paintChanged = false;
                MyDirtyHoeMod.ConfigFile.Save();
            }
        }
    }
}
