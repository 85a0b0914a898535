// Stand-in for the game's Game: the running world session (Start is patched by the plug-in), the
// "modded" flag, and spawning the local player from the "Player" prefab.
using System.Runtime.CompilerServices;
using UnityEngine;

public partial class Game : MonoBehaviour
{
    public static Game instance;
    public static bool isModded;

    public GameObject m_playerPrefab;
    public bool m_started;

    public void Awake()
    {
        instance = this;
    }

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        m_started = true;
    }

    // Puts the local player into the world at the given point.
    public Player SpawnPlayer(Vector3 spawnPoint)
    {
        GameObject prefab = m_playerPrefab != null ? m_playerPrefab : ZNetScene.instance?.GetPrefab("Player");
        if (prefab == null) return null;
        GameObject go = Object.Instantiate(prefab, spawnPoint, Quaternion.identity);
        Player player = go.GetComponent<Player>();
        player.SetLocalPlayer();
        player.SnapToGround();
        return player;
    }
}
