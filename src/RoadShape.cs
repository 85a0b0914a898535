using System.Collections.Generic;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    ///     The simplest seeded shape: a single polyline, never closed. The centreline is a smooth curve
    ///     through the waypoints, and everything is read off the line itself.
    /// </summary>
    internal sealed class RoadShape : ITerrainPath
    {
        // Curve samples per metre of span.
        private const float Step = 1f;

        // Spatial grid for `Nearest`, which is asked once per touched vertex.
        private const float CellSize = 8f;

        public readonly float HalfWidth;
        public readonly float Shoulder;
        private readonly float minX;
        private readonly float maxX;
        private readonly float minZ;
        private readonly float maxZ;
        public readonly List<Vector3> Points = new List<Vector3>();
        private readonly Dictionary<long, List<int>> cells = new Dictionary<long, List<int>>();

        public RoadShape(IList<Vector3> waypoints, float halfWidth, float shoulder)
        {
            // Both are floored at zero. They must be set before the bounds and the grid below,
            // because those read them through Reach.
            HalfWidth = Mathf.Max(0f, halfWidth);
            Shoulder = Mathf.Max(0f, shoulder);

            float slope = 0f;
            for (int span = 0; span + 1 < waypoints.Count; span++)
            {
                float flat = AddSpan(waypoints, span);
                float rise = Mathf.Abs(waypoints[span + 1].y - waypoints[span].y);
                // A span with no flat length would read as 90 degrees from Atan2 for any rise, so
                // it is left out of the slope. Flat is the curve's own length, not the chord, so a
                // bending span reads a little flatter.
                if (flat > 0.0001f)
                    slope = Mathf.Max(slope, Mathf.Atan2(rise, flat) * Mathf.Rad2Deg);
                Length += flat;
            }

            // A single waypoint has no segment to walk along, so the preview and the area maths
            // still see it as a point to centre on.
            if (waypoints.Count == 1)
                Points.Add(waypoints[0]);

            SlopeDegrees = slope;

            // With no waypoints Points is empty and the bounds stay inverted, min above max. Every
            // point is padded by Reach, so the bounds also cover the shoulder.
            minX = minZ = float.MaxValue;
            maxX = maxZ = float.MinValue;
            foreach (Vector3 point in Points)
            {
                minX = Mathf.Min(minX, point.x - Reach);
                maxX = Mathf.Max(maxX, point.x + Reach);
                minZ = Mathf.Min(minZ, point.z - Reach);
                maxZ = Mathf.Max(maxZ, point.z + Reach);
            }
            // The grid is built from the finished Points list.
            IndexSegments();
        }

        public float Length { get; }
        public float SlopeDegrees { get; }

        /// <summary>The size check: the strip's walking envelope.</summary>
        public float EstimatedArea => (Length + 2f * Reach) * (2f * Reach);

        public float Width => HalfWidth * 2f;
        public Vector3 Centre
        {
            get
            {
                // The height is from the middle sample by count. That is close to, but not
                // exactly, the middle by distance.
                Vector3 middle = Points.Count > 0 ? Points[Points.Count / 2] : Vector3.zero;
                return new Vector3((minX + maxX) * 0.5f, middle.y, (minZ + maxZ) * 0.5f);
            }
        }
        /// <summary>
        /// Half the diagonal of the padded bounds: a 10 by 20 box gives sqrt(500) / 2, about 11.2.
        /// </summary>
        public float Radius => Mathf.Sqrt((maxX - minX) * (maxX - minX) + (maxZ - minZ) * (maxZ - minZ)) * 0.5f;

        /// <summary>How far the strip reaches: half the deck width plus the shoulder, at least one metre of it.</summary>
        private float Reach => HalfWidth + Mathf.Max(Shoulder, 1f);

        public void GetBounds(out float boundsMinX, out float boundsMaxX, out float boundsMinZ,
            out float boundsMaxZ)
        {
            boundsMinX = minX;
            boundsMaxX = maxX;
            boundsMinZ = minZ;
            boundsMaxZ = maxZ;
        }

        public bool Sample(float worldX, float worldZ, out float weight, out float surface)
        {
            weight = 0f;
            float distance;
            if (!Nearest(worldX, worldZ, out distance, out surface))
                return false;

            // The card keeps the shoulder; the paint stencil keeps only the deck.
            weight = TerrainPath.Falloff(distance - HalfWidth, Shoulder);
            // Nearest accepts points up to Reach, which lies past the shoulder when the shoulder
            // is under one metre. That band gets weight 0 and reports as uncovered.
            return weight > 0f;
        }

        public float PaintWeight(float worldX, float worldZ)
        {
            float distance;
            float surface;
            if (!Nearest(worldX, worldZ, out distance, out surface))
                return 0f;

            // Reach is at least HalfWidth plus one metre, the PaintFeather, so Nearest still
            // answers across the whole feather when the shoulder is narrower.
            return TerrainPath.Falloff(distance - HalfWidth, TerrainPath.PaintFeather);
        }

        /// <summary>
        ///     Stations along the strip, for the access check: a point every few metres plus one to each
        ///     side, which is cover for the deck and its shoulders without testing every vertex it draws.
        /// </summary>
        public IEnumerable<Vector3> AccessPoints()
        {
            // Starting at 4 makes the first point a station. The last point is always a station
            // too, so both ends are covered.
            float travelled = 4f;
            for (int i = 0; i < Points.Count; i++)
            {
                if (i > 0)
                    travelled += Flat(Points[i - 1], Points[i]);
                if (travelled < 4f && i != Points.Count - 1)
                    continue;
                travelled = 0f;

                // Side stations sit at Reach, the outer edge of the shoulder. A single-point strip
                // uses world left here.
                Vector3 left = LeftNormal(i) * Reach;
                yield return Points[i];
                yield return Points[i] + left;
                yield return Points[i] - left;
            }
        }

        /// <summary>
        ///     The unit direction across the strip at a point: perpendicular to the flat tangent through
        ///     its neighbours, following the direction the road was drawn in.
        /// </summary>
        public Vector3 LeftNormal(int index)
        {
            if (Points.Count < 2)
                return Vector3.left;

            // End points fall back to a one-sided tangent. Turning the flat tangent (x, z) into
            // (-z, x) turns it a quarter to the left, so travel along +z gives -x.
            Vector3 before = Points[Mathf.Max(0, index - 1)];
            Vector3 after = Points[Mathf.Min(Points.Count - 1, index + 1)];
            Vector2 tangent = new Vector2(after.x - before.x, after.z - before.z);
            // Coincident neighbours give no direction, so world left stands in and the result
            // stays a unit vector.
            if (tangent.sqrMagnitude < 1e-6f)
                return Vector3.left;
            tangent.Normalize();
            return new Vector3(-tangent.y, 0f, tangent.x);
        }

        /// <summary>
        ///     The centreline is laid out along a smooth curve through the waypoints: two mirrored ghost
        ///     points stand in beyond the first and last waypoints, and each span is a centripetal
        ///     Catmull-Rom. Centripetal (alpha 1/2) has no overshoot and no knot crossings even when
        ///     consecutive waypoints are unevenly spaced.
        /// </summary>
        private float AddSpan(IList<Vector3> waypoints, int span)
        {
            Vector2 p1 = Flat2(waypoints[span]);
            Vector2 p2 = Flat2(waypoints[span + 1]);
            // The ghost mirrors the far neighbour through the end waypoint: p1 (0, 0) and p2 (4,
            // 0) give p0 (-4, 0).
            Vector2 p0 = span > 0 ? Flat2(waypoints[span - 1]) : 2f * p1 - p2;
            Vector2 p3 = span + 2 < waypoints.Count ? Flat2(waypoints[span + 2]) : 2f * p2 - p1;

            // About 1.25 samples per Step of chord, and at least one: a 10 m chord gives 13 steps
            // and 14 samples.
            int steps = Mathf.Max(1, Mathf.CeilToInt((p2 - p1).magnitude * 1.25f / Step));
            List<Vector2> curve = new List<Vector2>(steps + 1);
            for (int step = 0; step <= steps; step++)
                curve.Add(CurvePoint(p0, p1, p2, p3, step / (float) steps));

            float curveLength = 0f;
            for (int i = 1; i < curve.Count; i++)
                curveLength += (curve[i] - curve[i - 1]).magnitude;

            float walked = 0f;
            // After the first span, sample 0 repeats the previous span's last point, because the
            // curve passes through p1 at u 0. It is skipped so joints carry no duplicate.
            for (int i = span == 0 ? 0 : 1; i < curve.Count; i++)
            {
                if (i > 0)
                    walked += (curve[i] - curve[i - 1]).magnitude;
                // Height runs linearly with the distance walked along this span's curve. A span
                // with no flat length keeps its start height.
                float elevation = curveLength > 0.0001f
                    ? Mathf.Lerp(waypoints[span].y, waypoints[span + 1].y, walked / curveLength)
                    : waypoints[span].y;
                Points.Add(new Vector3(curve[i].x, elevation, curve[i].y));
            }
            // The curve runs from p1 to p2, so this flat length is never shorter than the chord.
            return curveLength;
        }

        /// <summary>
        ///     Pyramid evaluation of the centripetal Catmull-Rom through p1..p2 at u in [0, 1]. The knot
        ///     spacing is the square root of each chord.
        /// </summary>
        private static Vector2 CurvePoint(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float u)
        {
            float t1 = Knot(p0, p1);
            float t2 = t1 + Knot(p1, p2);
            float t3 = t2 + Knot(p2, p3);
            float t = Mathf.Lerp(t1, t2, u);
            Vector2 a1 = Mix(p0, p1, 0f, t1, t);
            Vector2 a2 = Mix(p1, p2, t1, t2, t);
            Vector2 a3 = Mix(p2, p3, t2, t3, t);
            Vector2 b1 = Mix(a1, a2, 0f, t2, t);
            Vector2 b2 = Mix(a2, a3, t1, t3, t);
            return Mix(b1, b2, t1, t2, t);
        }

        /// <summary>
        /// The square root of the chord gives the centripetal spacing: a 4 m chord spaces 2 and a 9
        /// m chord spaces 3. The floor keeps a repeated waypoint from giving a zero knot step.
        /// </summary>
        private static float Knot(Vector2 a, Vector2 b) => Mathf.Max(Mathf.Sqrt((b - a).magnitude), 0.001f);

        private static Vector2 Mix(Vector2 a, Vector2 b, float ta, float tb, float t)
        {
            float span = tb - ta;
            if (span < 1e-6f)
                return a;     // repeated waypoint, so the curve stays put instead of dividing by zero
            return ((tb - t) * a + (t - ta) * b) / span;
        }

        private bool Nearest(float x, float z, out float distance, out float height)
        {
            distance = float.MaxValue;
            height = 0f;
            List<int> near;
            // A segment is listed in every cell its Reach-padded box touches, so any segment
            // within Reach of the query is in the query's own cell. A query with no cell is out of
            // reach.
            if (Points.Count == 0 || !cells.TryGetValue(CellKey(Cell(x), Cell(z)), out near))
                return false;

            float best = float.MaxValue;
            foreach (int index in near)
            {
                Vector3 a = Points[index];
                // Segment i runs from Points[i] to Points[i + 1]. For a single point the segment
                // is that point alone, and u stays 0.
                Vector3 b = Points[Mathf.Min(index + 1, Points.Count - 1)];
                float dx = b.x - a.x;
                float dz = b.z - a.z;
                float length2 = dx * dx + dz * dz;
                float u = length2 > 1e-8f ? Mathf.Clamp01(((x - a.x) * dx + (z - a.z) * dz) / length2) : 0f;
                float px = a.x + dx * u - x;
                float pz = a.z + dz * u - z;
                float d2 = px * px + pz * pz;
                if (d2 < best)
                {
                    best = d2;
                    height = Mathf.Lerp(a.y, b.y, u);
                }
            }

            distance = Mathf.Sqrt(best);
            // The limit is strict, so a point exactly at Reach is not covered.
            return distance < Reach;
        }

        private void IndexSegments()
        {
            // A single point still gets one degenerate segment so it is indexed. An empty Points
            // gives none.
            int segments = Mathf.Max(Points.Count - 1, Points.Count > 0 ? 1 : 0);
            for (int i = 0; i < segments; i++)
            {
                Vector3 a = Points[i];
                Vector3 b = Points[Mathf.Min(i + 1, Points.Count - 1)];
                int minCx = Cell(Mathf.Min(a.x, b.x) - Reach);
                int maxCx = Cell(Mathf.Max(a.x, b.x) + Reach);
                int minCz = Cell(Mathf.Min(a.z, b.z) - Reach);
                int maxCz = Cell(Mathf.Max(a.z, b.z) + Reach);
                for (int cz = minCz; cz <= maxCz; cz++)
                {
                    for (int cx = minCx; cx <= maxCx; cx++)
                    {
                        long key = CellKey(cx, cz);
                        List<int> list;
                        if (!cells.TryGetValue(key, out list))
                        {
                            list = new List<int>();
                            cells[key] = list;
                        }
                        list.Add(i);
                    }
                }
            }
        }

        /// <summary>
        /// FloorToInt keeps negative coordinates in their own cell: -0.5 goes to cell -1, not 0.
        /// </summary>
        private static int Cell(float value) => Mathf.FloorToInt(value / CellSize);
        /// <summary>
        /// x fills the high 32 bits and z the low ones. The uint cast stops a negative z from
        /// sign-extending over x; without it, (0, -1) would share the key of (-1, -1).
        /// </summary>
        private static long CellKey(int x, int z) => ((long) x << 32) ^ (uint) z;
        private static Vector2 Flat2(Vector3 point) => new Vector2(point.x, point.z);

        /// <summary>
        /// Horizontal distance only, so height never counts toward the one-metre build radius.
        /// </summary>
        internal static float Flat(Vector3 a, Vector3 b)
        {
            float dx = b.x - a.x;
            float dz = b.z - a.z;
            return Mathf.Sqrt(dx * dx + dz * dz);
        }
    }
}
