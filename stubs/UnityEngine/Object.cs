// Stand-in for the Unity engine's Object: the base of every engine object (name, instance id,
// destroyed objects compare equal to null, Destroy/Instantiate/FindObjectsByType).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public partial class Object
    {
        public static int s_nextId;
        public int u_instanceId = ++s_nextId;
        public bool u_destroyed;
        public string u_name = "";
        public HideFlags hideFlags;

        public virtual string name { get => u_name; set => u_name = value ?? ""; }
        public int GetInstanceID() => u_instanceId;
        public override int GetHashCode() => u_instanceId;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && u_destroyed;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static bool IsNull(Object o) => ReferenceEquals(o, null) || o.u_destroyed;
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);

        // Destroyed at the end of the current frame (or after t seconds).
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            Frames.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false)
        {
            if (IsNull(obj)) return;
            // allowDestroyingAssets is ignored in this stub, so an asset is destroyed like any
            // other object, unlike Unity, which refuses to destroy an asset unless this flag is
            // true.
            Frames.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.u_dontDestroy = true;
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);
        /// <summary>
        /// The sort mode is ignored in this stub, so InstanceID gives no sorting and results come
        /// in whatever order Frames.LiveObjects yields, unlike Unity, which sorts by instance id
        /// for that mode.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object
            => FindAll(typeof(T), inactive == FindObjectsInactive.Include).Cast<T>().ToArray();

        public static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            foreach (GameObject go in Frames.LiveObjects())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (type.IsAssignableFrom(typeof(GameObject))) { yield return go; continue; }
                foreach (Component c in go.u_components)
                {
                    if (c.u_destroyed || !type.IsInstanceOfType(c)) continue;
                    if (!includeInactive && c is Behaviour b && !b.enabled) continue;
                    yield return c;
                }
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Clone(original, null, false, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Clone(original, parent, false, position, rotation);
    }
}
