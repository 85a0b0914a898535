/*
 * Checks what startup leaves behind: every MainConfig setting in the config file under its
 * section, the DirtyHoe item and its recipe, the mm_stone item, the stamina status effect, the
 * held hoe's own piece table, and Harmony patches owned by the plugin. A second case runs the
 * example as a separate process with the plugin disabled and expects no game methods patched.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class StartTests
    {
        public StartTests() { World.Start(); }

        [Fact]
        public void StartWritesConfigRegistersHoeTableAndPatches()
        {
            // Every setting of MainConfig is in the file, under its own section.
            string section = null;
            // Each "[...]" line sets the current section; every other non-empty, non-comment line
            // is recorded as section/key, the key being the text before the first '='.
            var written = new System.Collections.Generic.List<string>();
            foreach (string line in File.ReadAllLines(World.ConfigPath).Select(line => line.Trim()))
            {
                if (line.StartsWith("[")) { section = line.Trim('[', ']'); }
                else if (line.Length > 0 && !line.StartsWith("#")) { written.Add(section + "/" + line.Split('=')[0].Trim()); }
            }
            var entries = typeof(MainConfig).GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .Select(field => field.GetValue(null)).OfType<ConfigEntryBase>().ToList();
            // Requiring more than 60 entries stops the loop below from passing with nothing to
            // check.
            Assert.True(entries.Count > 60);
            foreach (ConfigEntryBase entry in entries)
            {
                Assert.Contains(entry.Definition.Section + "/" + entry.Definition.Key, written);
            }

            // The hoe and its recipe: the workbench, Wood and Stone.
            Assert.NotNull(ObjectDB.instance.GetItemPrefab("DirtyHoe"));
            // Null items are skipped, and Single requires exactly one recipe for the hoe.
            Recipe recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item != null && r.m_item.name == "DirtyHoe");
            Assert.Equal("piece_workbench", recipe.m_craftingStation.name);
            // The resources must be Wood then Stone, in that order.
            Assert.Equal(new[] { "Wood", "Stone" }, recipe.m_resources.Select(r => r.m_resItem.name));
            Assert.NotNull(ObjectDB.instance.GetItemPrefab("mm_stone"));
            Assert.Contains(ObjectDB.instance.m_StatusEffects, se => se.name == "SE_Hoe_Stamina");

            // The held hoe builds from its own table, and the game is patched.
            Assert.Equal("DirtyHoe", World.Player.RightItem.m_dropPrefab.name);
            Assert.Equal("_DirtyHoePieceTable", World.Player.m_buildPieces.name);
            // Owners lists the Harmony IDs that patched the method, and the plugin GUID must be
            // among them.
            Assert.Contains(MyDirtyHoeMod.PluginGUID, Harmony.GetPatchInfo(AccessTools.Method(typeof(Player), "UpdatePlacementGhost")).Owners);
            Assert.Contains(MyDirtyHoeMod.PluginGUID, Harmony.GetPatchInfo(AccessTools.Method(typeof(TerrainComp), "LevelTerrain")).Owners);
        }

        [Fact]
        public void DisabledModLeavesTheGameUnpatched()
        {
            // A second host, the example, started with "Enable Plugin" off in its config file.
            string output = World.RunExample("[1 - General Settings]\nEnable Plugin = false\n");
            // RunExample writes this config before the host starts, requires exit code 0 and
            // returns the captured standard output.
            Assert.Contains(MyDirtyHoeMod.PluginGUID + ": 0 game methods patched", output);
        }
    }
}
