/*
 * Registers the clutter brushes, the Remove Clutter eraser and the optional Clear Forestry tool as
 * build pieces in the DirtyHoe piece table, once for each ZNetScene. Tick throttles its calls to
 * TryRegister, and TryRegister runs Register and backs off when it throws. Register finds the
 * Paint template in the table and takes a radius from it. It builds or reuses one brush prefab per
 * catalog name, adds each to the scene's prefab lookups and to the table, then moves the eraser,
 * forestry and reset pieces to the end. The cached Prefabs and the _registeredScene marker make a
 * second run for the same scene do nothing.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace MyDirtyHoe;

// The brushes are added to the existing DirtyHoe piece table rather than given a table of their own.
internal static class ClutterBootstrap
{
    /// <summary>
    /// Prepended to the clutter name, so "instanced_vass" becomes the brush
    /// "mm_clutter_instanced_vass", whose stable hash differs from that of the clutter prefab's own
    /// name.
    /// </summary>
    internal const string PiecePrefix = "mm_clutter_";
    internal const string EraserName = "mm_clutter_clear";
    internal const string ForestryName = "mm_clear_forestry";
    internal const string TableName = "_DirtyHoePieceTable";

    // The Paint brush is the template the clutter brushes copy their category, usage and radius from.
    private const string TemplatePieceName = "mm_paint_grass";
    private const string EraserIconName = "mm_clear_paint";

    /// <summary>
    /// Seconds between attempts once the fast window has closed, and after any attempt that threw.
    /// </summary>
    private const float RetryInterval = 2f;
    /// <summary>
    /// Seconds after a new scene is first seen during which Tick lets every call try again.
    /// </summary>
    private const float FastRetryWindow = 10f;
    /// <summary>
    /// Used by BaseRadiusOf when the template yields no positive radius.
    /// </summary>
    private const float FallbackRadius = 2f;

    /// <summary>
    /// Asset names with no bundle icon, gathered while brushes are built; a completed Register logs
    /// them once and empties the list.
    /// </summary>
    private static readonly List<string> MissingIcons = new();
    /// <summary>
    /// Brush prefabs by clutter name; they outlive scene changes, and an entry whose object was
    /// destroyed compares equal to null and is rebuilt.
    /// </summary>
    private static readonly Dictionary<string, GameObject> Prefabs =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Hidden, inactive parent of every prefab made here; made on first use by Root.
    /// </summary>
    private static GameObject _root;
    private static GameObject _eraser;
    private static GameObject _forestry;
    /// <summary>
    /// The scene Register finished for. It is set only at the very end, so an early return leaves
    /// the next attempt open.
    /// </summary>
    private static ZNetScene _registeredScene;
    /// <summary>
    /// The last scene Tick saw; a change only restarts the fast retry window.
    /// </summary>
    private static ZNetScene _watchedScene;
    private static float _fastRetryUntil;
    private static float _nextTry;

    /// <summary>
    /// Being inactive keeps the child prefabs from running as live objects, and DontDestroyOnLoad
    /// keeps them across scene loads so the cache stays valid.
    /// </summary>
    private static Transform Root {
        get {
            if (_root == null) {
                _root = new GameObject("MyDirtyHoe_ClutterPrefabs");
                _root.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(_root);
                _root.SetActive(false);
            }
            return _root.transform;
        }
    }

    // Each world load brings a new ZNetScene, so the brushes are registered once per scene.
    // For the first seconds of a new scene it is retried every tick, afterwards at an interval.
    internal static void Tick() {
        var scene = ZNetScene.instance;
        if (scene == null) {
            return;
        }

        // A new scene opens the fast window, e.g. seen at time 100, attempts may run on every call
        // until 110.
        if (scene != _watchedScene) {
            _watchedScene = scene;
            _fastRetryUntil = Time.time + FastRetryWindow;
        }

        // Skips a scene already done, and any call before the scheduled next try.
        if (scene == _registeredScene || Time.time < _nextTry) {
            return;
        }

        // Inside the window _nextTry is 0, so the next call tries again; after it, attempts are 2
        // seconds apart. Register can return early without throwing, e.g. before the catalog or
        // template exists, which is what these retries cover.
        _nextTry = Time.time < _fastRetryUntil ? 0f : Time.time + RetryInterval;
        TryRegister();
    }

    internal static void TryRegister() {
        try {
            Register();
        } catch (Exception exception) {
            // This runs after Tick has set _nextTry, so a throwing Register closes the fast window
            // and waits the full interval instead of retrying every call.
            _fastRetryUntil = 0f;
            _nextTry = Time.time + RetryInterval;
            Jotunn.Logger.LogError("[MyDirtyHoe] Could not add the clutter brushes: " + exception);
        }
    }

    private static void Register() {
        var scene = ZNetScene.instance;
        if (!MainConfig.modEnabled.Value || scene == null || scene == _registeredScene) {
            return;
        }

        // A dedicated server builds brushes without the catalog; a client needs at least one
        // clutter definition before it builds anything.
        bool dedicated = IsDedicatedServer();
        if (!dedicated && !ClutterCatalog.EnsureLoaded()) {
            return;
        }

        var table = PieceManager.Instance.GetPieceTable(TableName);
        var paint = table == null ? null : table.m_pieces.Find(
            piece => piece != null && piece.name == TemplatePieceName);
        var paintPiece = paint == null ? null : paint.GetComponent<Piece>();
        // Missing table, template or Piece ends the attempt quietly, with the scene still
        // unregistered.
        if (paintPiece == null) {
            return;
        }

        // Every brush, the eraser and forestry tool share this radius.
        float baseRadius = BaseRadiusOf(paint);
        int added = 0;
        foreach (var prefabName in ClutterCatalog.AllPrefabNames) {
            // Brush prefabs are kept across worlds; only their scene registration is redone.
            if (!Prefabs.TryGetValue(prefabName, out var brush) || brush == null) {
                // A brush that fails to build is skipped and not cached, so the next scene tries
                // it again.
                try {
                    brush = CreateBrush(prefabName, paintPiece, baseRadius);
                } catch (Exception exception) {
                    Jotunn.Logger.LogWarning($"[MyDirtyHoe] Skipped clutter '{prefabName}': {exception.Message}");
                    continue;
                }
                Prefabs[prefabName] = brush;
            }

            // On a clash the brush stays cached but is left out of this table.
            if (!RegisterInZNetScene(brush)) {
                Jotunn.Logger.LogWarning($"[MyDirtyHoe] Clutter prefab name clash: {brush.name}");
                continue;
            }

            // A dedicated server lists every brush; a client only those it has a definition for.
            if (dedicated || ClutterCatalog.TryGet(prefabName, out _)) {
                // AddToTable skips a name already listed, yet added still counts it, so the log
                // gives brushes listed this pass.
                AddToTable(table, brush);
                added++;
            }
        }

        // The eraser and forestry tool are built once and kept; they never pass through
        // RegisterInZNetScene.
        if (_eraser == null) {
            _eraser = CreateEraser(paintPiece, baseRadius);
        }
        // The three MoveToEnd calls leave the table ending in eraser, forestry tool (when
        // enabled), then the reset piece.
        MoveToEnd(table, _eraser);

        if (MainConfig.enableClearForestry.Value) {
            if (_forestry == null) {
                _forestry = CreateForestryBrush(paintPiece, baseRadius);
            }
            MoveToEnd(table, _forestry);
        } else {
            // Drops a forestry entry listed in an earlier pass while the setting was on.
            table.m_pieces.RemoveAll(piece => piece != null && piece.name == ForestryName);
        }

        var reset = table.m_pieces.Find(piece => piece != null && piece.name == TerrainReset_Patches.ResetPieceName);
        if (reset != null) {
            MoveToEnd(table, reset);
        }

        // Set only after the table is complete, so Tick stops retrying this scene.
        _registeredScene = scene;

        Jotunn.Logger.LogInfo($"[MyDirtyHoe] Added {added} clutter brushes to the Paint category");
        if (MissingIcons.Count > 0) {
            Jotunn.Logger.LogInfo($"[MyDirtyHoe] No icon in the asset bundle for: {string.Join(", ", MissingIcons)} (using the Paint icon)");
            MissingIcons.Clear();
        }
    }

    private static GameObject CreateBrush(string prefabName, Piece template, float baseRadius) {
        // Unlike the eraser and forestry tool, a brush gets a ZNetView, a collider and a
        // ClutterPatch.
        var brush = NewPrefabObject(PiecePrefix + prefabName);

        var view = brush.AddComponent<ZNetView>();
        view.m_persistent = true;

        var piece = brush.AddComponent<Piece>();
        ConfigurePiece(piece, template);
        piece.m_name = "$clutter_" + prefabName;
        piece.m_description = "$clutter_brush_desc";
        // Bundle bushes look up "<name>_icon", e.g. "bush01_meadows_icon"; game clutter uses its
        // own name. A null result, always so on a dedicated server, falls back to the Paint icon.
        piece.m_icon = LoadIcon(ClutterCatalog.IsBundlePrefab(prefabName) ? prefabName + "_icon" : prefabName) ?? template.m_icon;

        var collider = brush.AddComponent<SphereCollider>();
        collider.radius = 0.65f;
        collider.center = new Vector3(0f, 0.35f, 0f);

        var clutterBrush = brush.AddComponent<ClutterBrush>();
        clutterBrush.PrefabName = prefabName;
        clutterBrush.BaseRadius = baseRadius;

        brush.AddComponent<ClutterPatch>();
        brush.AddComponent<ClutterBrushGhost>();
        return brush;
    }

    // The radius is the Paint Terrain brush's, so the eraser covers the same area.
    private static GameObject CreateEraser(Piece template, float baseRadius) {
        var eraser = NewPrefabObject(EraserName);
        var piece = eraser.AddComponent<Piece>();
        ConfigurePiece(piece, template);
        piece.m_name = "$clutter_eraser";
        piece.m_description = "$clutter_eraser_desc";
        piece.m_icon = LoadIcon(EraserIconName) ?? template.m_icon;
        // Eraser and forestry tool are marked as not removable.
        piece.m_canBeRemoved = false;

        var clutterBrush = eraser.AddComponent<ClutterBrush>();
        clutterBrush.BaseRadius = baseRadius;
        clutterBrush.EraseMode = true;

        eraser.AddComponent<ClutterBrushGhost>();
        return eraser;
    }

    private static GameObject CreateForestryBrush(Piece template, float baseRadius) {
        var tool = NewPrefabObject(ForestryName);
        var piece = tool.AddComponent<Piece>();
        ConfigurePiece(piece, template);
        piece.m_name = "$piece_hoe_clear_forestry";
        piece.m_description = "$piece_hoe_clear_forestry_desc";
        piece.m_icon = LoadIcon(ForestryName) ?? template.m_icon;
        piece.m_canBeRemoved = false;

        var clutterBrush = tool.AddComponent<ClutterBrush>();
        clutterBrush.BaseRadius = baseRadius;
        clutterBrush.ClearForestry = true;

        tool.AddComponent<ClutterBrushGhost>();
        return tool;
    }

    private static GameObject NewPrefabObject(string name) {
        var go = new GameObject(name);
        // Parented under the hidden root without changing local position, so it is inactive and
        // kept across loads.
        go.transform.SetParent(Root, false);

        int layer = LayerMask.NameToLayer("piece_nonsolid");
        // NameToLayer returns -1 for an unknown layer, in which case the "piece" layer is used.
        go.layer = layer >= 0 ? layer : LayerMask.NameToLayer("piece");
        return go;
    }

    // Takes category and usage from the Paint template; the brushes are ground-only, free to place.
    private static void ConfigurePiece(Piece piece, Piece template) {
        piece.m_category = template.m_category;
        piece.m_usage = template.m_usage;
        piece.m_enabled = true;
        piece.m_groundPiece = true;
        piece.m_groundOnly = true;
        piece.m_allowAltGroundPlacement = true;
        piece.m_canRotate = false;
        piece.m_resources = new Piece.Requirement[0];

        // When there is no cultivator effect the new Piece keeps its default place effect.
        if (AddPrefabs.buildCultivator != null) {
            piece.m_placeEffect = AddPrefabs.buildCultivator;
        }
    }

    private static Sprite LoadIcon(string assetName) {
        // On a dedicated server no icon is loaded and none is reported missing.
        if (IsDedicatedServer()) {
            return null;
        }

        var sprite = MyDirtyHoeMod.LoadBundleIcon(assetName);
        if (sprite == null) {
            MissingIcons.Add(assetName);
        }
        return sprite;
    }

    // Adds the prefab to the scene's lookups; false when another prefab already holds its name.
    private static bool RegisterInZNetScene(GameObject prefab) {
        var scene = ZNetScene.instance;
        if (prefab == null || scene == null) {
            return false;
        }

        // The scene's named lookup is keyed by the stable hash of the prefab name.
        int hash = prefab.name.GetStableHashCode();
        if (scene.m_namedPrefabs.TryGetValue(hash, out var existing)) {
            // Already present: true for the same object, e.g. a cached brush from an earlier pass
            // in this scene; false when another prefab holds the hash.
            return existing == prefab;
        }

        // Guards the list against a duplicate.
        if (!scene.m_prefabs.Contains(prefab)) {
            scene.m_prefabs.Add(prefab);
        }
        scene.m_namedPrefabs.Add(hash, prefab);
        return true;
    }

    // The largest radius of the Paint template's terrain operations.
    private static float BaseRadiusOf(GameObject paintPrefab) {
        var terrainOp = paintPrefab.GetComponent<TerrainOp>();

        float radius = 0f;
        if (terrainOp != null && terrainOp.m_settings != null) {
            var s = terrainOp.m_settings;
            if (s.m_level) {
                radius = Mathf.Max(radius, s.m_levelRadius);
            }
            if (s.m_raise) {
                radius = Mathf.Max(radius, s.m_raiseRadius);
            }
            if (s.m_smooth) {
                radius = Mathf.Max(radius, s.m_smoothRadius);
            }
            if (s.m_paintCleared) {
                radius = Mathf.Max(radius, s.m_paintRadius);
            }
        }
        // E.g. level radius 3 and smooth radius 4 give 4; with no enabled operation, or no
        // TerrainOp, it is 2.
        return radius > 0f ? radius : FallbackRadius;
    }

    private static void AddToTable(PieceTable table, GameObject prefab) {
        // Matches by name, so a second call for the same brush adds nothing.
        if (!table.m_pieces.Exists(piece => piece != null && piece.name == prefab.name)) {
            table.m_pieces.Add(prefab);
        }
    }

    // Puts the piece last in the table, dropping any earlier entry of the same name.
    private static void MoveToEnd(PieceTable table, GameObject prefab) {
        table.m_pieces.RemoveAll(piece => piece != null && piece.name == prefab.name);
        table.m_pieces.Add(prefab);
    }

    private static bool IsDedicatedServer() {
        // False while ZNet does not exist yet.
        return ZNet.instance != null && ZNet.instance.IsDedicated();
    }
}
