// Stand-in for Jotunn.Utils.BepInExUtils: finds which loaded BepInEx plug-in an assembly belongs
// to, so Jotunn can tell which mod added an item, a piece or a log line.
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;

namespace Jotunn
{
    public static partial class BepInExUtils
    {
        // The metadata of the loaded plug-in whose class lives in the assembly; when the assembly
        // has a [BepInPlugin] class that was not loaded through the Chainloader, that class's
        // metadata; null otherwise.
        public static BepInPlugin GetSourceModMetadata(Assembly assembly)
        {
            if (assembly == null) return null;
            var loaded = Chainloader.PluginInfos.Values.FirstOrDefault(info => info.Instance != null && info.Instance.GetType().Assembly == assembly);
            if (loaded != null) return loaded.Metadata;
            lock (Declared)
            {
                if (!Declared.TryGetValue(assembly, out var declared))
                {
                    try
                    {
                        declared = assembly.GetTypes()
                            .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t))
                            .Select(Chainloader.GetMetadata)
                            .FirstOrDefault(m => m != null);
                    }
                    catch (ReflectionTypeLoadException)
                    {
                        declared = null;
                    }
                    Declared[assembly] = declared;
                }
                return declared;
            }
        }

        private static readonly System.Collections.Generic.Dictionary<Assembly, BepInPlugin> Declared = new System.Collections.Generic.Dictionary<Assembly, BepInPlugin>();

        // The metadata of the first mod outside this stand-in assembly on the call stack.
        public static BepInPlugin GetSourceModMetadata()
        {
            var own = typeof(BepInExUtils).Assembly;
            foreach (var frame in new System.Diagnostics.StackTrace().GetFrames())
            {
                var assembly = frame.GetMethod()?.DeclaringType?.Assembly;
                if (assembly != null && assembly != own)
                {
                    var metadata = GetSourceModMetadata(assembly);
                    if (metadata != null) return metadata;
                }
            }
            return null;
        }
    }
}
