// Stand-in for the game's ZDOMan: creates, finds and destroys ZDOs. This machine is server and
// client at once, so there is a single session id and every ZDO lives here.
using System.Collections.Generic;
using UnityEngine;

public partial class ZDOMan
{
    public static ZDOMan instance;
    public static long s_sessionID;

    public Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    // The live ZNetView of each ZDO (ZNetView.Awake registers itself here); ZNetScene looks
    // instances up through FindView.
    public Dictionary<ZDOID, ZNetView> m_views = new Dictionary<ZDOID, ZNetView>();
    public uint m_nextUid = 1;

    public ZDOMan()
    {
        instance = this;
        s_sessionID = new System.Random().Next(1, int.MaxValue);
    }

    public static long GetSessionID() => s_sessionID;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        ZDO zdo = new ZDO
        {
            m_uid = new ZDOID(s_sessionID, m_nextUid++),
            m_owner = s_sessionID,
            m_prefab = prefabHash,
            m_position = position,
        };
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id)
    {
        if (id.IsNone()) return null;
        return m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;
    }

    // Only the owner may destroy a ZDO. The scene hears of it (ZNetScene.OnZDODestroyed) while
    // the instance can still be found, then the ZDO is gone.
    public void DestroyZDO(ZDO zdo)
    {
        if (zdo == null || !zdo.IsValid() || !zdo.IsOwner()) return;
        if (ZNetScene.instance != null) ZNetScene.instance.OnZDODestroyed(zdo);
        m_objectsByID.Remove(zdo.m_uid);
        m_views.Remove(zdo.m_uid);
        zdo.m_valid = false;
    }

    public void AddView(ZNetView view) => m_views[view.GetZDO().m_uid] = view;

    public void RemoveView(ZNetView view)
    {
        ZDO zdo = view.m_zdo;
        if (zdo != null && m_views.TryGetValue(zdo.m_uid, out ZNetView kept) && ReferenceEquals(kept, view))
            m_views.Remove(zdo.m_uid);
    }

    public ZNetView FindView(ZDOID id) => m_views.TryGetValue(id, out ZNetView view) && view != null ? view : null;
    public ZNetView FindView(ZDO zdo) => zdo == null ? null : FindView(zdo.m_uid);
}
