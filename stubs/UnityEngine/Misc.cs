// Stand-in for the Unity engine's SystemInfo, Camera, Resources and SceneManagement.
// Host-facing: SceneManager.SetActiveScene(string name) names the loaded scene (the game
// stand-in sets "main"); SystemInfo.graphicsDeviceType may be set (default Vulkan: a client with
// a GPU; Null would mean a headless server).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public static partial class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType = GraphicsDeviceType.Vulkan;
    }

    public partial class Camera : Behaviour
    {
        public float farClipPlane = 1000f;
        public static Camera main => Object.FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.gameObject.tag == "MainCamera");
    }

    public partial class Rigidbody : Component { }

    public static partial class Resources
    {
        // The engine's built-in resources by name (its fonts, as code asks for).
        public static readonly Dictionary<string, Object> s_builtin = new Dictionary<string, Object>();
        public static readonly string[] BuiltinFonts = { "Arial.ttf", "LegacyRuntime.ttf" };

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (!s_builtin.TryGetValue(path, out Object o))
            {
                if (!BuiltinFonts.Contains(path)) return null;
                s_builtin[path] = o = new Font(System.IO.Path.GetFileNameWithoutExtension(path));
            }
            return o as T;
        }

        // Every loaded object of the type: scene objects (active or not) and the assets of the
        // loaded bundles, prefab parts included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var all = new List<T>(Object.FindObjectsByType<T>(FindObjectsInactive.Include, FindObjectsSortMode.None));
            foreach (AssetBundle b in AssetBundle.Loaded)
                foreach (Object a in b.u_assets)
                {
                    if (a is T t) all.Add(t);
                    else if (a is GameObject go) all.AddRange(go.GetComponentsInChildren<T>(true));
                }
            return all.Distinct().ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public partial struct Scene
    {
        public string u_name;
        public string name => u_name ?? "";
    }

    public static partial class SceneManager
    {
        public static Scene s_active = new Scene { u_name = "start" };
        public static Scene GetActiveScene() => s_active;
        // Host-facing: the host names the scene it loaded, e.g. "main".
        public static void SetActiveScene(string name) => s_active = new Scene { u_name = name };
    }
}
