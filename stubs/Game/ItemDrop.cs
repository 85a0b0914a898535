// Stand-in for the game's ItemDrop: an item prefab or a dropped item in the world. ItemData is
// one stack (count, durability, the shared item definition); SharedData is the definition
// (name token, type, stack size, build pieces for tools, attack stamina, durability drain, the
// status effect while equipped). Also the game's Attack (only what a tool use reads).
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class Attack
{
    public float m_attackStamina = 20f;
    public float m_attackEitr;
    public float m_attackHealth;
}

public partial class ItemDrop : MonoBehaviour
{
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();
    public static int s_stackHash = "stack".GetStableHashCode();
    public static int s_durabilityHash = "durability".GetStableHashCode();

    public ItemData m_itemData = new ItemData();
    public ZNetView m_nview;

    [Serializable]
    public partial class ItemData
    {
        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6,
            Chest = 7, Ammo = 9, Customization = 10, Legs = 11, Hands = 12, Trophy = 13,
            TwoHandedWeapon = 14, Torch = 15, Misc = 16, Shoulder = 17, Utility = 18, Tool = 19,
            Attach_Atgeir = 20, Fish = 21, TwoHandedWeaponLeft = 22, AmmoNonEquipable = 23, Trinket = 24
        }

        [Serializable]
        public partial class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public ItemType m_itemType = ItemType.Material;
            public Sprite[] m_icons = new Sprite[0];
            public int m_maxStackSize = 1;
            public int m_maxQuality = 1;
            public float m_weight = 1f;
            public int m_value;
            public bool m_teleportable = true;
            public bool m_useDurability;
            public float m_useDurabilityDrain = 1f;
            public float m_maxDurability = 100f;
            public float m_durabilityPerLevel = 50f;
            public bool m_canBeReparied = true;
            public bool m_destroyBroken = true;
            public Skills.SkillType m_skillType;
            public PieceTable m_buildPieces;
            public Attack m_attack = new Attack();
            public StatusEffect m_equipStatusEffect;
        }

        public int m_stack = 1;
        public float m_durability = 100f;
        public int m_quality = 1;
        public int m_variant;
        public bool m_equipped;
        public Vector2i m_gridPos;
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();

        // A copy of the stack; the item definition (m_shared) stays shared, as in the game.
        public ItemData Clone()
        {
            ItemData copy = (ItemData)MemberwiseClone();
            copy.m_customData = new Dictionary<string, string>(m_customData);
            return copy;
        }

        public float GetMaxDurability() => m_shared.m_maxDurability + Mathf.Max(0, m_quality - 1) * m_shared.m_durabilityPerLevel;
        /// <summary>
        /// This stub treats only tools, one- and two-handed weapons, shields and torches as
        /// equipable, whereas the game also counts bows, armour pieces, utility items and more.
        /// </summary>
        public bool IsEquipable() => m_shared.m_itemType == ItemType.Tool || m_shared.m_itemType == ItemType.OneHandedWeapon
            || m_shared.m_itemType == ItemType.TwoHandedWeapon || m_shared.m_itemType == ItemType.Shield || m_shared.m_itemType == ItemType.Torch;
        public Sprite GetIcon() => m_shared.m_icons.Length > 0 ? m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)] : null;
    }

    public void Awake()
    {
        s_instances.Add(this);
        m_nview = GetComponent<ZNetView>();
        if (m_itemData.m_dropPrefab == null && ObjectDB.instance != null)
        {
            m_itemData.m_dropPrefab = ObjectDB.instance.GetItemPrefab(Utils.GetPrefabName(gameObject));
        }
        // Here, and in Save, only stack and durability go through the ZDO. The game also stores
        // and loads quality, variant, crafter and custom data.
        if (m_nview != null && m_nview.GetZDO() != null)
        {
            ZDO zdo = m_nview.GetZDO();
            m_itemData.m_stack = zdo.GetInt(s_stackHash, m_itemData.m_stack);
            m_itemData.m_durability = zdo.GetFloat(s_durabilityHash, m_itemData.m_durability);
        }
    }

    public void OnDestroy()
    {
        s_instances.Remove(this);
    }

    public void Save()
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        ZDO zdo = m_nview.GetZDO();
        zdo.Set(s_stackHash, m_itemData.m_stack);
        zdo.Set(s_durabilityHash, m_itemData.m_durability);
    }

    // Drops a stack of the item into the world.
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        if (item == null || item.m_dropPrefab == null) return null;
        ItemDrop drop = UnityEngine.Object.Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        if (drop == null) return null;
        drop.m_itemData = item.Clone();
        if (amount > 0) drop.m_itemData.m_stack = amount;
        drop.m_itemData.m_equipped = false;
        drop.Save();
        return drop;
    }
}

// The game's integer vector (inventory grid positions).
[Serializable]
public partial struct Vector2i
{
    public int x;
    public int y;
    public Vector2i(int x, int y) { this.x = x; this.y = y; }
}
