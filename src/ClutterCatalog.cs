/*
 * Builds the named clutter definitions the brushes draw from two sources: entries of the game's
 * ClutterSystem for PrefabNames and asset bundle prefabs for BundlePrefabNames. EnsureLoaded reads
 * again only when the ClutterSystem instance differs from the one last read, and Invalidate
 * forgets that instance so the next call rereads. Load clears the definitions, keeps one entry per
 * wanted prefab, reads its instance meshes, normalises its scale range and then adds the bundle
 * definitions. Names that cannot be resolved are logged and left out, so TryGet returns false for
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MyDirtyHoe;

// The visual half of each build piece: whatever the game's Clutter system lists for the
// prefab whose name matches, turned into meshes and the scatter rules it calls for.
// Read again whenever the game's clutter system changes.
internal static class ClutterCatalog
{
    /// <summary>
    /// Fixed scatter values for bundle bushes, which have no clutter entry to read them from.
    /// </summary>
    private const int BundleAmount = 1;
    private const float BundleScaleMin = 0.8f;
    private const float BundleScaleMax = 1.2f;

    internal static readonly string[] PrefabNames =
    {
        "instanced_forest_groundcover", "instanced_forest_groundcover_brown",
        "instanced_heathflowers", "instanced_heathgrass", "instanced_ormbunke",
        "instanced_shrub", "instanced_swamp_grass", "instanced_swamp_ormbunke",
        "instanced_vass", "instanced_waterlilies",
    };

    // Bushes from the mod's asset bundle; the game's clutter system has no entry for them.
    internal static readonly string[] BundlePrefabNames =
    {
        "bush01_meadows", "bush01_heath", "bush02_meadows", "bush02_heath",
    };

    /// <summary>
    /// Game clutter first, then bundle bushes; the order in which brushes are added.
    /// </summary>
    internal static readonly string[] AllPrefabNames = PrefabNames.Concat(BundlePrefabNames).ToArray();

    private static readonly Dictionary<string, ClutterDefinition> Definitions = new(StringComparer.Ordinal);

    /// <summary>
    /// The definitions stay until the next EnsureLoaded finds a system.
    /// </summary>
    internal static void Invalidate() {
        _source = null;
    }

    internal static bool EnsureLoaded() {
        var system = ClutterSystem.instance;
        // Needs a system that has a clutter list and differs from the last one read.
        if (system != null && system != _source && system.m_clutter != null) {
            Load(system);
        }
        // True whenever any definition exists, including ones kept from an earlier load.
        return Definitions.Count > 0;
    }

    internal static bool TryGet(string prefabName, out ClutterDefinition definition) {
        EnsureLoaded();
        definition = null;
        // A null or empty name returns false with a null definition.
        return !string.IsNullOrEmpty(prefabName) && Definitions.TryGetValue(prefabName, out definition);
    }

    private static ClutterSystem _source;

    private static void Load(ClutterSystem system) {
        _source = system;
        // Cleared so entries absent from the new system do not linger.
        Definitions.Clear();

        var bySource = new Dictionary<string, ClutterSystem.Clutter>(StringComparer.Ordinal);
        var wanted = new HashSet<string>(PrefabNames, StringComparer.Ordinal);
        foreach (var entry in system.m_clutter) {
            // Only names listed in PrefabNames are considered.
            if (entry == null || entry.m_prefab == null || !wanted.Contains(entry.m_prefab.name)) {
                continue;
            }

            // Where one prefab has several entries, an enabled one is preferred.
            if (!bySource.TryGetValue(entry.m_prefab.name, out var kept) || (!kept.m_enabled && entry.m_enabled)) {
                bySource[entry.m_prefab.name] = entry;
            }
        }

        var missing = new List<string>();
        foreach (var name in PrefabNames) {
            if (!bySource.TryGetValue(name, out var entry)) {
                missing.Add(name);
                continue;
            }

            var meshes = ReadMeshes(entry.m_prefab);
            // An entry with no usable InstanceRenderer gets no definition.
            if (meshes.Length == 0) {
                missing.Add(name + " (nothing to draw)");
                continue;
            }

            float low = entry.m_scaleMin;
            float high = entry.m_scaleMax;
            // E.g. min 1.5 and max 0.5 become 0.5 to 1.5.
            if (high < low) {
                (low, high) = (high, low);
            }

            // A scale range that is not positive falls back to the unscaled object.
            if (high <= 0f) {
                low = high = 1f;
            }

            // Amount is at least 1 and both scales at least 0.01, e.g. a range of -0.2 to 0.6
            // becomes 0.01 to 0.6.
            Definitions[name] = new ClutterDefinition {
                PrefabName = name,
                Amount = Mathf.Max(1, entry.m_amount),
                ScaleMin = Mathf.Max(0.01f, low),
                ScaleMax = Mathf.Max(0.01f, high),
                TerrainTilt = entry.m_terrainTilt,
                SnapToWater = entry.m_snapToWater,
                RandomOffset = entry.m_randomOffset,
                Meshes = meshes,
            };
        }

        if (missing.Count > 0) {
            Jotunn.Logger.LogWarning(
                $"[MyDirtyHoe] Clutter not found in the game's clutter list, so it has no brush: {string.Join(", ", missing)}");
        }

        // Bundle definitions are rebuilt on every game load; with no bundle, all bushes are
        // reported missing.
        LoadBundleDefinitions();
    }

    internal static bool IsBundlePrefab(string prefabName) {
        return Array.IndexOf(BundlePrefabNames, prefabName) >= 0;
    }

    private static void LoadBundleDefinitions() {
        var missing = new List<string>();
        foreach (var name in BundlePrefabNames) {
            var prefab = MyDirtyHoeMod.dirtyhoe == null ? null : MyDirtyHoeMod.dirtyhoe.LoadAsset<GameObject>(name);
            if (prefab == null) {
                missing.Add(name);
                continue;
            }

            // A bush needs at least one MeshRenderer, inactive children included.
            if (prefab.GetComponentInChildren<MeshRenderer>(true) == null) {
                missing.Add(name + " (nothing to draw)");
                continue;
            }

            // Lets Jotunn resolve the prefab's references against the game's assets, children
            // included.
            Jotunn.PrefabExtension.FixReferences(prefab, true);

            Definitions[name] = new ClutterDefinition {
                PrefabName = name,
                Amount = BundleAmount,
                ScaleMin = BundleScaleMin,
                ScaleMax = BundleScaleMax,
                TerrainTilt = false,
                SnapToWater = false,
                RandomOffset = 0f,
                Meshes = new ClutterMesh[0],   // visual is the whole thing
                Visual = prefab,
            };
        }

        if (missing.Count > 0) {
            Jotunn.Logger.LogWarning(
                $"[MyDirtyHoe] Not found in the asset bundle, so it has no brush: {string.Join(", ", missing)}");
        }
    }

    private static ClutterMesh[] ReadMeshes(GameObject prefab) {
        var result = new List<ClutterMesh>();

        // Includes inactive children; renderers lacking a mesh or material are skipped.
        foreach (var renderer in prefab.GetComponentsInChildren<InstanceRenderer>(true)) {
            if (renderer.m_mesh == null || renderer.m_material == null) {
                continue;
            }

            var scale = renderer.m_scale;
            result.Add(new ClutterMesh {
                Mesh = renderer.m_mesh,
                Material = MainConfig.hdTextures.Value
                    ? HdTextures.Get(renderer.m_material, HdTextures.ClutterFolder)
                    : renderer.m_material,
                Scale = scale,
                Shadows = renderer.m_shadowCasting,
                UseLod = renderer.m_useLod,
                LodMin = renderer.m_lodMinDistance,
                LodMax = renderer.m_lodMaxDistance,
                Reach = renderer.m_mesh.bounds.extents.magnitude * Mathf.Max(scale.x, scale.y, scale.z),
            });
        }

        return result.ToArray();
    }
}
