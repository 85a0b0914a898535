/*
 * Two Harmony prefixes route input to the ramp and road tools. While either tool is active, the
 * scroll-wheel reading is forced to zero. When the local player, with the mod enabled, places a
 * piece belonging to either tool, that tool's click handler replaces vanilla placement, gated by
 * Clutter_Patches.TryConsumePlaceClick.
 */
using HarmonyLib;

namespace MyDirtyHoe.Patches
{
    internal static class Ramp_Patches
    {
        [HarmonyPatch(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel))]
        private static class ZInput_GetMouseScrollWheel_Patch
        {
            private static bool Prefix(ref float __result)
            {
                if (!RampTool.IsActive && !RoadTool.IsActive)
                {
                    return true;
                }

                // Returning false skips the original method, so every caller reads zero scroll
                // while a tool is active.
                __result = 0f;
                return false;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.TryPlacePiece))]
        private static class Player_TryPlacePiece_Patch
        {
            private static bool Prefix(Player __instance, Piece piece, ref bool __result)
            {
                // Other players, and any call made while the mod is disabled, fall through to
                // vanilla placement.
                if (!MainConfig.modEnabled.Value || __instance != Player.m_localPlayer)
                {
                    return true;
                }

                if (RampTool.IsRampPiece(piece))
                {
                    // The && short-circuits: if the click is not consumed, OnPlaceClicked never
                    // runs and placement reports false. Vanilla placement is skipped either way.
                    __result = Clutter_Patches.TryConsumePlaceClick() && RampTool.OnPlaceClicked(__instance);
                    return false;
                }

                if (RoadTool.IsRoadPiece(piece))
                {
                    __result = Clutter_Patches.TryConsumePlaceClick() && RoadTool.OnPlaceClicked(__instance);
                    return false;
                }

                return true;
            }
        }
    }
}
