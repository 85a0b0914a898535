/*
 * Tests the pond and frog pieces. A placed pond digs a bed, paints it dirt, fills it with water up
 * to a level and adds PondFish.Count fish. Raising the ground inside it is refused. Removing the
 * pond with the hoe at its rim puts the ground back. A frog's croak follows the Frog Volume
 * setting as it changes.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class PondTests : RestoresSelection
    {
        [Fact]
        public void PondDigsFillsGuardsItsGroundAndPutsItBackWhenRemoved()
        {
            StandInWorld.Spawn("piece_stonecutter", StandInWorld.OnGround(-44f, 88f));
            World.Aim("mm_place_pond_01", StandInWorld.OnGround(-48f, 80f));
            World.Place();
            // Frames are run before the checks so the pond has finished its work on the ground.
            World.Frames(100);
            // Only ponds with a valid ZNetView within 0.5 m of the placed point count, and Single
            // fails unless there is exactly one.
            PondWater pond = Object.FindObjectsByType<PondWater>(FindObjectsSortMode.None)
                .Single(p => p.GetComponent<ZNetView>().IsValid() && Utils.DistanceXZ(p.transform.position, new Vector3(-48f, 0f, 80f)) < 0.5f);
            float bed = World.Height(-48f, 80f);
            // The bed must be at least 0.5 below plain ground; if it is not, the message shows its
            // height.
            Assert.True(bed < StandInWorld.GroundHeight - 0.5f, "bed " + bed);
            Assert.Equal(Heightmap.m_paintMaskDirt, World.Paint(-48f, 80f));
            LiquidVolume water = pond.GetComponentInChildren<LiquidVolume>();
            Assert.NotNull(water);
            Assert.True(PondWater.TryGetWaterLevel(pond.transform.position, out float level));
            // The middle depth sample equals the water level minus the bed height, to two
            // decimals.
            Assert.Equal(level - bed, water.m_depths[water.m_depths.Count / 2], 2);
            Assert.Equal(PondFish.Count, pond.GetComponentsInChildren<PondFish>().Length);

            World.Aim("mm_raise", StandInWorld.OnGround(-48f, 79f));
            World.Place();
            // The height is unchanged, to three decimals, after the raise click.
            Assert.Equal(bed, World.Height(-48f, 80f), 3);
            Assert.Equal(Localization.instance.Localize("$mm_pond_protected"), World.LastMessage);

            // Taken away with the hoe, at its rim: the ground comes back.
            World.Aim("mm_raise", pond.transform.Find("rim").position);
            Input.TapMouse(1);
            // Mouse button 1 removes the pond; 16 frames give the removal and the ground restore
            // time to finish.
            World.Frames(16);
            Assert.True(pond == null);
            Assert.Equal(StandInWorld.GroundHeight, World.Height(-48f, 80f), 3);
        }

        [Fact]
        public void FrogCroaksAtTheFrogVolumeAsItChanges()
        {
            float volume = MainConfig.frogVolume.Value;
            try
            {
                World.Aim("mm_pond_frog", StandInWorld.OnGround(-55f, 62f));
                World.Place();
                // The croak ZSFX is found under a valid ZNetView near the placed frog.
                ZSFX croak = Object.FindObjectsByType<ZSFX>(FindObjectsSortMode.None)
                    .Single(z => z.GetComponentInParent<ZNetView>().IsValid() && Utils.DistanceXZ(z.transform.position, new Vector3(-55f, 0f, 62f)) < 0.5f);
                Assert.Equal(volume, croak.GetVolumeModifier());
                MainConfig.frogVolume.Value = 0.8f;
                // This is read right after the setting changes, with no frame in between, so the
                // new volume must reach the existing frog at once.
                Assert.Equal(0.8f, croak.GetVolumeModifier());
            }
            finally
            {
                MainConfig.frogVolume.Value = volume;
            }
        }
    }
}
