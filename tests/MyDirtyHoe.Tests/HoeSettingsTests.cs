/*
 * Tests that the hoe's status effect, durability drain and stamina settings reach both the
 * DirtyHoe prefab and the hoe the player is holding. It also checks that a file with stamina usage
 * off, read at start, gives a hoe with no stamina cost but with drain.
 */
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class HoeSettingsTests
    {
        public HoeSettingsTests() { World.Start(); }

        [Fact]
        public void StatusEffectDurabilityAndStaminaSettingsReachThePrefabAndTheHeldHoe()
        {
            ItemDrop.ItemData held = World.Player.RightItem;
            ItemDrop.ItemData prefab = PrefabManager.Instance.GetPrefab("DirtyHoe").GetComponent<ItemDrop>().m_itemData;
            // The status effect is looked up on the player by its name hash.
            int seHash = MyDirtyHoeMod._hoeStamina.StatusEffect.NameHash();
            // All three values are saved so the finally block can restore them.
            bool se = MainConfig.enableSE.Value, drain = MainConfig.durabilityDrain.Value, stamina = MainConfig.staminaUsage.Value;
            try
            {
                MainConfig.enableSE.Value = true;
                MainConfig.durabilityDrain.Value = false;
                MainConfig.staminaUsage.Value = false;
                // These checks come straight after the values are set, with no frames in between,
                // so the changes must apply at once.
                Assert.True(World.Player.GetSEMan().HaveStatusEffect(seHash));
                Assert.Equal(0f, prefab.m_shared.m_attack.m_attackStamina);
                Assert.Equal(0f, held.m_shared.m_useDurabilityDrain);

                // A smoothing click with the held hoe now costs no stamina.
                World.Player.m_stamina = 20f;
                World.Aim("mm_smooth", StandInWorld.OnGround(45f, 85f));
                World.Place();
                // The check is at least 20, not exactly 20, because stamina can also come back
                // during the click.
                Assert.True(World.Player.m_stamina >= 20f);
            }
            finally
            {
                MainConfig.enableSE.Value = se;
                MainConfig.durabilityDrain.Value = drain;
                MainConfig.staminaUsage.Value = stamina;
            }
            Assert.False(World.Player.GetSEMan().HaveStatusEffect(seHash));
            // With the settings restored, the held hoe costs 5 stamina and the prefab drains 1 a
            // use.
            Assert.Equal(5f, held.m_shared.m_attack.m_attackStamina);
            Assert.Equal(1f, prefab.m_shared.m_useDurabilityDrain);

            // With drain on, each use wears the held hoe.
            float durability = held.m_durability;
            World.Aim("mm_smooth", StandInWorld.OnGround(45f, 85f));
            World.Place();
            // Exactly one point of durability is lost for one smoothing click.
            Assert.Equal(durability - 1f, held.m_durability);
        }

        [Fact]
        public void StaminaUsageOffInTheFileBeforeStartLeavesTheHoeFreeOfStaminaAndDrainWearsIt()
        {
            // RunExample starts from the given file text, and its output reports the held hoe's
            // stamina cost and drain.
            string output = World.RunExample("[10 - Misc Settings]\nEnable Stamina Usage = false\n");
            Assert.Contains("Holding DirtyHoe (0 stamina, 1 durability a use)", output);
        }
    }
}
