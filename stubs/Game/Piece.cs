// Stand-in for the game's Piece: a buildable object (name and description tokens, icon, build
// category, cost, place effect, station), its creator kept in its ZDO, resource drops on removal,
// and the list of all live pieces. Also the game's IPlaced / IRemoved callbacks and HitData.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial interface IPlaced
{
    void OnPlaced();
}

public partial interface IRemoved
{
    void OnRemoved();
}

public partial class HitData
{
    public Vector3 m_point;
    public Vector3 m_dir;
}

public partial class Piece : MonoBehaviour
{
    public enum PieceCategory
    {
        Misc = 0, Crafting = 1, BuildingWorkbench = 2, BuildingStonecutter = 3, Furniture = 4,
        Feasts = 5, Food = 6, Meads = 7, Max = 8, All = 100
    }

    [Flags]
    public enum UsageTagFlags
    {
        None = 0, Building = 1, Crafting = 2, Furniture = 4, Decoration = 8, Farming = 16,
        Terrain = 32, Lighting = 64, Storage = 128, Misc = 256
    }

    [Serializable]
    public partial class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_extraAmountOnlyOneIngredient;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;

        // Level 0 or 1 is the piece/first level cost; higher levels cost per level.
        public int GetAmount(int qualityLevel) => qualityLevel <= 1 ? m_amount : (qualityLevel - 1) * m_amountPerLevel;
    }

    public static readonly List<Piece> s_allPieces = new List<Piece>();
    public static int s_creatorHash = "creator".GetStableHashCode();

    public string m_name = "";
    public string m_description = "";
    public Sprite m_icon;
    public PieceCategory m_category = PieceCategory.Misc;
    public UsageTagFlags m_usage;
    public bool m_enabled = true;
    public bool m_groundPiece;
    public bool m_groundOnly;
    public bool m_allowAltGroundPlacement;
    public bool m_cultivatedGroundOnly;
    public bool m_canRotate = true;
    public bool m_canBeRemoved = true;
    public bool m_repairPiece;
    public bool m_noInWater;
    public bool m_notOnWood;
    public bool m_waterPiece;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    public EffectList m_placeEffect = new EffectList();
    public bool m_invalidPlacementHeightlight;

    public ZNetView m_nview;
    public long m_creator;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        s_allPieces.Add(this);
        if (m_nview != null && m_nview.GetZDO() != null)
        {
            m_creator = m_nview.GetZDO().GetLong(s_creatorHash, 0L);
        }
    }

    public void OnDestroy()
    {
        s_allPieces.Remove(this);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetCreator(long uid)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        if (!m_nview.IsOwner()) return;
        if (GetCreator() != 0L) return;
        m_creator = uid;
        m_nview.GetZDO().Set(s_creatorHash, uid);
    }

    public long GetCreator()
    {
        if (m_nview != null && m_nview.IsValid()) return m_nview.GetZDO().GetLong(s_creatorHash, 0L);
        return m_creator;
    }

    public bool IsCreator()
    {
        long creator = GetCreator();
        return creator != 0L && Player.m_localPlayer != null && creator == Player.m_localPlayer.GetPlayerID();
    }

    public bool IsPlacedByPlayer() => GetCreator() != 0L;

    // The global key (ZoneSystem) that makes this piece free to build.
    public string FreeBuildKey() => "NoBuildCost";

    public void SetInvalidPlacementHeightlight(bool enabled)
    {
        // In this stub only the flag is stored; the game also tints the piece's renderers so that
        // an invalid placement shows on the ghost.
        m_invalidPlacementHeightlight = enabled;
    }

    // Drops the recoverable resources as item drops beside the piece.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DropResources(HitData hitData = null)
    {
        Vector3 position = transform.position + Vector3.up * 0.5f;
        foreach (Requirement req in m_resources)
        {
            if (req == null || req.m_resItem == null || !req.m_recover) continue;
            int amount = req.m_amount;
            if (amount <= 0) continue;
            ItemDrop.ItemData data = req.m_resItem.m_itemData.Clone();
            data.m_dropPrefab = req.m_resItem.gameObject;
            ItemDrop.DropItem(data, amount, position, Quaternion.identity);
        }
    }

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces)
    {
        foreach (Piece piece in s_allPieces)
        {
            if (piece == null || (piece.m_nview != null && !piece.m_nview.IsValid())) continue;
            if (Vector3.Distance(p, piece.transform.position) < radius) pieces.Add(piece);
        }
    }
}
