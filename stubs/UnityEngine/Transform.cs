// Stand-in for the Unity engine's Transform and RectTransform: parent/children, Find, local and
// world position, rotation and scale (world values composed through the parent chain).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        public Transform u_parent;
        public List<Transform> u_children = new List<Transform>();
        public Vector3 u_localPosition;
        public Quaternion u_localRotation = Quaternion.identity;
        public Vector3 u_localScale = Vector3.one;

        public Vector3 localPosition { get => u_localPosition; set { u_localPosition = value; } }
        public Quaternion localRotation { get => u_localRotation; set { u_localRotation = value.normalized; } }
        public Vector3 localScale { get => u_localScale; set { u_localScale = value; } }

        public Vector3 position
        {
            get => u_parent == null ? u_localPosition : u_parent.TransformPoint(u_localPosition);
            set => localPosition = u_parent == null ? value : u_parent.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => u_parent == null ? u_localRotation : u_parent.rotation * u_localRotation;
            set => localRotation = u_parent == null ? value : Quaternion.Inverse(u_parent.rotation) * value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 lossyScale => u_parent == null ? u_localScale : Vector3.Scale(u_parent.lossyScale, u_localScale);

        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = u_localPosition + u_localRotation * Vector3.Scale(u_localScale, p);
            return u_parent == null ? local : u_parent.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 v = u_parent == null ? p : u_parent.InverseTransformPoint(p);
            return DivideScale(Quaternion.Inverse(u_localRotation) * (v - u_localPosition), u_localScale);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 InverseTransformVector(Vector3 v)
        {
            Vector3 w = u_parent == null ? v : u_parent.InverseTransformVector(v);
            return DivideScale(Quaternion.Inverse(u_localRotation) * w, u_localScale);
        }
        public static Vector3 DivideScale(Vector3 v, Vector3 s) => new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);

        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                Vector3 o = InverseTransformPoint(Vector3.zero), x = InverseTransformPoint(Vector3.right) - o, y = InverseTransformPoint(Vector3.up) - o, z = InverseTransformPoint(Vector3.forward) - o;
                return new Matrix4x4 { m00 = x.x, m10 = x.y, m20 = x.z, m01 = y.x, m11 = y.y, m21 = y.z, m02 = z.x, m12 = z.y, m22 = z.z, m03 = o.x, m13 = o.y, m23 = o.z, m33 = 1 };
            }
        }
        public Matrix4x4 localToWorldMatrix => u_parent == null ? Matrix4x4.TRS(u_localPosition, u_localRotation, u_localScale) : u_parent.localToWorldMatrix * Matrix4x4.TRS(u_localPosition, u_localRotation, u_localScale);

        public Transform parent { get => u_parent; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.u_parent != null) t = t.u_parent; return t; } }
        public int childCount => u_children.Count;
        public Transform GetChild(int index) => u_children[index];
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.u_parent) if (t == p) return true; return false; }
        public IEnumerator GetEnumerator() => u_children.ToArray().GetEnumerator();

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, u_parent)) return;
            Vector3 pos = position, scale = lossyScale; Quaternion rot = rotation;
            u_parent?.u_children.Remove(this);
            u_parent = p;
            p?.u_children.Add(this);
            if (worldPositionStays)
            {
                u_localPosition = p == null ? pos : p.InverseTransformPoint(pos);
                u_localRotation = p == null ? rot : Quaternion.Inverse(p.rotation) * rot;
                u_localScale = p == null ? scale : DivideScale(scale, p.lossyScale);
            }
            if (p != null && p.gameObject.u_inScene && !gameObject.u_inScene) Frames.MarkInScene(gameObject);
            else if (p != null && !p.gameObject.u_inScene && gameObject.u_inScene) Frames.MakePrefab(gameObject);
            Frames.RefreshActive(gameObject);
        }

        // Finds a descendant by path "a/b/c" (names of direct children at each step).
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.u_children) if (!c.u_destroyed && c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        // Used when AddComponent<RectTransform>() replaces a plain Transform.
        public void ReplaceWith(Transform t)
        {
            GameObject go = gameObject;
            t.u_gameObject = go; t.u_parent = u_parent; t.u_children = u_children;
            t.u_localPosition = u_localPosition; t.u_localRotation = u_localRotation; t.u_localScale = u_localScale;
            if (u_parent != null) u_parent.u_children[u_parent.u_children.IndexOf(this)] = t;
            foreach (Transform c in u_children) c.u_parent = t;
            go.u_components[go.u_components.IndexOf(this)] = t;
            go.u_transform = t;
            u_destroyed = true;
        }
    }

    public partial class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100, 100);

        /// <summary>
        /// This stub reads and writes anchoredPosition as localPosition's x and y. In Unity it is
        /// measured from the point the anchors give within the parent's rect, so the two agree only
        /// when that point is the parent's pivot, as with the default centred anchors under a
        /// centred parent.
        /// </summary>
        public Vector2 anchoredPosition
        {
            get => new Vector2(u_localPosition.x, u_localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, u_localPosition.z);
        }
        public Rect rect => new Rect(-pivot.x * Size.x, -pivot.y * Size.y, Size.x, Size.y);
        public Vector2 Size
        {
            get
            {
                Vector2 parentSize = u_parent is RectTransform pr ? pr.Size : Vector2.zero;
                return new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * parentSize.x, sizeDelta.y + (anchorMax.y - anchorMin.y) * parentSize.y);
            }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
    }
}
