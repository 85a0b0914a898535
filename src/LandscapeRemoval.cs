/*
 * When the player's build table is the hoe's, two Harmony prefixes on Player take over. One
 * replaces piece removal so that only the mod's landscaping can be removed; the other replaces the
 * game's wear-and-tear hover with a tint on the aimed landscaping. Both aim through Aim, and the
 * one tinted object lives in a static field so the old tint can be reset before a new one goes on.
 * Removal checks no-build locations and ward access before it changes anything.
 */
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>Removes the mod's landscaping pieces.</summary>
    internal static class LandscapeRemoval
    {
        /// <summary>
        /// Shader property IDs, resolved once; setting and resetting use the same IDs, so
        /// MaterialMan puts back exactly what the highlight overrode.
        /// </summary>
        private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");
        private static readonly int MainColor = Shader.PropertyToID("_Color");
        private static readonly Color HighlightColor = new Color(0.6f, 0.8f, 1f);

        /// <summary>
        /// The object currently tinted, or null; only SetHighlight changes it.
        /// </summary>
        private static GameObject _highlighted;

        /// <summary>
        /// A ray of 50 units from the camera must hit something, and the hit must also lie within
        /// the player's place distance from the eye. For example, with a place distance of 8, a hit
        /// 12 units from the eye returns false even though the ray hit.
        /// </summary>
        private static bool Aim(Player player, int rayMask, out RaycastHit hit)
        {
            var transform = GameCamera.instance.transform;
            if (!Physics.Raycast(transform.position, transform.forward, out hit, 50f, rayMask))
                return false;
            return Vector3.Distance(hit.point, player.m_eye.position) < player.m_maxPlaceDistance;
        }

        /// <summary>The landscaping the player is aimed at with the hoe, or null.</summary>
        private static GameObject AimedTarget(Player player, int rayMask)
        {
            if (!Aim(player, rayMask, out var hit))
                return null;
            // Searching the parents lets a hit on a child collider still find the piece.
            var piece = hit.collider.GetComponentInParent<Piece>();
            return piece != null && IsLandscaping(piece) ? piece.gameObject : null;
        }

        /// <summary>Takes the highlight off the previous target, puts it on the new one.</summary>
        private static void SetHighlight(GameObject target)
        {
            // Returning early keeps the same object from being reset and tinted again on every
            // frame.
            if (target == _highlighted)
                return;
            var materialMan = MaterialMan.instance;
            // Without MaterialMan the old tint isn't reset, but the field still moves to the new
            // target.
            if (_highlighted != null && materialMan != null)
            {
                materialMan.ResetValue(_highlighted, MainColor);
                materialMan.ResetValue(_highlighted, EmissionColor);
            }
            _highlighted = target;
            if (target != null && materialMan != null)
            {
                // Emission is the highlight colour at 40%, giving (0.24, 0.32, 0.4).
                materialMan.SetValue(target, EmissionColor, HighlightColor * 0.4f);
                materialMan.SetValue(target, MainColor, HighlightColor);
            }
        }

        /// <summary>The pieces the mod builds with the landscaping hoe.</summary>
        private static bool IsLandscaping(Piece piece)
        {
            var name = Utils.GetPrefabName(piece.gameObject);
            // The prefab name decides this, not the table the piece was built from.
            return name.StartsWith("mm_place_") || name == PondFrog.PrefabName;
        }

        private static void Remove(Player player, Piece piece, EffectList removeEffects)
        {
            if (Location.IsInsideNoBuildLocation(piece.transform.position))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_nobuildzone");
                return;
            }
            if (!PrivateArea.CheckAccess(piece.transform.position, 0f, true))
            {
                player.Message(MessageHud.MessageType.Center, "$msg_privatezone");
                return;
            }
            // A piece whose network view is missing or invalid is left alone, with no message.
            var nview = piece.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid())
                return;
            // The position is taken before removal, because the piece may be destroyed before the
            // effects below play.
            var point = piece.transform.position;
            piece.GetComponent<IRemoved>()?.OnRemoved();
            var wnt = piece.GetComponent<WearNTear>();
            if (wnt != null)
            {
                // A piece with WearNTear is removed through it. Otherwise ownership is claimed
                // first, so this client owns the object when it drops resources and destroys it.
                wnt.Remove(false);
            }
            else
            {
                nview.ClaimOwnership();
                piece.DropResources(null);
                (AddPrefabs.rockDestroy ?? piece.m_placeEffect)
                    .Create(piece.transform.position, piece.transform.rotation, piece.transform, 1f, -1, player.GetZDOID());
                ZNetScene.instance.Destroy(piece.gameObject);
            }
            // The removal effects play in both branches, at the saved position.
            removeEffects.Create(point, Quaternion.identity, null, 1f, -1, player.GetZDOID());
        }

        /// <summary>
        /// With the hoe's table, removing takes away only the mod's landscaping pieces.
        /// </summary>
        [HarmonyPatch(typeof(Player), "RemovePiece")]
        private static class Player_RemovePiece_Patch
        {
            /// <summary>
            /// Any other table returns true, so the game's RemovePiece runs as usual.
            /// </summary>
            private static bool Prefix(Player __instance, ref bool __result, PieceTable ___m_buildPieces,
                int ___m_removeRayMask, EffectList ___m_removeEffects)
            {
                if (!Selection_Patches.IsHoeTable(___m_buildPieces))
                    return true;
                // From here on the original never runs, and every path reports false.
                __result = false;
                if (!LandscapeRemoval.Aim(__instance, ___m_removeRayMask, out var hit))
                    return false;
                var piece = hit.collider.GetComponentInParent<Piece>();
                if (piece != null && LandscapeRemoval.IsLandscaping(piece))
                    LandscapeRemoval.Remove(__instance, piece, ___m_removeEffects);
                return false;
            }
        }

        /// <summary>
        /// With the hoe's table, highlights the landscaping the player is aimed at in place of the
        /// game's hover.
        /// </summary>
        [HarmonyPatch(typeof(Player), "UpdateWearNTearHover")]
        private static class Player_UpdateWearNTearHover_Patch
        {
            private static bool Prefix(Player __instance, PieceTable ___m_buildPieces,
                int ___m_removeRayMask, ref Piece ___m_hoveringPiece)
            {
                // Only the local player's hover is replaced.
                if (__instance != Player.m_localPlayer)
                    return true;
                // Leaving place mode or switching tables clears the tint and hands hovering back
                // to the game.
                if (!__instance.InPlaceMode() || !Selection_Patches.IsHoeTable(___m_buildPieces))
                {
                    LandscapeRemoval.SetHighlight(null);
                    return true;
                }
                // Clearing the game's hovered piece keeps its own hover from showing alongside the
                // tint.
                ___m_hoveringPiece = null;
                LandscapeRemoval.SetHighlight(LandscapeRemoval.AimedTarget(__instance, ___m_removeRayMask));
                return false;
            }
        }
    }
}
