using System;
using BepInEx;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace MyDirtyHoe
{
    internal static class Clutter_Patches
    {
        /// <summary>
        /// Time of the last place press that was recorded but not yet used, so a click
        /// from a slightly earlier frame can still be consumed.
        /// </summary>
        private static float _pendingClickAt = -9999f;

        /// <summary>
        /// How long in seconds a recorded click stays valid for TryConsumePlaceClick.
        /// </summary>
        private const float PlaceClickBuffer = 0.3f;

        /// <summary>
        /// Frame in which a direct press was consumed, so RecordPlaceClick does not
        /// buffer that same press again.
        /// </summary>
        private static int _clickUsedFrame = -1;

        /// <summary>
        /// Buffers a place press that was not already consumed this frame.
        /// </summary>
        internal static void RecordPlaceClick()
        {
            // Skips a press that TryConsumePlaceClick already used in this frame, so one press is
            // not counted twice.
            if (PlaceButtonDown() && _clickUsedFrame != Time.frameCount)
                _pendingClickAt = Time.time;
        }

        private static bool PlaceButtonDown()
        {
            return ZInput.GetButtonDown("Attack") || ZInput.GetButtonDown("JoyPlace");
        }

        /// <summary>
        /// True if a place press happened this frame or was buffered within
        /// PlaceClickBuffer; the buffered click is used up either way.
        /// </summary>
        internal static bool TryConsumePlaceClick()
        {
            if (PlaceButtonDown())
            {
                _clickUsedFrame = Time.frameCount;
                _pendingClickAt = -9999f;
                return true;
            }
            // A buffered press counts within 0.3 s, e.g. recorded at 10.0, still valid at 10.25
            // and gone at 10.3.
            if (Time.time - _pendingClickAt < PlaceClickBuffer)
            {
                _pendingClickAt = -9999f;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Objects painted with the old clutter format no longer have a prefab: they are
        /// not created, and clients delete them.
        /// </summary>
        [HarmonyPatch(typeof(ZNetScene), "CreateObject")]
        private static class ZNetScene_CreateObject_Patch
        {
            private static bool _logged;

            private static bool Prefix(ZNetScene __instance, ZDO zdo, ref GameObject __result)
            {
                int prefabHash = zdo.GetPrefab();
                // Only ZDOs whose prefab is unknown and that carry the old clutter keys are
                // dropped; everything else is created normally.
                if (prefabHash == 0 || __instance.GetPrefab(prefabHash) != null || !IsLegacyClutter(zdo))
                    return true;

                __result = null;
                if (!_logged)
                {
                    _logged = true;
                    Jotunn.Logger.LogInfo("[MyDirtyHoe] Removing clutter painted with 2.1.0, which the current version no longer supports");
                }
                // A client takes ownership before destroying the ZDO; Created is set so the scene
                // treats it as handled and does not retry.
                if (!ZNet.instance.IsServer())
                {
                    zdo.SetOwner(ZDOMan.GetSessionID());
                    ZDOMan.instance.DestroyZDO(zdo);
                    zdo.Created = true;
                }
                return false;
            }

            private static bool IsLegacyClutter(ZDO zdo)
            {
                return zdo.GetString("mdh_clutter_id", out _) || zdo.GetString("mdh_clutter", out _) || zdo.GetFloat("mdh_radius", out _);
            }
        }

        // Registers the clutter and rock prefabs once the scene's prefabs are set up.
        [HarmonyPatch(typeof(ZNetScene), "Awake")]
        private static class ZNetScene_Awake_Patch
        {
            /// <summary>
            /// Runs after other patches on Awake, so prefabs registered by others are already
            /// present.
            /// </summary>
            [HarmonyPriority(Priority.Last)]
            private static void Postfix()
            {
                ClutterBootstrap.TryRegister();
                RockBootstrap.TryRegister();
            }
        }

        [HarmonyPatch(typeof(ClutterSystem), "Awake")]
        private static class ClutterSystem_Awake_Patch
        {
            [HarmonyPriority(Priority.Last)]
            private static void Postfix()
            {
                // The catalogue is rebuilt against the new clutter system.
                ClutterCatalog.Invalidate();
                ClutterBootstrap.TryRegister();
            }
        }

        /// <summary>
        /// Lets the painted clutter react wherever the clutter system resets its grass
        /// after a terrain change.
        /// </summary>
        [HarmonyPatch(typeof(ClutterSystem), "ResetGrass")]
        private static class ClutterSystem_ResetGrass_Patch
        {
            private static void Postfix(Vector3 center, float radius)
            {
                ClutterPatch.OnTerrainChanged(center, radius);
            }
        }

        /// <summary>
        /// A brush that is not erasing only places on a fresh or buffered click, not
        /// while the button is held.
        /// </summary>
        [HarmonyPatch(typeof(Player), "TryPlacePiece", typeof(Piece))]
        private static class Player_TryPlacePiece_Patch
        {
            private static bool Prefix(Piece piece, ref bool __result)
            {
                ClutterBrush brush = piece == null ? null : piece.GetComponent<ClutterBrush>();

                // Erasing brushes and non-brush pieces go through the normal placement; a painting
                // brush is blocked unless a click was consumed.
                if (brush == null || brush.EraseMode || Clutter_Patches.TryConsumePlaceClick())
                    return true;

                __result = false;
                return false;
            }
        }

        /// <summary>
        /// Instead of placing a piece, the clear-forestry brush clears the circle and an
        /// erasing brush removes or trims the painted clutter inside it.
        /// </summary>
        [HarmonyPatch(typeof(Player), "PlacePiece", typeof(Piece), typeof(Vector3), typeof(Quaternion), typeof(bool), typeof(bool))]
        private static class Player_PlacePiece_Patch
        {
            private static bool Prefix(Piece piece, Vector3 pos)
            {
                ClutterBrush brush = piece == null ? null : piece.GetComponent<ClutterBrush>();
                if (brush != null && brush.ClearForestry)
                {
                    ClearForestry(piece, brush, pos);
                    return false;
                }
                if (brush == null || !brush.EraseMode)
                    return true;

                float radius = brush.CurrentRadius;
                bool denied = false;
                // Iterates backwards because DestroyNetworked can remove entries from All during
                // the loop.
                for (int i = ClutterPatch.All.Count - 1; i >= 0; i--)
                {
                    ClutterPatch patch = ClutterPatch.All[i];
                    if (patch == null || !patch.OverlapsCircle(pos, radius))
                        continue;

                    // A patch inside a protected area is left alone, and a single message is shown
                    // after the loop.
                    if (!PrivateArea.CheckAccess(patch.transform.position, 0f, false, false))
                        denied = true;
                    else if (patch.IsInsideCircle(pos, radius))
                        patch.DestroyNetworked();
                    else
                        patch.ApplyEraseCircle(pos, radius);
                }
                if (denied && Player.m_localPlayer != null)
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_privatezone", 0, null, false);
                // The effect plays even when some or all patches were denied.
                piece.m_placeEffect.Create(pos, Quaternion.identity, null, 1f);
                return false;
            }

            private static void ClearForestry(Piece piece, ClutterBrush brush, Vector3 pos)
            {
                if (!MainConfig.enableClearForestry.Value)
                    return;

                if (!ConsoleCommands.RemoveForestry.Clear(pos, brush.CurrentRadius, true) && Player.m_localPlayer != null)
                    Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$msg_privatezone", 0, null, false);
                piece.m_placeEffect.Create(pos, Quaternion.identity, null, 1f);
            }
        }

        /// <summary>
        /// Suspends the placement colliders of the painted clutter while the ghost is
        /// positioned, restoring them even if the update throws, then draws the brush ghost.
        /// </summary>
        [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
        private static class Player_UpdatePlacementGhost_Patch
        {
            private static void Prefix()
            {
                ClutterPatch.SuspendPlacementColliders(true);
            }

            /// <summary>
            /// Finalizer runs whether or not the update throws, so the colliders are always
            /// restored; the exception is passed on unchanged.
            /// </summary>
            private static Exception Finalizer(Exception __exception)
            {
                ClutterPatch.SuspendPlacementColliders(false);
                return __exception;
            }

            private static void Postfix(GameObject ___m_placementGhost)
            {
                if (___m_placementGhost != null && ___m_placementGhost.activeInHierarchy)
                    ___m_placementGhost.GetComponent<ClutterBrushGhost>()?.Draw();
            }
        }
    }
}
