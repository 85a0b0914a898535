// Stand-in for Jotunn's PieceManager: keeps the piece tables and pieces mods add and the piece
// categories they name. When the game's ObjectDB wakes, each piece gets its PieceConfig (name,
// description, category, station, requirements resolved to the game's items) and is put into its
// piece table, then OnPiecesRegistered fires. Tables are found by name among the mods' tables and
// the tools in ObjectDB.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public partial class PieceManager
    {
        private static PieceManager _instance;
        public static PieceManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PieceManager();
                    GameHooks.Install();
                }
                return _instance;
            }
        }

        public static event Action OnPiecesRegistered;

        public readonly List<CustomPieceTable> PieceTables = new List<CustomPieceTable>();
        public readonly List<CustomPiece> Pieces = new List<CustomPiece>();

        // Custom categories by name, each with its value after the game's own categories.
        private readonly Dictionary<string, Piece.PieceCategory> _customCategories = new Dictionary<string, Piece.PieceCategory>();

        public bool AddPieceTable(CustomPieceTable customPieceTable)
        {
            if (customPieceTable == null || !customPieceTable.IsValid())
            {
                Logger.LogError($"Custom piece table {customPieceTable} is not valid: it needs a prefab with a PieceTable");
                return false;
            }
            if (PieceTables.Any(t => t.PieceTablePrefab.name == customPieceTable.PieceTablePrefab.name))
            {
                Logger.LogWarning($"Custom piece table {customPieceTable} was already added");
                return false;
            }

            var table = customPieceTable.PieceTable;
            var config = customPieceTable.Config;
            table.m_canRemovePieces = config.CanRemovePieces;
            table.m_useCategories = config.UseCategories;
            if (config.UseCustomCategories)
            {
                foreach (var category in config.CustomCategories ?? Array.Empty<string>()) AddPieceCategory(category);
            }
            PieceTables.Add(customPieceTable);
            return true;
        }

        public bool AddPiece(CustomPiece customPiece)
        {
            if (customPiece == null || !customPiece.IsValid())
            {
                Logger.LogError($"Custom piece {customPiece} is not valid: it needs a prefab with a Piece and a piece table name");
                return false;
            }
            if (Pieces.Any(p => p.PiecePrefab.name == customPiece.PiecePrefab.name))
            {
                Logger.LogWarning($"Custom piece {customPiece} was already added");
                return false;
            }
            Pieces.Add(customPiece);
            PrefabManager.Instance.AddPrefab(customPiece.PiecePrefab);
            // Added after the game's ObjectDB woke: registered at once.
            if (ObjectDB.instance != null && !GameHooks.InHook) RegisterInPieceTables();
            return true;
        }

        public CustomPiece GetPiece(string pieceName) => Pieces.FirstOrDefault(p => p.PiecePrefab != null && p.PiecePrefab.name == pieceName);

        // A mod's table by prefab name, else the build table of a tool in ObjectDB, found by the
        // table's name or by the tool's name.
        public PieceTable GetPieceTable(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var custom = PieceTables.FirstOrDefault(t => t.PieceTablePrefab != null && t.PieceTablePrefab.name == name);
            if (custom != null) return custom.PieceTable;

            if (ObjectDB.instance == null) return null;
            foreach (var item in ObjectDB.instance.m_items)
            {
                var table = item != null ? item.GetComponent<ItemDrop>()?.m_itemData?.m_shared?.m_buildPieces : null;
                if (table != null && (table.name == name || item.name == name)) return table;
            }
            return null;
        }

        public Piece.PieceCategory AddPieceCategory(string name)
        {
            var existing = GetPieceCategory(name);
            if (existing.HasValue) return existing.Value;

            var vanilla = Enum.GetValues(typeof(Piece.PieceCategory)).Cast<Piece.PieceCategory>()
                .Where(c => c.ToString() != "All").ToList();
            int next = Math.Max(vanilla.Count == 0 ? 0 : vanilla.Max(c => (int)c) + 1,
                _customCategories.Count == 0 ? 0 : _customCategories.Values.Max(c => (int)c) + 1);
            var category = (Piece.PieceCategory)next;
            _customCategories[name] = category;
            return category;
        }

        public Piece.PieceCategory AddPieceCategory(string table, string name) => AddPieceCategory(name);

        // A game category by its name, or one a mod added; null when there is none.
        public Piece.PieceCategory? GetPieceCategory(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_customCategories.TryGetValue(name, out var custom)) return custom;
            if (Enum.TryParse(name, true, out Piece.PieceCategory vanilla) && Enum.IsDefined(typeof(Piece.PieceCategory), vanilla)) return vanilla;
            return null;
        }

        public Dictionary<string, Piece.PieceCategory> GetPieceCategoriesMap()
        {
            var map = Enum.GetValues(typeof(Piece.PieceCategory)).Cast<Piece.PieceCategory>()
                .GroupBy(c => c.ToString()).ToDictionary(g => g.Key, g => g.First());
            foreach (var pair in _customCategories) map[pair.Key] = pair.Value;
            return map;
        }

        public List<string> GetPieceCategories() => GetPieceCategoriesMap().Keys.ToList();

        public string GetPieceCategoryName(Piece.PieceCategory category) =>
            _customCategories.FirstOrDefault(p => p.Value == category).Key ?? category.ToString();

        // The game's usage tags that fit a piece: each flag named like the piece's category, the
        // table it sits in, or one of its components. With keepCurrent the piece's own flags stay.
        public Piece.UsageTagFlags FindUsageTagFlags(Piece piece, bool keepCurrent)
        {
            int flags = keepCurrent && piece != null ? Convert.ToInt32(piece.m_usage) : 0;
            if (piece == null) return (Piece.UsageTagFlags)flags;

            var words = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { GetPieceCategoryName(piece.m_category) };
            foreach (var component in piece.GetComponents<Component>())
            {
                if (component != null) words.Add(component.GetType().Name);
            }
            var table = PieceTables.FirstOrDefault(t => t.PieceTable != null && t.PieceTable.m_pieces.Contains(piece.gameObject));
            if (table != null) words.Add(table.PieceTablePrefab.name);

            foreach (Piece.UsageTagFlags flag in Enum.GetValues(typeof(Piece.UsageTagFlags)))
            {
                int value = Convert.ToInt32(flag);
                if (value != 0 && (value & (value - 1)) == 0 && words.Contains(flag.ToString())) flags |= value;
            }
            return (Piece.UsageTagFlags)flags;
        }

        // Applies each piece's config and puts it into its table (once), then fires
        // OnPiecesRegistered.
        public void RegisterInPieceTables()
        {
            if (ObjectDB.instance == null) return;

            int added = 0;
            foreach (var custom in Pieces)
            {
                var table = GetPieceTable(custom.PieceTable);
                if (table == null)
                {
                    Logger.LogWarning($"Piece table {custom.PieceTable} for piece {custom} not found");
                    continue;
                }
                if (custom.FixReference)
                {
                    custom.PiecePrefab.FixReferences(true);
                    custom.FixReference = false;
                }
                ApplyConfig(custom);

                var tableConfig = PieceTables.FirstOrDefault(t => t.PieceTable == table)?.Config;
                if (tableConfig != null && tableConfig.GuessUsage) custom.Piece.m_usage = FindUsageTagFlags(custom.Piece, true);

                if (!table.m_pieces.Contains(custom.PiecePrefab))
                {
                    table.m_pieces.Add(custom.PiecePrefab);
                    added++;
                }
            }
            if (added > 0) Logger.LogInfo($"Added {added} custom piece(s) to their piece tables");

            foreach (Action handler in OnPiecesRegistered?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { handler(); }
                catch (Exception e) { Logger.LogError("Exception in OnPiecesRegistered: " + e); }
            }
        }

        private void ApplyConfig(CustomPiece custom)
        {
            var config = custom.PieceConfig;
            var piece = custom.Piece;
            if (!string.IsNullOrEmpty(config.Name)) piece.m_name = config.Name;
            if (!string.IsNullOrEmpty(config.Description)) piece.m_description = config.Description;
            piece.m_enabled = config.Enabled;
            if (config.Icon != null) piece.m_icon = config.Icon;
            if (!string.IsNullOrEmpty(config.Category)) piece.m_category = AddPieceCategory(config.Category);
            if (!string.IsNullOrEmpty(config.CraftingStation)) piece.m_craftingStation = ItemManager.FindStation(config.CraftingStation);
            if (config.Requirements != null) piece.m_resources = config.GetRequirements();
        }
    }
}
