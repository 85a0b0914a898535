// Stand-in for the Unity engine's GameObject: a named node holding components, with an active
// flag, a layer and a tag. Objects built by an AssetBundle are prefab assets: not in the scene,
// so no Awake/Update runs on them and FindObjectsByType does not see them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class GameObject : Object
    {
        public List<Component> u_components = new List<Component>();
        public Transform u_transform;
        public bool u_activeSelf = true;
        public bool u_inScene;
        public bool u_dontDestroy;
        public int u_layer;
        public string u_tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, new Type[0]) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            u_inScene = !Frames.BuildingAssets;
            bool rect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            u_transform = rect ? new RectTransform() : new Transform();
            u_transform.u_gameObject = this;
            u_components.Add(u_transform);
            if (u_inScene) Frames.Register(this);
            foreach (Type t in components)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => u_transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any int is stored as the layer here; Unity accepts only layers 0 to 31 and logs an error
        /// for others.
        /// </summary>
        public int layer { get => u_layer; set => u_layer = value; }
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which throws for a tag not
        /// defined in the project.
        /// </summary>
        public string tag { get => u_tag; set => u_tag = value; }
        public bool activeSelf => u_activeSelf;
        public bool activeInHierarchy => u_inScene && ActiveChain;
        // Active itself and through its parents (what child queries test, also on prefab assets).
        public bool ActiveChain => !u_destroyed && u_activeSelf && (u_transform.u_parent == null || u_transform.u_parent.gameObject.ActiveChain);

        public void SetActive(bool value)
        {
            if (u_activeSelf == value) return;
            u_activeSelf = value;
            Frames.RefreshActive(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(u_transform is RectTransform)) u_transform.ReplaceWith(new RectTransform());
                return u_transform;
            }
            // As the engine does, the components a type requires are added first when missing.
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(require.m_Type0) == null) AddComponent(require.m_Type0);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.u_gameObject = this;
            u_components.Add(c);
            Frames.ComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type)
        {
            foreach (Component c in u_components)
                if (!c.u_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }
        public T[] GetComponents<T>() => u_components.Where(c => !c.u_destroyed && c is T).Cast<T>().ToArray();
        public Component[] GetComponents(Type type) => u_components.Where(c => !c.u_destroyed && type.IsInstanceOfType(c)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (!includeInactive && !ActiveChain) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in u_transform.u_children)
            {
                c = child.gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            CollectInChildren(typeof(T), includeInactive, list);
            return list.ToArray();
        }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }
        public void CollectInChildren<T>(Type type, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !ActiveChain) return;
            foreach (Component c in u_components)
                if (!c.u_destroyed && type.IsInstanceOfType(c)) list.Add((T)(object)c);
            foreach (Transform child in u_transform.u_children.ToArray())
                child.gameObject.CollectInChildren(type, includeInactive, list);
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (Transform t = u_transform; t != null; t = t.u_parent)
            {
                if (!includeInactive && !t.gameObject.ActiveChain) continue;
                Component c = t.gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }
    }
}
