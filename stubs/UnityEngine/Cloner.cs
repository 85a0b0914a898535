// Stand-in for the Unity engine's Instantiate: clones a GameObject hierarchy with its components'
// serialised fields (public or [SerializeField], not [NonSerialized]). References to engine
// objects inside the cloned hierarchy point to the clones, others are kept; [Serializable] class
// values, arrays and List<T> are deep copied (dictionaries, delegates and other classes are not
// serialised, so the clone keeps its own initial values). Awake/OnEnable then run on the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed partial class SerializeField : Attribute { }
    public static partial class Cloner
    {
        // Engine base classes whose fields are bookkeeping, not serialised data.
        public static readonly HashSet<Type> s_engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(ScriptableObject), typeof(Transform), typeof(GameObject) };

        public static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject || original is Component)
            {
                GameObject srcGo = original as GameObject ?? ((Component)original).gameObject;
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                GameObject clone = CreateShell(srcGo, map);
                foreach (var pair in map.ToList())
                    if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
                clone.name = srcGo.name + "(Clone)";
                Transform t = clone.transform, st = srcGo.transform;
                if (parent != null)
                {
                    t.SetParentRaw(parent);
                    if (worldSpace) { t.position = st.position; t.rotation = st.rotation; }
                }
                if (position.HasValue) t.position = position.Value;
                if (rotation.HasValue) t.rotation = rotation.Value;
                if (parent == null || parent.gameObject.u_inScene) Frames.MarkInScene(clone);
                Frames.RefreshActive(clone);
                return original is GameObject ? clone : (Object)map[original];
            }
            return CloneAsset(original);
        }

        // Builds the cloned objects and components (no Awake yet), filling the map original->clone.
        public static GameObject CreateShell(GameObject src, Dictionary<object, object> map)
        {
            bool building = Frames.BuildingAssets;
            Frames.BuildingAssets = true; // not in the scene until the whole hierarchy is filled
            try
            {
                var go = new GameObject(src.name) { u_activeSelf = src.u_activeSelf, u_layer = src.u_layer, u_tag = src.u_tag, hideFlags = src.hideFlags };
                map[src] = go;
                Transform st = src.transform;
                if (st is RectTransform srt)
                {
                    go.u_transform.ReplaceWith(new RectTransform());
                    var rt = (RectTransform)go.u_transform;
                    rt.anchorMin = srt.anchorMin; rt.anchorMax = srt.anchorMax; rt.pivot = srt.pivot; rt.sizeDelta = srt.sizeDelta;
                }
                Transform t = go.transform;
                t.u_localPosition = st.u_localPosition; t.u_localRotation = st.u_localRotation; t.u_localScale = st.u_localScale;
                map[st] = t;
                foreach (Component c in src.u_components)
                {
                    if (c is Transform || c.u_destroyed) continue;
                    Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc.u_gameObject = go;
                    if (c is Behaviour b) ((Behaviour)cc).u_enabled = b.u_enabled;
                    go.u_components.Add(cc);
                    map[c] = cc;
                }
                foreach (Transform child in st.u_children)
                {
                    if (child.u_destroyed) continue;
                    GameObject cg = CreateShell(child.gameObject, map);
                    cg.transform.u_parent = t;
                    t.u_children.Add(cg.transform);
                }
                return go;
            }
            finally { Frames.BuildingAssets = building; }
        }

        public static Object CloneAsset(Object original)
        {
            Object clone;
            switch (original)
            {
                case Material m: clone = new Material(m); break;
                case Mesh mesh:
                    clone = new Mesh { u_vertices = (Vector3[])mesh.u_vertices.Clone(), u_triangles = (int[])mesh.u_triangles.Clone(), normals = (Vector3[])mesh.normals.Clone(), bounds = mesh.bounds };
                    break;
                default:
                    clone = (Object)Activator.CreateInstance(original.GetType(), true);
                    CopyFields(original, clone, new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = clone });
                    break;
            }
            clone.name = original.name + "(Clone)";
            if (clone is ScriptableObject) { Frames.Call(clone, "Awake"); Frames.Call(clone, "OnEnable"); }
            return clone;
        }

        public static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object) && !s_engineBases.Contains(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField))) continue;
                    if (!Serializable(f.FieldType)) continue;
                    yield return f;
                }
        }

        // What the engine serialises: engine objects, primitives, strings, enums, structs,
        // [Serializable] classes, and one-dimensional arrays or List<T> of those.
        public static bool Serializable(Type t)
        {
            if (typeof(Object).IsAssignableFrom(t) || t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsPointer || t == typeof(object) || t.IsInterface) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            if (t.IsGenericType) return false; // dictionaries, sets and the like are not serialised
            if (t.IsValueType) return true;
            return t.IsSerializable && !t.IsAbstract && t.Assembly != typeof(object).Assembly;
        }

        public static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map));
        }

        public static object CopyValue(object v, Dictionary<object, object> map)
        {
            // A null field stays null in the clone, even one of a [Serializable] class type, which
            // Unity's serialiser would fill with a new instance.
            if (v == null) return null;
            Type t = v.GetType();
            if (v is Object uo) return map.TryGetValue(uo, out var c) ? c : uo;
            if (t.IsPrimitive || t.IsEnum || v is string || v is decimal) return v;
            // An object reached twice maps to one shared copy here, and cycles are preserved,
            // whereas Unity's serialiser copies plain class values separately at each reference,
            // up to a depth limit.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = copy;
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                map[v] = copy;
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (t.IsValueType)
            {
                // Structs: copied by value; their reference fields copied like any field.
                object copy = v;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && Serializable(f.FieldType) && !f.IsInitOnly) f.SetValue(copy, CopyValue(f.GetValue(v), map));
                return copy;
            }
            if (t.Assembly == typeof(object).Assembly || t.IsGenericType) return v;
            object obj;
            try { obj = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { obj = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t); }
            map[v] = obj;
            CopyFields(v, obj, map);
            return obj;
        }
    }

    public partial class Transform
    {
        // Sets the parent keeping the local values (as Instantiate with a parent does).
        public void SetParentRaw(Transform p)
        {
            u_parent?.u_children.Remove(this);
            u_parent = p;
            p?.u_children.Add(this);
        }
    }
}
