using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace MyDirtyHoe
{
    // Undoes plants the hoe placed, one key press at a time. It watches for a
    // successful placement of a planting piece and remembers the new object, its
    // prefab name and the requirements that were used to build it. While the
    // player is still using the hoe with a planting piece selected, the key
    // destroys the most recent plant and, unless building was free, hands the
    // materials back.
    internal static class PlantUndo
    {
        // One placed plant. Id identifies the ZDO, PrefabName makes sure the id
        // still belongs to the piece we placed, Refund is null for free builds.
        private struct PlacedPlant
        {
            public ZDOID Id;
            public string PrefabName;
            public Piece.Requirement[] Refund;
        }

        private static readonly List<PlacedPlant> History = new List<PlacedPlant>();

        internal static int Count => History.Count;

        internal static void Clear()
        {
            History.Clear();
        }

        internal static void Update()
        {
            var player = Player.m_localPlayer;
            if (player == null) return;
            if (TerrainReset_Patches.IgnoreKeyPresses()) return;
            if (Hud.IsPieceSelectionVisible()) return;
            if (!TerrainReset_Patches.CheckKeyDown(MainConfig.rampCancelKey.Value)) return;
            if (!Selection_Patches.IsUsingHoe(player)) return;
            if (!PlantingCategory.IsPlantingPiece(player.m_buildPieces.GetSelectedPiece())) return;
            player.Message(MessageHud.MessageType.Center, UndoLast(player));
        }

        private static string UndoLast(Player player)
        {
            // Stale entries are popped until a live one is found, so one key press always acts on
            // the newest plant that still exists.
            while (History.Count > 0)
            {
                var entry = History[History.Count - 1];
                if (ZDOMan.instance.GetZDO(entry.Id) == null)
                {
                    History.RemoveAt(History.Count - 1); // already torn down some other way - nothing to do
                    continue;
                }

                var instance = ZNetScene.instance.FindInstance(entry.Id);
                // The ZDO exists but is not loaded near this player; the entry stays so a later
                // press can undo it once the player is closer.
                if (instance == null)
                {
                    return RampText.Get("hoe_plant_undo_too_far");
                }

                // Popped before the prefab check so a reused id is discarded instead of blocking
                // every later undo.
                History.RemoveAt(History.Count - 1);
                // The id now resolves to something else; leave it alone.
                if (Utils.GetPrefabName(instance) != entry.PrefabName)
                {
                    continue;
                }

                Remove(player, instance, entry.Refund);
                return RampText.Get("hoe_plant_undo_done", History.Count);
            }

            return RampText.Get("hoe_plant_undo_empty");
        }

        private static void Remove(Player player, GameObject instance, Piece.Requirement[] refund)
        {
            var pos = instance.transform.position;
            var nview = instance.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid())
            {
                // Taking ownership first lets this client destroy an object another peer may own.
                nview.ClaimOwnership();
            }

            ZNetScene.instance.Destroy(instance);
            // The position is read before Destroy, which is why pos is captured at the top.
            var effect = AddPrefabs.pickablePick ?? player.m_removeEffects;
            effect.Create(pos, Quaternion.identity, null, 1f, -1, player.GetZDOID());

            if (refund == null) return; // free build: it cost nothing
            var inventory = player.GetInventory();
            foreach (var requirement in refund)
            {
                // A requirement with no item counts as zero and is skipped, so m_resItem is never
                // dereferenced when null.
                int amount = requirement.m_resItem == null ? 0 : requirement.GetAmount(0);
                if (amount <= 0) continue;
                var prefab = requirement.m_resItem.gameObject;
                // AddItem is tried only after CanAddItem, so a partial add cannot happen before
                // the drop.
                if (!inventory.CanAddItem(prefab, amount) || !inventory.AddItem(prefab, amount))
                {
                    // No room: drop it at the player's feet.
                    var dropData = requirement.m_resItem.m_itemData.Clone();
                    // Setting the drop prefab lets the dropped stack be picked up as the same
                    // item.
                    dropData.m_dropPrefab = prefab;
                    ItemDrop.DropItem(dropData, amount, player.transform.position + Vector3.up, Quaternion.identity);
                }
            }
        }

        // Before Player.PlacePiece runs, remembers the planting piece the local
        // player is placing with the hoe and whether it will cost anything. The
        // creator stamp that follows a successful placement picks it up; the
        // finalizer makes sure nothing stays armed after the placement.
        [HarmonyPatch(typeof(Player), nameof(Player.PlacePiece))]
        private static class Player_PlacePiece_Patch
        {
            internal static Piece _placing;

            private static void Prefix(Player __instance, Piece piece)
            {
                // Cleared first so a placement by another player or with another tool never
                // inherits a previous piece.
                _placing = null;
                if (__instance != Player.m_localPlayer) return;
                if (!Selection_Patches.IsUsingHoe(__instance)) return;
                if (!PlantingCategory.IsPlantingPiece(piece)) return;
                _placing = piece;
                // Refunds only when the free-build global key for this piece is not set.
                _placingRefunds = !ZoneSystem.instance.GetGlobalKey(piece.FreeBuildKey());
            }

            private static void Finalizer()
            {
                // A finalizer also runs when PlacePiece throws, so _placing cannot leak into an
                // unrelated SetCreator call.
                _placing = null;
            }
        }

        private static bool _placingRefunds;

        [HarmonyPatch(typeof(Piece), nameof(Piece.SetCreator))]
        private static class Piece_SetCreator_Patch
        {
            private static void Postfix(Piece __instance)
            {
                var piece = Player_PlacePiece_Patch._placing;
                // SetCreator outside a tracked placement leaves History untouched.
                if (piece == null) return;
                var nview = __instance.GetComponent<ZNetView>();
                if (nview == null || !nview.IsValid()) return;

                History.Add(new PlacedPlant
                {
                    Id = nview.GetZDO().m_uid,
                    PrefabName = Utils.GetPrefabName(piece.gameObject),
                    Refund = _placingRefunds ? piece.m_resources : null
                });

                int steps = MainConfig.undoSteps.Value;
                if (History.Count > steps)
                {
                    // With undoSteps at 3 and 5 entries, the two oldest are removed.
                    History.RemoveRange(0, History.Count - steps);
                }
                // Disarmed right away so a second SetCreator in the same placement is not recorded
                // twice.
                Player_PlacePiece_Patch._placing = null;
            }
        }
    }
}
