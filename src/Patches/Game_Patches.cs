using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace MyDirtyHoe.Patches
{
    internal class Game_Patches
    {
        // Hoe owns the mouse scroll wheel while it is selected (resize only) and the scroll modifier passes; otherwise normal scrolling.
        [HarmonyPatch(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel))]
        public static class ZInput_GetMouseScrollWheel_Patch
        {
            public static bool Prefix(ref float __result)
            {
                if (MainConfig.modEnabled.Value && Selection_Patches.IsUsingHoe(Player.m_localPlayer) && !Hud.IsPieceSelectionVisible()
                    && MainConfig.useScrollWheel.Value
                    && (MainConfig.scrollModKey.Value == KeyCode.None || Input.GetKey(MainConfig.scrollModKey.Value)))
                {
                    // Zeroing the result keeps the game from using the same scroll to zoom or
                    // rotate.
                    __result = 0;
                    return false; // handled in MyDirtyHoeMod.Update as a radius step
                }
                return true;
            }
        }

        // Keeps the hoe status effect on the hoe prefab and on the currently held hoe in line with the config.
        [HarmonyPatch(typeof(Humanoid), "UpdateEquipmentStatusEffects")]
        public static class Humanoid_UpdateEquipmentStatusEffects_Patch
        {
            /// <summary>
            /// Runs before every equipment effect refresh so both the prefab and the held item
            /// follow enableSE.
            /// </summary>
            public static void Prefix(Humanoid __instance)
            {
                MyDirtyHoeMod.ApplyHoeStatusEffect(PrefabManager.Instance.GetPrefab("DirtyHoe"));
                MyDirtyHoeMod.ApplyHoeStatusEffect(__instance);
            }
        }
    }
}
