// Stand-in for BepInEx's BaseUnityPlugin: the MonoBehaviour a plug-in derives from. It gets its
// metadata from its [BepInPlugin] attribute, a log source named after it, and its own config file
// at Paths.ConfigPath/<GUID>.cfg (read at once if it exists, written otherwise).
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    public abstract partial class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            var metadata = Chainloader.GetMetadata(GetType())
                ?? throw new System.InvalidOperationException("Can't create an instance of " + GetType().FullName + " because it has no [BepInPlugin] attribute.");

            // The loader registers the PluginInfo before adding the component; a plug-in created
            // some other way gets one of its own.
            if (!Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info) || info.Instance != null)
            {
                info = new PluginInfo
                {
                    Metadata = metadata,
                    Dependencies = Chainloader.GetDependencies(GetType()).ToList(),
                    TypeName = GetType().FullName,
                    Location = GetType().Assembly.Location,
                };
            }
            info.Instance = this;
            Info = info;

            Logger = BepInEx.Logging.Logger.CreateLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), false, metadata);
        }
    }
}
