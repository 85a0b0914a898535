// Stand-in for the game's ClutterSystem: the grass and small plants grown over the terrain, its
// list of clutter kinds, and ResetGrass, which regrows them where the ground changed. No
// drawing: the stand-in keeps the resets it was asked for.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ClutterSystem : MonoBehaviour
{
    [Serializable]
    public partial class Clutter
    {
        public string m_name = "";
        public bool m_enabled = true;
        public GameObject m_prefab;
        public int m_amount = 80;
        public float m_scaleMin = 1f;
        public float m_scaleMax = 1f;
        public bool m_terrainTilt;
        public bool m_snapToWater;
        public float m_randomOffset;
    }

    public static ClutterSystem instance;
    public List<Clutter> m_clutter = new List<Clutter>();
    public float m_amountScale = 1f;
    public float m_grassPatchSize = 8f;
    // Host-facing: every ResetGrass call, in order (centre, radius).
    public List<(Vector3 center, float radius)> m_resets = new List<(Vector3, float)>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake() => instance = this;

    public void OnDestroy() { if (instance == this) instance = null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetGrass(Vector3 center, float radius) => m_resets.Add((center, radius));
}
