/*
 * Tests the ramp and road tools. A ramp takes three clicks (start, end, then a point that sets its
 * width) and is built with the chosen paint. It can be refused as too short, too steep, too big
 * for the vertex limit, or because a ward covers it. A road takes waypoints and builds through
 * them when the newest point is clicked again. The undo hotkey takes either one back. Scrolling
 * changes paint or width while picking, and leaving the tool writes the choice to the config file,
 * so each test sets these back and saves.
 */
using System.IO;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class RampTests : System.IDisposable
    {
        /// <summary>
        /// The held hoe's durability at the start, put back in Dispose.
        /// </summary>
        private readonly float durability;

        // The clicks here take stamina and hoe durability: both are given back after each test.
        public RampTests()
        {
            // The world is started before the held hoe is read, and a rest follows so the test
            // starts with full stamina.
            World.Start();
            durability = World.Player.RightItem.m_durability;
            Rest();
        }

        public void Dispose()
        {
            // xUnit calls Dispose after each test, so each test's clicks leave the hoe as they
            // found it.
            World.Player.RightItem.m_durability = durability;
            Rest();
        }

        /// <summary>
        /// A point on the ground at (x, z).
        /// </summary>
        private static Vector3 At(float x, float z) => StandInWorld.OnGround(x, z);

        private static void Click(string piece, float x, float z)
        {
            // Aim selects the piece and points at the spot; Place is one click.
            World.Aim(piece, At(x, z));
            World.Place();
        }

        // The player rests until the stamina has come back.
        private static void Rest() => UnityEngine.Frames.Run(100, 0.1f);

        private static void Scroll(float y, KeyCode modifier = KeyCode.None)
        {
            // The modifier is held through the scroll frame so the tool sees both together.
            // Everything is then released and a frame passes, so the next input starts clear.
            if (modifier != KeyCode.None) { Input.Hold(modifier); }
            Input.SetScroll(y);
            World.Frames(1);
            Input.ReleaseAll();
            World.Frames(1);
        }

        private static void Raise(float x, float z, int clicks)
        {
            World.Aim("mm_raise", At(x, z));
            for (int i = 0; i < clicks; i++) { World.Place(); }
        }

        [Fact]
        public void RampFromThreeClicksWritesHeightsAndPaintAndUndoTakesItBack()
        {
            // The check below shows each raise click adds 0.5 m, so four clicks give 2 m.
            Raise(62f, -60f, 4);
            Assert.Equal(StandInWorld.GroundHeight + 2f, World.Height(62f, -60f), 2);
            // The paint at the ramp's middle before building, for comparison after the undo.
            Color before = World.Paint(57f, -60f);
            try
            {
                // The start is set 10 m from the top of the mound at x 62.
                Click("mm_ramp", 52f, -60f);
                // Stepped back to the start: a click on the same point sets the start again,
                // where at the end stage it would be refused as too short.
                World.Tap(KeyCode.Z);
                int shown = MessageHud.instance.m_shown.Count;
                Click("mm_ramp", 52f, -60f);
                // No new message is shown for the repeated start click, so it was not refused.
                Assert.Equal(shown, MessageHud.instance.m_shown.Count);
                Click("mm_ramp", 62f, -60f);
                // The preview shows the ramp while its width is picked.
                Assert.Contains(Object.FindObjectsByType<LineRenderer>(FindObjectsSortMode.None),
                    line => line.transform.root.name == "MyDirtyHoe_RampPreview");
                // From None, one scroll step up gives Dirt.
                Scroll(1f);
                Assert.Equal("Ramp paint: Dirt", World.LastMessage);
                // The third click, 2 m to the side, picks the width and builds.
                Click("mm_ramp", 57f, -58f);
                Assert.Equal("Ramp built", World.LastMessage);
                // Halfway along the 10 m ramp, a straight slope from 0 to 2 m is 1 m above the
                // ground.
                Assert.Equal(StandInWorld.GroundHeight + 1f, World.Height(57f, -60f), 1);
                Assert.Equal(Heightmap.m_paintMaskDirt, World.Paint(57f, -60f));

                // Leaving the tool saves the paint; the Undo Hotkey takes the ramp back.
                World.Aim("mm_flatten", At(57f, -56f));
                // Aiming another piece left the ramp tool and saved the paint to the file.
                Assert.Contains("Ramp Paint = Dirt", File.ReadAllText(World.ConfigPath));
                World.Tap(KeyCode.C, KeyCode.LeftAlt);
                Assert.StartsWith("Terrain change undone", World.LastMessage);
                Assert.Equal(StandInWorld.GroundHeight, World.Height(57f, -60f), 2);
                // Both height and paint are back to their values from before the ramp.
                Assert.Equal(before, World.Paint(57f, -60f));
            }
            finally
            {
                // Paint is set back to None and saved, so the file matches what later tests
                // expect.
                MainConfig.rampPaint.Value = MainConfig.RampPaint.None;
                MyDirtyHoeMod.ConfigFile.Save();
            }
        }

        [Fact]
        public void RampIsRefusedWithItsReason()
        {
            // Two raise clicks make a 1 m mound at x 84.
            Raise(84f, -52f, 2);
            GameObject ward = null;
            try
            {
                Click("mm_ramp", 74f, -52f);
                Click("mm_ramp", 75f, -52f);
                // An end only 1 m from the start at 74 is refused, and the start stays set.
                Assert.Equal("Too short. Pick a point further away.", World.LastMessage);
                MainConfig.rampMaxSlope.Value = 5f;
                Click("mm_ramp", 84f, -52f);
                // A 1 m rise over 10 m is about 5.7 degrees, reported rounded as 6, which is over
                // the 5 degree maximum.
                Assert.Equal("Too steep: 6° (max 5°)", World.LastMessage);
                MainConfig.rampMaxSlope.Value = 40f;
                // With 40 degrees allowed, the end is accepted and the width stage follows.
                Click("mm_ramp", 84f, -52f);

                // 12 m wide is over the smallest vertex limit.
                MainConfig.rampMaxVertices.Value = 64;
                // The width point is 6 m to the side, giving a ramp 12 m wide.
                Click("mm_ramp", 79f, -46f);
                Assert.Equal("Ramp is too big to build in one go", World.LastMessage);
                // The limit goes back up while the ramp is still waiting for its width, so the
                // next click tries the width again.
                MainConfig.rampMaxVertices.Value = 4096;

                // A ward on the far corner of the shoulder of a 4 m wide ramp.
                ward = new GameObject("ward");
                ward.transform.position = At(87f, -47f);
                ward.AddComponent<PrivateArea>().m_radius = 1f;
                // A width point 2 m to the side gives a 4 m wide ramp, whose far corner the ward
                // covers.
                Click("mm_ramp", 79f, -50f);
                Assert.Equal("You can't change the terrain here", World.LastMessage);
                // Nothing was written: the middle of the ramp line is still at ground height.
                Assert.Equal(StandInWorld.GroundHeight, World.Height(79f, -52f), 2);
            }
            finally
            {
                MainConfig.rampMaxSlope.Value = 40f;
                MainConfig.rampMaxVertices.Value = 4096;
                if (ward != null) { Object.Destroy(ward); }
                // Aiming flatten leaves the ramp tool.
                World.Aim("mm_flatten", At(79f, -45f));
            }
        }

        [Fact]
        public void RampPaintNoneLeavesThePaintGrassClearsItPavedPavesIt()
        {
            // Each case gives the paint setting, the paint expected at the ramp's middle, and its
            // own z, 8 m apart, so the ramps do not overlap.
            var cases = new (MainConfig.RampPaint paint, Color expected, float z)[]
            {
                (MainConfig.RampPaint.None, Heightmap.m_paintMaskDirt, -70f),
                (MainConfig.RampPaint.Grass, Heightmap.m_paintMaskNothing, -78f),
                (MainConfig.RampPaint.Paved, Heightmap.m_paintMaskPaved, -86f),
            };
            try
            {
                foreach (var (paint, expected, z) in cases)
                {
                    Click("mm_paint_dirt", 65f, z);
                    // Dirt is painted first, so every case starts from the same paint and None can
                    // be seen to leave it alone.
                    Assert.Equal(Heightmap.m_paintMaskDirt, World.Paint(65f, z));
                    MainConfig.rampPaint.Value = paint;
                    // Start and end are 8 m apart on flat ground, and the width point is 1 m to
                    // the side.
                    Click("mm_ramp", 61f, z);
                    Click("mm_ramp", 69f, z);
                    Click("mm_ramp", 65f, z + 1f);
                    Assert.Equal("Ramp built", World.LastMessage);
                    Assert.Equal(expected, World.Paint(65f, z));
                }
            }
            finally
            {
                MainConfig.rampPaint.Value = MainConfig.RampPaint.None;
                // Aiming another piece leaves the ramp tool before saving.
                World.Aim("mm_flatten", At(65f, -66f));
                MyDirtyHoeMod.ConfigFile.Save();
            }
        }

        [Fact]
        public void RoadThroughWaypointsBuildsOnTheNewestAndUndoTakesItBack()
        {
            // The paint at the middle waypoint before the road, for comparison after the undo.
            Color before = World.Paint(50f, -47f);
            try
            {
                Click("mm_road", 44f, -52f);
                Assert.Equal("Point 1 set. Click it again to build the road", World.LastMessage);
                // Clicking point 1 again with only one point is refused.
                World.Place();
                Assert.Equal("Place at least two points first", World.LastMessage);
                Click("mm_road", 50f, -47f);
                Click("mm_road", 56f, -52f);
                World.Tap(KeyCode.Z);
                // Z removes the newest point, leaving two; the next click adds it back as point 3.
                Assert.Equal("Point removed (2 left)", World.LastMessage);
                Click("mm_road", 56f, -52f);
                Assert.Equal("Point 3 set. Click it again to build the road", World.LastMessage);

                Scroll(1f);
                // Scroll alone changes the width, from the 4 m set back in finally up to 5 m.
                Assert.Equal("Road width: 5 m", World.LastMessage);
                Scroll(-1f, KeyCode.LeftShift);
                // Shift with a downward scroll changes paint instead, from Paved down one step to
                // Cultivated.
                Assert.Equal("Road paint: Cultivated", World.LastMessage);
                // The width is already on the config entry before anything is saved.
                Assert.Equal(5f, MainConfig.roadWidth.Value);

                // A plain click on the newest point builds the road.
                World.Place();
                Assert.Equal("Road built", World.LastMessage);
                // The road curves through the middle point, away from the straight line.
                Assert.Equal(Heightmap.m_paintMaskCultivated, World.Paint(50f, -47f));
                // (50, -52) lies on the straight line between the end points, 5 m from the middle
                // waypoint, and it stays unpainted.
                Assert.NotEqual(Heightmap.m_paintMaskCultivated, World.Paint(50f, -52f));

                World.Aim("mm_flatten", At(50f, -45f));
                // Aiming flatten left the road tool, which saved both the width and the paint.
                string file = File.ReadAllText(World.ConfigPath);
                Assert.Contains("Road Width = 5", file);
                Assert.Contains("Road Paint = Cultivated", file);
                World.Tap(KeyCode.C, KeyCode.LeftAlt);
                Assert.Equal(before, World.Paint(50f, -47f));
            }
            finally
            {
                // Width and paint go back to 4 and Paved, the values the scroll checks start from,
                // and are saved.
                MainConfig.roadWidth.Value = 4f;
                MainConfig.roadPaint.Value = MainConfig.RampPaint.Paved;
                MyDirtyHoeMod.ConfigFile.Save();
            }
        }
    }
}
