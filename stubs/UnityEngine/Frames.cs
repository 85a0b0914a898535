// Stand-in for the Unity engine's player loop. Host-facing: Frames.Run(count, deltaTime) runs
// frames (Start once, Update, coroutines and Invokes, LateUpdate, pending destroys, Time advances,
// per-frame input clears). Frames.BuildingAssets (set by AssetBundle) makes new GameObjects
// prefab assets outside the scene. Frames.UnloadScene() destroys every scene object that was not
// marked DontDestroyOnLoad.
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
        public static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
        public static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        public class InvokeEntry { public MonoBehaviour owner; public string method; public float time; public float repeat; }

        public static void Register(GameObject go) => Objects.Add(go);
        public static IEnumerable<GameObject> LiveObjects() { foreach (GameObject go in Objects.ToArray()) if (!go.u_destroyed) yield return go; }

        // ---- the frame ----
        public static void Run(int count = 1, float deltaTime = 0.02f)
        {
            for (int i = 0; i < count; i++)
            {
                Time.deltaTime = deltaTime;
                Time.unscaledDeltaTime = deltaTime;
                var behaviours = Behaviours();
                foreach (MonoBehaviour mb in behaviours)
                    if (!mb.u_started && mb.isActiveAndEnabled) { mb.u_started = true; CallStart(mb); }
                foreach (MonoBehaviour mb in behaviours)
                    if (mb.u_started && mb.isActiveAndEnabled) Call(mb, "Update");
                RunInvokes();
                RunCoroutines(false);
                foreach (MonoBehaviour mb in Behaviours())
                    if (mb.u_started && mb.isActiveAndEnabled) Call(mb, "LateUpdate");
                RunCoroutines(true);
                RunPendingDestroys();
                Time.time += deltaTime;
                Time.unscaledTime += deltaTime;
                Time.realtimeSinceStartup += deltaTime;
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

        // ---- messages ----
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

        public static object Call(object mb, string name)
        {
            MethodInfo m = FindMessage(mb.GetType(), name);
            if (m == null) return null;
            try { return m.Invoke(mb, null); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        public static void CallMessage(MonoBehaviour mb, string name, object value)
        {
            MethodInfo m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == (value == null ? 0 : 1))
                ?? mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(x => x.Name == name && x.GetParameters().Length == 0);
            if (m == null) return;
            try { m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { value }); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        public static void CallStart(MonoBehaviour mb)
        {
            if (Call(mb, "Start") is IEnumerator e) StartCoroutine(mb, e);
        }

        // ---- life cycle ----
        public static void ComponentAdded(Component c) => RefreshComponent(c);

        // Brings a component's Awake/OnEnable/OnDisable calls in line with its active state.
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
            if (!active) StopCoroutine(mb, null, null);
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
                StopCoroutine(mb, null, null);
                CancelInvoke(mb, null);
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

        // ---- coroutines ----
        public static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) return null;
            var co = new Coroutine { owner = owner };
            co.stack.Push(routine);
            s_coroutines.Add(co);
            Step(co, false);
            return co;
        }

        public static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.owner != owner && !ReferenceEquals(c.owner, owner)) continue;
                if (co != null && c != co) continue;
                if (routine != null && !c.stack.Contains(routine)) continue;
                c.done = true;
                s_coroutines.Remove(c);
            }
        }

        public static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.done) continue;
                if (co.owner == null || !co.owner.gameObject.activeInHierarchy) { co.done = true; s_coroutines.Remove(co); continue; }
                Step(co, endOfFrame);
            }
        }

        // Runs a coroutine until its next wait that is not yet over.
        public static void Step(Coroutine co, bool endOfFrame)
        {
            if (!Ready(co, endOfFrame)) return;
            co.waiting = null;
            while (co.stack.Count > 0)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); more = false; co.stack.Clear(); break; }
                if (co.done) return;
                if (!more) { co.stack.Pop(); continue; }
                object y = top.Current;
                if (y is IEnumerator nested && y is not CustomYieldInstruction) { co.stack.Push(nested); continue; }
                if (y is WaitForSeconds w) w.until = Time.time + w.seconds;
                co.waiting = y ?? WaitNull.Instance;
                co.waitFrame = Time.frameCount;
                return;
            }
            co.done = true;
            s_coroutines.Remove(co);
        }

        public partial class WaitNull { public static readonly WaitNull Instance = new WaitNull(); }

        public static bool Ready(Coroutine co, bool endOfFrame)
        {
            object wait = co.waiting;
            if (wait == null) return true;
            if (wait is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= co.waitFrame) return false;
            switch (wait)
            {
                case WaitNull: return true;
                case WaitForSeconds w: return Time.time + 1e-6f >= w.until;
                case Coroutine c: return c.done;
                case CustomYieldInstruction cy: return !cy.keepWaiting;
                case AsyncOperation op: return op.isDone;
                default: return true;
            }
        }

        // ---- Invoke / InvokeRepeating ----
        public static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
            => s_invokes.Add(new InvokeEntry { owner = owner, method = method, time = Time.time + time, repeat = repeat });
        public static void CancelInvoke(MonoBehaviour owner, string method) => s_invokes.RemoveAll(e => ReferenceEquals(e.owner, owner) && (method == null || e.method == method));
        public static bool IsInvoking(MonoBehaviour owner, string method) => s_invokes.Any(e => ReferenceEquals(e.owner, owner) && e.method == method);

        public static void RunInvokes()
        {
            foreach (InvokeEntry e in s_invokes.ToArray())
            {
                if (e.owner == null) { s_invokes.Remove(e); continue; }
                if (Time.time + 1e-6f < e.time || !e.owner.isActiveAndEnabled) continue;
                if (e.repeat > 0) e.time += e.repeat; else s_invokes.Remove(e);
                MethodInfo m = FindMessage(e.owner.GetType(), e.method);
                try { m?.Invoke(e.owner, null); } catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex); }
            }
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
    public partial class WaitForSecondsRealtime : CustomYieldInstruction
    {
        public float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed partial class WaitForEndOfFrame : YieldInstruction { }
    public sealed partial class WaitForFixedUpdate : YieldInstruction { }
    public abstract partial class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed partial class WaitUntil : CustomYieldInstruction
    {
        public Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed partial class WaitWhile : CustomYieldInstruction
    {
        public Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }
    public partial class AsyncOperation : YieldInstruction
    {
        public bool isDone = true;
        public float progress = 1f;
        public bool allowSceneActivation = true;
        public event Action<AsyncOperation> completed { add => value?.Invoke(this); remove { } }
    }
}
