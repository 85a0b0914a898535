/*
 * Carries a placed terrain op's radius change inside its serialized settings. A postfix on
 * TerrainOp.Settings.Serialize appends the magic int and the radius difference from the prefab. A
 * postfix on Deserialize reads that trailer back and applies it to a copy of the decoded settings.
 * Finding the prefab depends on ObjectDB knowing the mod's terrain op prefabs, which the registry
 * patch adds to m_terrainOps before UpdateRegisters rebuilds its lookups. Failures in either
 * direction are caught and logged once.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Radius bonus over the wire.
    ///
    /// Serialize appends a magic number and the radius difference whenever a
    /// placed op's radius differs from its prefab's; Deserialize reads them back
    /// and applies the difference to the decoded Settings.
    /// </summary>
    internal static class Radius_Patches
    {
        /// <summary>
        /// Marks the trailer; the reader only accepts the float after an int equal to this value.
        /// </summary>
        internal const int Magic = 0x484F4544;

        /// <summary>
        /// Shared by both directions, so only the first failure is logged.
        /// </summary>
        private static bool _warned;

        private static void WarnOnce(string what, Exception e)
        {
            if (_warned) return;
            _warned = true;
            Jotunn.Logger.LogWarning(
                "[MyDirtyHoe] radius-over-the-wire " + what + " failed; " +
                $"operations continue at default size: {e}");
        }

        /// <summary>
        /// Accepts the op itself, a GameObject or any Component carrying one; anything else gives
        /// null, which DeltaOf turns into 0.
        /// </summary>
        private static TerrainOp AsTerrainOp(UnityEngine.Object o)
        {
            if (o is TerrainOp t) return t;
            if (o is GameObject go) return go.GetComponent<TerrainOp>();
            if (o is Component c) return c.GetComponent<TerrainOp>();
            return null;
        }

        /// <summary>Placed op's radius minus its prefab's; 0 when equal, when the
        /// prefab is unknown, or when no radius mode is set.</summary>
        internal static float DeltaOf(TerrainOp placed)
        {
            if (placed == null || placed.m_settings == null || ObjectDB.instance == null)
                return 0f;

            // The prefab is found by the stable hash of Utils.GetPrefabName applied to the placed
            // object's name.
            int hash = Utils.GetPrefabName(placed.gameObject.name).GetStableHashCode();
            if (!ObjectDB.instance.TryGetTerrainOp(hash, out var prefab) ||
                prefab == null || prefab.m_settings == null)
                return 0f;

            // only the first active mode's radius travels
            var s = placed.m_settings;
            var p = prefab.m_settings;
            // For example, level enabled with radius 6 against a prefab radius of 4 gives 2, even
            // if raise is also enabled.
            if (s.m_level) return s.m_levelRadius - p.m_levelRadius;
            if (s.m_raise) return s.m_raiseRadius - p.m_raiseRadius;
            if (s.m_smooth) return s.m_smoothRadius - p.m_smoothRadius;
            if (s.m_paintCleared) return s.m_paintRadius - p.m_paintRadius;
            return 0f;
        }

        // shallow copy of Settings, so the shared instance is left untouched
        private static readonly MethodInfo _clone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Adds delta to every enabled mode's radius, not only the first, and clamps at 0: radius 3
        /// with delta -5 becomes 0.
        /// </summary>
        internal static TerrainOp.Settings WithDelta(TerrainOp.Settings src, float delta)
        {
            // MemberwiseClone is protected, so it is called through reflection.
            var s = (TerrainOp.Settings)_clone.Invoke(src, null);
            if (s.m_level) s.m_levelRadius = Math.Max(s.m_levelRadius + delta, 0f);
            if (s.m_raise) s.m_raiseRadius = Math.Max(s.m_raiseRadius + delta, 0f);
            if (s.m_smooth) s.m_smoothRadius = Math.Max(s.m_smoothRadius + delta, 0f);
            if (s.m_paintCleared) s.m_paintRadius = Math.Max(s.m_paintRadius + delta, 0f);
            return s;
        }

        [HarmonyPatch(typeof(TerrainOp.Settings), "Serialize")]
        private static class Serialize_Patch
        {
            private static void Postfix(ZPackage pkg, UnityEngine.Object prefab)
            {
                try
                {
                    if (!MainConfig.modEnabled.Value || pkg == null) return;

                    float delta = DeltaOf(AsTerrainOp(prefab));
                    // No trailer is written for zero or non-finite values, leaving the package as
                    // the unpatched Serialize wrote it.
                    if (delta == 0f || float.IsNaN(delta) || float.IsInfinity(delta)) return;

                    // The int and float together take 8 bytes, matching the reader's exact
                    // remaining-size check.
                    pkg.Write(Magic);
                    pkg.Write(delta);
                }
                catch (Exception e) { WarnOnce("serialize", e); }
            }
        }

        // Deserialize returns the decoded Settings; the trailing bonus, if any,
        // is applied to a copy that replaces the result.
        [HarmonyPatch(typeof(TerrainOp.Settings), "Deserialize")]
        private static class Deserialize_Patch
        {
            private static void Postfix(ZPackage pkg, ref TerrainOp.Settings __result)
            {
                try
                {
                    // Acts only when exactly 8 bytes remain after the vanilla read; any other tail
                    // is left alone.
                    if (__result == null || pkg == null || pkg.Size() - pkg.GetPos() != 8) return;

                    int start = pkg.GetPos();
                    if (pkg.ReadInt() != Magic)
                    {
                        // Rewinds so a foreign 8-byte tail stays unread for other code.
                        pkg.SetPos(start);
                        return;
                    }

                    float delta = pkg.ReadSingle();
                    if (delta != 0f && !float.IsNaN(delta) && !float.IsInfinity(delta))
                        __result = WithDelta(__result, delta);
                }
                catch (Exception e) { WarnOnce("deserialize", e); }
            }
        }
    }

    // ObjectDB.UpdateRegisters rebuilds its registers; our terrain op prefabs
    // are added to m_terrainOps right before, so they are registered too.
    [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.UpdateRegisters))]
    static class TerrainOP_Registry_Patches
    {
        /// <summary>
        /// Filled from the asset bundle by Ours and from AddOurName.
        /// </summary>
        private static readonly HashSet<string> _ourNames = new HashSet<string>();

        /// <summary>
        /// Loaded once; an empty list is cached when the bundle is missing, so loading is not
        /// retried.
        /// </summary>
        private static List<TerrainOp> _ours;

        internal static bool IsOurs(TerrainOp op)
        {
            // Calling Ours here loads the bundle on first use; when the bundle has no ops, every
            // op counts as not ours.
            return op != null && Ours().Count > 0 &&
                _ourNames.Contains(Utils.GetPrefabName(op.gameObject.name));
        }

        internal static void AddOurName(string prefabName) => _ourNames.Add(prefabName);

        private static List<TerrainOp> Ours()
        {
            if (_ours != null) return _ours;

            _ours = new List<TerrainOp>();
            var bundle = MyDirtyHoeMod.dirtyhoe;
            if (bundle == null) return _ours;

            foreach (var go in bundle.LoadAllAssets<GameObject>())
            {
                if (go == null) continue;
                var op = go.GetComponent<TerrainOp>();
                if (op == null) continue;
                _ours.Add(op);
                // Stores the asset name, which IsOurs compares against the prefab name of a placed
                // op.
                _ourNames.Add(go.name);
            }
            Jotunn.Logger.LogInfo($"[MyDirtyHoe] {_ours.Count} terrain op prefab(s) to register with ObjectDB");
            return _ours;
        }

        /// <summary>
        /// Runs before UpdateRegisters so the rebuilt registers include the bundle ops; the
        /// Contains check keeps repeated calls from adding duplicates.
        /// </summary>
        static void Prefix(ObjectDB __instance)
        {
            if (__instance == null || __instance.m_terrainOps == null) return;

            int added = 0;
            foreach (var op in Ours())
            {
                if (op == null || __instance.m_terrainOps.Contains(op)) continue;
                __instance.m_terrainOps.Add(op);
                added++;
            }
            if (added > 0)
                Jotunn.Logger.LogInfo($"[MyDirtyHoe] registered {added} terrain op(s) with ObjectDB " +
                    $"(total {__instance.m_terrainOps.Count})");
        }
    }
}
