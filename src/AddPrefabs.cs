/*
 * Registers the hoe's pieces with Jotunn and gathers effect lists from the game's prefabs for
 * other code to play. LoadPrefabs first reads the four effects, leaving each null when its source
 * prefab or component is missing. It then loads each Pieces entry from the dirtyhoe bundle, builds
 * its PieceConfig, runs the pond, scale and frog setup the name calls for, and adds it to the
 * piece manager. It ends with MyDirtyHoeMod.UpdateHoeSettings, which ApplyPavingStation serves by
 * setting or clearing a piece's crafting station from Workbench Requirement.
 */
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Adds the hoe's pieces from the asset bundle to its piece table, and keeps the effects the
    /// other parts borrow from the game's own tools and pickables.
    /// </summary>
    internal static class AddPrefabs
    {
        /// <summary>
        /// Every registered piece goes into the piece table of this name.
        /// </summary>
        private const string TableName = "_DirtyHoePieceTable";
        private const string StationName = "piece_stonecutter";

        /// <summary>
        /// Set by LoadPrefabs; each is null when the game prefab it comes from, or that prefab's
        /// component, is missing, so a reader checks for null before playing one.
        /// </summary>
        public static EffectList buildHoe;
        public static EffectList buildCultivator;
        public static EffectList pickablePick;
        public static EffectList rockDestroy;

        /// <summary>
        /// Each piece with its category and, with Enable Resource Costs on, the Stone it costs
        /// (0: free). MyDirtyHoeMod.UpdateHoeSettings sets the paving pieces' station.
        /// </summary>
        private static readonly (string Name, string Category, int Stone)[] Pieces =
        {
            ("mm_smooth", "Terrain", 0),
            ("mm_flatten", "Terrain", 0),
            ("mm_lower", "Terrain", 0),
            ("mm_raise", "Terrain", 1),
            ("mm_cultivate_smooth", "Terrain", 0),
            ("mm_cultivate_flatten", "Terrain", 0),
            ("mm_paved_smooth", "Terrain", 1),
            ("mm_paved_flatten", "Terrain", 1),
            ("mm_ramp", "Terrain", 1),
            ("mm_road", "Terrain", 1),
            ("mm_reset_terrain", "Terrain", 0),
            ("mm_path", "Paint", 0),
            ("mm_paint_dirt", "Paint", 0),
            ("mm_paint_cultivate", "Paint", 0),
            ("mm_paint_paved", "Paint", 1),
            ("mm_paint_grass", "Paint", 0),
            ("mm_place_stone", "Landscaping", 1),
            ("mm_place_rock_01", "Landscaping", 2),
            ("mm_place_rock_02", "Landscaping", 2),
            ("mm_place_pond_01", "Landscaping", 5),
            ("mm_place_pond_02", "Landscaping", 10),
            ("mm_pond_frog", "Landscaping", 0),
        };

        public static void LoadPrefabs()
        {
            buildHoe = FirstPlaceEffect("Hoe");
            buildCultivator = FirstPlaceEffect("Cultivator");
            Pickable pickable = PrefabManager.Instance.GetPrefab("Pickable_Stone")?.GetComponent<Pickable>();
            pickablePick = pickable != null ? pickable.m_pickEffector : null;
            Destructible destructible = PrefabManager.Instance.GetPrefab("Rock_destructible")?.GetComponent<Destructible>();
            rockDestroy = destructible != null ? destructible.m_destroyedEffect : null;

            foreach (var entry in Pieces)
            {
                // The bundle asset must be named exactly as the entry; a missing one is skipped
                // with a warning, and the rest still load.
                GameObject prefab = MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>(entry.Name);
                if (prefab == null)
                {
                    Jotunn.Logger.LogWarning("No piece " + entry.Name + " in the asset bundle");
                    continue;
                }

                PieceConfig config = new PieceConfig();
                config.PieceTable = TableName;
                config.Category = entry.Category;
                // Costs are fixed here, when the piece is built. With costs on, mm_place_pond_02
                // needs 10 Stone (Recover set), while mm_smooth (0) gets no requirements and stays
                // free. With costs off every piece is free.
                if (MainConfig.resourceCosts.Value && entry.Stone > 0)
                {
                    config.Requirements = new RequirementConfig[] { new RequirementConfig() { Item = "Stone", Amount = entry.Stone, Recover = true } };
                }

                // This setup changes the prefab before it is handed to the piece manager, so the
                // registered piece carries it.
                if (entry.Name.StartsWith(PondWater.PiecePrefix)) { PondWater.Setup(prefab); }
                if (LandscapeScale.IsScalable(entry.Name)) { LandscapeScale.EnableScaleSync(prefab); }
                if (entry.Name == PondFrog.PrefabName)
                {
                    PondFrog.AddCollider(prefab);
                    PondFrog.AddVolume(prefab);
                    // The frog piece gets an icon made from its own prefab.
                    config.Icon = PondFrog.Icon(prefab);
                }

                PieceManager.Instance.AddPiece(new CustomPiece(prefab, true, config));
            }

            // A world loads with the configured shapes and stations, as a change sets them.
            MyDirtyHoeMod.UpdateHoeSettings();
        }

        /// <summary>
        /// Follows the tool prefab to its ItemDrop, its build table and that table's first piece;
        /// any missing link or an empty table yields null.
        /// </summary>
        private static EffectList FirstPlaceEffect(string toolName)
        {
            PieceTable table = PrefabManager.Instance.GetPrefab(toolName)?.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_buildPieces;
            Piece piece = table != null && table.m_pieces.Count > 0 ? table.m_pieces[0].GetComponent<Piece>() : null;
            return piece != null ? piece.m_placeEffect : null;
        }

        /// <summary>The stonecutter while Workbench Requirement is on, no station when off.</summary>
        public static void ApplyPavingStation(GameObject prefab)
        {
            // A null prefab, or one without a Piece, is left as it is.
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece == null) { return; }

            piece.m_craftingStation = MainConfig.needWorkbench.Value
                ? PrefabManager.Instance.GetPrefab(StationName)?.GetComponent<CraftingStation>()
                : null;
        }
    }
}
