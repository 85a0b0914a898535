/*
 * Checks the ways raised ground returns to base height: the reset hotkey around the player, the
 * reset piece, and a tool placed with the reset modifier held. It also checks that undo reverts a
 * raise placed at a widened radius, and that scrolling with a modifier resizes the ghost. Each
 * case raises a patch, acts on it, and compares World.Height with StandInWorld.GroundHeight to
 * three decimals. The host is shared between tests, so changed config, held keys and an open
 * console are put back in finally blocks.
 */
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class ResetTests
    {
        /// <summary>
        /// World.Start brings up the shared host only on first use; on every call it releases keys
        /// and runs frames so the player starts rested.
        /// </summary>
        public ResetTests() { World.Start(); }

        private static float Ground => StandInWorld.GroundHeight;

        /// <summary>A raised patch at x, z with mm_raise.</summary>
        private static void Raise(float x, float z)
        {
            World.Aim("mm_raise", StandInWorld.OnGround(x, z));
            World.Place();
            // The patch must stand more than 0.1 m above ground, so a later equality with ground
            // proves that a reset happened.
            Assert.True(World.Height(x, z) > Ground + 0.1f);
        }

        [Fact]
        public void ResetHotkeyResetPieceAndModifierToolResetRaisedGround()
        {
            KeyboardShortcut hotKey = MainConfig.hotKey.Value;
            try
            {
                // The Reset Hotkey around the player; nothing while the console is open.
                MainConfig.hotKey.Value = new KeyboardShortcut(KeyCode.F9);
                Raise(-80f, -80f);
                World.Player.transform.position = StandInWorld.OnGround(-80f, -80f);
                // F5 opens the console; the F9 tap that follows must be ignored while it is open.
                World.Tap(KeyCode.F5);
                World.Tap(KeyCode.F9);
                World.Tap(KeyCode.F5);
                // The height is still raised, proving the hotkey did nothing while the console was
                // open.
                Assert.True(World.Height(-80f, -80f) > Ground + 0.1f);
                World.Tap(KeyCode.F9);
                Assert.Equal(Ground, World.Height(-80f, -80f), 3);
                // The message must report a positive edit count with no leading zero, such as "3
                // edits reset.".
                Assert.Matches(@"^[1-9]\d* edits reset\.$", MessageHud.instance.m_topLeft[^1]);

                // The Reset Terrain piece at the ghost, over the hoe tool's radius.
                Raise(-60f, -80f);
                World.Aim("mm_reset_terrain", StandInWorld.OnGround(-60f, -80f));
                World.Place();
                Assert.Equal(Ground, World.Height(-60f, -80f), 3);
                // The second point is offset by (1, 1), about 1.41 m from the centre, so the reset
                // must cover an area and not one vertex.
                Assert.Equal(Ground, World.Height(-59f, -79f), 3);

                // A tool placed with Reset ModKey held resets instead of raising.
                Raise(-48f, -80f);
                // Raise left mm_raise selected and aimed at this patch, so this click places the
                // same tool with the modifier held.
                Input.Hold(KeyCode.LeftControl);
                World.Place();
                Input.ReleaseAll();
                Assert.Equal(Ground, World.Height(-48f, -80f), 3);
                Assert.Equal(Ground, World.Height(-47f, -79f), 3);
            }
            finally
            {
                Input.ReleaseAll();
                // An assertion failing between the two F5 taps would leave the console open, so it
                // is closed here.
                if (global::Console.IsVisible()) { World.Tap(KeyCode.F5); }
                MainConfig.hotKey.Value = hotKey;
            }
        }

        [Fact]
        public void WiderRadiusTravelsWithThePlacedToolAndUndoPutsItBack()
        {
            // Undo history is emptied first, so the "Nothing to undo" reply proves it starts
            // empty.
            TerrainUndo.Clear();
            World.Aim("mm_raise", StandInWorld.OnGround(-60f, -55f));
            World.Tap(KeyCode.C, KeyCode.LeftAlt);
            Assert.Equal("Nothing to undo", World.LastMessage);
            try
            {
                // mm_raise has radius 2; four steps of 0.3 make it 3.2.
                for (int i = 0; i < 4; i++) { World.Tap(KeyCode.Equals); World.Frames(4); }
                World.Place();
                // (-57, -55) lies 3 m from the centre, outside the default radius of 2 but inside
                // 3.2, so a rise there shows the wider radius was used.
                Assert.True(World.Height(-57f, -55f) > Ground + 0.1f);

                // One undo must lower both the centre and the widened edge, so the radius stays
                // with the placed edit.
                World.Tap(KeyCode.C, KeyCode.LeftAlt);
                Assert.Equal(Ground, World.Height(-60f, -55f), 3);
                Assert.Equal(Ground, World.Height(-57f, -55f), 3);
            }
            finally
            {
                // Four Minus taps take the radius back to 2 for the tests that follow.
                for (int i = 0; i < 4; i++) { World.Tap(KeyCode.Minus); World.Frames(4); }
            }
        }

        [Fact]
        public void ScrollWithItsModifierResizesTheGhostAndShowsTheRadius()
        {
            World.Aim("mm_flatten", StandInWorld.OnGround(-50f, -50f));
            // The _GhostOnly child's scale is radius / 2, so scale one matches the radius of 2.
            Transform ghostOnly = World.Player.m_placementGhost.transform.Find("_GhostOnly");
            // Without the Scroll ModKey the wheel stays the game's.
            Input.SetScroll(1f);
            World.Frames(1);
            // A scroll without the modifier leaves the scale at one.
            Assert.Equal(Vector3.one, ghostOnly.localScale);
            try
            {
                Input.Hold(KeyCode.LeftAlt);
                Input.SetScroll(1f);
                World.Frames(1);
                Assert.Equal("Radius: 2.3 m", World.LastMessage);
                // One scroll step with Alt takes the radius from 2 to 2.3, so the scale becomes
                // 2.3 / 2 = 1.15.
                Assert.Equal(2.3f / 2f, ghostOnly.localScale.x, 3);
            }
            finally
            {
                // Scrolling down with Alt held returns the radius to 2.
                Input.Hold(KeyCode.LeftAlt);
                Input.SetScroll(-1f);
                World.Frames(1);
                Input.ReleaseAll();
            }
        }
    }
}
