using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    ///     Drawing a road: while the road piece is selected, each placement click sets a centreline
    ///     waypoint, and a second click on the newest waypoint builds the road.
    /// </summary>
    internal static class RoadTool
    {
        internal const string PieceName = "mm_road";

        // A click closer than this to the newest waypoint counts as a click on that waypoint.
        private const float BuildDistance = 1f;

        /// <summary>
        /// FieldRefAccess builds the accessor once, so the per-frame read of this private field
        /// does not go through reflection each time.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, GameObject> PlacementGhost =
            AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");

        private static RoadPreview preview;
        private static bool previewFailed;
        private static bool active;
        private static bool settingsChanged;
        private static readonly List<Vector3> waypoints = new List<Vector3>();
        private static readonly List<Vector3> tentative = new List<Vector3>();  // scratch for the preview

        private static Vector3 lastCursor;
        private static bool hasCursor;

        // The preview's shape is rebuilt only when the plan or the cursor cell changes; RoadShape
        // indexes its segments into a grid on every construction, and the preview query runs per frame.
        private static RoadShape shown;
        private static Vector3 shownCursor;
        /// <summary>
        /// Version starts at 0 and only increases, so -1 never matches and the first frame always
        /// builds a shape.
        /// </summary>
        private static int shownVersion = -1;
        private static int version;
        private static bool shownValid;

        internal static bool IsActive
        {
            // Active alone means the road piece is selected. These two conditions pause drawing
            // without clearing the waypoints.
            get { return active && !Hud.IsPieceSelectionVisible() && !TerrainReset_Patches.IgnoreKeyPresses(); }
        }

        internal static bool IsPlacing
        {
            get { return IsActive && waypoints.Count > 0; }
        }

        internal static bool IsRoadPiece(Piece piece)
        {
            return piece != null && Utils.GetPrefabName(piece.gameObject.name) == PieceName;
        }

        internal static float Width
        {
            get
            {
                float minWidth = MainConfig.rampMinWidth.Value;
                // The upper bound is raised to the minimum when it is configured below it, so
                // Clamp never gets an inverted range: min 4 and max 2 gives 4.
                return Mathf.Clamp(
                    MainConfig.roadWidth.Value,
                    minWidth,
                    Mathf.Max(minWidth, MainConfig.rampMaxWidth.Value));
            }
        }

        internal static void Dispose()
        {
            preview?.Dispose();
            preview = null;
        }

        internal static void Update()
        {
            Player player = Player.m_localPlayer;
            // Any piece other than the road piece, or leaving place mode, ends drawing and drops
            // the waypoints.
            bool selected = IsRoadPiece(player != null && player.InPlaceMode() ? player.GetSelectedPiece() : null);
            if (!selected)
            {
                if (active)
                    Deactivate();
                return;
            }
            active = true;

            // A piece-menu pass through the road selection keeps the points; drawing resumes when it closes.
            if (Hud.IsPieceSelectionVisible())
            {
                preview?.Hide();
                return;
            }

            // Step-back and scroll run before the shape rebuild, so a change they make shows in
            // the same frame.
            EnsurePreview();
            HandleStepBack(player);
            HandleScroll(player);

            // While the ghost is hidden the last cursor cell stays shown, but never as a valid placement.
            Vector3 cursor;
            bool live = true;
            if (TryGetCursor(player, out cursor))
            {
                lastCursor = cursor;
                hasCursor = true;
            }
            else if (hasCursor)
            {
                cursor = lastCursor;
                live = false;
            }
            else
            {
                // No cursor has been seen since the last reset, so there is nothing to show.
                preview?.Hide();
                return;
            }

            if (shownVersion != version || cursor != shownCursor)
            {
                shownVersion = version;
                shownCursor = cursor;
                // Planned refills the shared tentative list, which is the same list passed to the
                // preview below.
                shown = MakeShape(Planned(cursor));
                // A lone point is never checked, because it has no line to fail.
                shownValid = tentative.Count < 2 || CheckLine(shown, out _);
            }
            preview?.Show(shown, tentative, shownValid && live, IsBuildClick(cursor));
        }

        /// <summary>
        ///     A placement click: a second click on the newest waypoint builds the road, any other click
        ///     adds a waypoint where the game's placement allows it. Returns whether the road was built.
        /// </summary>
        internal static bool OnPlaceClicked(Player player)
        {
            Vector3 cursor;
            if (!TryGetCursor(player, out cursor))
            {
                player.Message(MessageHud.MessageType.Center, RampText.Get("ramp_err_terrain"));
                return false;
            }

            // This runs before the too-close test below. With two or more waypoints a click near
            // the newest builds, so that test only catches a single waypoint.
            if (IsBuildClick(cursor))
                return Build(player, cursor);

            // A click on the only waypoint so far cannot build yet, and says so.
            if (waypoints.Count > 0 && RoadShape.Flat(waypoints[waypoints.Count - 1], cursor) < BuildDistance)
            {
                player.Message(MessageHud.MessageType.Center, RampText.Get("road_err_need_two"));
                return false;
            }

            // The line checks only run once the game's own placement accepts the spot.
            Player.PlacementStatus status = player.GetPlacementStatus();
            string blocker = status == Player.PlacementStatus.Valid ? null
                : status == Player.PlacementStatus.PrivateZone ? "$msg_privatezone"
                : status == Player.PlacementStatus.NoBuildZone ? "$msg_nobuildzone"
                : "$msg_invalidplacement";
            if (blocker != null)
            {
                player.Message(MessageHud.MessageType.Center, blocker);
                return false;
            }

            string reason;
            // The first waypoint has no line to check. From the second on, the cursor is at least
            // BuildDistance from the newest point, so Planned appends it and the check covers the
            // new span.
            if (waypoints.Count > 0 && !CheckLine(MakeShape(Planned(cursor)), out reason))
            {
                player.Message(MessageHud.MessageType.Center, reason);
                return false;
            }

            waypoints.Add(cursor);
            version++;
            PlayPointEffect(cursor);
            player.Message(MessageHud.MessageType.TopLeft,
                RampText.Get("road_point_set", waypoints.Count));
            // Adding a point never counts as a build.
            return false;
        }

        private static bool Build(Player player, Vector3 at)
        {
            // Only committed waypoints make the road. The build click lies within BuildDistance of
            // the newest one and adds no point.
            RoadShape shape = MakeShape(waypoints);
            RampPlan plan = RampTerrain.BuildPlan(shape, MainConfig.roadPaint.Value, "road_err_size");
            if (!plan.IsValid)
            {
                player.Message(MessageHud.MessageType.Center, plan.Reason);
                return false;
            }

            // Every stretch of the strip must be outside private and no-build areas.
            if (!RampTerrain.CheckAccess(shape, out string accessReason))
            {
                player.Message(MessageHud.MessageType.Center, accessReason);
                return false;
            }

            // Terrain changes only after both checks pass. A failure keeps the waypoints for
            // another try.
            RampTerrain.Apply(plan);
            PlayPointEffect(at);
            player.Message(MessageHud.MessageType.TopLeft, RampText.Get("road_built"));
            ResetPoints();
            return true;
        }

        /// <summary>
        ///     Second click on same position: at least two points and a cursor cell close enough to the
        ///     newest one.
        /// </summary>
        private static bool IsBuildClick(Vector3 cursor)
        {
            return waypoints.Count >= 2
                   && RoadShape.Flat(waypoints[waypoints.Count - 1], cursor) < BuildDistance;
        }

        /// <summary>The committed points plus, unless it sits on the newest one, the ghost cell as one more.</summary>
        private static List<Vector3> Planned(Vector3 cursor)
        {
            tentative.Clear();
            tentative.AddRange(waypoints);
            // With no waypoints, the cursor is always the first planned point.
            if (waypoints.Count == 0 || RoadShape.Flat(waypoints[waypoints.Count - 1], cursor) >= BuildDistance)
                tentative.Add(cursor);
            return tentative;
        }

        private static RoadShape MakeShape(IList<Vector3> points)
        {
            // Width is the full deck width and is halved here.
            return new RoadShape(points, Width * 0.5f, MainConfig.rampShoulderWidth.Value);
        }

        /// <summary>The length, slope and size checks of a drawn line.</summary>
        private static bool CheckLine(RoadShape shape, out string reason)
        {
            reason = string.Empty;
            float maxSlope = MainConfig.rampMaxSlope.Value;
            // The checks run in this order and the first failure's reason is returned, so a line
            // under 2 m is rejected before slope or size are looked at.
            if (shape.Length < RampTerrain.MinLength)
            {
                reason = RampText.Get("ramp_err_short");
                return false;
            }
            if (shape.SlopeDegrees > maxSlope)
            {
                // Both angles are shown rounded to whole degrees, so 30.4 against a limit of 30
                // fails but reads as 30 over 30.
                reason = RampText.Get("ramp_err_slope",
                    shape.SlopeDegrees.ToString("F0"), maxSlope.ToString("F0"));
                return false;
            }
            // The area is (Length + 2 * Reach) * (2 * Reach), where Reach is half the width plus
            // the shoulder, at least 1 m. A line 20 m long and 4 m wide with a 1 m shoulder gives
            // (20 + 6) * 6 = 156.
            if (shape.EstimatedArea > MainConfig.rampMaxVertices.Value)
            {
                reason = RampText.Get("road_err_size");
                return false;
            }
            return true;
        }

        /// <summary>
        ///     The ghost's yaw is placement rotation and must not move the snap, so the cursor cell is
        ///     rebuilt from the ghost's position alone.
        /// </summary>
        private static bool TryGetCursor(Player player, out Vector3 snapped)
        {
            snapped = default(Vector3);
            GameObject ghost = PlacementGhost(player);
            // A missing or inactive ghost gives no cursor, and so does a failed snap.
            return ghost != null && ghost.activeSelf && RampTerrain.TrySnapToVertex(ghost.transform.position, out snapped);
        }

        private static void HandleStepBack(Player player)
        {
            if (waypoints.Count == 0)
                return;
            if (TerrainReset_Patches.IgnoreKeyPresses()
                || !TerrainReset_Patches.CheckKeyDown(MainConfig.rampCancelKey.Value))
                return;

            // Only the newest waypoint is removed. Stepping back from one leaves none, and
            // IsPlacing turns false.
            waypoints.RemoveAt(waypoints.Count - 1);
            version++;
            player.Message(MessageHud.MessageType.TopLeft,
                RampText.Get("road_point_removed", waypoints.Count));
        }

        private static void HandleScroll(Player player)
        {
            float scroll = Input.mouseScrollDelta.y;
            if (scroll == 0f || TerrainReset_Patches.IgnoreKeyPresses())
                return;

            // Width scrolls alone; with the paint modifier held, the same scroll steps through the paints.
            if (MainConfig.roadPaintModKey.Value != KeyCode.None
                && Input.GetKey(MainConfig.roadPaintModKey.Value))
            {
                // The wrap relies on the paint values running from 0 to count - 1.
                int count = Enum.GetValues(typeof(MainConfig.RampPaint)).Length;
                int direction = scroll > 0f ? 1 : -1;
                // Adding count before the modulo sends a step down from 0 to the last paint: with
                // 5 paints, (0 - 1 + 5) % 5 = 4.
                int next = ((int) MainConfig.roadPaint.Value + direction + count) % count;
                MainConfig.roadPaint.Value = (MainConfig.RampPaint) next;
                player.Message(MessageHud.MessageType.Center,
                    RampText.Get("road_paint_changed",
                        RampText.Get("ramp_paint_" + MainConfig.roadPaint.Value.ToString().ToLowerInvariant())));
            }
            else
            {
                float minWidth = MainConfig.rampMinWidth.Value;
                float maxWidth = Mathf.Max(minWidth, MainConfig.rampMaxWidth.Value);
                // The step starts from the rounded current width, so 3.4 scrolled up becomes 4,
                // not 4.4, and is then clamped into range.
                MainConfig.roadWidth.Value = Mathf.Clamp(Mathf.Round(Width) + (scroll > 0f ? 1f : -1f),
                    minWidth, maxWidth);
                // Width changes the shape, so the preview must rebuild. The paint branch leaves
                // version alone because paint does not change the shape.
                version++;
                player.Message(MessageHud.MessageType.Center,
                    RampText.Get("road_width_changed", Width.ToString("0.#")));
            }
            // Settings are saved once, when leaving the road piece, rather than on every scroll.
            settingsChanged = true;
        }

        /// <summary>The hoe's build effect, played at a waypoint.</summary>
        private static void PlayPointEffect(Vector3 position)
        {
            AddPrefabs.buildHoe?.Create(position, Quaternion.identity, null, 1f);
        }

        /// <summary>
        ///     The preview is created lazily on first use; if it cannot be made usable it is given up
        ///     once, with a warning. A headless session skips it.
        /// </summary>
        private static void EnsurePreview()
        {
            // A failure is remembered so the preview is not retried, and the warning not repeated,
            // every frame.
            if (preview != null || previewFailed || MyDirtyHoeMod.IsHeadless())
                return;

            RoadPreview candidate = new RoadPreview();
            if (candidate.IsUsable)
            {
                preview = candidate;
                return;
            }
            previewFailed = true;
            Jotunn.Logger.LogWarning(
                "[MyDirtyHoe] No shader available for the road preview; the road will work without it.");
        }

        private static void ResetPoints()
        {
            waypoints.Clear();
            version++;
            // The last cursor is forgotten too, so a new road never starts from a stale cell.
            hasCursor = false;
        }

        /// <summary>
        ///     Leaving the road piece drops the half-drawn road and saves any settings changed while drawing.
        /// </summary>
        private static void Deactivate()
        {
            active = false;
            ResetPoints();
            preview?.Hide();
            if (settingsChanged)
            {
                settingsChanged = false;
                MyDirtyHoeMod.ConfigFile.Save();
            }
        }
    }
}
