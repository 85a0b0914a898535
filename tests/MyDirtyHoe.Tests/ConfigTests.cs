/*
 * Tests how the mod's settings are read and kept. A value written under an old numbered section
 * heading is moved into the current section when the settings are bound. An edit made to the
 * settings file on disk is read back, and its change handler updates the hoe prefab. A per-tool
 * radius offset is saved in the player's custom data, so it is still applied after the hoe is put
 * away and taken up again. Each test puts back what it changes in a finally block, so the later
 * tests in this world see the settings they expect.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class ConfigTests
    {
        public ConfigTests() { World.Start(); }

        [Fact]
        public void ValueUnderAnOldNumberedSectionIsCarriedIntoItsCurrentSection()
        {
            // The section name is read from the bound entry before rebinding, so the last check
            // can find where the moved value should land.
            string misc = MainConfig.undoSteps.Definition.Section;
            string path = Path.Combine(Path.GetDirectoryName(World.ConfigPath), "old-sections.cfg");
            // The heading is the misc section's name with a numbered prefix, so binding should
            // move its Undo Steps = 9 line under the current heading.
            File.WriteAllText(path, "[17 - " + MainConfig.MiscSection + "]\nUndo Steps = 9\n");
            // The program binds every setting to its start's ConfigFile; a second start's file is
            // bound the same way, and the shared host's entries are put back after.
            FieldInfo[] fields = typeof(MainConfig).GetFields(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(f => typeof(ConfigEntryBase).IsAssignableFrom(f.FieldType)).ToArray();
            // One value per field, kept in the same order as fields, so that index i in the
            // finally block restores field i.
            object[] shared = fields.Select(f => f.GetValue(null)).ToArray();
            try
            {
                MainConfig.InitConfigs(new ConfigFile(path, true));
                // Getting 9 back instead of the default shows that the old section's value was
                // read into the new entry.
                Assert.Equal(9, MainConfig.undoSteps.Value);
                string text = File.ReadAllText(path);
                Assert.DoesNotContain("[17 - ", text);
                // The text is cut at the current heading, so the value must appear after it; if
                // that heading were missing, IndexOf would give -1 and Substring would throw.
                Assert.Contains("Undo Steps = 9", text.Substring(text.IndexOf("[" + misc + "]")));
            }
            finally
            {
                for (int i = 0; i < fields.Length; i++) { fields[i].SetValue(null, shared[i]); }
                File.Delete(path);
            }
        }

        [Fact]
        public void AnEditOfTheConfigFileIsReadBackAndItsHandlersRun()
        {
            // The prefab's item data is kept so its stamina cost can be checked after the change
            // handler runs.
            ItemDrop.ItemData hoe = PrefabManager.Instance.GetPrefab("DirtyHoe").GetComponent<ItemDrop>().m_itemData;
            string text = File.ReadAllText(World.ConfigPath);
            try
            {
                Assert.Contains("Enable Stamina Usage = true", text);
                // The file is written directly, as an outside edit would be, rather than by
                // setting the entry's value.
                File.WriteAllText(World.ConfigPath, text.Replace("Enable Stamina Usage = true", "Enable Stamina Usage = false"));
                // Frames are run so the change on disk is picked up before the checks.
                World.Frames(60);
                Assert.False(MainConfig.staminaUsage.Value);
                Assert.Equal(0f, hoe.m_shared.m_attack.m_attackStamina);
            }
            finally
            {
                // Setting the value back and saving rewrites the file, so later tests see stamina
                // usage turned on again.
                MainConfig.staminaUsage.Value = true;
                MyDirtyHoeMod.ConfigFile.Save();
            }
        }

        [Fact]
        public void RadiusOffsetPerToolSurvivesLeavingAndTakingUpTheHoe()
        {
            try
            {
                World.Aim("mm_raise", StandInWorld.OnGround(45f, 45f));
                World.Tap(KeyCode.Equals);
                // One Equals tap steps the raise tool's radius up, and the offset is stored as
                // mm_raise=0.3, keyed by the tool name.
                Assert.Equal("mm_raise=0.3", World.Player.m_customData["mdh_radii"]);

                World.Player.UnequipItem(World.Player.RightItem);
                World.Frames(2);
                Assert.True(StandInWorld.Equip("DirtyHoe"));
                World.Frames(2);
                // The expected 2.3 / 2, checked to three decimals, shows that the saved offset was
                // applied to the ghost again after the hoe was taken up.
                Assert.Equal(2.3f / 2f, World.Player.m_placementGhost.transform.Find("_GhostOnly").localScale.x, 3);
            }
            finally
            {
                // Minus steps the offset back down; the check after the finally expects the key to
                // be gone once the offset is back to zero.
                World.Tap(KeyCode.Minus);
            }
            Assert.False(World.Player.m_customData.ContainsKey("mdh_radii"));
        }
    }
}
