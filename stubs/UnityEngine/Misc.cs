// Stand-in for the Unity engine's SystemInfo, Screen, Cursor, Camera, Light, Resources and
// SceneManagement. Host-facing: SceneManager.SetActiveScene(string name) names the loaded scene;
// SystemInfo.graphicsDeviceType may be set (default Vulkan: a client with a GPU; Null would
// mean a headless server).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType = GraphicsDeviceType.Vulkan;
        public static int processorCount = Environment.ProcessorCount;
        public static int systemMemorySize = 16384;
        public static string deviceUniqueIdentifier = "stand-in";
        public static string operatingSystem = Environment.OSVersion.ToString();
    }

    public static partial class Screen
    {
        public static int width = 1920, height = 1080;
        public static float dpi = 96f;
        public static bool fullScreen;
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static partial class Cursor
    {
        public static bool visible = true;
        public static CursorLockMode lockState;
    }

    public enum CameraClearFlags { Skybox = 1, Color = 2, Depth = 3, Nothing = 4 }

    public partial class Camera : Behaviour
    {
        public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, aspect = 16f / 9f, depth;
        public bool orthographic;
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = Color.black;
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera current => main;

        // Perspective projection of a world point to screen pixels (z = distance in front).
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = transform.InverseTransformPoint(p);
            if (Mathf.Abs(l.z) < 1e-6f) l.z = 1e-6f;
            float f = 0.5f * pixelHeight / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(pixelWidth * 0.5f + l.x / l.z * f, pixelHeight * 0.5f + l.y / l.z * f, l.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 p) { Vector3 s = WorldToScreenPoint(p); return new Vector3(s.x / pixelWidth, s.y / pixelHeight, s.z); }
        public Ray ScreenPointToRay(Vector3 s)
        {
            float f = 0.5f * pixelHeight / Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            Vector3 local = new Vector3((s.x - pixelWidth * 0.5f) / f, (s.y - pixelHeight * 0.5f) / f, 1f);
            return new Ray(transform.position, transform.TransformDirection(local));
        }
        public Vector3 ScreenToWorldPoint(Vector3 s) { Ray r = ScreenPointToRay(s); return r.origin + r.direction * s.z; }
    }

    public enum LightType { Spot, Directional, Point, Area }
    public enum LightShadows { None, Hard, Soft }
    public partial class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f, range = 10f, spotAngle = 30f;
        public LightShadows shadows;
    }

    public static partial class Resources
    {
        // The engine's built-in resources by name (fonts only, as code asks for).
        public static readonly Dictionary<string, Object> s_builtin = new Dictionary<string, Object>();
        public static readonly string[] BuiltinFonts = { "Arial.ttf", "LegacyRuntime.ttf" };

        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
        public static Object GetBuiltinResource(Type type, string path)
        {
            if (!s_builtin.TryGetValue(path, out Object o))
            {
                if (BuiltinFonts.Contains(path)) o = new Font(System.IO.Path.GetFileNameWithoutExtension(path));
                if (o == null) return null;
                s_builtin[path] = o;
            }
            return type.IsInstanceOfType(o) ? o : null;
        }
        public static T Load<T>(string path) where T : Object => null;
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            // Scene objects and prefab assets of loaded bundles alike.
            var all = new List<T>(Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None));
            foreach (AssetBundle b in AssetBundle.Loaded)
                foreach (Object a in b.u_assets)
                {
                    if (a is T t) all.Add(t);
                    else if (a is GameObject go) all.AddRange(go.GetComponentsInChildren<T>(true));
                }
            return all.Distinct().ToArray();
        }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public partial struct Scene
    {
        public string u_name;
        public string name => u_name ?? "";
        public bool isLoaded => u_name != null;
        public bool IsValid() => u_name != null;
        public int buildIndex;
        public GameObject[] GetRootGameObjects() => Frames.LiveObjects().Where(g => g.transform.parent == null && !g.u_dontDestroy).ToArray();
    }

    public static partial class SceneManager
    {
        public static Scene s_active = new Scene { u_name = "start" };
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static int sceneCount => 1;

        public static Scene GetActiveScene() => s_active;

        // Host-facing: the host (the game stand-in) names the scene it loaded, e.g. "main", and
        // the sceneLoaded/activeSceneChanged listeners hear of it.
        public static void SetActiveScene(string name)
        {
            Scene old = s_active;
            s_active = new Scene { u_name = name };
            sceneUnloaded?.Invoke(old);
            sceneLoaded?.Invoke(s_active, LoadSceneMode.Single);
            activeSceneChanged?.Invoke(old, s_active);
        }
        public static bool SetActiveScene(Scene scene) { SetActiveScene(scene.name); return true; }
        public static Scene GetSceneByName(string name) => name == s_active.name ? s_active : default;
    }
}
