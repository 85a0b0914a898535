// Stand-in for the game's ObjectDB: the item prefabs, recipes, status effects and terrain
// operation prefabs of the game, with lookups rebuilt by UpdateRegisters (patched by the
// plug-in; the mod library adds its items in an ObjectDB.Awake postfix). Also the game's Recipe.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_enabled = true;
    public float m_qualityResultAmountMultiplier = 1f;
    public CraftingStation m_craftingStation;
    public CraftingStation m_repairStation;
    public int m_minStationLevel = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public partial class ObjectDB : MonoBehaviour
{
    public static ObjectDB m_instance;
    public static ObjectDB instance => m_instance;

    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public List<TerrainOp> m_terrainOps = new List<TerrainOp>();

    public Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();
    public Dictionary<int, TerrainOp> m_terrainOpByHash = new Dictionary<int, TerrainOp>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        m_instance = this;
        UpdateRegisters();
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (GameObject item in m_items)
        {
            if (item != null) m_itemByHash[item.name.GetStableHashCode()] = item;
        }
        m_terrainOpByHash.Clear();
        foreach (TerrainOp op in m_terrainOps)
        {
            if (op != null) m_terrainOpByHash[op.gameObject.name.GetStableHashCode()] = op;
        }
    }

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out GameObject item) ? item : null;

    public bool TryGetTerrainOp(int hash, out TerrainOp op) => m_terrainOpByHash.TryGetValue(hash, out op) && op != null;

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect se in m_StatusEffects)
        {
            if (se != null && se.NameHash() == nameHash) return se;
        }
        return null;
    }

    public Recipe GetRecipe(ItemDrop.ItemData item)
    {
        foreach (Recipe recipe in m_recipes)
        {
            if (recipe != null && recipe.m_item != null && recipe.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name) return recipe;
        }
        return null;
    }
}
