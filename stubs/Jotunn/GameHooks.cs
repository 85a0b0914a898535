// Stand-in for the part of Jotunn that hooks into the game: Harmony postfixes on the game's own
// ZNetScene.Awake and ObjectDB.Awake (installed once, when Jotunn's plug-in starts or a manager is
// first used), from which the managers put the mods' prefabs, items, recipes, status effects and
// pieces into the game; and a hidden object in the frame loop for work done each frame (config
// file watching, and catching up when the game's scene was up before Jotunn hooked in).
using System;
using HarmonyLib;
using UnityEngine;

namespace Jotunn
{
    public static partial class GameHooks
    {
        private static Harmony _harmony;
        private static readonly object Gate = new object();

        public static bool Installed => _harmony != null;

        public static void Install()
        {
            lock (Gate)
            {
                if (_harmony != null) return;
                _harmony = new Harmony(Main.ModGuid);
                Postfix(typeof(ZNetScene), "Awake", nameof(ZNetScene_Awake_Postfix));
                Postfix(typeof(ObjectDB), "Awake", nameof(ObjectDB_Awake_Postfix));
            }
            EnsureFrames();
        }

        // When the game's scene was already up before Jotunn hooked in (a host that loads the
        // world first), the next frame does what the ObjectDB.Awake hook would have done.
        internal static void CatchUp()
        {
            if (!_vanillaPrefabsFired && ZNetScene.instance != null && ObjectDB.instance != null) ObjectDB_Awake_Postfix();
        }

        private static void Postfix(Type type, string method, string postfix)
        {
            var original = AccessTools.Method(type, method);
            if (original == null)
            {
                Logger.LogError($"Could not hook {type.Name}.{method}: the game has no such method");
                return;
            }
            _harmony.Patch(original, postfix: new HarmonyMethod(typeof(GameHooks), postfix));
        }

        private static bool _vanillaPrefabsFired;

        // Once both the game's prefab registries are up: the vanilla prefabs can be looked up and
        // cloned. Fired once, as the game loads its prefabs once.
        private static void FireVanillaPrefabsAvailable()
        {
            if (_vanillaPrefabsFired || ZNetScene.instance == null || ObjectDB.instance == null) return;
            _vanillaPrefabsFired = true;
            Managers.PrefabManager.InvokeOnVanillaPrefabsAvailable();
        }

        private static void ZNetScene_Awake_Postfix()
        {
            Safely("ZNetScene.Awake", () =>
            {
                FireVanillaPrefabsAvailable();
                Managers.PrefabManager.Instance.RegisterToZNetScene();
                Managers.LocalizationManager.Instance.ApplyAll();
            });
        }

        private static void ObjectDB_Awake_Postfix()
        {
            Safely("ObjectDB.Awake", () =>
            {
                FireVanillaPrefabsAvailable();
                // Prefabs added by the handlers above still need their ZNetScene entries.
                Managers.PrefabManager.Instance.RegisterToZNetScene();
                Managers.ItemManager.Instance.RegisterToObjectDB();
                Managers.PieceManager.Instance.RegisterInPieceTables();
                Managers.CommandManager.Instance.RegisterAll();
                Managers.LocalizationManager.Instance.ApplyAll();
            });
        }

        // True while a hook runs: what mods add from its events is registered by the hook itself,
        // in one pass, rather than one by one.
        internal static bool InHook { get; private set; }

        private static void Safely(string where, Action action)
        {
            bool outer = !InHook;
            InHook = true;
            try { action(); }
            catch (Exception e) { Logger.LogError($"Jotunn failed after {where}: {e}"); }
            finally { if (outer) InHook = false; }
        }

        private static JotunnFrames _frames;

        // The hidden object whose Update runs Jotunn's per-frame work.
        internal static void EnsureFrames()
        {
            if (_frames != null) return;
            var holder = new GameObject("_JotunnFrames");
            UnityEngine.Object.DontDestroyOnLoad(holder);
            _frames = holder.AddComponent<JotunnFrames>();
        }
    }

    // Runs once a frame for Jotunn (the config file watchers).
    public partial class JotunnFrames : MonoBehaviour
    {
        public void Update()
        {
            GameHooks.CatchUp();
            Utils.ConfigFileWatcher.CheckAll();
        }
    }
}
