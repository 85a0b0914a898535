/*
 * Tests the hoe's build table. Every terrain, paint and landscaping piece is in its expected
 * category, the pond and frog prefabs carry their components, and raise costs stone. Flatten
 * levels a mound to the player's height and paints it dirt, while paved paint paves. The workbench
 * setting sets or clears the stonecutter requirement on paved pieces.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class PieceTests
    {
        public PieceTests() { World.Start(); }

        /// <summary>
        /// Single throws unless exactly one piece has the name, so a missing or doubled piece fails
        /// here too.
        /// </summary>
        private static string CategoryOf(string prefab)
        {
            GameObject piece = World.Player.m_buildPieces.m_pieces.Single(p => p.name == prefab);
            // The category enum is turned into its registered name through PieceManager.
            return PieceManager.Instance.GetPieceCategoryName(piece.GetComponent<Piece>().m_category);
        }

        [Fact]
        public void HoeTableHoldsEveryPieceInItsCategory()
        {
            foreach (string name in new[] { "mm_smooth", "mm_flatten", "mm_lower", "mm_raise", "mm_cultivate_smooth", "mm_cultivate_flatten",
                "mm_paved_smooth", "mm_paved_flatten", "mm_ramp", "mm_road", "mm_reset_terrain" })
            {
                Assert.Equal("Terrain", CategoryOf(name));
            }
            foreach (string name in new[] { "mm_path", "mm_paint_dirt", "mm_paint_cultivate", "mm_paint_paved", "mm_paint_grass" })
            {
                Assert.Equal("Paint", CategoryOf(name));
            }
            foreach (string name in new[] { "mm_place_stone", "mm_place_rock_01", "mm_place_rock_02", "mm_place_pond_01", "mm_place_pond_02", "mm_pond_frog" })
            {
                Assert.Equal("Landscaping", CategoryOf(name));
            }
            // The pond prefab needs PondWater, the frog needs a collider, and raise needs a single
            // requirement, which must be Stone.
            Assert.NotNull(PrefabManager.Instance.GetPrefab("mm_place_pond_01").GetComponent<PondWater>());
            Assert.NotNull(PrefabManager.Instance.GetPrefab("mm_pond_frog").GetComponent<Collider>());
            Assert.Equal("Stone", PrefabManager.Instance.GetPrefab("mm_raise").GetComponent<Piece>().m_resources.Single().m_resItem.name);
        }

        [Fact]
        public void FlattenLevelsToPlayerHeightAndPaintsDirtPavedPaintsPaved()
        {
            // A raised mound, then flattened from the ground beside it.
            World.Aim("mm_raise", StandInWorld.OnGround(20f, 20f));
            World.Place();
            // A height more than 0.1 above plain ground shows the raise worked.
            Assert.True(World.Height(20f, 20f) > StandInWorld.GroundHeight + 0.1f);
            // The height where the player stands beside the mound, which flatten is expected to
            // level to.
            float standing = StandInWorld.OnGround(18f, 20f).y;

            World.Aim("mm_flatten", StandInWorld.OnGround(20f, 20f));
            World.Place();
            Assert.Equal(standing, World.Height(20f, 20f), 2);
            Assert.Equal(Heightmap.m_paintMaskDirt, World.Paint(20f, 20f));

            World.Aim("mm_paint_paved", StandInWorld.OnGround(20f, 24f));
            // A stonecutter is spawned before the paved click; paved pieces list it as their
            // crafting station, as the next test checks.
            StandInWorld.Spawn("piece_stonecutter", StandInWorld.OnGround(14f, 14f));
            World.Place();
            Assert.Equal(Heightmap.m_paintMaskPaved, World.Paint(20f, 24f));
        }

        [Fact]
        public void WorkbenchRequirementSetsTheStonecutter()
        {
            Piece paved = PrefabManager.Instance.GetPrefab("mm_paved_flatten").GetComponent<Piece>();
            Assert.Equal("piece_stonecutter", paved.m_craftingStation.name);
            // The setting takes effect on the prefab's Piece at once, with no frames run, and is
            // set back to true before the last check.
            MainConfig.needWorkbench.Value = false;
            Assert.Null(paved.m_craftingStation);
            MainConfig.needWorkbench.Value = true;
            Assert.Equal("piece_stonecutter", paved.m_craftingStation.name);
        }
    }
}
