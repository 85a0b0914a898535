/*
 * Console command that destroys building pieces near the local player. Run scans every Piece in
 * the scene, keeps those that pass a creator-or-category filter and lie within the configured
 * radius, and hands each one's network view to DestroyOwned. DestroyOwned checks ward access,
 * takes ownership if needed and destroys the object. A single denial sets a shared flag, so one
 * private-zone message is shown after the loop instead of one per piece.
 */
using HarmonyLib;
using UnityEngine;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Extensions;
using Jotunn.Managers;
using MyDirtyHoe;

namespace MyDirtyHoe.ConsoleCommands
{
    public class RemovePieces : ConsoleCommand
    {
        public override string Name => "remove_pieces";

        public override string Help => $"removes all structures around the player in a {MainConfig.pieceRadius.Value}m radius";
    
        public override void Run(string[] args)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                return;
            }
            
            bool failed = false;
            Piece[] pieces = Object.FindObjectsByType<Piece>(FindObjectsSortMode.None);
            foreach (Piece piece in pieces)
            {
                // A piece is kept if the local player created it or its category is above zero;
                // everything else is skipped, even inside the radius.
                if (!piece.IsCreator() && piece.m_category <= 0)
                {
                    continue;
                }
        
                // Distance is measured in 3D and strictly less-than, so a piece exactly at the
                // radius, or far above or below the player, is left alone.
                if (Vector3.Distance(piece.transform.position, player.transform.position) < MainConfig.pieceRadius.Value)
                {
                    // Because of the |= operator, one failure stays recorded while the loop keeps
                    // removing the rest.
                    failed |= !DestroyOwned(piece.GetComponent<ZNetView>());
                }
            }
                
            if (failed)
            {
                player.Message(MessageHud.MessageType.Center, "$msg_privatezone");
            }
        }
    
        /// <summary>
        /// Returns false only when ward access is denied, which is the sole case that triggers the
        /// message.
        /// </summary>
        internal static bool DestroyOwned(ZNetView nview)
        {
            if (nview == null || !nview.IsValid())
            {
                // A missing or invalid view counts as success, so it never raises the private-zone
                // warning.
                return true;
            }

            if (!PrivateArea.CheckAccess(nview.transform.position, 0f, false, false))
            {
                return false;
            }
            
            if (!nview.IsOwner())
            {
                nview.ClaimOwnership();
            }

            nview.Destroy();
            return true;
        }
    }
}
