/*
 * Tests farm grid snapping for seeds placed with the hoe. With no plant near, the ghost stays
 * where it is aimed and the placed plant faces a Snap Angles direction. Beside an existing plant,
 * the ghost is pushed out along a grid line by the plant's grow radius plus the spacing setting. A
 * spot the grid's next point gives to an existing plant is refused. With the grid turned off, the
 * ghost sits on the aimed point again.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class FarmGridTests
    {
        public FarmGridTests() { World.Start(); }

        /// <summary>
        /// The placement ghost's position, read fresh on each use.
        /// </summary>
        private static Vector3 Ghost => World.Player.m_placementGhost.transform.position;

        /// <summary>
        /// Distance on the ground plane only, so differences in terrain height are ignored.
        /// </summary>
        private static float FlatDistance(Vector3 a, Vector3 b) => Vector2.Distance(new Vector2(a.x, a.z), new Vector2(b.x, b.z));

        /// <summary>
        /// Counts plants within 5 m of (0, 60) on the ground plane, leaving out the placement ghost
        /// so that a seed ghost is not counted as planted.
        /// </summary>
        private static int Planted() => Object.FindObjectsByType<Plant>(FindObjectsSortMode.None)
            .Count(plant => plant.gameObject != World.Player.m_placementGhost && FlatDistance(plant.transform.position, new Vector3(0f, 0f, 60f)) < 5f);

        [Fact]
        public void SeedSnapsBesideAPlantCrowdingIsRefusedAndOffLeavesTheGhost()
        {
            // Saved so the finally block can select the same piece again.
            string selected = World.Player.GetSelectedPiece().name;
            Vector3 first = StandInWorld.OnGround(0f, 60f);
            Vector3 beside = StandInWorld.OnGround(0.1f, 60.2f);
            Assert.True(StandInWorld.Give("CarrotSeeds", 5));
            int snapAngles = MainConfig.farmGridSnapAngles.Value;
            try
            {
                // No plant near: a new grid starts where the ghost is, turned to a Snap Angles direction.
                MainConfig.farmGridSnapAngles.Value = 4;
                // With rotation 1 and 4 snap angles, the placed plant is still expected to face 0
                // degrees, as checked below.
                World.Player.m_placeRotation = 1;
                World.Aim("sapling_carrot", first);
                // A distance of zero means there was no neighbour, so the grid starts at the aimed
                // point.
                Assert.Equal(0f, FlatDistance(Ghost, first), 3);
                World.Place();
                Assert.Equal(1, Planted());
                Assert.Equal(0f, Object.FindObjectsByType<Plant>(FindObjectsSortMode.None).Single(plant => plant.gameObject != World.Player.m_placementGhost
                    && FlatDistance(plant.transform.position, first) < 0.1f).transform.rotation.eulerAngles.y, 3);

                // Next to it: snapped out to the carrot's grow radius (0.5) plus Extra Plant Spacing.
                World.Aim("sapling_carrot", beside);
                // The beside point is only 0.1 and 0.2 away from first, yet the ghost sits 0.5
                // plus the spacing away.
                Assert.Equal(0.5f + MainConfig.farmGridPlantSpacing.Value, FlatDistance(Ghost, first), 3);
                // The same x as first shows the snap moved along the z line.
                Assert.Equal(first.x, Ghost.x, 3);
                // Grid Size 2: six lines each way bound the 5 by 5 squares.
                Assert.Equal(12, Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None).Count(line => line.transform.parent?.name == "MyDirtyHoe_FarmGrid" && line.sharedMaterial != null));
                World.Place();
                Assert.Equal(2, Planted());

                // Aimed at the first again, the grid's next point is the second's: refused.
                World.Aim("sapling_carrot", first);
                World.Place();
                // The click is refused with this message, and the count stays at two.
                Assert.Equal("Too close to another plant", World.LastMessage);
                Assert.Equal(2, Planted());

                MainConfig.farmGridEnabled.Value = false;
                World.Aim("sapling_carrot", beside);
                // With the grid off, the ghost sits on the aimed point again.
                Assert.Equal(0f, FlatDistance(Ghost, beside), 3);
            }
            finally
            {
                MainConfig.farmGridEnabled.Value = true;
                MainConfig.farmGridSnapAngles.Value = snapAngles;
                // Rotation, selection and aim are put back so later tests aim from a plain state.
                World.Player.m_placeRotation = 0;
                World.Player.SelectPiece(selected);
                World.Player.ClearAimPoint();
            }
        }
    }
}
