// Stand-in for the game's Heightmap: one square terrain tile with (m_width + 1)^2 vertex
// heights (local to the tile's y, vertex (m_width/2, m_width/2) at the tile's centre, m_scale
// metres apart) and a paint mask of the same size, rebuilt from the world's base heights plus
// the tile's TerrainComp edits, with a MeshCollider (HeightmapCollider) on the "terrain" layer
// so physics hits it.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Heightmap : MonoBehaviour
{
    // Paint mask colours: dirt in red, cultivated in green, paved in blue, nothing is plain ground.
    public static Color m_paintMaskDirt = new Color(1f, 0f, 0f, 1f);
    public static Color m_paintMaskCultivated = new Color(0f, 1f, 0f, 1f);
    public static Color m_paintMaskPaved = new Color(0f, 0f, 1f, 1f);
    public static Color m_paintMaskNothing = new Color(0f, 0f, 0f, 1f);

    public static List<Heightmap> s_heightmaps = new List<Heightmap>();

    public int m_width = 64;
    public float m_scale = 1f;
    public bool m_isDistantLod;
    public float[] m_baseHeights;   // the world as generated
    public float[] m_heights;       // what the ground is now
    public Color[] m_paintMask;     // what the ground shows now
    public Mesh m_collisionMesh;
    public HeightmapCollider m_collider;

    public bool IsDistantLod => m_isDistantLod;

    public void Awake()
    {
        s_heightmaps.Add(this);
        int layer = LayerMask.NameToLayer("terrain");
        if (layer >= 0) gameObject.layer = layer;
        m_collider = GetComponent<HeightmapCollider>();
        if (m_collider == null) m_collider = gameObject.AddComponent<HeightmapCollider>();
        if (m_baseHeights == null) Generate(null);
    }

    public void OnDestroy() => s_heightmaps.Remove(this);

    // Host-facing: lays down the base ground from a world-height function (null: flat at the
    // tile's own y) and builds the tile.
    public void Generate(Func<float, float, float> worldHeight)
    {
        int n = m_width + 1, half = m_width / 2;
        Vector3 origin = transform.position;
        m_baseHeights = new float[n * n];
        for (int z = 0; z < n; z++)
            for (int x = 0; x < n; x++)
                m_baseHeights[z * n + x] = worldHeight == null ? 0f
                    : worldHeight(origin.x + (x - half) * m_scale, origin.z + (z - half) * m_scale) - origin.y;
        Regenerate();
    }

    // Heights and paint from the base, then the TerrainComp's edits, then the collision mesh.
    public void Regenerate()
    {
        int n = m_width + 1;
        m_heights = (float[])m_baseHeights.Clone();
        m_paintMask = new Color[n * n];
        for (int i = 0; i < m_paintMask.Length; i++) m_paintMask[i] = m_paintMaskNothing;
        TerrainComp comp = GetTerrainCompiler();
        if (comp != null && comp.m_initialized) comp.ApplyToHeightmap(m_baseHeights, m_heights, m_paintMask);
        RebuildCollisionMesh();
    }

    // The game rebuilds a poked heightmap soon after; the stand-in rebuilds at once, whatever
    // delay is asked for.
    public void Poke(float delay, bool force) => Regenerate();

    public void RebuildCollisionMesh()
    {
        int n = m_width + 1, half = m_width / 2;
        Vector3[] vertices = new Vector3[n * n];
        for (int z = 0; z < n; z++)
            for (int x = 0; x < n; x++)
                vertices[z * n + x] = new Vector3((x - half) * m_scale, m_heights[z * n + x], (z - half) * m_scale);
        int[] triangles = new int[m_width * m_width * 6];
        int t = 0;
        for (int z = 0; z < m_width; z++)
            for (int x = 0; x < m_width; x++)
            {
                int i = z * n + x;
                triangles[t++] = i; triangles[t++] = i + n; triangles[t++] = i + 1;
                triangles[t++] = i + 1; triangles[t++] = i + n; triangles[t++] = i + n + 1;
            }
        if (m_collisionMesh == null) m_collisionMesh = new Mesh { name = "terrain " + name };
        m_collisionMesh.vertices = vertices;
        m_collisionMesh.triangles = triangles;
        m_collisionMesh.RecalculateBounds();
        m_collider.sharedMesh = m_collisionMesh;
        m_collider.Refresh(this);
    }

    public static Heightmap FindHeightmap(Vector3 point)
    {
        foreach (Heightmap hm in s_heightmaps)
            if (hm != null && !hm.m_isDistantLod && hm.IsPointInside(point)) return hm;
        return null;
    }

    // Every heightmap whose square comes within radius of the point.
    public static void FindHeightmap(Vector3 point, float radius, List<Heightmap> heightmaps)
    {
        foreach (Heightmap hm in s_heightmaps)
        {
            if (hm == null || hm.m_isDistantLod) continue;
            Vector3 c = hm.transform.position;
            float half = hm.m_width * hm.m_scale * 0.5f;
            if (Mathf.Abs(point.x - c.x) <= half + radius && Mathf.Abs(point.z - c.z) <= half + radius)
                heightmaps.Add(hm);
        }
    }

    public static List<Heightmap> GetAllHeightmaps() => s_heightmaps;

    public bool IsPointInside(Vector3 point, float radius = 0f)
    {
        Vector3 c = transform.position;
        float half = m_width * m_scale * 0.5f;
        return Mathf.Abs(point.x - c.x) <= half - radius && Mathf.Abs(point.z - c.z) <= half - radius;
    }

    public void WorldToVertex(Vector3 worldPos, out int x, out int y)
    {
        Vector3 d = worldPos - transform.position;
        x = Mathf.FloorToInt(d.x / m_scale + 0.5f) + m_width / 2;
        y = Mathf.FloorToInt(d.z / m_scale + 0.5f) + m_width / 2;
    }

    // Paint cell (x, y) is centred half a vertex below vertex (x, y) on both axes.
    public void WorldToVertexMask(Vector3 worldPos, out int x, out int y)
    {
        Vector3 d = worldPos - transform.position;
        x = Mathf.FloorToInt(d.x / m_scale + 1f) + m_width / 2;
        y = Mathf.FloorToInt(d.z / m_scale + 1f) + m_width / 2;
    }

    int Index(int x, int y)
    {
        int n = m_width + 1;
        return Mathf.Clamp(y, 0, m_width) * n + Mathf.Clamp(x, 0, m_width);
    }

    // Local to the tile's y, like the stored heights.
    public float GetHeight(int x, int y) => m_heights[Index(x, y)];
    public Color GetPaintMask(int x, int y) => m_paintMask[Index(x, y)];

    // The ground's world height at a point on this tile, between the four vertices around it.
    public bool GetWorldHeight(Vector3 worldPos, out float height)
    {
        height = 0f;
        if (!IsPointInside(worldPos)) return false;
        Vector3 origin = transform.position;
        float fx = (worldPos.x - origin.x) / m_scale + m_width / 2;
        float fz = (worldPos.z - origin.z) / m_scale + m_width / 2;
        int x0 = Mathf.Clamp(Mathf.FloorToInt(fx), 0, m_width - 1), z0 = Mathf.Clamp(Mathf.FloorToInt(fz), 0, m_width - 1);
        float tx = fx - x0, tz = fz - z0;
        float low = Mathf.Lerp(GetHeight(x0, z0), GetHeight(x0 + 1, z0), tx);
        float high = Mathf.Lerp(GetHeight(x0, z0 + 1), GetHeight(x0 + 1, z0 + 1), tx);
        height = origin.y + Mathf.Lerp(low, high, tz);
        return true;
    }

    // The world height of the ground at a point, from whichever heightmap is under it.
    public static bool GetHeight(Vector3 worldPos, out float height)
    {
        height = 0f;
        Heightmap heightmap = FindHeightmap(worldPos);
        return heightmap != null && heightmap.GetWorldHeight(worldPos, out height);
    }

    public TerrainComp GetTerrainCompiler()
    {
        foreach (TerrainComp comp in TerrainComp.s_instances)
            if (comp != null && comp.m_hmap == this) return comp;
        return null;
    }

    // The tile's TerrainComp, created as a networked object on the tile's centre if it has none.
    public TerrainComp GetAndCreateTerrainCompiler()
    {
        if (m_isDistantLod) return null;
        TerrainComp comp = GetTerrainCompiler();
        if (comp != null) return comp;
        // Filled while inactive, so its ZNetView wakes up persistent and before the TerrainComp.
        GameObject go = new GameObject("_TerrainCompiler");
        go.SetActive(false);
        go.transform.position = transform.position;
        go.AddComponent<ZNetView>().m_persistent = true;
        comp = go.AddComponent<TerrainComp>();
        go.SetActive(true);
        return comp;
    }

    // Host-facing: builds the world's terrain, tilesAcross x tilesAcross tiles of 64 m (the middle
    // one centred on the origin when the count is odd) on the given ground (flat at groundHeight
    // when worldHeight is null), and the ZoneSystem if there is none. Returns the tiles.
    public static List<Heightmap> CreateWorld(int tilesAcross = 3, float groundHeight = 32f, Func<float, float, float> worldHeight = null)
    {
        if (ZoneSystem.instance == null) new GameObject("_ZoneSystem").AddComponent<ZoneSystem>();
        worldHeight ??= (x, z) => groundHeight;
        GameObject root = new GameObject("_Terrain");
        List<Heightmap> tiles = new List<Heightmap>();
        float size = 64f;
        for (int j = 0; j < tilesAcross; j++)
            for (int i = 0; i < tilesAcross; i++)
            {
                GameObject go = new GameObject("Heightmap " + i + "," + j);
                go.transform.SetParent(root.transform, false);
                go.transform.position = new Vector3((i - (tilesAcross - 1) * 0.5f) * size, 0f, (j - (tilesAcross - 1) * 0.5f) * size);
                Heightmap hm = go.AddComponent<Heightmap>();
                hm.Generate(worldHeight);
                tiles.Add(hm);
            }
        return tiles;
    }

    // Host-facing: removes the terrain, its TerrainComps and the ZoneSystem made by CreateWorld.
    public static void DestroyWorld()
    {
        foreach (TerrainComp comp in TerrainComp.s_instances.ToArray())
            if (comp != null) UnityEngine.Object.DestroyImmediate(comp.gameObject);
        foreach (Heightmap hm in s_heightmaps.ToArray())
            if (hm != null) UnityEngine.Object.DestroyImmediate(hm.transform.root.gameObject);
        if (ZoneSystem.instance != null) UnityEngine.Object.DestroyImmediate(ZoneSystem.instance.gameObject);
        s_heightmaps.Clear();
        TerrainComp.s_instances.Clear();
    }
}
