// Stand-in for the game's ZNet: the network root of a loaded world. Its Awake starts the ZDO
// manager and the routed RPCs; this machine is the server (not dedicated) and the only peer.
using UnityEngine;

public partial class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public double m_netTime;

    public void Awake()
    {
        instance = this;
        new ZDOMan();
        new ZRoutedRpc();
    }

    public void Update() => m_netTime += Time.deltaTime;

    public void OnDestroy()
    {
        if (instance != this) return;
        instance = null;
        ZDOMan.instance = null;
        ZRoutedRpc.instance = null;
    }

    public bool IsServer() => true;
    public bool IsDedicated() => false;
    public double GetTimeSeconds() => m_netTime;
}
