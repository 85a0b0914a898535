// Stand-in for Jotunn's SynchronizationManager: in the game it sends admin-only settings from the
// server to clients and tells mods when the configuration window closes. Here one process is both
// server and client, so nothing travels; the host raises the two events through the methods below.
using System;
using System.Collections.Generic;

namespace Jotunn.Managers
{
    public partial class ConfigurationSynchronizationEventArgs : EventArgs
    {
        public bool InitialSynchronization { get; set; }
        public HashSet<string> UpdatedPluginGUIDs { get; set; } = new HashSet<string>();
    }

    public partial class SynchronizationManager
    {
        private static SynchronizationManager _instance;
        public static SynchronizationManager Instance => _instance ??= new SynchronizationManager();

        public static event Action OnConfigurationWindowClosed;
        public static event EventHandler<ConfigurationSynchronizationEventArgs> OnConfigurationSynchronized;

        public bool PlayerIsAdmin { get; set; } = true;

        // Host-facing: as when the player closes the configuration window.
        public void CloseConfigurationWindow()
        {
            OnConfigurationWindowClosed?.Invoke();
        }

        // Host-facing: as when the server's settings arrive for the given plug-ins.
        public void Synchronize(bool initial, params string[] pluginGuids)
        {
            OnConfigurationSynchronized?.Invoke(this, new ConfigurationSynchronizationEventArgs
            {
                InitialSynchronization = initial,
                UpdatedPluginGUIDs = new HashSet<string>(pluginGuids ?? Array.Empty<string>()),
            });
        }
    }
}
