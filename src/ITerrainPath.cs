using System.Collections.Generic;
using UnityEngine;

namespace MyDirtyHoe
{
    // Abstraction over "a terrain surface plus a 2D path image" so the ground-editing math
    // doesn't depend on whether the path comes from the live terrain material (ramps) or from a saved road mask (roads).
    internal interface ITerrainPath
    {
        float Length { get; }
        float SlopeDegrees { get; }
        /// <summary>
        /// An estimate, unlike Length and SlopeDegrees.
        /// </summary>
        float EstimatedArea { get; }

        Vector3 Centre { get; }
        float Radius { get; }

        void GetBounds(out float minX, out float maxX, out float minZ, out float maxZ);

        // Interpolated terrain surface height and path weight at a world position.
        bool Sample(float worldX, float worldZ, out float weight, out float surface);
        float PaintWeight(float worldX, float worldZ);

        IEnumerable<Vector3> AccessPoints();
    }
}
