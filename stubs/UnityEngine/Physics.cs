// Stand-in for the Unity engine's physics queries: Raycast/RaycastAll/OverlapSphere/
// OverlapCapsule/OverlapBox over the colliders that exist, are enabled and are active in the scene
// (BoxCollider, SphereCollider, CapsuleCollider, MeshCollider against its mesh triangles in world
// space, both faces).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public partial struct RaycastHit
    {
        public Vector3 point, normal, barycentricCoordinate;
        public float distance;
        public int triangleIndex;
        public Collider u_collider;
        public Collider collider => u_collider;
        public Transform transform => u_collider?.transform;
    }

    public partial class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        public virtual Vector3 ClosestPoint(Vector3 p) => bounds.ClosestPoint(p);
        /// <summary>
        /// This base body never hits, so a collider of any type without its own override is
        /// invisible to raycasts in this stub, unlike Unity, where every collider type can be hit.
        /// </summary>
        public virtual bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) { hit = default; return false; }

        // Shortest distance between the segment a-b and this collider (convex shapes: the distance
        // along the segment is convex, so a ternary search finds its minimum).
        public virtual float DistanceToSegment(Vector3 a, Vector3 b)
        {
            float lo = 0, hi = 1;
            for (int i = 0; i < 40; i++)
            {
                float m1 = lo + (hi - lo) / 3, m2 = hi - (hi - lo) / 3;
                if (DistanceTo(Vector3.Lerp(a, b, m1)) <= DistanceTo(Vector3.Lerp(a, b, m2))) hi = m2; else lo = m1;
            }
            return DistanceTo(Vector3.Lerp(a, b, (lo + hi) / 2));
        }
        public float DistanceTo(Vector3 p) => (ClosestPoint(p) - p).magnitude;

        // World box corners of a local box.
        public Bounds WorldBounds(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            var b = new Bounds(t.TransformPoint(center), Vector3.zero);
            for (int i = 0; i < 8; i++)
                b.Encapsulate(t.TransformPoint(center + Vector3.Scale(size * 0.5f, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
            return b;
        }
        public float MaxScale { get { Vector3 s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public override Bounds bounds => WorldBounds(center, size);
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p) - center, e = size * 0.5f;
            l = new Vector3(Mathf.Clamp(l.x, -e.x, e.x), Mathf.Clamp(l.y, -e.y, e.y), Mathf.Clamp(l.z, -e.z, e.z));
            return transform.TransformPoint(l + center);
        }
        public override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center, d = transform.InverseTransformVector(ray.direction), e = size * 0.5f;
            float tmin = 0, tmax = maxDistance; int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-12f) { if (o[i] < -e[i] || o[i] > e[i]) return false; continue; }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                float s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (axis < 0) return false; // a ray starting inside does not hit (as in the engine)
            Vector3 n = Vector3.zero;
            n[axis] = sign;
            Vector3 s3 = transform.lossyScale;
            Vector3 wn = transform.rotation * new Vector3(n.x / (s3.x == 0 ? 1 : s3.x), n.y / (s3.y == 0 ? 1 : s3.y), n.z / (s3.z == 0 ? 1 : s3.z));
            hit = new RaycastHit { point = ray.GetPoint(tmin), distance = tmin, normal = wn.normalized, u_collider = this };
            return true;
        }
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public Vector3 WorldCenter => transform.TransformPoint(center);
        public float WorldRadius => radius * MaxScale;
        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * (2 * WorldRadius));
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 c = WorldCenter, d = p - c;
            return d.magnitude <= WorldRadius ? p : c + d.normalized * WorldRadius;
        }
        public override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            if (!Physics.RaySphere(ray, WorldCenter, WorldRadius, out float t) || t > maxDistance) return false;
            Vector3 p = ray.GetPoint(t);
            hit = new RaycastHit { point = p, distance = t, normal = (p - WorldCenter).normalized, u_collider = this };
            return true;
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2f;
        public int direction = 1;
        public void Segment(out Vector3 a, out Vector3 b, out float r)
        {
            Vector3 s = transform.lossyScale;
            float axisScale = Mathf.Abs(s[direction]);
            r = radius * Mathf.Max(Mathf.Abs(s[(direction + 1) % 3]), Mathf.Abs(s[(direction + 2) % 3]));
            float half = Mathf.Max(0, height * axisScale * 0.5f - r);
            Vector3 axis = Vector3.zero; axis[direction] = 1;
            Vector3 c = transform.TransformPoint(center), w = transform.rotation * axis;
            a = c - w * half; b = c + w * half;
        }
        public override Bounds bounds { get { Segment(out var a, out var b, out float r); var bb = new Bounds(a, Vector3.one * 2 * r); bb.Encapsulate(new Bounds(b, Vector3.one * 2 * r)); return bb; } }
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Segment(out var a, out var b, out float r);
            Vector3 q = Physics.ClosestOnSegment(p, a, b), d = p - q;
            return d.magnitude <= r ? p : q + d.normalized * r;
        }
        public override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            Segment(out var a, out var b, out float r);
            if (DistanceTo(ray.origin) <= 0) return false; // no hit from inside
            float best = float.MaxValue;
            if (Physics.RaySphere(ray, a, r, out float t)) best = t;
            if (Physics.RaySphere(ray, b, r, out t)) best = Mathf.Min(best, t);
            // The cylinder between the two end spheres.
            Vector3 axis = b - a; float len = axis.magnitude;
            if (len > 1e-6f)
            {
                Vector3 w = axis / len, o = ray.origin - a;
                Vector3 dp = ray.direction - w * Vector3.Dot(ray.direction, w), op = o - w * Vector3.Dot(o, w);
                float A = dp.sqrMagnitude, B = 2 * Vector3.Dot(dp, op), C = op.sqrMagnitude - r * r, disc = B * B - 4 * A * C;
                if (A > 1e-12f && disc >= 0)
                {
                    float tc = (-B - Mathf.Sqrt(disc)) / (2 * A);
                    float along = Vector3.Dot(ray.GetPoint(tc) - a, w);
                    if (tc >= 0 && along >= 0 && along <= len) best = Mathf.Min(best, tc);
                }
            }
            if (best == float.MaxValue || best > maxDistance) return false;
            Vector3 p = ray.GetPoint(best);
            hit = new RaycastHit { point = p, distance = best, normal = (p - Physics.ClosestOnSegment(p, a, b)).normalized, u_collider = this };
            return true;
        }
    }

    public partial class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        /// <summary>
        /// convex is stored but never read in this stub, so a convex MeshCollider is still tested
        /// against its own triangles, unlike Unity, which tests a convex mesh collider as its
        /// convex hull.
        /// </summary>
        public bool convex;
        public override Bounds bounds
        {
            get
            {
                if (sharedMesh == null || sharedMesh.u_vertices.Length == 0) return new Bounds(transform.position, Vector3.zero);
                var b = new Bounds(transform.TransformPoint(sharedMesh.u_vertices[0]), Vector3.zero);
                foreach (Vector3 v in sharedMesh.u_vertices) b.Encapsulate(transform.TransformPoint(v));
                return b;
            }
        }
        public IEnumerable<(Vector3 a, Vector3 b, Vector3 c, int index)> Triangles()
        {
            if (sharedMesh == null) yield break;
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3[] v = sharedMesh.u_vertices.Select(x => m.MultiplyPoint3x4(x)).ToArray();
            int[] t = sharedMesh.u_triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
                yield return (v[t[i]], v[t[i + 1]], v[t[i + 2]], i / 3);
        }
        /// <summary>
        /// This scans the triangles of any mesh, convex or not, and always returns a surface point,
        /// so a point inside a closed mesh gets the nearest surface point rather than itself; Unity
        /// supports ClosestPoint only on convex mesh colliders and returns the point itself when it
        /// lies inside.
        /// </summary>
        public override Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 best = transform.position; float bestD = float.MaxValue;
            foreach (var tri in Triangles())
            {
                Vector3 q = Physics.ClosestOnTriangle(p, tri.a, tri.b, tri.c);
                float d = (q - p).sqrMagnitude;
                if (d < bestD) { bestD = d; best = q; }
            }
            return best;
        }
        public override float DistanceToSegment(Vector3 a, Vector3 b)
        {
            // This samples the segment at steps of at most 0.25 units (1 to 200 intervals) and
            // keeps the smallest point distance, so a thin part of the mesh lying between two
            // samples, each farther than the radius, is missed; Unity tests the capsule against
            // the mesh exactly.
            int steps = Mathf.Clamp(Mathf.CeilToInt((b - a).magnitude / 0.25f), 1, 200);
            float best = float.MaxValue;
            for (int i = 0; i <= steps; i++) best = Mathf.Min(best, DistanceTo(Vector3.Lerp(a, b, (float)i / steps)));
            return best;
        }
        public override bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = default;
            if (!bounds.IntersectRay(ray, out float enter) || enter > maxDistance) return false;
            float best = maxDistance; bool found = false;
            foreach (var tri in Triangles())
            {
                // Moller-Trumbore, both faces.
                Vector3 e1 = tri.b - tri.a, e2 = tri.c - tri.a, pv = Vector3.Cross(ray.direction, e2);
                // Back faces are hit here as well, with the normal flipped to face the ray, unlike
                // Unity, where Physics.queriesHitBackfaces is false by default and a ray passes
                // through the back of a mesh collider's triangle.
                float det = Vector3.Dot(e1, pv);
                if (Mathf.Abs(det) < 1e-12f) continue;
                float inv = 1f / det; Vector3 tv = ray.origin - tri.a;
                float u = Vector3.Dot(tv, pv) * inv; if (u < 0 || u > 1) continue;
                Vector3 qv = Vector3.Cross(tv, e1);
                float v = Vector3.Dot(ray.direction, qv) * inv; if (v < 0 || u + v > 1) continue;
                float t = Vector3.Dot(e2, qv) * inv;
                if (t < 0 || t > best) continue;
                best = t; found = true;
                Vector3 n = Vector3.Cross(e1, e2).normalized;
                if (Vector3.Dot(n, ray.direction) > 0) n = -n;
                hit = new RaycastHit { point = ray.GetPoint(t), distance = t, normal = n, u_collider = this, triangleIndex = tri.index, barycentricCoordinate = new Vector3(1 - u - v, u, v) };
            }
            return found;
        }
    }

    public static partial class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;
        public static bool queriesHitTriggers = true;

        // Colliders that exist, are enabled, are active in the scene and pass the mask/trigger test.
        public static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
            foreach (GameObject go in Frames.LiveObjects())
            {
                if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0) continue;
                foreach (Component c in go.u_components)
                    if (c is Collider col && !col.u_destroyed && col.enabled && (triggers || !col.isTrigger)) yield return col;
            }
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask, q);
            hitInfo = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            if (ray.direction == Vector3.zero) return new RaycastHit[0];
            var hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, q).ToList())
                if (c.Raycast(ray, out RaycastHit h, maxDistance)) hits.Add(h);
            // Hits are sorted nearest first in this stub, while Unity leaves the order of
            // RaycastAll results undefined, so code that reads hits[0] as the nearest works here
            // but not reliably in the engine.
            return hits.OrderBy(h => h.distance).ToArray();
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Colliders(layerMask, q).Where(c => c.DistanceTo(position) <= radius).ToArray();
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Colliders(layerMask, q).Where(c => c.DistanceToSegment(point0, point1) <= radius).ToArray();
        // ---- geometry helpers ----
        public static bool RaySphere(Ray ray, Vector3 c, float r, out float t)
        {
            Vector3 o = ray.origin - c;
            float b = Vector3.Dot(o, ray.direction), cc = o.sqrMagnitude - r * r, disc = b * b - cc;
            t = 0;
            if (disc < 0 || cc <= 0) return false; // no hit from inside
            t = -b - Mathf.Sqrt(disc);
            return t >= 0;
        }
        public static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a; float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }
        public static Vector3 ClosestOnTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            Vector3 ab = b - a, ac = c - a, ap = p - a;
            float d1 = Vector3.Dot(ab, ap), d2 = Vector3.Dot(ac, ap);
            if (d1 <= 0 && d2 <= 0) return a;
            Vector3 bp = p - b; float d3 = Vector3.Dot(ab, bp), d4 = Vector3.Dot(ac, bp);
            if (d3 >= 0 && d4 <= d3) return b;
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + ab * (d1 / (d1 - d3));
            Vector3 cp = p - c; float d5 = Vector3.Dot(ab, cp), d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0 && d5 <= d6) return c;
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + ac * (d2 / (d2 - d6));
            float va = d3 * d6 - d5 * d4;
            if (va <= 0 && d4 - d3 >= 0 && d5 - d6 >= 0) return b + (c - b) * ((d4 - d3) / ((d4 - d3) + (d5 - d6)));
            float denom = 1f / (va + vb + vc);
            return a + ab * (vb * denom) + ac * (vc * denom);
        }
    }
}
