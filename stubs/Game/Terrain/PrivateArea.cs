// Stand-in for the game's PrivateArea (a ward): ground within its radius is protected from
// players it does not permit. CheckAccess tells whether the local player may build or dig at
// a point.
using System.Collections.Generic;
using UnityEngine;

public partial class PrivateArea : MonoBehaviour
{
    public static List<PrivateArea> m_allAreas = new List<PrivateArea>();
    public float m_radius = 32f;
    public bool m_enabled = true;
    // Host-facing: whether the local player is permitted here (the ward's owner or on its list).
    public bool m_permitted;
    public float m_flashTime = -1f;

    public void Awake() => m_allAreas.Add(this);
    public void OnDestroy() => m_allAreas.Remove(this);

    public bool IsEnabled() => m_enabled;
    public bool IsInside(Vector3 point, float radius) => Utils.DistanceXZ(transform.position, point) < m_radius + radius;
    public void FlashShield() => m_flashTime = Time.time;

    // False when an enabled ward that does not permit the local player covers the point.
    // flash: the refusing wards flash their shield; wardCheck: only wards count (all do here).
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        bool allowed = true;
        foreach (PrivateArea area in m_allAreas)
        {
            if (area == null || !area.IsEnabled() || !area.IsInside(point, radius) || area.m_permitted) continue;
            allowed = false;
            if (flash) area.FlashShield();
        }
        return allowed;
    }
}
