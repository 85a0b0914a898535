// Stand-in for Jotunn's ItemManager: keeps the items and status effects mods add. When the game's
// ObjectDB wakes, each item goes into ObjectDB.m_items (and ZNetScene, through PrefabManager), its
// ItemConfig becomes a game Recipe in m_recipes with its crafting and repair station and its
// requirements resolved to the game's items, each status effect goes into m_StatusEffects, and
// ObjectDB.UpdateRegisters runs so the game's lookups know them.
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Managers
{
    public partial class ItemManager
    {
        private static ItemManager _instance;
        public static ItemManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ItemManager();
                    GameHooks.Install();
                }
                return _instance;
            }
        }

        public static event Action OnItemsRegistered;

        public readonly List<CustomItem> Items = new List<CustomItem>();
        public readonly List<CustomStatusEffect> StatusEffects = new List<CustomStatusEffect>();

        public bool AddItem(CustomItem customItem)
        {
            if (customItem == null || !customItem.IsValid())
            {
                Logger.LogError($"Custom item {customItem} is not valid: it needs a prefab with an ItemDrop");
                return false;
            }
            if (Items.Any(i => i.ItemPrefab.name == customItem.ItemPrefab.name))
            {
                Logger.LogWarning($"Custom item {customItem} was already added");
                return false;
            }
            Items.Add(customItem);
            PrefabManager.Instance.AddPrefab(customItem.ItemPrefab);
            // Added after the game's ObjectDB woke: registered at once.
            if (ObjectDB.instance != null && !GameHooks.InHook) RegisterToObjectDB();
            return true;
        }

        public CustomItem GetItem(string itemName) => Items.FirstOrDefault(i => i.ItemPrefab != null && i.ItemPrefab.name == itemName);

        public bool AddStatusEffect(CustomStatusEffect customStatusEffect)
        {
            if (customStatusEffect == null || !customStatusEffect.IsValid())
            {
                Logger.LogError($"Custom status effect {customStatusEffect} is not valid");
                return false;
            }
            if (StatusEffects.Any(s => s.StatusEffect.name == customStatusEffect.StatusEffect.name))
            {
                Logger.LogWarning($"Custom status effect {customStatusEffect} was already added");
                return false;
            }
            StatusEffects.Add(customStatusEffect);
            if (ObjectDB.instance != null && !GameHooks.InHook) RegisterToObjectDB();
            return true;
        }

        // Puts every item, recipe and status effect not yet in the game's ObjectDB into it.
        public void RegisterToObjectDB()
        {
            var db = ObjectDB.instance;
            if (db == null) return;

            foreach (var effect in StatusEffects)
            {
                if (effect.FixReference) PrefabExtension.FixReferences(effect.StatusEffect, true);
                if (!db.m_StatusEffects.Any(s => s != null && s.name == effect.StatusEffect.name))
                    db.m_StatusEffects.Add(effect.StatusEffect);
            }

            int added = 0;
            foreach (var item in Items)
            {
                if (item.FixReference)
                {
                    item.ItemPrefab.FixReferences(true);
                    item.FixReference = false;
                }
                ApplyConfig(item);
                if (!db.m_items.Any(i => i != null && i.name == item.ItemPrefab.name))
                {
                    db.m_items.Add(item.ItemPrefab);
                    added++;
                }
                var recipe = BuildRecipe(item);
                if (recipe != null && !db.m_recipes.Contains(recipe))
                {
                    db.m_recipes.RemoveAll(r => r != null && r.name == recipe.name);
                    db.m_recipes.Add(recipe);
                }
            }

            db.UpdateRegisters();
            if (added > 0) Logger.LogInfo($"Added {added} custom item(s) to ObjectDB");

            foreach (Action handler in OnItemsRegistered?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { handler(); }
                catch (Exception e) { Logger.LogError("Exception in OnItemsRegistered: " + e); }
            }
        }

        private static void ApplyConfig(CustomItem item)
        {
            var config = item.ItemConfig;
            if (config == null) return;
            var shared = item.ItemDrop.m_itemData.m_shared;
            if (!string.IsNullOrEmpty(config.Name)) shared.m_name = config.Name;
            if (!string.IsNullOrEmpty(config.Description)) shared.m_description = config.Description;
            if (config.Icons != null && config.Icons.Length > 0) shared.m_icons = config.Icons;
        }

        // The game recipe for an item with an ItemConfig that has requirements: made once, its
        // station and requirement items looked up again at each registration.
        private static Recipe BuildRecipe(CustomItem item)
        {
            var config = item.ItemConfig;
            if (config == null || config.Requirements == null || config.Requirements.Length == 0) return item.Recipe;

            var recipe = item.Recipe;
            if (recipe == null)
            {
                recipe = ScriptableObject.CreateInstance<Recipe>();
                recipe.name = "Recipe_" + item.ItemPrefab.name;
                item.Recipe = recipe;
            }
            recipe.m_item = item.ItemDrop;
            recipe.m_amount = config.Amount;
            recipe.m_enabled = config.Enabled;
            recipe.m_minStationLevel = config.MinStationLevel;
            recipe.m_craftingStation = FindStation(config.CraftingStation);
            recipe.m_repairStation = FindStation(config.RepairStation);
            recipe.m_resources = config.GetRequirements();
            return recipe;
        }

        internal static CraftingStation FindStation(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var station = PrefabManager.Instance.GetPrefab(name)?.GetComponent<CraftingStation>();
            if (station == null) Logger.LogWarning($"Crafting station '{name}' not found");
            return station;
        }
    }
}
