/*
 * Rewrites three TerrainComp methods, LevelTerrain, RaiseTerrain and ApplyToHeightmap, with
 * Harmony transpilers. Each float constant -8 or 8 loaded in their IL is swapped for a call into
 * MyDirtyHoeMod, so those values are fetched at run time instead of being fixed. Each replacement
 * call takes the constant's place on the evaluation stack, so the called methods must take no
 * arguments and return a float. The three transpilers share no state.
 */
using HarmonyLib;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace MyDirtyHoe
{
    internal class Heightmap_Patches
    {
        /// <summary>
        /// The class-level attribute marks TerrainComp as the target type; each method below names
        /// its own method to rewrite.
        /// </summary>
        [HarmonyPatch(typeof(TerrainComp))]
        static class Heightmap_Patch
        {
            [HarmonyPriority(Priority.Normal)]
            [HarmonyTranspiler]
            [HarmonyPatch(typeof(TerrainComp), "LevelTerrain")]
            public static IEnumerable<CodeInstruction> TerrainCompLevelTerrainTranspiler(IEnumerable<CodeInstruction> instructions)
            {
                // Instructions are streamed one by one: every ldc.r4 -8 becomes a call to Min,
                // every ldc.r4 8 becomes a call to Max, and all other instructions pass through
                // unchanged.
                foreach (var instruction in instructions)
                {
                    if (instruction.Is(OpCodes.Ldc_R4, -8f))
                    {
                        yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(MyDirtyHoeMod), "Min"));
                        continue;
                    }
                    else if (instruction.Is(OpCodes.Ldc_R4, 8f))
                    {
                         yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(MyDirtyHoeMod), "Max"));
                        continue;
                    }

                    yield return instruction;
                    
                }
            }
            [HarmonyPriority(Priority.Normal)]
            [HarmonyTranspiler]
            [HarmonyPatch(typeof(TerrainComp), "RaiseTerrain")]
            public static IEnumerable<CodeInstruction> TerrainCompRaiseTerrainTranspiler(IEnumerable<CodeInstruction> instructions)
            {
                // Same rewrite as for LevelTerrain: every -8 load becomes Min and every 8 load
                // becomes Max.
                foreach (var instruction in instructions)
                {
                    if (instruction.Is(OpCodes.Ldc_R4, -8f))
                    {
                        yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(MyDirtyHoeMod), "Min"));
                        continue;
                    }
                    else if (instruction.Is(OpCodes.Ldc_R4, 8f))
                    {
                        yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(MyDirtyHoeMod), "Max"));
                        continue;
                    }

                    yield return instruction;
                    
                }
            }
            [HarmonyPriority(Priority.Normal)]
            [HarmonyTranspiler]
            [HarmonyPatch(typeof(TerrainComp), "ApplyToHeightmap")]
            public static IEnumerable<CodeInstruction> TerrainCompApplyToHeightmapTranspiler(IEnumerable<CodeInstruction> instructions)
            {
                // Counts the ldc.r4 8 hits so only the first one in ApplyToHeightmap becomes
                // MinAbs; with three such loads, the first calls MinAbs and the second and third
                // call Max.
                int plusEightCount = 0;
                foreach (var instruction in instructions)
                {
                    if (instruction.Is(OpCodes.Ldc_R4, -8f))
                    {
                        yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(MyDirtyHoeMod), "Min"));
                        continue;
                    }
                    else if (instruction.Is(OpCodes.Ldc_R4, 8f))
                    {
                        if (plusEightCount == 0) 
                        {
                            yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(MyDirtyHoeMod), "MinAbs"));
                        }
                        else
                        {
                            yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(MyDirtyHoeMod), "Max"));
                        }
                        plusEightCount++;
                        continue;
                    }

                    yield return instruction;
                    
                }
            }

        }
    }
}
