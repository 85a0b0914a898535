// Stand-in for the game's LiquidVolume: a grid of (m_width + 1)^2 liquid depths (m_scale metres
// apart, centred on the object) such as the WaterLiquid prefab carries. No simulation: the
// depths stay as set.
using System.Collections.Generic;
using UnityEngine;

public enum LiquidType { Water, Tar }

public partial class LiquidVolume : MonoBehaviour
{
    public LiquidType m_liquidType = LiquidType.Water;
    public int m_width = 32;
    public float m_scale = 1f;
    public float m_maxDepth = 10f;
    public float m_initialVolume = 10f;
    public LayerMask m_groundLayer;
    public List<float> m_depths = new List<float>();
    public object m_meshDataLock = new object();

    public void Awake()
    {
        int n = (m_width + 1) * (m_width + 1);
        lock (m_meshDataLock)
        {
            m_depths = new List<float>(n);
            float depth = Mathf.Min(m_initialVolume, m_maxDepth);
            for (int i = 0; i < n; i++) m_depths.Add(depth);
        }
    }
}
