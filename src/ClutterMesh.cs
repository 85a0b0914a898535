using UnityEngine;

namespace MyDirtyHoe;

// One of the meshes a build piece draws. The material is the game renderer's, with the
// player's HD choice applied, so the brush looks like the clutter it puts down.
internal sealed class ClutterMesh
{
    public Mesh Mesh;
    public Material Material;
    public Vector3 Scale;
    public UnityEngine.Rendering.ShadowCastingMode Shadows;

    /// <summary>
    /// LodMin and LodMax are the game renderer's distances, copied as they are.
    /// </summary>
    public bool UseLod;
    public float LodMin;
    public float LodMax;

    // How far the scaled mesh reaches from the clutter's own origin.
    public float Reach;
}
