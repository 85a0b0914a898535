// Stand-in for the game's Utils: prefab names from instance names, flat distances, the main
// camera and whether something is in its view.
using UnityEngine;

public static partial class Utils
{
    // "mm_level(Clone)" and "mm_level (1)" are both "mm_level".
    public static string GetPrefabName(string name)
    {
        int cut = name.IndexOf('(');
        return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
    }

    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static float DistanceXZ(Vector3 a, Vector3 b)
    {
        float dx = a.x - b.x, dz = a.z - b.z;
        return Mathf.Sqrt(dx * dx + dz * dz);
    }

    // 0 at or below low, 1 at or above high, linear between.
    public static float LerpStep(float low, float high, float value) => Mathf.Clamp01((value - low) / (high - low));

    public static Camera GetMainCamera() => Camera.main;

    // In front of the main camera and within its far plane.
    public static bool InsideMainCamera(BoundingSphere bounds)
    {
        Camera camera = GetMainCamera();
        if (camera == null) return false;
        Vector3 offset = bounds.position - camera.transform.position;
        return offset.magnitude - bounds.radius <= camera.farClipPlane
            && Vector3.Dot(camera.transform.forward, offset) >= -bounds.radius;
    }
}
