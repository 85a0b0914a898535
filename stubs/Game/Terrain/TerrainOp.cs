// Stand-in for the game's TerrainOp: the component of a hoe/cultivator terrain piece. When the
// placed piece wakes up it hands its settings to the TerrainComp of every heightmap it reaches
// (which levels, raises, smooths and paints) and then destroys itself. Its Settings travel in
// a ZPackage by the op's registered prefab (Serialize/Deserialize).
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class TerrainOp : MonoBehaviour
{
    public enum PaintType { Dirt, Cultivate, Paved, Reset }

    [Serializable]
    public partial class Settings
    {
        public bool m_level;
        public float m_levelRadius = 2f;
        public bool m_square;
        public bool m_raise;
        public float m_raiseRadius = 2f;
        public float m_raisePower;
        public float m_raiseDelta;
        public bool m_smooth;
        public float m_smoothRadius = 2f;
        public float m_smoothPower = 3f;
        public bool m_paintCleared;
        public TerrainOp.PaintType m_paintType;
        public float m_paintRadius = 2f;

        // An operation travels by its prefab: the receiver takes the settings of the TerrainOp
        // that ObjectDB registered under that name (ObjectDB.m_terrainOps). prefab: the placed op.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(ZPackage pkg, UnityEngine.Object prefab = null)
        {
            pkg.Write(prefab != null ? Utils.GetPrefabName(prefab.name).GetStableHashCode() : 0);
        }

        // The registered prefab's settings (a copy), or null for an unknown op.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Settings Deserialize(ZPackage pkg)
        {
            int hash = pkg.ReadInt();
            if (ObjectDB.instance == null || !ObjectDB.instance.TryGetTerrainOp(hash, out TerrainOp op)) return null;
            return (Settings)op.m_settings.MemberwiseClone();
        }

        // The largest radius of the enabled operations.
        public float GetRadius()
        {
            float radius = 0f;
            if (m_level) radius = Mathf.Max(radius, m_levelRadius);
            if (m_raise) radius = Mathf.Max(radius, m_raiseRadius);
            if (m_smooth) radius = Mathf.Max(radius, m_smoothRadius);
            if (m_paintCleared) radius = Mathf.Max(radius, m_paintRadius);
            return radius;
        }
    }

    public Settings m_settings = new Settings();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        // Placement ghosts are not placed pieces.
        if (ZNetView.m_forceDisableInit) return;
        List<Heightmap> heightmaps = new List<Heightmap>();
        Heightmap.FindHeightmap(transform.position, GetRadius(), heightmaps);
        foreach (Heightmap heightmap in heightmaps)
        {
            TerrainComp comp = heightmap.GetAndCreateTerrainCompiler();
            if (comp != null && comp.m_initialized) comp.ApplyOperation(this);
        }
        UnityEngine.Object.Destroy(gameObject);
    }

    public float GetRadius() => m_settings.GetRadius();
}
