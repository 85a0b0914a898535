// Stand-in for Jotunn.Configs: the plain settings a mod hands to Jotunn for an item (ItemConfig),
// a piece (PieceConfig), a piece table (PieceTableConfig) and a recipe requirement
// (RequirementConfig), plus the ConfigurationManagerAttributes tag Jotunn puts on bound settings.
// Jotunn resolves the names in them (items, stations, tables, categories) against the game.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jotunn.Configs
{
    public partial class RequirementConfig
    {
        public string Item;
        public int Amount = 1;
        public int AmountPerLevel;
        public bool Recover = true;

        public RequirementConfig() { }

        public RequirementConfig(string item, int amount, int amountPerLevel = 0, bool recover = false)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }

        public bool IsValid() => !string.IsNullOrEmpty(Item) && (Amount > 0 || AmountPerLevel > 0);

        // The game's requirement, with the item looked up by prefab name; null when the game has
        // no such item.
        public Piece.Requirement GetRequirement()
        {
            var item = Managers.PrefabManager.Instance.GetPrefab(Item)?.GetComponent<ItemDrop>();
            if (item == null)
            {
                Logger.LogWarning($"Requirement item '{Item}' not found");
                return null;
            }
            return new Piece.Requirement
            {
                m_resItem = item,
                m_amount = Amount,
                m_amountPerLevel = AmountPerLevel,
                m_recover = Recover,
            };
        }

        internal static Piece.Requirement[] ToRequirements(IEnumerable<RequirementConfig> configs) =>
            (configs ?? Array.Empty<RequirementConfig>())
                .Where(r => r != null && r.IsValid())
                .Select(r => r.GetRequirement())
                .Where(r => r != null)
                .ToArray();
    }

    public partial class ItemConfig
    {
        public string Name;
        public string Description;
        public bool Enabled = true;
        public int Amount = 1;
        public string CraftingStation;
        public string RepairStation;
        public int MinStationLevel = 1;
        public Sprite[] Icons;
        public RequirementConfig[] Requirements = Array.Empty<RequirementConfig>();

        public void AddRequirement(RequirementConfig requirement) =>
            Requirements = (Requirements ?? Array.Empty<RequirementConfig>()).Append(requirement).ToArray();

        public Piece.Requirement[] GetRequirements() => RequirementConfig.ToRequirements(Requirements);
    }

    public partial class PieceConfig
    {
        public string Name;
        public string Description;
        public bool Enabled = true;
        public string PieceTable;
        public string Category;
        public string CraftingStation;
        public string ExtendStation;
        public Sprite Icon;
        // Null leaves the prefab's own requirements as they are.
        public RequirementConfig[] Requirements;

        public void AddRequirement(RequirementConfig requirement) =>
            Requirements = (Requirements ?? Array.Empty<RequirementConfig>()).Append(requirement).ToArray();

        public Piece.Requirement[] GetRequirements() => RequirementConfig.ToRequirements(Requirements);
    }

    public partial class PieceTableConfig
    {
        public bool UseCategories = true;
        public bool UseCustomCategories;
        public string[] CustomCategories = Array.Empty<string>();
        public bool CanRemovePieces = true;
        // When set, Jotunn works out each piece's usage tags when it registers the piece.
        public bool GuessUsage = true;
    }

    // The tag object BindConfigInOrder adds to a setting's description, read by settings windows.
    public partial class ConfigurationManagerAttributes
    {
        public bool? IsAdminOnly;
        public int? Order;
        public bool? Browsable;
        public bool? ReadOnly;
        public bool? IsAdvanced;
        public string Category;
        public string DispName;
        public string Description;
        public object DefaultValue;
    }
}
