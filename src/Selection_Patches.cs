using System.Reflection;
using BepInEx;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace MyDirtyHoe
{
    internal static class Selection_Patches
    {
        private static PieceTable _hoeTable;
        private static Player _restoredFor;
        private static bool _restoring;

        /// <summary>
        /// True while the player is in placement mode with the mod's hoe piece table.
        /// </summary>
        internal static bool IsUsingHoe(Player player)
        {
            return player != null && player.InPlaceMode() && IsHoeTable(BuildPiecesField(player));
        }

        internal static bool IsHoeTable(PieceTable table)
        {
            if (table == null)
                return false;
            if (_hoeTable == null)
                _hoeTable = PieceManager.Instance.GetPieceTable("_DirtyHoePieceTable");
            return _hoeTable != null && table == _hoeTable;
        }

        private static readonly FieldInfo SelectedCategoryField = AccessTools.Field(typeof(PieceTable), "m_selectedCategory");
        private static readonly AccessTools.FieldRef<Player, PieceTable> BuildPiecesField =
            AccessTools.FieldRefAccess<Player, PieceTable>("m_buildPieces");
        private const string SavedPieceKey = "mdh_last_piece";

        // Reselects the piece saved in the player's custom data. Returns false when the
        // saved piece is not in the table or has no index there.
        private static bool Restore(Player player, PieceTable table)
        {
            // No saved piece counts as done, so saving starts right away.
            if (!player.m_customData.TryGetValue(SavedPieceKey, out string name) || string.IsNullOrEmpty(name))
                return true;

            Piece saved = null;
            foreach (GameObject candidate in table.m_pieces)
            {
                if (candidate != null && candidate.name == name)
                {
                    saved = candidate.GetComponent<Piece>();
                    break;
                }
            }
            // On failure, the caller does not save, so the stored piece is kept for the next
            // attempt.
            if (saved == null || !table.GetPieceIndex(saved, out Vector2Int index, out Piece.PieceCategory category))
                return false;

            // The saved piece's category has to be selected before its index applies.
            SelectedCategoryField.SetValue(table, category);
            // SetSelectedPiece sets the ghost up again; this flag keeps that nested setup from
            // saving or restoring.
            _restoring = true;
            try
            {
                player.SetSelectedPiece(index);
            }
            finally
            {
                _restoring = false;
            }
            return true;
        }

        private static void Save(Player player, PieceTable table)
        {
            Piece selected = table.GetSelectedPiece();
            if (selected != null)
                player.m_customData[SavedPieceKey] = selected.gameObject.name;
        }

        [HarmonyPatch(typeof(Player), "SetupPlacementGhost")]
        private static class Player_SetupPlacementGhost_Patch
        {
            private static void Postfix(Player __instance, PieceTable ___m_buildPieces)
            {
                // Ignores setups triggered by the restore itself, by other players, and by other
                // piece tables.
                if (_restoring || !ReferenceEquals(__instance, Player.m_localPlayer) || !IsHoeTable(___m_buildPieces))
                    return;

                // Setups for this player restore the saved piece until that succeeds; after that
                // every selection is saved.
                if (!ReferenceEquals(_restoredFor, __instance))
                {
                    if (!Restore(__instance, ___m_buildPieces))
                        return;
                    _restoredFor = __instance;
                }
                Save(__instance, ___m_buildPieces);
            }
        }
    }
}
