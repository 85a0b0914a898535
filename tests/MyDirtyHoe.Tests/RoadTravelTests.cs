/*
 * Compares sprints on grass, on ground painted paved and on ground painted dirt. Each sprint lasts
 * five frames and reports the distance covered and the stamina spent. Road ground must multiply
 * distance by (1 + bonus) and stamina by (1 − bonus), with each bonus taken as a percentage from
 * MainConfig.
 */
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class RoadTravelTests
    {
        public RoadTravelTests() { World.Start(); }

        /// <summary>Sprints forward from x, z for a few frames: how far, and the stamina spent.</summary>
        private static (float distance, float stamina) Sprint(float x, float z)
        {
            World.Player.transform.position = StandInWorld.OnGround(x, z);
            // Two frames let the player settle on the ground before the start position and stamina
            // are read.
            World.Frames(2);
            Vector3 start = World.Player.transform.position;
            float stamina = World.Player.GetStamina();
            Input.Hold(KeyCode.W);
            Input.Hold(KeyCode.LeftShift);
            World.Frames(5);
            Input.ReleaseAll();
            // Returns the straight-line distance and the drop in stamina over the sprint.
            return (Vector3.Distance(start, World.Player.transform.position), stamina - World.Player.GetStamina());
        }

        [Fact]
        public void PavedAndDirtGroundSpeedUpSprintingAndCutItsStamina()
        {
            // Sprints drain stamina, so the starting value is saved and written back in the
            // finally block.
            float stamina = World.Player.m_stamina;
            try
            {
                StandInWorld.Spawn("piece_stonecutter", StandInWorld.OnGround(-88f, -50f));
                World.Aim("mm_paint_paved", StandInWorld.OnGround(-80f, -44f));
                World.Place();
                World.Aim("mm_paint_dirt", StandInWorld.OnGround(-65f, -44f));
                World.Place();

                (float distance, float stamina) grass = Sprint(-50f, -44f);
                (float distance, float stamina) paved = Sprint(-80f, -44f);
                (float distance, float stamina) dirt = Sprint(-65f, -44f);
                // A grass baseline above zero in both measures keeps the ratio checks from passing
                // trivially.
                Assert.True(grass.distance > 0.5f && grass.stamina > 0.5f);
                float pavedBonus = MainConfig.pavedRoadBonus.Value / 100f, dirtBonus = MainConfig.dirtRoadBonus.Value / 100f;
                // With a setting of 20, paved ground must give 1.2 times the grass distance for
                // 0.8 times the stamina.
                Assert.Equal(grass.distance * (1f + pavedBonus), paved.distance, 3);
                Assert.Equal(grass.stamina * (1f - pavedBonus), paved.stamina, 3);
                Assert.Equal(grass.distance * (1f + dirtBonus), dirt.distance, 3);
                Assert.Equal(grass.stamina * (1f - dirtBonus), dirt.stamina, 3);
            }
            finally
            {
                Input.ReleaseAll();
                World.Player.m_stamina = stamina;
            }
        }
    }
}
