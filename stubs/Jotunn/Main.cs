// Stand-in for Jotunn's Main: the mod library's own BepInEx plug-in (mods name its GUID in
// [BepInDependency]). Loading it installs Jotunn's hooks into the game; the managers also install
// them on first use, so Jotunn works whether or not the loader started this plug-in first.
using BepInEx;

namespace Jotunn
{
    [BepInPlugin(ModGuid, ModName, Version)]
    public partial class Main : BaseUnityPlugin
    {
        public const string Version = "2.26.0";
        public const string ModName = "Jotunn";
        public const string ModGuid = "com.jotunn.jotunn";

        public static Main Instance { get; private set; }

        public void Awake()
        {
            Instance = this;
            GameHooks.Install();
            Logger.LogInfo("Jotunn v" + Version + " loaded");
        }
    }
}
