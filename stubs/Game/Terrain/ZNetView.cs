// Stand-in for the game's ZNetView: ties a GameObject to its ZDO (created in Awake, or the one
// ZNetScene hands over in m_initZDO), ownership, destroy, scale sync and per-object RPCs.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class ZNetView : MonoBehaviour
{
    // Set while ghosts and other not-networked copies are instantiated: Awake does nothing then.
    public static bool m_forceDisableInit;
    // Host/scene-facing: ZNetScene.CreateObject sets this before instantiating a prefab for an
    // existing ZDO, so the new view takes that ZDO instead of creating one.
    public static ZDO m_initZDO;
    static readonly int s_scaleHash = "scale".GetStableHashCode();

    public bool m_persistent;
    public bool m_distant;
    public bool m_syncInitialScale;
    public ZDO m_zdo;
    public Dictionary<int, Delegate> m_functions = new Dictionary<int, Delegate>();

    public void Awake()
    {
        if (m_forceDisableInit || ZDOMan.instance == null) return;
        if (m_initZDO != null)
        {
            m_zdo = m_initZDO;
            m_initZDO = null;
            if (m_syncInitialScale && m_zdo.m_data.ContainsKey(s_scaleHash))
                transform.localScale = m_zdo.GetVec3(s_scaleHash, transform.localScale);
        }
        else
        {
            m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, Utils.GetPrefabName(gameObject).GetStableHashCode());
            m_zdo.m_persistent = m_persistent;
            m_zdo.SetRotation(transform.rotation);
            if (m_syncInitialScale) m_zdo.Set(s_scaleHash, transform.localScale);
        }
        ZDOMan.instance.AddView(this);
    }

    // A view going away takes a non-persistent ZDO it owns with it, as the game does when the
    // object is unloaded; a persistent ZDO stays.
    public void OnDestroy()
    {
        if (m_zdo == null || ZDOMan.instance == null) return;
        if (!m_zdo.m_persistent && m_zdo.IsValid() && m_zdo.IsOwner()) ZDOMan.instance.DestroyZDO(m_zdo);
        ZDOMan.instance.RemoveView(this);
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    public bool HasOwner() => IsValid() && m_zdo.HasOwner();
    public void ClaimOwnership() { if (IsValid()) m_zdo.SetOwner(ZDOMan.GetSessionID()); }

    public void SetLocalScale(Vector3 scale)
    {
        transform.localScale = scale;
        if (IsValid()) m_zdo.Set(s_scaleHash, scale);
    }

    // Destroys the networked object: its ZDO (owner only) and the GameObject.
    public void Destroy()
    {
        if (IsValid() && ZDOMan.instance != null) ZDOMan.instance.DestroyZDO(m_zdo);
        UnityEngine.Object.Destroy(gameObject);
    }

    public void Register(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name.GetStableHashCode()] = f;

    // Sent to the owner of the object, as the game does.
    public void InvokeRPC(string method, params object[] parameters)
    {
        if (!IsValid() || ZRoutedRpc.instance == null) return;
        ZRoutedRpc.instance.InvokeRoutedRPC(m_zdo.GetOwner(), m_zdo.m_uid, method, parameters);
    }

    public void InvokeRPC(long target, string method, params object[] parameters)
    {
        if (!IsValid() || ZRoutedRpc.instance == null) return;
        ZRoutedRpc.instance.InvokeRoutedRPC(target, m_zdo.m_uid, method, parameters);
    }

    public void HandleRoutedRPC(long sender, int methodHash, object[] parameters)
    {
        if (m_functions.TryGetValue(methodHash, out Delegate f)) ZRoutedRpc.Call(f, sender, parameters);
    }
}
