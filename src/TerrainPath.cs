using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    ///     The target-neutral core of a seeded terrain piece: what the deformation card and the paint stencil
    ///     each ask of the shape under a touched world coordinate. A path carries a height at every
    ///     coordinate it covers, eased across the shoulder in the card and feathered into normal terrain
    ///     only at the paint's edge.
    /// </summary>
    internal interface ITerrainPath
    {
        /// <summary>
        ///     The deformation card over one touched world coordinate: whether the path covers it and the
        ///     height it wants there. The card keeps the shoulder; the paint keeps only the road.
        /// </summary>
        bool Sample(float worldX, float worldZ, out float weight, out float height);

        /// <summary>
        ///     The paint-only stencil at one coordinate: full weight under the running surface, fading to 0
        ///     over the small edge feather so the material boundary does not step visibly.
        /// </summary>
        float PaintWeight(float worldX, float worldZ);

        /// <summary>Self-measured bounds as (min, max) pairs.</summary>
        void GetBounds(out float minX, out float maxX, out float minZ, out float maxZ);
    }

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
