// Stand-in for the Unity engine's player loop. Host-facing: Frames.Run(count, deltaTime) runs
// frames (Start once, Update, coroutines, LateUpdate, pending destroys, Time advances, per-frame
// input clears). Frames.BuildingAssets (set by AssetBundle) makes new GameObjects prefab assets
// outside the scene; Frames.MakePrefab takes a hierarchy out of the scene the same way.
// Frames.UnloadScene() destroys every scene object not kept by DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static partial class Frames
    {
        public static bool BuildingAssets;
        public static List<GameObject> Objects = new List<GameObject>();
        public static readonly List<(Object obj, float time)> s_pendingDestroy = new List<(Object, float)>();
        public static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        public static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        public static void Register(GameObject go) => Objects.Add(go);
        public static IEnumerable<GameObject> LiveObjects() { foreach (GameObject go in Objects.ToArray()) if (!go.u_destroyed) yield return go; }

        // ---- the frame ----
        public static void Run(int count = 1, float deltaTime = 0.02f)
        {
            for (int i = 0; i < count; i++)
            {
                // Each frame gets the fixed deltaTime it is given, not measured time as in Unity,
                // and no FixedUpdate is ever called in this loop.
                Time.deltaTime = deltaTime;
                var behaviours = Behaviours();
                foreach (MonoBehaviour mb in behaviours)
                    if (!mb.u_started && mb.isActiveAndEnabled) { mb.u_started = true; if (Call(mb, "Start") is IEnumerator e) StartCoroutine(mb, e); }
                foreach (MonoBehaviour mb in behaviours)
                    if (mb.u_started && mb.isActiveAndEnabled) Call(mb, "Update");
                RunCoroutines();
                foreach (MonoBehaviour mb in Behaviours())
                    if (mb.u_started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
                RunPendingDestroys();
                Time.time += deltaTime;
                Time.unscaledTime += deltaTime;
                Time.timeAsDouble = Time.time;
                Time.frameCount++;
                Input.EndFrame();
            }
        }

        public static List<MonoBehaviour> Behaviours()
        {
            var list = new List<MonoBehaviour>();
            foreach (GameObject go in Objects.ToArray())
            {
                if (go.u_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.u_components.ToArray())
                    if (c is MonoBehaviour mb && !mb.u_destroyed) list.Add(mb);
            }
            return list;
        }

        // ---- messages: parameterless methods of any visibility, found by name ----
        public static MethodInfo FindMessage(Type type, string name)
        {
            if (s_methods.TryGetValue((type, name), out var m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0 && !x.IsGenericMethodDefinition);
                if (m != null) break;
            }
            s_methods[(type, name)] = m;
            return m;
        }

        public static object Call(object target, string name)
        {
            MethodInfo m = FindMessage(target.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(target, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        // ---- life cycle ----
        public static void ComponentAdded(Component c) => RefreshComponent(c);

        // Brings a behaviour's Awake/OnEnable/OnDisable calls in line with its active state.
        public static void RefreshComponent(Component c)
        {
            if (c is not MonoBehaviour mb || mb.u_destroyed) return;
            GameObject go = mb.u_gameObject;
            if (go == null || !go.u_inScene) return;
            bool active = go.activeInHierarchy;
            if (active && !mb.u_awoken)
            {
                mb.u_awoken = true;
                Call(mb, "Awake");
                if (mb.u_destroyed || go.u_destroyed) return;
                active = go.activeInHierarchy;
            }
            bool enabled = active && mb.u_enabled;
            if (enabled && !mb.u_onEnabled) { mb.u_onEnabled = true; Call(mb, "OnEnable"); }
            else if (!enabled && mb.u_onEnabled) { mb.u_onEnabled = false; Call(mb, "OnDisable"); }
            if (!active) StopCoroutines(mb);
        }

        public static void RefreshActive(GameObject go)
        {
            if (go == null || go.u_destroyed) return;
            foreach (Component c in go.u_components.ToArray()) RefreshComponent(c);
            foreach (Transform child in go.u_transform.u_children.ToArray()) RefreshActive(child.gameObject);
        }

        public static void MarkInScene(GameObject go)
        {
            if (!go.u_inScene) { go.u_inScene = true; Register(go); }
            foreach (Transform child in go.u_transform.u_children) MarkInScene(child.gameObject);
        }

        // Host-facing: takes a hierarchy out of the scene, as a prefab asset (no Update, not found
        // by FindObjectsByType; Instantiate makes scene copies of it).
        public static GameObject MakePrefab(GameObject go)
        {
            if (go.u_inScene) { go.u_inScene = false; Objects.Remove(go); }
            foreach (Transform child in go.u_transform.u_children) MakePrefab(child.gameObject);
            return go;
        }

        // ---- destroy ----
        public static void ScheduleDestroy(Object obj, float t) => s_pendingDestroy.Add((obj, Time.time + t));

        public static void RunPendingDestroys()
        {
            var due = s_pendingDestroy.Where(p => p.time <= Time.time + 1e-6f).ToList();
            s_pendingDestroy.RemoveAll(p => p.time <= Time.time + 1e-6f);
            foreach (var p in due) if (p.obj) DestroyNow(p.obj);
            Objects.RemoveAll(go => go.u_destroyed);
        }

        public static void DestroyNow(Object obj)
        {
            switch (obj)
            {
                case GameObject go:
                    foreach (Transform child in go.u_transform.u_children.ToArray()) DestroyNow(child.gameObject);
                    foreach (Component c in go.u_components.ToArray()) if (!(c is Transform)) DestroyComponent(c);
                    go.u_transform.u_parent?.u_children.Remove(go.u_transform);
                    go.u_transform.u_parent = null;
                    go.u_transform.u_destroyed = true;
                    go.u_destroyed = true;
                    break;
                case Transform t:
                    // Destroying a Transform here destroys its whole GameObject; Unity refuses to
                    // destroy a Transform component, logs an error and leaves the object in place.
                    DestroyNow(t.gameObject);
                    break;
                case Component c:
                    DestroyComponent(c);
                    c.u_gameObject?.u_components.Remove(c);
                    break;
                default:
                    obj.u_destroyed = true;
                    break;
            }
        }

        public static void DestroyComponent(Component c)
        {
            if (c.u_destroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.u_onEnabled) { mb.u_onEnabled = false; Call(mb, "OnDisable"); }
                if (mb.u_awoken) Call(mb, "OnDestroy");
                StopCoroutines(mb);
            }
            c.u_destroyed = true;
        }

        // Host-facing: destroys the scene (everything not kept by DontDestroyOnLoad).
        public static void UnloadScene()
        {
            foreach (GameObject go in LiveObjects().ToArray())
                if (go.u_transform.u_parent == null && !go.u_dontDestroy) DestroyNow(go);
            Objects.RemoveAll(go => go.u_destroyed);
        }

        // ---- coroutines: yield null (next frame), WaitForSeconds, another IEnumerator or a
        // Coroutine (runs/waits for it); a coroutine stops when its object is inactive or gone ----
        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            s_coroutines.Add(co);
            Step(co);
            return co;
        }

        public static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
                if (ReferenceEquals(c.owner, owner)) { c.done = true; s_coroutines.Remove(c); }
        }

        public static void RunCoroutines()
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.done = true; s_coroutines.Remove(co); continue; }
                if (Ready(co)) Step(co);
            }
        }

        // Runs a coroutine until its next wait.
        public static void Step(Coroutine co)
        {
            co.waiting = null;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); co.stack.Clear(); break; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
                co.waiting = y;
                co.waitFrame = Time.frameCount;
                return;
            }
            co.done = true;
            s_coroutines.Remove(co);
        }

        public static IEnumerator InvokeLater(MonoBehaviour target, string method, float time)
        {
            yield return new WaitForSeconds(time);
            Call(target, method);
        }

        public static bool Ready(Coroutine co)
        {
            if (Time.frameCount <= co.waitFrame) return false;
            if (co.waiting is WaitForSeconds w) return Time.time + 1e-6f >= w.until;
            if (co.waiting is Coroutine c) return c.done;
            return true;
        }
    }

    public partial class YieldInstruction { }
    public sealed partial class Coroutine : YieldInstruction
    {
        public MonoBehaviour owner;
        public Stack<IEnumerator> stack = new Stack<IEnumerator>();
        public object waiting;
        public int waitFrame;
        public bool done;
    }
    public sealed partial class WaitForSeconds : YieldInstruction
    {
        public float seconds, until;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}
