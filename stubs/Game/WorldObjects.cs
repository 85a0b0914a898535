// Stand-ins for the game's world objects that the plug-in finds, clears or blocks on: Pickable,
// Plant, Destructible (+DestructibleType), TreeBase, TreeLog, MineRock, MineRock5, WearNTear
// (building wear; Remove drops the resources and destroys the piece), ZSFX (sound player), CraftingStation (build
// range for pieces that need a station), and the render/physics helpers that the plug-in strips
// from cloned rocks (LodFadeInOut, StaticPhysics) or reads from clutter
// (InstanceRenderer). Fields are placeholders with the game's names; no damage model.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public enum DestructibleType
{
    None = 0, Default = 1, Tree = 2, Character = 4, Everything = 7
}

public partial class Pickable : MonoBehaviour
{
    public GameObject m_itemPrefab;
    public int m_amount = 1;
    public string m_overrideName = "";
    public float m_respawnTimeMinutes;
    public EffectList m_pickEffector = new EffectList();
    public bool m_picked;
}

public partial class Plant : MonoBehaviour
{
    public string m_name = "";
    public float m_growTime = 10f;
    public float m_growTimeMax = 2000f;
    public GameObject[] m_grownPrefabs = new GameObject[0];
    public float m_minScale = 1f;
    public float m_maxScale = 1f;
    public float m_growRadius = 1f;
    public bool m_needCultivatedGround = true;
    public EffectList m_growEffect = new EffectList();
}

public partial class Destructible : MonoBehaviour
{
    public DestructibleType m_destructibleType = DestructibleType.Default;
    public float m_health = 1f;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
    public GameObject m_spawnWhenDestroyed;
}

public partial class TreeBase : MonoBehaviour
{
    public float m_health = 100f;
    public EffectList m_destroyedEffect = new EffectList();
    public GameObject m_logPrefab;
    public GameObject m_stubPrefab;
}

public partial class TreeLog : MonoBehaviour
{
    public float m_health = 60f;
    public EffectList m_destroyedEffect = new EffectList();
}

public partial class MineRock : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 2f;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
}

public partial class MineRock5 : MonoBehaviour
{
    public string m_name = "";
    public float m_health = 2f;
    public EffectList m_hitEffect = new EffectList();
    public EffectList m_destroyedEffect = new EffectList();
}

public partial class WearNTear : MonoBehaviour
{
    public static readonly List<WearNTear> s_allInstances = new List<WearNTear>();

    public float m_health = 100f;
    public EffectList m_destroyedEffect = new EffectList();
    public EffectList m_hitEffect = new EffectList();
    public ZNetView m_nview;
    public Piece m_piece;
    public System.Action m_onDestroyed;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_piece = GetComponent<Piece>();
        s_allInstances.Add(this);
    }

    public void OnDestroy()
    {
        s_allInstances.Remove(this);
    }

    // Taken down by its builder: the resources drop (unless blocked) and the piece goes.
    public void Remove(bool blockDrop = false)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        m_nview.ClaimOwnership();
        m_onDestroyed?.Invoke();
        m_destroyedEffect.Create(transform.position, transform.rotation, transform, 1f, -1, default(ZDOID));
        if (!blockDrop && m_piece != null) m_piece.DropResources(null);
        ZNetScene.instance.Destroy(gameObject);
    }
}

public partial class CraftingStation : MonoBehaviour
{
    public static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name = "";
    public Sprite m_icon;
    public float m_rangeBuild = 20f;
    public bool m_craftRequireRoof;
    public bool m_craftRequireFire;

    public void Awake()
    {
        // Only placed stations count; a prefab asset never wakes up.
        m_allStations.Add(this);
    }

    public void OnDestroy()
    {
        m_allStations.Remove(this);
    }

    public int GetLevel() => 1;

    // A station of that name whose build range reaches the point, or null.
    public static CraftingStation HaveBuildStationInRange(string name, Vector3 point)
    {
        foreach (CraftingStation station in m_allStations)
        {
            if (station != null && station.m_name == name && Vector3.Distance(station.transform.position, point) < station.m_rangeBuild) return station;
        }
        return null;
    }
}

// The game's sound effect player; the stand-in plays nothing but keeps the volume modifier.
public partial class ZSFX : MonoBehaviour
{
    public AudioClip[] m_audioClips = new AudioClip[0];
    public bool m_playOnAwake = true;
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
    public float m_volumeModifier = 1f;

    public void SetVolumeModifier(float v) => m_volumeModifier = v;
    public float GetVolumeModifier() => m_volumeModifier;
}

public partial class LodFadeInOut : MonoBehaviour { }

public partial class StaticPhysics : MonoBehaviour
{
    public bool m_pushUp = true;
    public bool m_fall = true;
}

// The game's instanced renderer of grass and bushes: one mesh and material drawn many times.
public partial class InstanceRenderer : MonoBehaviour
{
    public Mesh m_mesh;
    public Material m_material;
    public Vector3 m_scale = Vector3.one;
    public bool m_useLod;
    public bool m_useXZLodDistance = true;
    public float m_lodMinDistance = 5f;
    public float m_lodMaxDistance = 20f;
    public ShadowCastingMode m_shadowCasting;
}
