// Stand-in for the game's ZoneSystem: the world's sea level, its global keys and the ground
// height under a point (from the loaded heightmaps).
using System.Collections.Generic;
using UnityEngine;

public partial class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    public HashSet<string> m_globalKeys = new HashSet<string>();

    public void Awake() => instance = this;
    public void OnDestroy() { if (instance == this) instance = null; }

    public bool GetGlobalKey(string name) => m_globalKeys.Contains(name.ToLowerInvariant());
    public void SetGlobalKey(string name) => m_globalKeys.Add(name.ToLowerInvariant());
    public void RemoveGlobalKey(string name) => m_globalKeys.Remove(name.ToLowerInvariant());

    public bool GetGroundHeight(Vector3 p, out float height)
    {
        height = 0f;
        Heightmap heightmap = Heightmap.FindHeightmap(p);
        return heightmap != null && heightmap.GetWorldHeight(p, out height);
    }

    public float GetGroundHeight(Vector3 p) => GetGroundHeight(p, out float height) ? height : p.y;
}
