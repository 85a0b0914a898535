// Stand-in for Jotunn's PrefabManager: keeps the prefabs mods add and puts them into the game's
// ZNetScene (m_prefabs, and m_namedPrefabs by stable name hash) when it wakes; finds any prefab by
// name in the mods' prefabs, the game's ZNetScene and ObjectDB and, through Cache, every loaded
// object; clones prefabs into an inactive holder; fires OnVanillaPrefabsAvailable once the game's
// prefabs are there.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Jotunn.Managers
{
    public partial class PrefabManager
    {
        private static PrefabManager _instance;
        public static PrefabManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PrefabManager();
                    GameHooks.Install();
                }
                return _instance;
            }
        }

        public static event Action OnVanillaPrefabsAvailable;
        public static event Action OnPrefabsRegistered;

        // Mods' prefabs by name, in the order they were added.
        private readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

        private GameObject _container;

        // An inactive object under which cloned prefabs live, so they never run as live objects.
        public GameObject PrefabContainer
        {
            get
            {
                if (_container == null)
                {
                    _container = new GameObject("_JotunnPrefabContainer");
                    _container.SetActive(false);
                    Object.DontDestroyOnLoad(_container);
                }
                return _container;
            }
        }

        internal static void InvokeOnVanillaPrefabsAvailable()
        {
            foreach (Action handler in OnVanillaPrefabsAvailable?.GetInvocationList() ?? Array.Empty<Delegate>())
            {
                try { handler(); }
                catch (Exception e) { Logger.LogError("Exception in OnVanillaPrefabsAvailable: " + e); }
            }
        }

        public void AddPrefab(GameObject prefab)
        {
            if (prefab == null)
            {
                Logger.LogWarning("Tried to add a null prefab");
                return;
            }
            if (_prefabs.TryGetValue(prefab.name, out var existing) && existing != null && existing != prefab)
            {
                Logger.LogWarning($"A prefab named {prefab.name} was already added");
                return;
            }
            _prefabs[prefab.name] = prefab;
            // Added after the game's scene woke: registered at once.
            if (ZNetScene.instance != null && !GameHooks.InHook) RegisterToZNetScene();
        }

        public GameObject CreateClonedPrefab(string name, GameObject baseObject)
        {
            if (baseObject == null)
            {
                Logger.LogError($"Could not clone a null prefab as {name}");
                return null;
            }
            var clone = Object.Instantiate(baseObject, PrefabContainer.transform);
            clone.name = name;
            return clone;
        }

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            var baseObject = GetPrefab(baseName);
            if (baseObject == null)
            {
                Logger.LogError($"Could not clone {baseName} as {name}: no such prefab");
                return null;
            }
            return CreateClonedPrefab(name, baseObject);
        }

        public GameObject CreateEmptyPrefab(string name)
        {
            var prefab = new GameObject(name);
            prefab.transform.SetParent(PrefabContainer.transform, false);
            return prefab;
        }

        // A mod's prefab first, then the game's registries, then any loaded object of that name.
        public GameObject GetPrefab(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (_prefabs.TryGetValue(name, out var custom) && custom != null) return custom;
            var scene = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
            if (scene != null) return scene;
            var item = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
            if (item != null) return item;
            return Cache.GetPrefab<GameObject>(name);
        }

        public bool RemovePrefab(string name) => _prefabs.Remove(name);

        internal IEnumerable<GameObject> CustomPrefabs => _prefabs.Values.Where(p => p != null);

        // Puts every mod prefab not yet in the game's ZNetScene into it.
        public void RegisterToZNetScene()
        {
            var scene = ZNetScene.instance;
            if (scene == null) return;

            int added = 0;
            foreach (var prefab in CustomPrefabs.ToList())
            {
                int hash = prefab.name.GetStableHashCode();
                if (scene.m_namedPrefabs.TryGetValue(hash, out var existing))
                {
                    if (existing != prefab) Logger.LogWarning($"Prefab {prefab.name} is already in ZNetScene");
                    continue;
                }
                if (!scene.m_prefabs.Contains(prefab)) scene.m_prefabs.Add(prefab);
                scene.m_namedPrefabs.Add(hash, prefab);
                added++;
            }
            if (added > 0)
            {
                Logger.LogInfo($"Added {added} custom prefab(s) to ZNetScene");
                OnPrefabsRegistered?.Invoke();
            }
        }

        // Every object of a type that is loaded (prefabs included), looked up by name. A found
        // object is remembered until it is destroyed.
        public static partial class Cache
        {
            private static readonly Dictionary<(Type, string), Object> Found = new Dictionary<(Type, string), Object>();

            public static T GetPrefab<T>(string name) where T : Object => (T)GetPrefab(typeof(T), name);

            public static Object GetPrefab(Type type, string name)
            {
                if (string.IsNullOrEmpty(name)) return null;
                if (Found.TryGetValue((type, name), out var known) && known != null) return known;

                var found = Search(type, name);
                if (found != null) Found[(type, name)] = found;
                else Found.Remove((type, name));
                return found;
            }

            public static Dictionary<string, Object> GetPrefabs(Type type)
            {
                var result = new Dictionary<string, Object>();
                foreach (var candidate in AllOfType(type))
                {
                    if (candidate != null && !result.ContainsKey(candidate.name)) result[candidate.name] = candidate;
                }
                return result;
            }

            private static Object Search(Type type, string name)
            {
                if (typeof(Component).IsAssignableFrom(type))
                {
                    var holder = (GameObject)Search(typeof(GameObject), name);
                    var component = holder != null ? holder.GetComponent(type) : null;
                    if (component != null) return component;
                }
                return AllOfType(type).FirstOrDefault(o => o != null && o.name == name);
            }

            // The game's registered prefabs come first, so a prefab wins over a live copy of it.
            private static IEnumerable<Object> AllOfType(Type type)
            {
                if (type == typeof(GameObject))
                {
                    if (Instance != null)
                        foreach (var prefab in Instance.CustomPrefabs) yield return prefab;
                    if (ZNetScene.instance != null)
                        foreach (var prefab in ZNetScene.instance.m_prefabs) yield return prefab;
                    if (ObjectDB.instance != null)
                        foreach (var item in ObjectDB.instance.m_items) yield return item;
                }
                foreach (var loaded in FindAll(type)) yield return loaded;
            }

            private static readonly System.Reflection.MethodInfo FindAllOpen =
                typeof(Resources).GetMethods().First(m => m.Name == nameof(Resources.FindObjectsOfTypeAll) && m.IsGenericMethodDefinition);

            // Resources.FindObjectsOfTypeAll<T> for a type known only at run time.
            private static Object[] FindAll(Type type) =>
                ((Array)FindAllOpen.MakeGenericMethod(type).Invoke(null, null)).Cast<Object>().ToArray();
        }
    }
}
