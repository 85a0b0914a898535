// Stand-in for the game's PieceTable: a tool's build pieces (m_pieces), the pieces available per
// category after UpdateAvailable (patched by the plug-in), and the selection (a category and a
// grid index per category, GridWidth columns wide).
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class PieceTable : MonoBehaviour
{
    public const int GridWidth = 13;

    public List<GameObject> m_pieces = new List<GameObject>();
    public bool m_useCategories = true;
    public bool m_canRemovePieces = true;
    public Skills.SkillType m_skill;
    public List<Piece.PieceCategory> m_categories = new List<Piece.PieceCategory>();
    public List<string> m_categoryLabels = new List<string>();

    public Piece.PieceCategory m_selectedCategory;
    public Dictionary<Piece.PieceCategory, List<Piece>> m_availablePieces = new Dictionary<Piece.PieceCategory, List<Piece>>();
    public Dictionary<Piece.PieceCategory, Vector2Int> m_selectedPiece = new Dictionary<Piece.PieceCategory, Vector2Int>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateAvailable(HashSet<string> knownRecipies, Player player, bool hideUnavailable, bool noPlacementCost)
    {
        m_availablePieces.Clear();
        foreach (GameObject prefab in m_pieces)
        {
            Piece piece = prefab != null ? prefab.GetComponent<Piece>() : null;
            if (piece == null || !piece.m_enabled) continue;
            // This stub does not read knownRecipies, so every enabled piece that passes the
            // requirement check is listed; the game also leaves out pieces whose names are not in
            // the known set, unless placement is free.
            if (hideUnavailable && !noPlacementCost && player != null && !player.HaveRequirements(piece, Player.RequirementMode.CanAlmostBuild)) continue;

            Piece.PieceCategory category = m_useCategories ? piece.m_category : Piece.PieceCategory.All;
            if (!m_availablePieces.TryGetValue(category, out List<Piece> list))
            {
                list = new List<Piece>();
                m_availablePieces[category] = list;
            }
            list.Add(piece);
        }

        if (!m_useCategories)
        {
            m_selectedCategory = Piece.PieceCategory.All;
        }
        else if (!m_availablePieces.ContainsKey(m_selectedCategory) && m_availablePieces.Count > 0)
        {
            m_selectedCategory = GetCategories()[0];
        }
    }

    // The categories that have pieces, in category order.
    public List<Piece.PieceCategory> GetCategories() => m_availablePieces.Keys.OrderBy(c => (int)c).ToList();

    public List<Piece> GetPiecesInSelectedCategory()
        => m_availablePieces.TryGetValue(m_selectedCategory, out List<Piece> list) ? list : new List<Piece>();

    public Piece GetPiece(Piece.PieceCategory category, Vector2Int p)
    {
        if (!m_availablePieces.TryGetValue(category, out List<Piece> list)) return null;
        int index = p.y * GridWidth + p.x;
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    public Vector2Int GetSelectedIndex()
        => m_selectedPiece.TryGetValue(m_selectedCategory, out Vector2Int p) ? p : Vector2Int.zero;

    public Piece GetSelectedPiece() => GetPiece(m_selectedCategory, GetSelectedIndex());

    public GameObject GetSelectedPrefab()
    {
        Piece piece = GetSelectedPiece();
        return piece != null ? piece.gameObject : null;
    }

    public void SetSelected(Vector2Int p) => m_selectedPiece[m_selectedCategory] = p;

    public bool GetPieceIndex(Piece p, out Vector2Int index, out Piece.PieceCategory category)
    {
        foreach (KeyValuePair<Piece.PieceCategory, List<Piece>> entry in m_availablePieces)
        {
            int i = entry.Value.IndexOf(p);
            if (i >= 0)
            {
                index = new Vector2Int(i % GridWidth, i / GridWidth);
                category = entry.Key;
                return true;
            }
        }
        index = Vector2Int.zero;
        category = Piece.PieceCategory.Misc;
        return false;
    }

    public void SetCategory(Piece.PieceCategory category)
    {
        if (m_useCategories) m_selectedCategory = category;
    }

    public void SetCategory(int index)
    {
        List<Piece.PieceCategory> categories = GetCategories();
        if (index >= 0 && index < categories.Count) SetCategory(categories[index]);
    }

    public void NextCategory() => StepCategory(1);
    public void PrevCategory() => StepCategory(-1);

    public void StepCategory(int step)
    {
        List<Piece.PieceCategory> categories = GetCategories();
        if (!m_useCategories || categories.Count == 0) return;
        int at = categories.IndexOf(m_selectedCategory);
        m_selectedCategory = categories[((at < 0 ? 0 : at + step) % categories.Count + categories.Count) % categories.Count];
    }
}
