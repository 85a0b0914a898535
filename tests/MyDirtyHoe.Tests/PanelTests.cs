/*
 * Tests the hotkeys panel shown next to the HUD's piece description. It lists the current tool's
 * hotkeys as they are bound, shows some of them in yellow, and hides when Show Hotkeys In Pieces
 * is off. It also tests that the last hoe piece picked is saved in the player's custom data and is
 * selected again when a player next takes up the hoe.
 */
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using Xunit;

namespace MyDirtyHoe.Tests
{
    public class PanelTests
    {
        public PanelTests() { World.Start(); }

        /// <summary>
        /// Finds the panel by name among the piece description's siblings, or returns null if it is
        /// not there.
        /// </summary>
        private static Transform Panel() => Hud.instance.m_pieceDescription.transform.parent.Find("MyDirtyHoe_Hotkeys");

        [Fact]
        public void PanelBesideThePieceInfoListsTheToolsHotkeysAsSet()
        {
            KeyboardShortcut undo = MainConfig.undoHotKey.Value;
            try
            {
                // The binding is changed to Ctrl+U, so the panel must show this binding rather
                // than the default.
                MainConfig.undoHotKey.Value = new KeyboardShortcut(KeyCode.U, KeyCode.LeftControl);
                World.Aim("mm_raise", StandInWorld.OnGround(85f, 85f));
                string text = Panel().Find("hotkeys").GetComponent<TMP_Text>().text;
                Assert.True(Panel().gameObject.activeSelf);
                // The undo binding is shown as [LCtrl + U] in yellow, and [LAlt + S] is another
                // hotkey the panel lists.
                Assert.Contains("<color=yellow>[LCtrl + U]</color>", text);
                Assert.Contains("[LAlt + S]", text);

                MainConfig.showHotkeysInPieces.Value = false;
                // One frame lets the panel update after the setting changes.
                World.Frames(1);
                Assert.False(Panel().gameObject.activeSelf);
            }
            finally
            {
                MainConfig.undoHotKey.Value = undo;
                MainConfig.showHotkeysInPieces.Value = true;
                World.Frames(1);
            }
        }

        [Fact]
        public void LastHoePieceIsSelectedAgainWhenTheHoeIsNextTakenUp()
        {
            Player player = World.Player;
            Player next = null;
            try
            {
                World.Aim("mm_smooth", StandInWorld.OnGround(85f, 80f));
                // Aiming with a piece selected is enough to save that piece's name.
                Assert.Equal("mm_smooth", player.m_customData["mdh_last_piece"]);

                // The same character in a new session: its saved data, the hoe taken up again.
                World.Aim("mm_lower", StandInWorld.OnGround(85f, 80f));
                // A second player is spawned and given the saved name directly, as loaded save
                // data would give it.
                next = Game.instance.SpawnPlayer(StandInWorld.OnGround(85f, 75f));
                next.m_customData["mdh_last_piece"] = "mm_smooth";
                Assert.True(StandInWorld.Equip("DirtyHoe"));
                // Equipping the hoe makes it select the saved piece for this new player.
                Assert.Equal("mm_smooth", next.GetSelectedPiece().name);
            }
            finally
            {
                if (next != null) { Object.Destroy(next.gameObject); }
                // Back to the first player, whose own saved piece is restored on its next setup.
                player.SetLocalPlayer();
                player.SetupPlacementGhost();
                World.Frames(2);
            }
        }
    }
}
