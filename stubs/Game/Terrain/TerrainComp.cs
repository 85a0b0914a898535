// Stand-in for the game's TerrainComp ("terrain compiler"): the networked edits of one
// Heightmap. It keeps, per vertex, whether the height was modified, the level and smooth deltas
// over the base height and the paint; a TerrainOp's settings reach it through the
// "ApplyOperation" RPC; it saves the edits into its ZDO and lays them over the heightmap.
// Heights are clamped with the literals -8f and 8f, which the plug-in's transpilers replace.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class TerrainComp : MonoBehaviour
{
    public static List<TerrainComp> s_instances = new List<TerrainComp>();
    static readonly int s_dataHash = "TCData".GetStableHashCode();

    public ZNetView m_nview;
    public Heightmap m_hmap;
    public bool m_initialized;
    public int m_width;
    public bool[] m_modifiedHeight;
    public float[] m_levelDelta;
    public float[] m_smoothDelta;
    public bool[] m_modifiedPaint;
    public Color[] m_paintMask;
    public int m_operations;
    public Vector3 m_lastOpPoint;
    public float m_lastOpRadius;

    public void Awake()
    {
        s_instances.Add(this);
        m_nview = GetComponent<ZNetView>();
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.Register<ZPackage>("ApplyOperation", RPC_ApplyOperation);
        Initialize();
        if (m_initialized && Load()) m_hmap.Poke(0f, false);
    }

    public void OnDestroy() => s_instances.Remove(this);

    public void Initialize()
    {
        m_hmap = Heightmap.FindHeightmap(transform.position);
        if (m_hmap == null) return;
        m_width = m_hmap.m_width;
        int n = (m_width + 1) * (m_width + 1);
        m_modifiedHeight = new bool[n];
        m_levelDelta = new float[n];
        m_smoothDelta = new float[n];
        m_modifiedPaint = new bool[n];
        m_paintMask = new Color[n];
        m_initialized = true;
    }

    public static TerrainComp FindTerrainCompiler(Vector3 pos)
    {
        Heightmap hm = Heightmap.FindHeightmap(pos);
        return hm == null ? null : hm.GetTerrainCompiler();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyOperation(TerrainOp modifier)
    {
        ZPackage pkg = new ZPackage();
        pkg.Write(modifier.transform.position);
        modifier.m_settings.Serialize(pkg, modifier);
        m_nview.InvokeRPC("ApplyOperation", pkg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_ApplyOperation(long sender, ZPackage pkg)
    {
        if (!m_nview.IsOwner()) return;
        Vector3 pos = pkg.ReadVector3();
        TerrainOp.Settings settings = TerrainOp.Settings.Deserialize(pkg);
        if (settings != null) DoOperation(pos, settings);
    }

    public void DoOperation(Vector3 pos, TerrainOp.Settings settings)
    {
        if (!m_initialized) return;
        InternalDoOperation(pos, settings);
        Save(true);
        if (ClutterSystem.instance != null) ClutterSystem.instance.ResetGrass(pos, settings.GetRadius());
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InternalDoOperation(Vector3 pos, TerrainOp.Settings modifier)
    {
        if (modifier.m_level) LevelTerrain(pos, modifier.m_levelRadius, modifier.m_square);
        if (modifier.m_raise) RaiseTerrain(pos, modifier.m_raiseRadius, modifier.m_raiseDelta, modifier.m_square, modifier.m_raisePower);
        if (modifier.m_smooth) SmoothTerrain(pos, modifier.m_smoothRadius, modifier.m_square, modifier.m_smoothPower);
        if (modifier.m_paintCleared) PaintCleared(pos, modifier.m_paintRadius, modifier.m_paintType, modifier.m_square);
        m_operations++;
        m_lastOpPoint = pos;
        m_lastOpRadius = modifier.GetRadius();
    }

    // The vertices within radius of worldPos (a circle, or the square around it), with how far
    // out each lies as a fraction of the radius.
    List<(int index, float across)> VerticesAround(Vector3 worldPos, float radius, bool square)
    {
        List<(int, float)> found = new List<(int, float)>();
        int n = m_width + 1;
        m_hmap.WorldToVertex(worldPos, out int cx, out int cy);
        float r = radius / m_hmap.m_scale;
        int reach = Mathf.CeilToInt(r);
        for (int y = cy - reach; y <= cy + reach; y++)
            for (int x = cx - reach; x <= cx + reach; x++)
            {
                if (x < 0 || y < 0 || x >= n || y >= n) continue;
                float across = square ? Mathf.Max(Mathf.Abs(x - cx), Mathf.Abs(y - cy)) : new Vector2(x - cx, y - cy).magnitude;
                if (across > r) continue;
                found.Add((y * n + x, r > 0f ? across / r : 0f));
            }
        return found;
    }

    // The ground at a vertex now, local to the heightmap: base plus both deltas.
    float CurrentHeight(int index) => m_hmap.m_baseHeights[index] + m_levelDelta[index] + m_smoothDelta[index];

    // Every vertex within radius gets the height of worldPos.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LevelTerrain(Vector3 worldPos, float radius, bool square)
    {
        float target = worldPos.y - transform.position.y;
        foreach ((int i, float across) in VerticesAround(worldPos, radius, square))
        {
            m_smoothDelta[i] = 0f;
            m_levelDelta[i] = Mathf.Clamp(target - m_hmap.m_baseHeights[i], -8f, 8f);
            m_modifiedHeight[i] = true;
        }
    }

    // Raises (delta > 0) or lowers the ground by delta, fading out towards the edge with power
    // (0: the whole circle by the full delta; square: always the full delta).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseTerrain(Vector3 worldPos, float radius, float delta, bool square, float power)
    {
        foreach ((int i, float across) in VerticesAround(worldPos, radius, square))
        {
            float strength = square ? 1f : Mathf.Pow(1f - across, power);
            m_levelDelta[i] = Mathf.Clamp(m_levelDelta[i] + m_smoothDelta[i] + delta * strength, -8f, 8f);
            m_smoothDelta[i] = 0f;
            m_modifiedHeight[i] = true;
        }
    }

    // Pulls the ground towards the height of worldPos: fully at the centre, fading out towards
    // the edge with power, so it blends a levelled spot into the ground around it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SmoothTerrain(Vector3 worldPos, float radius, bool square, float power)
    {
        float target = worldPos.y - transform.position.y;
        foreach ((int i, float across) in VerticesAround(worldPos, radius, square))
        {
            float height = CurrentHeight(i);
            float strength = Mathf.Pow(1f - across, power);
            m_smoothDelta[i] += Mathf.Lerp(height, target, strength) - height;
            m_modifiedHeight[i] = true;
        }
    }

    // Paints the mask cells within radius (cell centres sit half a vertex below their vertex);
    // Reset gives them back the heightmap's own paint.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PaintCleared(Vector3 worldPos, float radius, TerrainOp.PaintType paintType, bool square)
    {
        int n = m_width + 1, half = m_width / 2;
        float scale = m_hmap.m_scale;
        Vector3 origin = transform.position;
        Color target = paintType == TerrainOp.PaintType.Cultivate ? Heightmap.m_paintMaskCultivated
            : paintType == TerrainOp.PaintType.Paved ? Heightmap.m_paintMaskPaved : Heightmap.m_paintMaskDirt;
        m_hmap.WorldToVertexMask(worldPos, out int cx, out int cy);
        int reach = Mathf.CeilToInt(radius / scale) + 1;
        for (int y = Mathf.Max(cy - reach, 0); y <= Mathf.Min(cy + reach, n - 1); y++)
            for (int x = Mathf.Max(cx - reach, 0); x <= Mathf.Min(cx + reach, n - 1); x++)
            {
                float dx = Mathf.Abs(origin.x + (x - half - 0.5f) * scale - worldPos.x);
                float dz = Mathf.Abs(origin.z + (y - half - 0.5f) * scale - worldPos.z);
                if (square ? Mathf.Max(dx, dz) > radius : dx * dx + dz * dz > radius * radius) continue;
                int i = y * n + x;
                if (paintType == TerrainOp.PaintType.Reset)
                {
                    m_modifiedPaint[i] = false;
                    m_paintMask[i] = Color.black;
                    continue;
                }
                Color before = m_modifiedPaint[i] ? m_paintMask[i] : m_hmap.GetPaintMask(x, y);
                m_paintMask[i] = new Color(target.r, target.g, target.b, before.a);
                m_modifiedPaint[i] = true;
            }
    }

    // Lays the edits over the heightmap's base: a modified vertex may go from the base down by
    // up to 8 and up by up to 8; a modified paint cell shows its paint.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyToHeightmap(float[] baseHeights, float[] heights, Color[] paint)
    {
        for (int i = 0; i < heights.Length; i++)
        {
            float baseHeight = baseHeights[i];
            float height = baseHeight;
            if (m_modifiedHeight[i])
            {
                height = Mathf.Clamp(baseHeight + m_levelDelta[i] + m_smoothDelta[i], baseHeight - 8f, baseHeight + 8f);
            }
            heights[i] = height;
        }
        for (int i = 0; i < paint.Length; i++)
        {
            if (m_modifiedPaint[i]) paint[i] = m_paintMask[i];
        }
    }

    // Writes the edits into the ZDO (poke: rebuild the heightmap from them too).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Save(bool poke)
    {
        if (!m_initialized || m_nview == null || !m_nview.IsValid()) return;
        ZPackage pkg = new ZPackage();
        pkg.Write(1);
        pkg.Write(m_operations);
        pkg.Write(m_lastOpPoint);
        pkg.Write(m_lastOpRadius);
        pkg.Write(m_modifiedHeight.Length);
        for (int i = 0; i < m_modifiedHeight.Length; i++)
        {
            pkg.Write(m_modifiedHeight[i]);
            if (!m_modifiedHeight[i]) continue;
            pkg.Write(m_levelDelta[i]);
            pkg.Write(m_smoothDelta[i]);
        }
        pkg.Write(m_modifiedPaint.Length);
        for (int i = 0; i < m_modifiedPaint.Length; i++)
        {
            pkg.Write(m_modifiedPaint[i]);
            if (!m_modifiedPaint[i]) continue;
            Color c = m_paintMask[i];
            pkg.Write(c.r); pkg.Write(c.g); pkg.Write(c.b); pkg.Write(c.a);
        }
        m_nview.GetZDO().Set(s_dataHash, pkg.GetArray());
        if (poke) m_hmap.Poke(0f, false);
    }

    // Reads the edits back from the ZDO; false when it holds none or of another size.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool Load()
    {
        byte[] data = m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().GetByteArray(s_dataHash) : null;
        if (data == null || !m_initialized) return false;
        ZPackage pkg = new ZPackage(data);
        if (pkg.ReadInt() != 1) return false;
        m_operations = pkg.ReadInt();
        m_lastOpPoint = pkg.ReadVector3();
        m_lastOpRadius = pkg.ReadSingle();
        if (pkg.ReadInt() != m_modifiedHeight.Length) return false;
        for (int i = 0; i < m_modifiedHeight.Length; i++)
        {
            m_modifiedHeight[i] = pkg.ReadBool();
            m_levelDelta[i] = m_modifiedHeight[i] ? pkg.ReadSingle() : 0f;
            m_smoothDelta[i] = m_modifiedHeight[i] ? pkg.ReadSingle() : 0f;
        }
        if (pkg.ReadInt() != m_modifiedPaint.Length) return false;
        for (int i = 0; i < m_modifiedPaint.Length; i++)
        {
            m_modifiedPaint[i] = pkg.ReadBool();
            m_paintMask[i] = m_modifiedPaint[i]
                ? new Color(pkg.ReadSingle(), pkg.ReadSingle(), pkg.ReadSingle(), pkg.ReadSingle()) : Color.black;
        }
        return true;
    }
}
