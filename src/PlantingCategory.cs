using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;
using static MyDirtyHoe.Selection_Patches;

namespace MyDirtyHoe
{
    // A shared "Planting" build category for the cultivator's pieces that the hoe lists.
    internal static class PlantingCategory
    {
        internal const string CategoryName = "Planting";
        private const string CultivatorName = "Cultivator";

        // Each planting piece's own category and usage tags, restored on tables other than the hoe's.
        private struct Original { public Piece.PieceCategory Category; public Piece.UsageTagFlags Usage; }
        private static readonly Dictionary<Piece, Original> Originals = new Dictionary<Piece, Original>();

        // Cached contents of the shared category — planting prefabs in the cultivator's order.
        private static readonly List<GameObject> Planting = new List<GameObject>();

        private static Piece.PieceCategory _category;   // registered id; hoe tables only
        private static bool _hasCategory;

        internal static void Register()
        {
            PieceTable hoeTable = PieceManager.Instance.GetPieceTable("_DirtyHoePieceTable");
            if (hoeTable == null) return;

            _category = PieceManager.Instance.AddPieceCategory(CategoryName);
            _hasCategory = true;

            if (MainConfig.enablePlanting.Value)
                Sync(hoeTable);
        }

        internal static bool IsPlantingPiece(Piece piece) =>
            piece != null && Originals.ContainsKey(piece);

        // The cultivator's build-piece table: from ObjectDB if available, otherwise from Jotunn's prefab cache.
        private static PieceTable CultivatorTable()
        {
            GameObject item = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(CultivatorName) : null;
            if (item == null)
                item = PrefabManager.Cache.GetPrefab<GameObject>(CultivatorName);
            return item == null ? null : item.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
        }

        private static void Sync(PieceTable hoeTable)
        {
            PieceTable cultivator = CultivatorTable();
            if (cultivator == null) return;

            Planting.Clear();
            foreach (GameObject prefab in cultivator.m_pieces)
            {
                if (prefab == null) continue;
                Piece piece = prefab.GetComponent<Piece>();
                if (piece == null) continue;
                if (prefab.GetComponent<TerrainOp>() != null) continue; // terrain ops are not planting pieces
                if (Planting.Contains(prefab)) continue;                // shouldn't repeat; defensive

                // Check recorded pieces first: once appended, a planting piece sits in the hoe
                // table and would otherwise be mistaken for a native hoe piece.
                if (!Originals.ContainsKey(piece))
                {
                    if (hoeTable.m_pieces.Contains(prefab)) continue;   // native hoe piece
                    // Captured only on first sight, before the hoe patch rewrites the category, so
                    // restores always get the untouched values.
                    Originals[piece] = new Original { Category = piece.m_category, Usage = piece.m_usage };
                }
                Planting.Add(prefab);
            }

            int tailStart = hoeTable.m_pieces.Count - Planting.Count;
            // Skip when the hoe table already ends with the planting list in the same order: 12
            // hoe pieces and 4 planting ones compare indices 8 to 11. The negative check stops
            // GetRange from throwing when the table is shorter than the list.
            if (tailStart >= 0 && hoeTable.m_pieces.GetRange(tailStart, Planting.Count).SequenceEqual(Planting))
                return;
            // Remove then append, so every planting piece appears exactly once, at the end, in the
            // cultivator's order.
            hoeTable.m_pieces.RemoveAll(prefab => Planting.Contains(prefab));
            hoeTable.m_pieces.AddRange(Planting);
        }

        // The cultivator's skill, or Farming when it has none.
        private static Skills.SkillType PlantingSkill()
        {
            PieceTable cultivator = CultivatorTable();
            return cultivator != null && cultivator.m_skill != Skills.SkillType.None
                ? cultivator.m_skill
                : Skills.SkillType.Farming;
        }

        // On hoe tables planting pieces go into the shared category (or are removed when planting
        // is disabled); on every other table they get their original category and usage back.
        [HarmonyPatch(typeof(PieceTable), nameof(PieceTable.UpdateAvailable))]
        private static class PieceTable_UpdateAvailable_Patch
        {
            private static void Prefix(PieceTable __instance)
            {
                // Without a registered category, _category holds no valid id, so every table is
                // treated as a non-hoe table.
                bool hoeTable = _hasCategory && IsHoeTable(__instance);
                if (hoeTable && !MainConfig.enablePlanting.Value)
                {
                    __instance.m_pieces.RemoveAll(prefab => prefab != null && IsPlantingPiece(prefab.GetComponent<Piece>()));
                    // Clearing the flag makes the loop below restore original categories even on
                    // the hoe table.
                    hoeTable = false;
                }
                if (hoeTable)
                    Sync(__instance);

                // Category and usage live on the shared prefab, so each table refresh rewrites
                // them for the table being shown.
                foreach (KeyValuePair<Piece, Original> entry in Originals)
                {
                    Piece piece = entry.Key;
                    // Destroyed Unity objects compare equal to null.
                    if (piece == null) continue;

                    if (hoeTable)
                    {
                        piece.m_category = _category;
                        piece.m_usage = PieceManager.Instance.FindUsageTagFlags(piece, false);
                    }
                    else
                    {
                        piece.m_category = entry.Value.Category;
                        piece.m_usage = entry.Value.Usage;
                    }
                }
            }
        }

        // While the local player places a planting piece from a hoe table, the table uses the
        // planting skill. Applied only inside UpdatePlacement and undone in a finalizer.
        [HarmonyPatch(typeof(Player), nameof(Player.UpdatePlacement))]
        private static class Player_UpdatePlacement_Patch
        {
            private static void Prefix(Player __instance, PieceTable ___m_buildPieces,
                out Skills.SkillType? __state)
            {
                // A null state means the skill was not swapped, so the finalizer leaves it alone.
                __state = null;
                if (__instance != Player.m_localPlayer || !IsHoeTable(___m_buildPieces)
                    || !IsPlantingPiece(___m_buildPieces.GetSelectedPiece()))
                {
                    return;
                }
                __state = ___m_buildPieces.m_skill;
                ___m_buildPieces.m_skill = PlantingSkill();
            }

            /// <summary>
            /// A finalizer also runs when UpdatePlacement throws, so the swapped skill cannot
            /// remain on the table.
            /// </summary>
            private static void Finalizer(PieceTable ___m_buildPieces, Skills.SkillType? __state)
            {
                if (__state.HasValue && ___m_buildPieces != null)
                    ___m_buildPieces.m_skill = __state.Value;
            }
        }
    }
}
