/*
 * Generates ground clutter for a patch and keeps it in step across peers. ClutterPatch keeps a
 * radius, seed, instance count and erase string in the networked ZDO. On each non-headless client
 * it calls ClutterScatter.Generate with those values, drops the points covered by erase circles,
 * and then either spawns copies of a visual prefab or draws one instanced batch set per mesh in
 * LateUpdate. Rebuilds do not run immediately: setting _regenerateAt schedules one for a later
 * Update, which also polls the ZDO for erase edits made by other peers. The static All list lets
 * terrain edits, placement ghosts and global regeneration reach every live patch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

namespace MyDirtyHoe;

/// <summary>
/// Deterministic, networkable ground decoration generated from seed data.
/// Clutter is drawn as instanced meshes, or as spawned visuals when the definition has one.
/// </summary>
internal sealed class ClutterPatch : MonoBehaviour, IPlaced
{
    /// <summary>
    /// ZDO keys read by every peer. The erase value holds semicolon-separated "x,z,radius" triples,
    /// with centres as XZ offsets from the patch position.
    /// </summary>
    private const string KeyRadius = "mdh_cl_radius";
    private const string KeySeed = "mdh_cl_seed";
    private const string KeyCount = "mdh_cl_count";
    private const string KeyErase = "mdh_cl_erase";
    /// <summary>
    /// Caps the instance count both in ComputeCount and when Regenerate calls Generate.
    /// </summary>
    private const int MaxInstances = 8192;
    /// <summary>
    /// The most matrices passed to one Graphics.DrawMeshInstanced call.
    /// </summary>
    private const int MaxBatch = 1023;
    /// <summary>
    /// When this is exceeded, the earliest circles in the list are dropped.
    /// </summary>
    private const int MaxEraseCircles = 128;
    /// <summary>
    /// Limits only retries for an incomplete scatter. A missing catalog definition retries every
    /// RetryDelay without limit.
    /// </summary>
    private const int MaxRetries = 15;
    private const float RetryDelay = 2f;
    private const float TerrainChangeDelay = 1f;
    private const float SyncInterval = 0.5f;

    /// <summary>
    /// Registry of live patches, added in Track and removed in OnDestroy. Static methods iterate it
    /// to reach every patch.
    /// </summary>
    internal static readonly List<ClutterPatch> All = new();
    /// <summary>
    /// Placement colliders on all patches are enabled only while this count is zero.
    /// </summary>
    private static int _ghostCount;
    private ZNetView _znv;
    private ClutterBrush _brush;
    private Collider[] _colliders;
    private bool _headless;
    private bool _collidersEnabled = true;
    private float _radius = 2f;
    private int _seed;
    private int _count;
    private ClutterDefinition _definition;
    private List<ClutterInstance> _generated;
    private bool _complete;
    private int _visibleCount;
    private int _retries;
    /// <summary>
    /// A value of -1 means no rebuild is pending. Otherwise it is the Time.time at or after which
    /// Update calls Regenerate.
    /// </summary>
    private float _regenerateAt = -1f;
    private float _nextSync;
    private readonly List<EraseCircle> _eraseCircles = new();
    /// <summary>
    /// The last erase string loaded. SyncErase compares it with the ZDO value to spot edits made
    /// elsewhere.
    /// </summary>
    private string _eraseData = string.Empty;
    private static int _drawLayer = -1;
    private DrawSet[] _sets;
    private BoundingSphere _bounds;
    private GameObject _visuals;

    private void Awake()
    {
        _znv = GetComponent<ZNetView>();
        _brush = GetComponent<ClutterBrush>();
    }

    private void Start()
    {
        // Without a valid network view there is no ZDO to read, so the component switches itself
        // off.
        if (_znv == null || !_znv.IsValid())
        {
            enabled = false;
            return;
        }

        Track();
        Load();
        // Headless instances never schedule a rebuild, and their Update returns early, so they
        // never generate or draw anything.
        _headless = MyDirtyHoeMod.IsHeadless() || ZNet.instance != null && ZNet.instance.IsDedicated();
        if (!_headless) _regenerateAt = 0f;
    }

    private void Update()
    {
        if (_headless || _znv == null || !_znv.IsValid()) return;
        float now = Time.time;
        if (now >= _nextSync)
        {
            // The ZDO is polled at most twice a second. Sets are rebuilt only when the erase
            // string actually changed.
            _nextSync = now + SyncInterval;
            if (SyncErase()) BuildSets();
        }
        if (_regenerateAt >= 0f && now >= _regenerateAt) Regenerate();
    }

    private void LateUpdate()
    {
        if (_sets == null) return;
        var camera = Utils.GetMainCamera();
        if (camera == null || !Utils.InsideMainCamera(_bounds)) return;
        if (_drawLayer < 0) _drawLayer = Mathf.Max(0, LayerMask.NameToLayer("InstanceRenderer"));
        // Distance from the camera to the patch edge rather than its centre. For example, 10 m to
        // the centre with a 3 m radius gives 7; inside the patch it is 0.
        float distance = Mathf.Max(0f, Utils.DistanceXZ(camera.transform.position, transform.position) - _radius);
        foreach (var set in _sets)
        {
            var source = set.Source;
            // Distant clutter thins out instead of being culled in one step.
            float fraction = source.UseLod ? 1f - Utils.LerpStep(source.LodMin, source.LodMax, distance) : 1f;
            // A negative Fraction marks the first frame, which snaps straight to the target. After
            // that it moves at most 1 per second, so going from 0.2 to 1 takes 0.8 s.
            set.Fraction = set.Fraction < 0f ? fraction : Mathf.MoveTowards(set.Fraction, fraction, Time.deltaTime);
            // Draws a prefix of the instances. With Total 2500 and Fraction 0.5, 1250 remain:
            // batch 0 draws 1023 and batch 1 draws 227.
            int remaining = Mathf.CeilToInt(set.Fraction * set.Total);
            for (int batch = 0; batch < set.Batches.Length && remaining > 0; batch++)
            {
                var matrices = set.Batches[batch];
                int drawn = Mathf.Min(matrices.Length, remaining);
                Graphics.DrawMeshInstanced(source.Mesh, 0, source.Material, matrices, drawn, null, source.Shadows, true, _drawLayer);
                remaining -= drawn;
            }
        }
    }

    private void OnDestroy() => All.Remove(this);

    public void OnPlaced()
    {
        // Only the owner writes the initial seed data. Other peers pick it up through Load.
        if (_brush == null || _znv == null || !_znv.IsValid() || !_znv.IsOwner()) return;
        float radius = Mathf.Max(0.25f, _brush.CurrentRadius);
        // The count is 0 when the definition is not yet known. Regenerate later fills it in on the
        // owner.
        int count = ClutterCatalog.TryGet(_brush.PrefabName, out var definition) ? ComputeCount(definition, radius) : 0;
        var zdo = _znv.GetZDO();
        zdo.Set(KeyRadius, radius);
        zdo.Set(KeySeed, CreateSeed());
        zdo.Set(KeyCount, count);
        // Clears any erase circles stored earlier on this ZDO.
        zdo.Set(KeyErase, string.Empty);
        Track();
        Load();
    }

    private void Track()
    {
        if (!All.Contains(this)) All.Add(this);
        // A newly tracked patch matches the current ghost state for its colliders.
        SetPlacementColliderEnabled(_ghostCount == 0);
    }

    private void Load()
    {
        var zdo = _znv != null && _znv.IsValid() ? _znv.GetZDO() : null;
        if (zdo == null) return;
        // Falls back to the brush base radius, or 2, when the ZDO has no radius. It never goes
        // below 0.25.
        _radius = Mathf.Max(0.25f, zdo.GetFloat(KeyRadius, _brush != null ? _brush.BaseRadius : 2f));
        _seed = zdo.GetInt(KeySeed);
        // A seed of 0 means none was stored. The position-derived seed is then used so every peer
        // still reaches the same value. Both seed helpers map 0 to 1.
        if (_seed == 0) _seed = PositionSeed();
        _count = Mathf.Max(0, zdo.GetInt(KeyCount));
        LoadEraseData(zdo.GetString(KeyErase, string.Empty));
    }

    internal static void RegenerateAll()
    {
        foreach (var patch in All)
        {
            if (patch == null) continue;
            // Resets the retry budget and schedules a rebuild on the next Update. Headless patches
            // still skip it because their Update returns early.
            patch._retries = 0;
            patch._regenerateAt = 0f;
        }
    }

    /// <summary>Rebuild patches affected by a terrain edit after a short delay.</summary>
    internal static void OnTerrainChanged(Vector3 center, float radius)
    {
        foreach (var patch in All)
        {
            if (patch == null || patch._znv == null || !patch.OverlapsCircle(center, radius)) continue;
            patch._retries = 0;
            // The delay lets a burst of edits in one area collapse into a single rebuild per
            // patch.
            patch._regenerateAt = Time.time + TerrainChangeDelay;
        }
    }

    internal void DestroyNetworked()
    {
        // Ownership is claimed first so this peer may destroy the networked object.
        if (_znv != null && _znv.IsValid() && !_znv.IsOwner()) _znv.ClaimOwnership();
        if (ZNetScene.instance != null) ZNetScene.instance.Destroy(gameObject);
        else Destroy(gameObject);
    }

    internal static void AddGhost()
    {
        _ghostCount++;
        SetAllPlacementColliders();
    }

    internal static void RemoveGhost()
    {
        // Clamped so an extra RemoveGhost cannot push the count below zero.
        _ghostCount = Mathf.Max(0, _ghostCount - 1);
        SetAllPlacementColliders();
    }

    internal static void SuspendPlacementColliders(bool suspended)
    {
        // While ghosts exist their rule wins, so the suspend request is ignored.
        if (_ghostCount == 0) SetAllPlacementColliders(!suspended);
    }

    private static void SetAllPlacementColliders() => SetAllPlacementColliders(_ghostCount == 0);

    private static void SetAllPlacementColliders(bool enabled)
    {
        foreach (var patch in All)
        {
            if (patch != null) patch.SetPlacementColliderEnabled(enabled);
        }
    }

    private void SetPlacementColliderEnabled(bool enabled)
    {
        // The field starts true, so a first call with true does nothing. Colliders are fetched
        // lazily on the first real change.
        if (_collidersEnabled == enabled) return;
        _collidersEnabled = enabled;
        _colliders ??= GetComponents<Collider>();
        foreach (var collider in _colliders)
        {
            if (collider != null) collider.enabled = enabled;
        }
    }

    /// <summary>
    /// Horizontal test in which touching counts. A patch of radius 2 and a circle of radius 3
    /// overlap at 5 m apart but not at 5.1 m.
    /// </summary>
    internal bool OverlapsCircle(Vector3 worldCenter, float radius)
    {
        var delta = transform.position - worldCenter;
        delta.y = 0f;
        float combined = _radius + Mathf.Max(0f, radius);
        return delta.sqrMagnitude <= combined * combined;
    }

    /// <summary>
    /// True only when the whole patch disc lies within the circle. For example, a 2 m patch whose
    /// centre is 1 m out fits inside a 3 m circle.
    /// </summary>
    internal bool IsInsideCircle(Vector3 worldCenter, float radius)
    {
        var delta = transform.position - worldCenter;
        delta.y = 0f;
        return delta.magnitude + _radius <= radius;
    }

    internal void ApplyEraseCircle(Vector3 worldCenter, float radius)
    {
        if (_znv == null || !_znv.IsValid()) return;
        if (!_znv.IsOwner()) _znv.ClaimOwnership();
        var zdo = _znv.GetZDO();
        // Checks ownership again so only the owner writes the ZDO. If the claim has not taken
        // effect, nothing changes.
        if (zdo == null || !_znv.IsOwner()) return;
        // Pulls in remote erase edits first so writing the string back does not discard them.
        SyncErase();
        var delta = worldCenter - transform.position;
        // Stores the centre as an offset from the patch. Returns early when an existing circle
        // already covers the new one.
        if (!AddEraseCircle(new Vector2(delta.x, delta.z), Mathf.Max(0.25f, radius))) return;

        _eraseData = SerializeEraseCircles();
        zdo.Set(KeyErase, _eraseData);
        BuildSets();
        // Only a complete generation that had instances and now shows none destroys the patch. A
        // partial scatter is kept.
        if (_generated != null && _complete && _generated.Count > 0 && _visibleCount == 0)
        {
            DestroyNetworked();
        }
    }

    private bool SyncErase()
    {
        var zdo = _znv != null && _znv.IsValid() ? _znv.GetZDO() : null;
        if (zdo == null) return false;
        string data = zdo.GetString(KeyErase, string.Empty);
        if (data == _eraseData) return false;
        LoadEraseData(data);
        return true;
    }

    private void LoadEraseData(string data)
    {
        _eraseData = data ?? string.Empty;
        _eraseCircles.Clear();
        // An empty string yields one entry with a single part, which is skipped. Malformed entries
        // and non-positive radii are dropped.
        foreach (string item in _eraseData.Split(';'))
        {
            string[] parts = item.Split(',');
            if (parts.Length == 3
                && float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
                && float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float z)
                && float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float radius)
                && radius > 0f)
            {
                _eraseCircles.Add(new EraseCircle { LocalCenter = new Vector2(x, z), Radius = radius });
            }
        }
    }

    private bool AddEraseCircle(Vector2 localCenter, float radius)
    {
        foreach (var circle in _eraseCircles)
        {
            // A new circle fully inside an existing one changes nothing. For example, with r 3 at
            // the origin, r 1 at (1,0) gives 1 + 1 <= 3, so it is rejected.
            if (Vector2.Distance(circle.LocalCenter, localCenter) + radius <= circle.Radius) return false;
        }
        // Existing circles that the new one fully contains become redundant and are removed.
        _eraseCircles.RemoveAll(circle => Vector2.Distance(circle.LocalCenter, localCenter) + circle.Radius <= radius);
        _eraseCircles.Add(new EraseCircle { LocalCenter = localCenter, Radius = radius });
        // New circles are appended, so trimming from index 0 drops the earliest ones.
        if (_eraseCircles.Count > MaxEraseCircles) _eraseCircles.RemoveRange(0, _eraseCircles.Count - MaxEraseCircles);
        return true;
    }

    private string SerializeEraseCircles()
    {
        var builder = new StringBuilder(_eraseCircles.Count * 24);
        foreach (var circle in _eraseCircles)
        {
            if (builder.Length > 0) builder.Append(';');
            // The round-trip format with the invariant culture lets every peer parse back exactly
            // the same floats, and keeps commas free for use as separators.
            builder.Append(circle.LocalCenter.x.ToString("R", CultureInfo.InvariantCulture)).Append(',');
            builder.Append(circle.LocalCenter.y.ToString("R", CultureInfo.InvariantCulture)).Append(',');
            builder.Append(circle.Radius.ToString("R", CultureInfo.InvariantCulture));
        }
        return builder.ToString();
    }

    private bool IsErased(Vector3 worldPoint)
    {
        if (_eraseCircles.Count == 0) return false;
        var delta = worldPoint - transform.position;
        var local = new Vector2(delta.x, delta.z);
        foreach (var circle in _eraseCircles)
        {
            // Points lying exactly on a circle edge count as erased.
            if ((local - circle.LocalCenter).sqrMagnitude <= circle.Radius * circle.Radius) return true;
        }
        return false;
    }

    private void Regenerate()
    {
        // Clears the schedule first. Each exit path below sets it again when a retry is needed.
        _regenerateAt = -1f;
        if (_znv == null || !_znv.IsValid() || _brush == null) return;
        if (!ClutterCatalog.TryGet(_brush.PrefabName, out var definition))
        {
            // The definition may not be registered yet, so the lookup is retried every RetryDelay.
            _regenerateAt = Time.time + RetryDelay;
            return;
        }
        _definition = definition;
        if (_count <= 0)
        {
            // Only the owner computes and stores the count, so all peers use one value. Others
            // wait for it to arrive.
            if (!_znv.IsOwner())
            {
                _regenerateAt = Time.time + RetryDelay;
                return;
            }
            _count = ComputeCount(definition, _radius);
            _znv.GetZDO().Set(KeyCount, _count);
        }

        // Given the same position, radius, count, seed and ground, every peer produces the same
        // instances.
        _generated = ClutterScatter.Generate(definition, transform.position, _radius, Mathf.Min(_count, MaxInstances), _seed, out _complete);
        // An incomplete scatter is retried up to MaxRetries times. Meanwhile, and after that, the
        // partial result is still shown.
        if (!_complete && _retries < MaxRetries)
        {
            _retries++;
            _regenerateAt = Time.time + RetryDelay;
        }
        BuildSets();
    }

    private void BuildSets()
    {
        // Clears earlier output first, so an early return leaves nothing drawn or spawned.
        _sets = null;
        _visibleCount = 0;
        if (_visuals != null)
        {
            Destroy(_visuals);
            _visuals = null;
        }
        if (_generated == null || _definition == null) return;

        var visible = new List<ClutterInstance>(_generated.Count);
        foreach (var item in _generated)
        {
            if (!IsErased(item.Position)) visible.Add(item);
        }
        _visibleCount = visible.Count;
        if (visible.Count == 0) return;

        // Definitions with a visual prefab skip instanced drawing entirely.
        if (_definition.Visual != null)
        {
            BuildVisuals(visible);
            return;
        }

        var min = visible[0].Position;
        var max = min;
        float maxScale = 0f;
        foreach (var instance in visible)
        {
            min = Vector3.Min(min, instance.Position);
            max = Vector3.Max(max, instance.Position);
            maxScale = Mathf.Max(maxScale, instance.Scale);
        }
        var meshes = _definition.Meshes;
        var sets = new DrawSet[meshes.Length];
        float reach = 0f;
        // Ceiling division. For example, 2500 instances give 3 batches of 1023, 1023 and 454.
        int batchCount = (visible.Count + MaxBatch - 1) / MaxBatch;
        for (int meshIndex = 0; meshIndex < meshes.Length; meshIndex++)
        {
            var source = meshes[meshIndex];
            var batches = new Matrix4x4[batchCount][];
            for (int batch = 0; batch < batchCount; batch++)
            {
                int offset = batch * MaxBatch;
                var matrices = new Matrix4x4[Mathf.Min(MaxBatch, visible.Count - offset)];
                for (int i = 0; i < matrices.Length; i++)
                {
                    var instance = visible[offset + i];
                    // Each mesh's own scale is multiplied by the instance scale. All meshes share
                    // the same instance order.
                    matrices[i] = Matrix4x4.TRS(instance.Position, instance.Rotation, source.Scale * instance.Scale);
                }
                batches[batch] = matrices;
            }
            sets[meshIndex] = new DrawSet { Source = source, Batches = batches, Total = visible.Count };
            reach = Mathf.Max(reach, source.Reach);
        }
        var center = (min + max) * 0.5f;
        // The sphere is centred on the box of instance positions and reaches its corner plus the
        // largest mesh reach times the largest scale. LateUpdate uses it for camera culling.
        _bounds = new BoundingSphere(center, Vector3.Distance(center, max) + reach * maxScale);
        _sets = sets;
    }

    private void BuildVisuals(List<ClutterInstance> visible)
    {
        _visuals = new GameObject("visuals");
        _visuals.transform.SetParent(transform, false);
        foreach (var instance in visible)
        {
            var visual = Instantiate(_definition.Visual, instance.Position, instance.Rotation, _visuals.transform);
            // The instance scale multiplies the prefab's own local scale rather than replacing it.
            visual.transform.localScale = _definition.Visual.transform.localScale * instance.Scale;
        }
    }

    /// <summary>
    /// Keep dense clutter at the game's grass density. The brush size is the patch area,
    /// so denser grass may freely use the vanilla amount for that area.
    /// </summary>
    private static int ComputeCount(ClutterDefinition definition, float radius)
    {
        // The count is area in grass-patch units times amount, game scale and config density. For
        // example, radius 4 with patch size 8 gives about 0.785; with Amount 40 and both factors
        // at 1, that is 31.4, rounded to 31 and clamped to 1..MaxInstances.
        var system = ClutterSystem.instance;
        float scale = system != null && system.m_amountScale > 0f ? system.m_amountScale : 1f;
        float patchSize = system != null ? Mathf.Max(0.5f, system.m_grassPatchSize) : 8f;
        float area = Mathf.PI * radius * radius / (patchSize * patchSize);
        return Mathf.Clamp(Mathf.RoundToInt(definition.Amount * scale * Mathf.Max(0.01f, MainConfig.clutterDensity.Value) * area), 1, MaxInstances);
    }

    private int CreateSeed()
    {
        var zdo = _znv != null && _znv.IsValid() ? _znv.GetZDO() : null;
        unchecked
        {
            // Mixes the ZDO uid hash, or the tick count when there is no ZDO, with the position
            // seed. The result is never 0, since 0 means no seed is stored.
            int value = 17;
            value = value * 31 + (zdo != null ? zdo.m_uid.GetHashCode() : Environment.TickCount);
            value = value * 31 + PositionSeed();
            return value != 0 ? value : 1;
        }
    }

    private int PositionSeed()
    {
        unchecked
        {
            int value = 17;
            value = value * 31 + (_brush != null ? _brush.PrefabName ?? string.Empty : string.Empty).GetStableHashCode();
            // Position is used in centimetres, so small float differences between peers after
            // rounding still give the same seed.
            value = value * 31 + Mathf.RoundToInt(transform.position.x * 100f);
            value = value * 31 + Mathf.RoundToInt(transform.position.y * 100f);
            value = value * 31 + Mathf.RoundToInt(transform.position.z * 100f);
            return value != 0 ? value : 1;
        }
    }

    /// <summary>
    /// One set per definition mesh. Batches follow the same instance order in every set, so a
    /// fraction draws the same instances for each mesh.
    /// </summary>
    private sealed class DrawSet
    {
        public ClutterMesh Source;
        public Matrix4x4[][] Batches;
        public int Total;
        /// <summary>
        /// A negative value tells LateUpdate that no fraction has been applied yet.
        /// </summary>
        public float Fraction = -1f;
    }

    private struct EraseCircle
    {
        /// <summary>
        /// Offset from the patch position on the XZ plane, so y holds the world z offset.
        /// </summary>
        public Vector2 LocalCenter;
        public float Radius;
    }
}

/// <summary>
/// Places clutter instances by spreading sample points over a disc, finding ground under each, and
/// optionally lifting them to a water surface.
/// </summary>
internal static class ClutterScatter
{
    /// <summary>
    /// Generation gives up when no sample has found ground after this many indices.
    /// </summary>
    private const int NoGroundAttempts = 32;

    internal static List<ClutterInstance> Generate(ClutterDefinition definition, Vector3 center, float radius, int count, int seed, out bool complete)
    {
        var result = new List<ClutterInstance>(count);
        complete = true;
        // Two random streams are used: one for the layout offsets and one seeded differently for
        // per-instance values.
        var layoutRandom = new System.Random(seed);
        double radialOffset = layoutRandom.NextDouble(), angleOffset = layoutRandom.NextDouble();
        var instanceRandom = new System.Random(seed * 397 ^ 1374496523);
        for (int i = 0; i < count; i++)
        {
            // Three values are drawn for every index before the ground test, so an instance's yaw,
            // scale and offset do not depend on whether earlier samples failed.
            float yaw = (float)(instanceRandom.NextDouble() * 360.0);
            float scale = Mathf.Lerp(definition.ScaleMin, definition.ScaleMax, (float)instanceRandom.NextDouble());
            float heightOffset = (float)((instanceRandom.NextDouble() * 2.0 - 1.0) * definition.RandomOffset);
            // Offset low-discrepancy points spread evenly without storing a list per clutter object.
            double radial = Math.Sqrt(Frac(radialOffset + (i + 1) * 0.7548776662466927)) * radius;
            double angle = Frac(angleOffset + (i + 1) * 0.5698402909980532) * Math.PI * 2.0;
            var sample = center + new Vector3((float)(Math.Cos(angle) * radial), 0f, (float)(Math.Sin(angle) * radial));
            if (!TryGetGround(sample, out var point, out var normal))
            {
                complete = false;
                // Stops once index 32 is reached with no ground found at all. A patch with some
                // successes keeps trying every index.
                if (result.Count == 0 && i >= NoGroundAttempts) break;
                continue;
            }
            if (definition.SnapToWater)
            {
                // Samples with no water above the ground are skipped when the definition needs
                // water.
                if (!TryGetWaterSurface(point, out float surface))
                {
                    complete = false;
                    continue;
                }
                point.y = surface;
            }
            point.y += heightOffset;
            var rotation = Quaternion.Euler(0f, yaw, 0f);
            // Tilts the yawed rotation to match the ground normal. The normal stays up when the
            // height fallback is used.
            if (definition.TerrainTilt) rotation = Quaternion.FromToRotation(Vector3.up, normal) * rotation;
            result.Add(new ClutterInstance { Position = point, Rotation = rotation, Scale = scale });
        }
        return result;
    }

    internal static bool TryGetGround(Vector3 input, out Vector3 point, out Vector3 normal)
    {
        point = input;
        normal = Vector3.up;
        // The mask is cached. A result of 0 means no such layer, which skips the raycast.
        if (_terrainMask < 0) _terrainMask = LayerMask.GetMask("terrain");
        // The ray starts 2000 m above the sample and reaches 3000 m below it.
        if (_terrainMask != 0 && Physics.Raycast(new Vector3(input.x, input.y + 2000f, input.z), Vector3.down, out var hit, 5000f, _terrainMask, QueryTriggerInteraction.Ignore))
        {
            point = hit.point;
            normal = hit.normal;
            return true;
        }
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(input, out float height))
        {
            point = new Vector3(input.x, height, input.z);
            return true;
        }
        return false;
    }

    private static bool TryGetWaterSurface(Vector3 ground, out float surface)
    {
        // A pond level is used only when it lies above the ground. Otherwise sea level applies if
        // the ground is below it.
        if (PondWater.TryGetWaterLevel(ground, out surface) && surface > ground.y) return true;
        if (ZoneSystem.instance != null && ground.y < ZoneSystem.instance.m_waterLevel)
        {
            surface = ZoneSystem.instance.m_waterLevel;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Keeps the fractional part, including for negatives: 2.3 gives 0.3 and -0.2 gives 0.8.
    /// </summary>
    private static double Frac(double value) => value - Math.Floor(value);

    private static int _terrainMask = -1;
}
