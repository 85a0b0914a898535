// Stand-in for BepInEx.Bootstrap.Chainloader, the part of the mod loader that finds plug-in
// classes, orders them by their dependencies and starts each one on its own GameObject.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using Logger = BepInEx.Logging.Logger;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static partial class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        public static List<string> DependencyErrors { get; } = new List<string>();

        // Host-facing: what the loader does at game start. Sets Paths under gameRoot, then loads
        // every BaseUnityPlugin with a [BepInPlugin] found in the given assemblies and in this
        // stand-in assembly (where the Jotunn plug-in lives, as if installed in BepInEx/plugins).
        // A plug-in whose GUID is already loaded is skipped, so calling this twice is harmless.
        public static void LoadPlugins(string gameRoot, params Assembly[] assemblies)
        {
            Paths.SetPaths(gameRoot);
            Directory.CreateDirectory(Paths.ConfigPath);
            Directory.CreateDirectory(Paths.PluginPath);

            var candidates = new Dictionary<string, Type>();
            foreach (var assembly in new[] { typeof(Chainloader).Assembly }.Concat(assemblies ?? Array.Empty<Assembly>()).Distinct())
            {
                foreach (var type in SafeTypes(assembly))
                {
                    if (type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type)) continue;
                    var metadata = GetMetadata(type);
                    // When a GUID is found twice, the first type found is kept and the later one
                    // is skipped.
                    if (metadata == null || PluginInfos.ContainsKey(metadata.GUID)) continue;
                    if (candidates.ContainsKey(metadata.GUID))
                    {
                        Logger.Log(LogLevel.Warning, $"Skipping [{metadata.Name}] from {type.FullName}: a plug-in with GUID {metadata.GUID} was already found.");
                        continue;
                    }
                    candidates[metadata.GUID] = type;
                }
            }

            foreach (var type in SortByDependencies(candidates))
            {
                var metadata = GetMetadata(type);
                var dependencies = GetDependencies(type).ToList();
                // Only the presence of each hard dependency is checked. A dependency's minimum
                // version is not checked, and neither are [BepInIncompatibility] or
                // [BepInProcess]; BepInEx can turn a plug-in away for any of these.
                var missing = dependencies
                    .Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0 && !PluginInfos.ContainsKey(d.DependencyGUID))
                    .Select(d => d.DependencyGUID).ToList();
                if (missing.Count > 0)
                {
                    string error = $"Could not load [{metadata.Name} {metadata.Version}] because it has missing dependencies: {string.Join(", ", missing)}";
                    DependencyErrors.Add(error);
                    Logger.Log(LogLevel.Error, error);
                    continue;
                }

                var info = new PluginInfo
                {
                    Metadata = metadata,
                    Dependencies = dependencies,
                    TypeName = type.FullName,
                    Location = type.Assembly.Location,
                };
                PluginInfos[metadata.GUID] = info;
                Logger.Log(LogLevel.Info, $"Loading [{metadata.Name} {metadata.Version}]");
                try
                {
                    // Each plug-in gets its own GameObject, named by its GUID. In BepInEx, all
                    // plug-in components share the loader's one manager GameObject.
                    var holder = new GameObject(metadata.GUID);
                    UnityEngine.Object.DontDestroyOnLoad(holder);
                    holder.AddComponent(type);
                    if (info.Instance == null) throw new InvalidOperationException("the plug-in component was not created");
                }
                catch (Exception e)
                {
                    PluginInfos.Remove(metadata.GUID);
                    Logger.Log(LogLevel.Error, $"Error loading [{metadata.Name} {metadata.Version}]: {(e as TargetInvocationException)?.InnerException ?? e}");
                }
            }
            Logger.Log(LogLevel.Message, $"Chainloader startup complete: {PluginInfos.Count} plug-in(s) loaded");
        }

        public static BepInPlugin GetMetadata(Type pluginType) =>
            pluginType.GetCustomAttributes(typeof(BepInPlugin), false).Cast<BepInPlugin>().FirstOrDefault();

        public static IEnumerable<BepInDependency> GetDependencies(Type pluginType) =>
            pluginType.GetCustomAttributes(typeof(BepInDependency), true).Cast<BepInDependency>();

        // Dependencies first; a cycle or an unknown GUID just keeps the found order.
        private static List<Type> SortByDependencies(Dictionary<string, Type> candidates)
        {
            var sorted = new List<Type>();
            var visiting = new HashSet<string>();
            var done = new HashSet<string>();

            void Visit(string guid)
            {
                if (done.Contains(guid) || !visiting.Add(guid)) return;
                foreach (var dependency in GetDependencies(candidates[guid]))
                {
                    if (candidates.ContainsKey(dependency.DependencyGUID)) Visit(dependency.DependencyGUID);
                }
                visiting.Remove(guid);
                done.Add(guid);
                sorted.Add(candidates[guid]);
            }

            foreach (var guid in candidates.Keys.ToList()) Visit(guid);
            return sorted;
        }

        private static IEnumerable<Type> SafeTypes(Assembly assembly)
        {
            try { return assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }
    }
}
