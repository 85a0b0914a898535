// Stand-in for the game's GameCamera (the view the player aims with) and MaterialMan (per-object
// material overrides such as the highlight colour). The camera follows the local player from
// behind and above, looking at the ground a few metres ahead; with an aim point set
// (Player.SetAimPoint) it looks straight down at that point from above.
using System.Collections.Generic;
using UnityEngine;

public partial class GameCamera : MonoBehaviour
{
    public static GameCamera m_instance;
    public static GameCamera instance => m_instance;

    public float m_distance = 4f;
    public float m_height = 3f;
    public float m_aimHeight = 20f;

    public void Awake()
    {
        m_instance = this;
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    public void LateUpdate()
    {
        UpdateCamera();
    }

    public void UpdateCamera()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        Vector3 feet = player.transform.position;
        if (player.m_hasAimPoint)
        {
            Vector3 aim = player.m_aimPoint;
            transform.position = new Vector3(aim.x, Mathf.Max(aim.y, feet.y) + m_aimHeight, aim.z);
            transform.rotation = Quaternion.LookRotation(Vector3.down, Vector3.forward);
            return;
        }
        Vector3 forward = player.transform.forward;
        forward.y = 0f;
        forward = forward.sqrMagnitude > 0f ? forward.normalized : Vector3.forward;
        Vector3 target = feet + forward * 3f;
        transform.position = feet - forward * m_distance + Vector3.up * m_height;
        transform.rotation = Quaternion.LookRotation(target - transform.position, Vector3.up);
    }

    public static bool InFreeFly() => false;
}

public partial class MaterialMan : MonoBehaviour
{
    public static MaterialMan m_instance;
    public static MaterialMan instance => m_instance;

    // Per object, the shader property overrides in effect.
    public Dictionary<GameObject, Dictionary<int, object>> m_values = new Dictionary<GameObject, Dictionary<int, object>>();

    public void Awake()
    {
        m_instance = this;
    }

    public void OnDestroy()
    {
        if (m_instance == this) m_instance = null;
    }

    public void SetValue<T>(GameObject go, int nameID, T value)
    {
        if (go == null) return;
        if (!m_values.TryGetValue(go, out Dictionary<int, object> values))
        {
            values = new Dictionary<int, object>();
            m_values[go] = values;
        }
        values[nameID] = value;
    }

    public void ResetValue(GameObject go, int nameID)
    {
        if (go != null && m_values.TryGetValue(go, out Dictionary<int, object> values))
        {
            values.Remove(nameID);
            if (values.Count == 0) m_values.Remove(go);
        }
    }

    public bool TryGetValue(GameObject go, int nameID, out object value)
    {
        value = null;
        return go != null && m_values.TryGetValue(go, out Dictionary<int, object> values) && values.TryGetValue(nameID, out value);
    }
}
