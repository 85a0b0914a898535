using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class TerrainToolTests
    {
        public TerrainToolTests() { World.Start(); }

        // The player rests until the stamina has come back.
        private static void Rest() => UnityEngine.Frames.Run(100, 0.1f);

        [Fact]
        public void HeightmapSettingsLetRaiseGoPastEightUpToMaxHeight()
        {
            Vector3 point = StandInWorld.OnGround(80f, -80f);
            StandInWorld.Give("Stone", 20);
            float durability = World.Player.RightItem.m_durability;
            MainConfig.enableHeightmap.Value = true;
            MainConfig.MaxHeight.Value = 9f;
            try
            {
                World.Aim("mm_raise", point);
                // 0.5 m a click: 20 clicks ask for 10 m, past the vanilla 8, stopped at 9.
                for (int i = 0; i < 20; i++)
                {
                    // Ten clicks take most of the stamina: the player rests in between.
                    if (i % 10 == 0) { Rest(); }
                    World.Place();
                }
                Assert.Equal(StandInWorld.GroundHeight + 9f, World.Height(80f, -80f), 2);
                World.Frames(2);
                Assert.Equal("Raised: +9.0 / +9 m", World.LastMessage);
            }
            finally
            {
                MainConfig.enableHeightmap.Value = false;
                MainConfig.MaxHeight.Value = 200f;
                MyDirtyHoeMod.ConfigFile.Save();
                // The hoe's wear and the stamina are given back for the other tests.
                World.Player.RightItem.m_durability = durability;
                Rest();
            }
        }

        [Fact]
        public void ShapeHotkeyFlipsFlattenRaiseAndResetAndSavesTheConfig()
        {
            World.Aim("mm_flatten", StandInWorld.OnGround(80f, -45f));
            try
            {
                World.Tap(KeyCode.S, KeyCode.LeftAlt);
                Assert.Equal("Tool shape: Circle", World.LastMessage);
                string file = File.ReadAllText(World.ConfigPath);
                foreach (string key in new[] { "Flatten Tool Shape", "Raise Tool Shape", "Reset Tool Shape" })
                {
                    Assert.Contains(key + " = Circle", file);
                }
                // The footprint outline on the ghost is a ring now, with no grid lines.
                Assert.DoesNotContain(GridLines(), line => line.enabled);

                World.Tap(KeyCode.S, KeyCode.LeftAlt);
                Assert.Equal(MainConfig.Shape.Square, MainConfig.raiseShape.Value);
                Assert.Contains("Reset Tool Shape = Square", File.ReadAllText(World.ConfigPath));
                Assert.Contains(GridLines(), line => line.enabled);
            }
            finally
            {
                MainConfig.toolShape.Value = MainConfig.raiseShape.Value = MainConfig.resetShape.Value = MainConfig.Shape.Square;
                MyDirtyHoeMod.ConfigFile.Save();
            }
        }

        private static LineRenderer[] GridLines()
        {
            return World.Player.m_placementGhost.GetComponentsInChildren<LineRenderer>(true)
                .Where(line => line.name == "_MDH_FlattenGridLine").ToArray();
        }
    }
}
