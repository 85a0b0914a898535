/*
 * Scales the local player's movement by RoadTravel.Bonus. The run speed factor is multiplied by
 * one plus the bonus, and the run stamina drain by one minus it. The drain change relies on the
 * shared inRunCheck flag: it is set in a CheckRun prefix and cleared in that method's finalizer,
 * so the SEMan postfix only acts while CheckRun is running for the local player.
 */
using HarmonyLib;

// Travel bonus on paved and dirt-painted ground (RoadTravel.Bonus).
namespace MyDirtyHoe.Patches
{
    internal static class Road_Patches
    {
        // Only scale drain for the walk/run check itself. Crouch, jump and other sprint-coupled
        // drains must keep the vanilla rate.
        private static bool inRunCheck;

        [HarmonyPatch(typeof(Player), nameof(Player.GetRunSpeedFactor))]
        private static class Player_GetRunSpeedFactor_Patch
        {
            private static void Postfix(Player __instance, ref float __result)
            {
                if (__instance == Player.m_localPlayer)
                {
                    // With a bonus of 0.2, the speed factor is multiplied by 1.2 and the drain
                    // below by 0.8.
                    __result *= 1f + RoadTravel.Bonus;
                }
            }
        }

        [HarmonyPatch(typeof(Player), "CheckRun")]
        private static class Player_CheckRun_Patch
        {
            private static void Prefix(Player __instance)
            {
                // The flag is assigned rather than only set to true, so a CheckRun call for
                // another player leaves it false.
                inRunCheck = __instance == Player.m_localPlayer;
            }

            private static void Finalizer()
            {
                // A Harmony finalizer runs even if CheckRun throws, so the flag cannot stay set
                // and scale unrelated drains.
                inRunCheck = false;
            }
        }

        [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyRunStaminaDrain))]
        private static class SEMan_ModifyRunStaminaDrain_Patch
        {
            private static void Postfix(ref float drain)
            {
                if (inRunCheck)
                {
                    drain *= 1f - RoadTravel.Bonus;
                }
            }
        }
    }
}
