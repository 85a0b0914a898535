// Stand-in for the game's ZNetScene: the networked prefabs by name hash, and the live object of
// each ZDO (found through ZDOMan's views). Awake (patched by the plug-in and the mod library)
// registers the prefabs; Update creates an object for each ZDO that has none and was not handled
// yet (CreateObject, patched); a destroyed ZDO destroys its object (OnZDODestroyed, patched,
// called by ZDOMan.DestroyZDO); Destroy removes an object with its ZDO.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class ZNetScene : MonoBehaviour
{
    public static ZNetScene s_instance;
    public static ZNetScene instance => s_instance;

    public List<GameObject> m_prefabs = new List<GameObject>();
    public List<GameObject> m_nonNetViewPrefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        s_instance = this;
        foreach (GameObject prefab in m_prefabs)
        {
            if (prefab != null) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
        foreach (GameObject prefab in m_nonNetViewPrefabs)
        {
            if (prefab != null) m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }
    }

    public void OnDestroy()
    {
        if (s_instance == this) s_instance = null;
    }

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out GameObject prefab) ? prefab : null;
    public int GetPrefabHash(GameObject go) => go.name.GetStableHashCode();

    public ZNetView FindInstance(ZDO zdo) => zdo != null && ZDOMan.instance != null ? ZDOMan.instance.FindView(zdo) : null;

    public GameObject FindInstance(ZDOID id)
    {
        ZNetView view = ZDOMan.instance != null ? ZDOMan.instance.FindView(id) : null;
        return view != null ? view.gameObject : null;
    }

    public bool HaveInstance(ZDO zdo) => FindInstance(zdo) != null;

    public void Update()
    {
        CreateObjects();
    }

    // Every ZDO that was not handled yet is marked handled; one without an object gets one.
    public void CreateObjects()
    {
        if (ZDOMan.instance == null) return;
        foreach (ZDO zdo in ZDOMan.instance.m_objectsByID.Values.ToArray())
        {
            if (zdo == null || !zdo.IsValid() || zdo.Created) continue;
            if (!HaveInstance(zdo)) CreateObject(zdo);
            zdo.Created = true;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.GetPrefab());
        if (prefab == null) return null;
        ZNetView.m_initZDO = zdo;
        try
        {
            return UnityEngine.Object.Instantiate(prefab, zdo.GetPosition(), zdo.GetRotation());
        }
        finally
        {
            ZNetView.m_initZDO = null;
        }
    }

    // Removes a networked object: its ZDO goes when this peer owns it, and the object with it.
    public void Destroy(GameObject go)
    {
        if (go == null) return;
        ZNetView nview = go.GetComponent<ZNetView>();
        if (nview != null && nview.GetZDO() != null)
        {
            ZDO zdo = nview.GetZDO();
            if (zdo.IsValid() && zdo.IsOwner()) ZDOMan.instance.DestroyZDO(zdo);
            nview.m_zdo = null;
        }
        UnityEngine.Object.Destroy(go);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnZDODestroyed(ZDO zdo)
    {
        ZNetView view = FindInstance(zdo);
        if (view != null)
        {
            view.m_zdo = null;
            UnityEngine.Object.Destroy(view.gameObject);
        }
    }
}
