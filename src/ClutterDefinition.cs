using UnityEngine;

namespace MyDirtyHoe;

// How one kind of clutter is scattered and what it draws.
internal sealed class ClutterDefinition
{
    public string PrefabName;
    public int Amount;
    public float ScaleMin;
    public float ScaleMax;
    public bool TerrainTilt;
    public bool SnapToWater;
    public float RandomOffset;
    public ClutterMesh[] Meshes;
    /// <summary>
    /// Null for game clutter, whose look comes from Meshes.
    /// </summary>
    public GameObject Visual;
}
