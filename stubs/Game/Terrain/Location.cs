// Stand-in for the game's Location (a dungeon entrance, a village...): building and terrain
// work are refused inside one that is marked no-build.
using System.Collections.Generic;
using UnityEngine;

public partial class Location : MonoBehaviour
{
    public static List<Location> s_allLocations = new List<Location>();
    public bool m_noBuild = true;
    public float m_exteriorRadius = 20f;

    public void Awake() => s_allLocations.Add(this);
    public void OnDestroy() => s_allLocations.Remove(this);

    public bool IsInside(Vector3 point, float radius) => Utils.DistanceXZ(transform.position, point) < m_exteriorRadius + radius;

    public static bool IsInsideNoBuildLocation(Vector3 point)
    {
        foreach (Location location in s_allLocations)
            if (location != null && location.m_noBuild && location.IsInside(point, 0f)) return true;
        return false;
    }
}
