// Stand-in for the game's Humanoid: a Character with an inventory and equipped items (right and
// left hand); equipping refreshes the equipment status effects (UpdateEquipmentStatusEffects,
// patched by the plug-in).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Humanoid : Character
{
    public Inventory m_inventory = new Inventory("Inventory", null, 8, 4);
    public ItemDrop.ItemData m_rightItem;
    public ItemDrop.ItemData m_leftItem;
    public HashSet<StatusEffect> m_equipmentStatusEffects = new HashSet<StatusEffect>();

    public ItemDrop.ItemData RightItem => m_rightItem;
    public ItemDrop.ItemData LeftItem => m_leftItem;

    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public ItemDrop.ItemData GetLeftItem() => m_leftItem;
    public bool IsItemEquiped(ItemDrop.ItemData item) => item != null && (item == m_rightItem || item == m_leftItem);

    public virtual bool EquipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null || !m_inventory.ContainsItem(item)) { return false; }
        if (IsItemEquiped(item)) { return true; }

        // Every item type other than shield and torch goes to the right hand here, and
        // triggerEquipEffects is never read. The game keeps separate armour and utility slots,
        // frees the left hand for two-handed weapons and plays equip effects when asked.
        switch (item.m_shared.m_itemType)
        {
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Torch:
                UnequipItem(m_leftItem, false);
                m_leftItem = item;
                break;
            default:
                UnequipItem(m_rightItem, false);
                m_rightItem = item;
                break;
        }
        item.m_equipped = true;
        SetupEquipment();
        return true;
    }

    public virtual void UnequipItem(ItemDrop.ItemData item, bool triggerEquipEffects = true)
    {
        if (item == null) { return; }
        if (item == m_rightItem) { m_rightItem = null; }
        else if (item == m_leftItem) { m_leftItem = null; }
        else { return; }
        item.m_equipped = false;
        SetupEquipment();
    }

    public virtual void SetupEquipment()
    {
        UpdateEquipmentStatusEffects();
    }

    // The set of status effects the equipped items give; effects no longer given are removed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEquipmentStatusEffects()
    {
        var wanted = new HashSet<StatusEffect>();
        foreach (ItemDrop.ItemData item in new[] { m_rightItem, m_leftItem })
        {
            if (item != null && item.m_shared.m_equipStatusEffect != null) { wanted.Add(item.m_shared.m_equipStatusEffect); }
        }

        foreach (StatusEffect old in m_equipmentStatusEffects)
        {
            if (!wanted.Contains(old)) { m_seman.RemoveStatusEffect(old.NameHash(), true); }
        }
        foreach (StatusEffect se in wanted)
        {
            if (!m_seman.HaveStatusEffect(se.NameHash())) { m_seman.AddStatusEffect(se); }
        }
        m_equipmentStatusEffects = wanted;
    }
}
