using HarmonyLib;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Shows in the message area how far the ground under the placement ghost is raised
    /// or lowered, together with the limit, while one of the mod's raise tools is equipped.
    /// </summary>
    internal static class RaiseHeightMessage
    {
        /// <summary>
        /// Sentinel values that can never match a real reading, so the first reading is always
        /// shown.
        /// </summary>
        private static int _shownRaised = int.MinValue;
        private static float _shownLimit = float.NaN;
        private static float _shownAt = -9999f;
        // An unchanged value is shown again after this many seconds, so it stays on screen.
        private const float RefreshInterval = 3f;

        [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
        private static class Player_UpdatePlacementGhost_Patch
        {
            private static void Postfix(Player __instance, GameObject ___m_placementGhost, PieceTable ___m_buildPieces)
            {
                if (!ReferenceEquals(__instance, Player.m_localPlayer))
                    return;

                // A hide resets the remembered value so that the next appearance shows the message
                // immediately.
                if (___m_placementGhost == null || !___m_placementGhost.activeInHierarchy || !IsRaiseTool(___m_buildPieces))
                {
                    // Reshowing the same value after a hide would otherwise be skipped.
                    _shownRaised = int.MinValue;
                    return;
                }

                float raised = RaisedAt(___m_placementGhost.transform.position);
                // Ground shown as lowered (under -0.05) is compared against the lower limit and the
                // rest against the upper one.
                Show(raised, Mathf.RoundToInt(raised * 10f) < 0 ? MyDirtyHoeMod.Min() : MyDirtyHoeMod.Max());
            }
        }

        /// <summary>
        /// True while one of the mod's raise tools is equipped.
        /// </summary>
        private static bool IsRaiseTool(PieceTable buildPieces)
        {
            if (!MainConfig.modEnabled.Value || buildPieces == null)
                return false;
            Piece piece = buildPieces.GetSelectedPiece();
            TerrainOp op = piece != null ? piece.GetComponent<TerrainOp>() : null;
            return TerrainOP_Registry_Patches.IsOurs(op) && op.m_settings != null && op.m_settings.m_raise;
        }

        private static float RaisedAt(Vector3 position)
        {
            Heightmap hmap = Heightmap.FindHeightmap(position);
            TerrainComp comp = hmap != null ? TerrainComp.FindTerrainCompiler(hmap.transform.position) : null;
            if (comp == null || !Terrain_Comp.Initialized(comp))
                return 0f;

            hmap.WorldToVertex(position, out int x, out int y);
            // The terrain data holds one more vertex than the width in each direction, so the
            // index stride is width + 1.
            int size = hmap.m_width + 1;
            // Points outside that vertex grid count as not raised.
            if (x < 0 || y < 0 || x >= size || y >= size)
                return 0f;

            int index = y * size + x;
            return Mathf.Clamp(
                Terrain_Comp.LevelDelta(comp)[index] + Terrain_Comp.SmoothDelta(comp)[index],
                MyDirtyHoeMod.Min(), MyDirtyHoeMod.Max());
        }

        private static void Show(float raised, float limit)
        {
            // Works in tenths, so a change smaller than 0.05 does not send a new message.
            int rounded = Mathf.RoundToInt(raised * 10f);
            // Skips a message identical to the one shown within the refresh interval, so one is
            // not sent every frame.
            if (rounded == _shownRaised && limit == _shownLimit && Time.time - _shownAt < RefreshInterval)
                return;
            if (MessageHud.instance == null)
                return;
            _shownRaised = rounded;
            _shownLimit = limit;
            _shownAt = Time.time;

            // The lowered text shows magnitudes without a sign; the raised text shows explicit
            // signs.
            string text = rounded < 0
                ? RampText.Get("hoe_height_lowered", (-rounded / 10f).ToString("F1"), Mathf.Abs(limit).ToString("0.#"))
                : RampText.Get("hoe_height_raised", Signed(rounded / 10f, "F1"), Signed(limit, "0.#"));
            MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, text);
        }

        private static string Signed(float value, string format)
        {
            return (value >= 0f ? "+" : "") + value.ToString(format);
        }
    }
}
