// Stand-in for Jotunn.Utils.AssetUtils: loads an asset bundle embedded in a mod's assembly (the
// manifest resource whose name ends with the bundle's name) or from a file, through the engine's
// AssetBundle loader.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Jotunn.Utils
{
    public static partial class AssetUtils
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AssetBundle LoadAssetBundleFromResources(string bundleName, Assembly resourceAssembly = null)
        {
            resourceAssembly ??= Assembly.GetCallingAssembly();
            var names = resourceAssembly.GetManifestResourceNames().Where(n => n.EndsWith(bundleName, StringComparison.Ordinal)).ToList();
            if (names.Count == 0)
            {
                Logger.LogError($"No embedded resource named {bundleName} in {resourceAssembly.GetName().Name}");
                return null;
            }
            if (names.Count > 1)
            {
                Logger.LogWarning($"Ambiguous asset name for path. {names.Count} resources end with {bundleName}: {string.Join(", ", names)}; loading {names[0]}");
            }

            using var stream = resourceAssembly.GetManifestResourceStream(names[0]);
            return AssetBundle.LoadFromStream(stream);
        }

        public static AssetBundle LoadAssetBundle(string bundlePath)
        {
            string path = Path.IsPathRooted(bundlePath) ? bundlePath : Path.Combine(BepInEx.Paths.PluginPath, bundlePath);
            if (!File.Exists(path))
            {
                Logger.LogError($"Asset bundle file {path} not found");
                return null;
            }
            return AssetBundle.LoadFromMemory(File.ReadAllBytes(path));
        }
    }
}
