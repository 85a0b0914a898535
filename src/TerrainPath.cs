using UnityEngine;

namespace MyDirtyHoe
{
    internal static class TerrainPath
    {
        // The paint stencil fades to nothing over this far past the deck edge.
        internal const float PaintFeather = 1f;

        /// <summary>
        ///     1 across the flat sill, falling to 0 at <paramref name="reach" /> along a smoothstep, so the
        ///     grade eases its own way off at the edge.
        /// </summary>
        internal static float Falloff(float distance, float reach)
        {
            // The order matters for a zero reach. Distance 0 still gives 1, any larger distance
            // gives 0 from the next test, and the division is never reached.
            if (distance <= 0f)
                return 1f;
            if (distance >= reach)
                return 0f;
            // Smoothstep on the remaining fraction: with reach 2, distance 1 gives 0.5 and
            // distance 0.5 gives about 0.84.
            float t = 1f - distance / reach;
            return t * t * (3f - 2f * t);
        }
    }
}
