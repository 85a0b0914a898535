/*
 * Checks the rock pieces on the hoe's table: the item and category of one lava rock, refusal when
 * no stonecutter is in reach, the stone cost, and the HD hotkey that swaps rock textures.
 * PlaceRock ensures one stonecutter stands near (-85, 88), places a rock and returns the single
 * placed piece found at that point.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class RockTests : RestoresSelection
    {
        /// <summary>
        /// Reads the stone count from the inventory; cost is measured as the difference before and
        /// after a placement.
        /// </summary>
        private static int Stone => World.Player.GetInventory().CountItems("$item_stone");

        // Places the rock piece at the point, with a stonecutter in reach, and returns it.
        private static GameObject PlaceRock(string piece, float x, float z)
        {
            // Looks for a station within 1 m on the XZ plane first, so repeated calls don't spawn
            // more stonecutters.
            if (!CraftingStation.m_allStations.Any(s => Utils.DistanceXZ(s.transform.position, new Vector3(-85f, 0f, 88f)) < 1f))
            {
                StandInWorld.Spawn("piece_stonecutter", StandInWorld.OnGround(-85f, 88f));
            }
            World.Aim(piece, StandInWorld.OnGround(x, z));
            World.Place();
            // Keeps only pieces with a valid ZNetView, matched by prefab name within 0.5 m; Single
            // throws unless exactly one matches.
            return Object.FindObjectsByType<Piece>(FindObjectsSortMode.None).Single(p =>
                Utils.GetPrefabName(p.gameObject) == piece && p.GetComponent<ZNetView>().IsValid() && Utils.DistanceXZ(p.transform.position, new Vector3(x, 0f, z)) < 0.5f).gameObject;
        }

        [Fact]
        public void RocksAreLandscapingPiecesPlacedAtTheStonecutterForTheirCost()
        {
            Piece lava = World.Player.m_buildPieces.m_pieces.Single(p => p.name == "mm_place_lavarock_ashlands1").GetComponent<Piece>();
            // The recipe must have exactly one resource, and its item must be Grausten.
            Assert.Equal("Grausten", lava.m_resources.Single().m_resItem.name);
            Assert.Equal("Landscaping", Jotunn.Managers.PieceManager.Instance.GetPieceCategoryName(lava.m_category));

            // No stonecutter in reach of the middle of the area: the click is refused.
            StandInWorld.Give("Stone", 20);
            World.Aim("mm_place_Rock_3", StandInWorld.OnGround(-62f, 65f));
            World.Place();
            // The refusal must be the game's localized missing-station message.
            Assert.Equal(Localization.instance.Localize("$msg_missingstation"), World.LastMessage);

            // 2.5 x 2 x 2.5 m of rock costs 11 stone.
            int stone = Stone;
            PlaceRock("mm_place_Rock_3", -78f, 86f);
            // The 20 stone given earlier covers the 11 this rock costs.
            Assert.Equal(stone - 11, Stone);
        }

        [Fact]
        public void HdHotkeySwapsTheRockTexturesAndBack()
        {
            // The HD setting is saved and restored, because the hotkey flips it.
            bool hd = MainConfig.hdTextures.Value;
            try
            {
                MainConfig.hdTextures.Value = true;
                StandInWorld.Give("Stone", 20);
                Renderer rock = PlaceRock("mm_place_Rock_4", -72f, 88f).GetComponentInChildren<Renderer>();
                // HD on gives the rock the HD normal map.
                Assert.Equal("assets/gameobject/hd/rocks/rocks_3_4_normal.png", rock.sharedMaterial.GetTexture("_BumpMap").name);

                World.Tap(KeyCode.H, KeyCode.LeftAlt);
                Assert.False(MainConfig.hdTextures.Value);
                Assert.Equal(RampText.Get("hoe_hd_off"), World.LastMessage);
                // With HD off, the rock must show the standard normal map again.
                Assert.Equal("rockformation1_n", rock.sharedMaterial.GetTexture("_BumpMap").name);
                Renderer prefab = ZNetScene.instance.GetPrefab("mm_place_Rock_4").GetComponentInChildren<Renderer>(true);
                // The placed rock and the prefab share one material, so the swap changes that
                // shared material.
                Assert.Same(rock.sharedMaterial, prefab.sharedMaterial);

                World.Tap(KeyCode.H, KeyCode.LeftAlt);
                Assert.True(MainConfig.hdTextures.Value);
                Assert.Equal("assets/gameobject/hd/rocks/rocks_3_4_normal.png", rock.sharedMaterial.GetTexture("_BumpMap").name);
            }
            finally
            {
                MainConfig.hdTextures.Value = hd;
            }
        }
    }
}
