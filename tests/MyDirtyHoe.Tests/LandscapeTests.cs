/*
 * Tests the landscaping pieces and the hoe's remove click. Scale keys resize a stone's ghost up to
 * Max Scale. The placed stone keeps that scale, including when another peer builds it from its
 * ZDO, and it costs and refunds extra stone for the extra size. The remove click takes away only
 * landscaping pieces, and not on warded ground, while the aimed piece is highlighted. Each test
 * spawns a stonecutter near its spot and destroys it, along with any ward, in a finally block.
 */
using System.Linq;
using Jotunn.Managers;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class LandscapeTests
    {
        public LandscapeTests() { World.Start(); }

        private const string Stone = "mm_place_stone";

        /// <summary>
        /// Counts the stone in the inventory by its item name token.
        /// </summary>
        private static int Stones() => World.Player.GetInventory().CountItems("$item_stone");

        /// <summary>
        /// Finds the one piece near point whose name is the prefab name followed by '(', as a
        /// clone's name is. It returns null when there is none and throws when there are two.
        /// </summary>
        private static Piece PlacedAt(string prefab, Vector3 point) =>
            Object.FindObjectsByType<Piece>(FindObjectsSortMode.None)
                .SingleOrDefault(p => p.name.StartsWith(prefab + "(") && Utils.DistanceXZ(p.transform.position, point) < 0.5f);

        private static void RemoveClick()
        {
            // Mouse button 1 is the remove click; 16 frames give the removal time to finish.
            Input.TapMouse(1);
            World.Frames(16);
        }

        [Fact]
        public void ScaleKeysResizeTheGhostWithinMaxScaleAndThePlacedStoneKeepsItCostsAndRefundsMore()
        {
            Vector3 point = StandInWorld.OnGround(60f, 60f);
            GameObject cutter = StandInWorld.Spawn("piece_stonecutter", StandInWorld.OnGround(56f, 68f));
            float max = MainConfig.maxScale.Value;
            // The authored stone cost, read from the prefab's single requirement.
            int cost = PrefabManager.Instance.GetPrefab(Stone).GetComponent<Piece>().m_resources.Single().m_amount;
            try
            {
                MainConfig.enableScaling.Value = true;
                MainConfig.maxScale.Value = 1.2f;
                World.Aim(Stone, point);
                // Three steps up stop at Max Scale, then X alone steps down.
                for (int i = 0; i < 3; i++) { World.Tap(KeyCode.RightBracket); }
                // If each step were 1.1, three steps would reach 1.331, so the cap holds the size
                // at 1.2. One step down on x alone then gives 1.2 / 1.1, about 1.091.
                World.Tap(KeyCode.LeftBracket, KeyCode.LeftAlt);
                Vector3 ghost = World.Player.m_placementGhost.transform.localScale;
                Assert.Equal(new Vector3(1.2f / 1.1f, 1.2f, 1.2f), ghost);

                // Counted just before placing, so the difference is the stone this placement
                // takes.
                int stones = Stones();
                World.Place();
                Piece placed = PlacedAt(Stone, point);
                Assert.Equal(ghost, placed.transform.localScale);
                // Another peer builds the stone from its ZDO at the same size.
                GameObject seen = ZNetScene.instance.CreateObject(placed.GetComponent<ZNetView>().GetZDO());
                Assert.Equal(ghost, seen.transform.localScale);
                Object.Destroy(seen);
                // A frame passes so the destroyed copy is gone before the stone is counted.
                World.Frames(1);
                // The authored cost, plus 2 for the two averaged steps.
                Assert.Equal(stones - cost - 2, Stones());

                RemoveClick();
                Assert.True(placed == null);
                // Refund drops are gathered within 1 m of the point; the null check skips
                // destroyed drops.
                ItemDrop[] refund = ItemDrop.s_instances.Where(d => d != null && Utils.DistanceXZ(d.transform.position, point) < 1f).ToArray();
                // The summed stacks come to the authored cost plus the same 2 that were taken for
                // the size.
                Assert.Equal(cost + 2, refund.Sum(d => d.m_itemData.m_stack));
                // The drops are destroyed so later tests do not pick them up or count them.
                foreach (ItemDrop drop in refund) { Object.Destroy(drop.gameObject); }
            }
            finally
            {
                World.Tap(KeyCode.End);
                MainConfig.enableScaling.Value = false;
                MainConfig.maxScale.Value = max;
                Object.Destroy(cutter);
                World.Frames(2);
            }
        }

        [Fact]
        public void HoeRemovesOnlyLandscapingOffProtectedGroundAndHighlightsIt()
        {
            Vector3 point = StandInWorld.OnGround(70f, 45f);
            GameObject cutter = StandInWorld.Spawn("piece_stonecutter", StandInWorld.OnGround(70f, 52f));
            // The ward object gets no PrivateArea until later, so placing the frog is not blocked.
            GameObject ward = new GameObject("ward");
            ward.transform.position = point;
            try
            {
                World.Aim("mm_pond_frog", point);
                World.Place();
                Piece frog = PlacedAt("mm_pond_frog", point);
                Assert.NotNull(frog);
                World.Frames(2);
                // Once the frog is aimed at, MaterialMan holds a non-empty entry for it, which is
                // the highlight.
                Assert.True(MaterialMan.instance.m_values.TryGetValue(frog.gameObject, out var values) && values.Count > 0);

                // A ward that does not permit the player keeps it.
                PrivateArea area = ward.AddComponent<PrivateArea>();
                // A 2 m radius covers the frog, which stands at the ward's own position.
                area.m_radius = 2f;
                RemoveClick();
                Assert.False(frog == null);
                // The frog survives, and the game's private zone message is shown.
                Assert.Equal(Localization.instance.Localize("$msg_privatezone"), World.LastMessage);
                Object.Destroy(ward);
                // A frame passes so the destroyed ward is gone before the next removal.
                World.Frames(1);

                // Not a landscaping piece: the hoe leaves it, though the game could remove it.
                World.Aim("mm_pond_frog", cutter.transform.position);
                RemoveClick();
                Assert.False(cutter == null);

                World.Aim("mm_pond_frog", point);
                RemoveClick();
                // With the ward gone, the same click removes the frog.
                Assert.True(frog == null);
            }
            finally
            {
                Object.Destroy(ward);
                Object.Destroy(cutter);
                World.Frames(2);
            }
        }
    }
}
