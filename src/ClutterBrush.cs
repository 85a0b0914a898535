using UnityEngine;

namespace MyDirtyHoe;

// Marks a build piece as a clutter brush and holds what the brush paints or erases.
internal sealed class ClutterBrush : MonoBehaviour
{
    internal const float MinRadius = 0.5f;
    internal const float MaxRadius = 20f;

    /// <summary>
    /// The shared radius offset is added to the base and kept within 0.5 to 20, e.g. base 2 with
    /// offset -3 gives 0.5.
    /// </summary>
    internal float CurrentRadius => Mathf.Clamp(BaseRadius + MyDirtyHoeMod.lastTotalDelta, MinRadius, MaxRadius);

    public string PrefabName;
    public float BaseRadius = 2f;
    public bool EraseMode;             // true for the Remove Clutter tool
    public bool ClearForestry;         // true for Clear Forestry
}
