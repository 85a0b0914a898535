// Part of the Heightmap stand-in: the tile's MeshCollider, answering raycasts from its height
// grid. It is a MeshCollider with the tile's mesh (so it is found and hit like one), but a ray
// only tests the triangles of the cells it passes over, and its bounds come from the heights,
// so a ray costs a few cells instead of the whole tile. The tile is never rotated or scaled.
using UnityEngine;

public partial class HeightmapCollider : MeshCollider
{
    public Heightmap m_heightmap;
    public Bounds m_bounds;

    public override Bounds bounds => m_bounds;

    // Called by the heightmap whenever its heights change.
    public void Refresh(Heightmap heightmap)
    {
        m_heightmap = heightmap;
        float low = float.MaxValue, high = float.MinValue;
        foreach (float h in heightmap.m_heights) { low = Mathf.Min(low, h); high = Mathf.Max(high, h); }
        float side = heightmap.m_width * heightmap.m_scale;
        Vector3 origin = heightmap.transform.position;
        m_bounds = new Bounds(new Vector3(origin.x, origin.y + (low + high) * 0.5f, origin.z),
                              new Vector3(side, high - low, side));
    }

    public override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
    {
        hit = default;
        Heightmap hm = m_heightmap;
        if (hm == null || !m_bounds.IntersectRay(ray, out float enter) || enter > maxDistance) return false;
        int n = hm.m_width + 1, half = hm.m_width / 2;
        Vector3 origin = hm.transform.position;
        Vector3 Vertex(int x, int z) => origin + new Vector3((x - half) * hm.m_scale, hm.m_heights[z * n + x], (z - half) * hm.m_scale);

        // Walk the ray over the tile in steps of a quarter cell, testing each cell it crosses
        // (and its neighbours, so no corner is skipped).
        float exit = Mathf.Min(maxDistance, enter + m_bounds.size.magnitude + 1f);
        Vector3 flat = new Vector3(ray.direction.x, 0f, ray.direction.z);
        float step = flat.magnitude < 1e-6f ? exit - enter + 1f : hm.m_scale * 0.25f / flat.magnitude;
        float best = maxDistance;
        bool found = false;
        int lastX = int.MinValue, lastZ = int.MinValue;
        for (float t = enter; t <= exit + step; t += step)
        {
            Vector3 p = ray.GetPoint(Mathf.Min(t, exit));
            int cx = Mathf.FloorToInt((p.x - origin.x) / hm.m_scale) + half;
            int cz = Mathf.FloorToInt((p.z - origin.z) / hm.m_scale) + half;
            if (cx == lastX && cz == lastZ) continue;
            lastX = cx; lastZ = cz;
            for (int z = cz - 1; z <= cz + 1; z++)
                for (int x = cx - 1; x <= cx + 1; x++)
                {
                    if (x < 0 || z < 0 || x >= hm.m_width || z >= hm.m_width) continue;
                    Vector3 a = Vertex(x, z), b = Vertex(x, z + 1), c = Vertex(x + 1, z), d = Vertex(x + 1, z + 1);
                    found |= Triangle(ray, a, b, c, (z * hm.m_width + x) * 2, ref best, ref hit);
                    found |= Triangle(ray, c, b, d, (z * hm.m_width + x) * 2 + 1, ref best, ref hit);
                }
            if (found && t > best) break;
        }
        return found;
    }

    bool Triangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, int index, ref float best, ref RaycastHit hit)
    {
        Vector3 e1 = b - a, e2 = c - a, pv = Vector3.Cross(ray.direction, e2);
        float det = Vector3.Dot(e1, pv);
        if (Mathf.Abs(det) < 1e-12f) return false;
        float inv = 1f / det;
        Vector3 tv = ray.origin - a;
        float u = Vector3.Dot(tv, pv) * inv;
        if (u < 0f || u > 1f) return false;
        Vector3 qv = Vector3.Cross(tv, e1);
        float v = Vector3.Dot(ray.direction, qv) * inv;
        if (v < 0f || u + v > 1f) return false;
        float t = Vector3.Dot(e2, qv) * inv;
        if (t < 0f || t > best) return false;
        best = t;
        Vector3 normal = Vector3.Cross(e1, e2).normalized;
        if (Vector3.Dot(normal, ray.direction) > 0f) normal = -normal;
        hit = new RaycastHit { point = ray.GetPoint(t), distance = t, normal = normal, u_collider = this, triangleIndex = index, barycentricCoordinate = new Vector3(1f - u - v, u, v) };
        return true;
    }
}
