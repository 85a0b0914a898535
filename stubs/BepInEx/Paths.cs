// Stand-in for BepInEx.Paths: the loader's folders, all under the game's root folder.
using System.IO;

namespace BepInEx
{
    public static partial class Paths
    {
        public static string GameRootPath { get; private set; }
        public static string BepInExRootPath { get; private set; }
        public static string ConfigPath { get; private set; }
        public static string BepInExConfigPath { get; private set; }
        public static string PluginPath { get; private set; }
        public static string PatcherPluginPath { get; private set; }
        public static string CachePath { get; private set; }

        static Paths()
        {
            // The root defaults to the process's current directory here, whereas BepInEx takes it
            // from the folder of the game executable.
            SetPaths(Directory.GetCurrentDirectory());
        }

        // Host-facing: Chainloader.LoadPlugins calls this with the game root it is given.
        public static void SetPaths(string gameRoot)
        {
            GameRootPath = Path.GetFullPath(gameRoot);
            BepInExRootPath = Path.Combine(GameRootPath, "BepInEx");
            ConfigPath = Path.Combine(BepInExRootPath, "config");
            BepInExConfigPath = Path.Combine(ConfigPath, "BepInEx.cfg");
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
            PatcherPluginPath = Path.Combine(BepInExRootPath, "patchers");
            CachePath = Path.Combine(BepInExRootPath, "cache");
        }
    }
}
