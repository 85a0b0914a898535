// Stand-in for the game's EffectList: a list of effect prefabs (sounds, particles); Create
// instantiates each enabled one at the given place. Also the game's TimedDestruction, which
// removes a spawned effect after its time.
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public partial class EffectList
{
    [Serializable]
    public partial class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
        public bool m_follow;
        public bool m_inheritParentRotation;
        public bool m_inheritParentScale;
        public bool m_multiplyParentVisualScale;
        public bool m_randomRotation;
        public bool m_scale;
        public string m_childTransform = "";
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];
    public static readonly System.Random s_random = new System.Random();

    public bool HasEffects()
    {
        foreach (EffectData e in m_effectPrefabs) if (e != null && e.m_enabled && e.m_prefab != null) return true;
        return false;
    }

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID ownerID = default)
    {
        var created = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect == null || !effect.m_enabled || effect.m_prefab == null) continue;
            if (effect.m_variant >= 0 && variant >= 0 && effect.m_variant != variant) continue;

            Quaternion rot = effect.m_randomRotation ? Quaternion.Euler(0f, (float)(s_random.NextDouble() * 360.0), 0f)
                : effect.m_inheritParentRotation && baseParent != null ? baseParent.rotation : baseRot;
            GameObject go = UnityEngine.Object.Instantiate(effect.m_prefab, basePos, rot);
            // This stub never reads m_childTransform, m_follow, m_inheritParentScale or
            // m_multiplyParentVisualScale. The game's Create uses them to attach to a named child,
            // follow the parent and take on its scale.
            if (effect.m_attach && baseParent != null) go.transform.SetParent(baseParent, true);
            if (effect.m_scale) go.transform.localScale = go.transform.localScale * scale;
            created.Add(go);
        }
        return created.ToArray();
    }
}

public partial class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;
    public bool m_triggerOnAwake = true;

    public void Awake()
    {
        if (m_triggerOnAwake) Trigger();
    }

    public void Trigger() => Invoke(nameof(DestroyNow), m_timeout);

    public void DestroyNow() => UnityEngine.Object.Destroy(gameObject);
}
