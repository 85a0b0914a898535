/*
 * Tests planting with the hoe. Its planting category holds cultivator saplings, planting uses up
 * seeds and raises Farming, and the plant undo keeps only Undo Steps entries, giving back the seed
 * of each plant it removes.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class PlantingTests
    {
        public PlantingTests() { World.Start(); }

        /// <summary>
        /// Counts beech seeds by their item name token.
        /// </summary>
        private static int Seeds() => World.Player.GetInventory().CountItems("$item_beechseeds");

        /// <summary>
        /// Counts plants within 0.5 m of point on the ground plane.
        /// </summary>
        private static int SaplingsNear(Vector3 point) =>
            Object.FindObjectsByType<Plant>(FindObjectsSortMode.None).Count(p => Utils.DistanceXZ(p.transform.position, point) < 0.5f);

        [Fact]
        public void HoePlantsCultivatorSaplingsRaisesFarmingAndStepsBackWithinUndoSteps()
        {
            Vector3 first = StandInWorld.OnGround(50f, 80f);
            Vector3 second = StandInWorld.OnGround(53f, 80f);
            int steps = MainConfig.undoSteps.Value;
            try
            {
                // Only one step is kept, so only the later of the two plantings can be undone.
                MainConfig.undoSteps.Value = 1;
                // Two seeds for two plantings, so none should remain after both.
                StandInWorld.Give("BeechSeeds", 2);
                World.Aim("Beech_Sapling", first);
                Piece sapling = World.Player.GetSelectedPiece();
                Assert.Equal("Planting", PieceManager.Instance.GetPieceCategoryName(sapling.m_category));
                Skills.Skill farming = World.Player.GetSkills().GetSkill(Skills.SkillType.Farming);
                // Level times 1000 plus the accumulator gives one number that rises with either,
                // so any gain counts.
                float before = farming.m_level * 1000f + farming.m_accumulator;

                World.Place();
                World.Aim("Beech_Sapling", second);
                World.Place();
                Assert.Equal(0, Seeds());
                Assert.True(farming.m_level * 1000f + farming.m_accumulator > before);

                // One step is kept: the second plant goes and its seed comes back; then nothing.
                World.Tap(KeyCode.Z);
                // The second sapling is gone and the first remains.
                Assert.Equal(0, SaplingsNear(second));
                Assert.Equal(1, SaplingsNear(first));
                Assert.Equal(1, Seeds());
                World.Tap(KeyCode.Z);
                Assert.Equal(1, SaplingsNear(first));
                // The second undo changes nothing and shows the empty message from RampText.
                Assert.Equal(RampText.Get("hoe_plant_undo_empty"), World.LastMessage);
            }
            finally
            {
                MainConfig.undoSteps.Value = steps;
                // Leftover seeds, and every plant within 5 m of first, are removed through
                // ZNetScene so later tests start clean.
                World.Player.GetInventory().RemoveItem("$item_beechseeds", Seeds());
                foreach (Plant plant in Object.FindObjectsByType<Plant>(FindObjectsSortMode.None).Where(p => Utils.DistanceXZ(p.transform.position, first) < 5f))
                {
                    ZNetScene.instance.Destroy(plant.gameObject);
                }
                World.Frames(1);
            }
        }
    }
}
