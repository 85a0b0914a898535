using HarmonyLib;
using Jotunn.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// When a finished pond is placed, it digs a hole and fills it to its level line from the vanilla water.
    /// </summary>
    internal sealed class PondWater : MonoBehaviour
    {
        internal const string PiecePrefix = "mm_place_pond_";
        private const string WaterMarkerName = "pond_water_01";
        private const string LevelMarkerName = "water_level";
        private const string VanillaLiquidName = "WaterLiquid";

        private static readonly int StateHash = StringExtensionMethods.GetStableHashCode("mdh_pond_state");
        private static readonly int LevelHash = StringExtensionMethods.GetStableHashCode("mdh_pond_level");
        private static readonly int FishStartHash = StringExtensionMethods.GetStableHashCode("mdh_pond_fish_start");
        private static readonly int UndoHash = StringExtensionMethods.GetStableHashCode("mdh_pond_undo");
        private const int ProfileSteps = 72;      // one every 5 degrees
        private const float FlatFraction = 0.35f; // of each direction's inner edge, flat at the water line

        private const float PondGap = 1f;     // metres of land between this pond and any other
        private const float Freeboard = 0.01f;        // how far the water sits below the ground around it
        private const float LiquidMargin = 2f;        // the water is a little wider than the hole
        private const float TerrainTimeout = 30f;
        private const float TerrainPoll = 0.5f;
        private const int StateNone = 0;
        private const int StatePlaced = 1;
        private const int StateDug = 2;
        private const int UndoVersion = 1;        // first int of UndoHash's data; bumped if the stored format changes
        private static readonly int AddSnowId = Shader.PropertyToID("_AddSnow");

        private static readonly AccessTools.FieldRef<LiquidVolume, List<float>> Depths =
            AccessTools.FieldRefAccess<LiquidVolume, List<float>>("m_depths");
        private static readonly AccessTools.FieldRef<LiquidVolume, object> MeshDataLock =
            AccessTools.FieldRefAccess<LiquidVolume, object>("m_meshDataLock");

        private static readonly List<PondWater> Loaded = new List<PondWater>();

        internal sealed class TerrainGuard
        {
            internal TerrainComp Comp;
            internal readonly List<int> HeightIndices = new List<int>();
            internal readonly List<float> Levels = new List<float>();
            internal readonly List<float> Smooths = new List<float>();
            internal readonly List<bool> Modified = new List<bool>();
            internal readonly List<int> PaintIndices = new List<int>();
            internal readonly List<Color> Colours = new List<Color>();
            internal readonly List<bool> Painted = new List<bool>();
        }

        public GameObject m_liquidPrefab;
        public float[] m_inner;    // inner edge at each of ProfileSteps directions, metres
        public float[] m_outer;    // outer edge at the same directions
        public float m_radius = 4f;    // widest inner edge, metres
        public float m_reach = 5f;     // widest outer edge, metres

        private ZNetView _nview;
        private Transform _marker;
        private Transform _levelMarker;
        private bool _started;
        private bool _building;
        private GameObject _water;

        // ----------------------------------------------------------------- setup

        /// <summary>
        /// Called once per prefab at start-up while the prefab is still clean.
        /// </summary>
        internal static void Setup(GameObject prefab)
        {
            Transform marker = FindChild(prefab.transform, WaterMarkerName);
            if (marker == null)
            {
                Jotunn.Logger.LogWarning("Pond \"" + prefab.name + "\" has no \"" + WaterMarkerName +
                                         "\" child; it will not dig or fill.");
                return;
            }

            GameObject vanilla = PrefabManager.Cache.GetPrefab<GameObject>(VanillaLiquidName);
            if (vanilla == null || vanilla.GetComponent<LiquidVolume>() == null)
            {
                Jotunn.Logger.LogWarning("Could not find the vanilla \"" + VanillaLiquidName +
                                         "\" prefab; ponds will dig but not fill.");
            }

            PondWater pond = prefab.GetComponent<PondWater>();
            if (pond == null)
            {
                pond = prefab.AddComponent<PondWater>();
            }

            // Used as m_reach when the profile cannot be built; otherwise overwritten by the
            // profile's widest outer edge.
            pond.m_reach = Reach(prefab);
            if (Profiles(prefab, out pond.m_inner, out pond.m_outer))
            {
                pond.m_radius = Mathf.Max(pond.m_inner);
                pond.m_reach = Mathf.Max(pond.m_outer);
            }
            else
            {
                pond.m_inner = pond.m_outer = null;
                // Without a mesh profile the dig is a circle at 80% of the mesh reach, e.g. reach
                // 5 gives radius 4.
                pond.m_radius = pond.m_reach * 0.8f;
            }
            if (FindChild(prefab.transform, LevelMarkerName) == null)
            {
                Jotunn.Logger.LogWarning("Pond \"" + prefab.name + "\" has no \"" + LevelMarkerName +
                                         "\" child; its water will settle just under the ground around it.");
            }

            if (vanilla != null && vanilla.GetComponent<LiquidVolume>() != null)
            {
                pond.m_liquidPrefab = CreateLiquidPrefab(prefab, marker, vanilla, pond.m_reach);
            }
            PondFish.Prefab();
        }

        /// <summary>
        /// How far the pond's meshes spread about its pivot: metres to the furthest edge.
        /// </summary>
        private static float Reach(GameObject prefab)
        {
            float reach = 0f;
            foreach (MeshFilter filter in prefab.GetComponentsInChildren<MeshFilter>(true))
            {
                if (filter.sharedMesh == null)
                {
                    continue;
                }
                reach = Mathf.Max(
                    reach, HorizontalReach(prefab.transform, filter.transform, filter.sharedMesh.bounds));
            }
            // 4 m when no mesh gives a positive reach.
            return reach > 0f ? reach : 4f;
        }

        /// <summary>
        /// The pond's two horizontal profiles: how far from the centre its inner edge lies (the dig) and how
        /// far its outer edge reaches (everything that stands or grows in or near it). False when no mesh
        /// could be sampled.
        /// </summary>
        private static bool Profiles(GameObject prefab, out float[] inner, out float[] outer)
        {
            inner = new float[ProfileSteps];
            outer = new float[ProfileSteps];
            for (int i = 0; i < ProfileSteps; i++)
            {
                inner[i] = float.MaxValue;
            }

            foreach (MeshFilter filter in prefab.GetComponentsInChildren<MeshFilter>(true))
            {
                Mesh mesh = filter.sharedMesh;
                if (mesh == null)
                {
                    continue;
                }
                // Vertex positions cannot be read from a non-readable mesh, so the whole profile
                // is given up, not just this mesh.
                if (!mesh.isReadable)
                {
                    return false;
                }
                foreach (Vector3 vertex in mesh.vertices)
                {
                    Vector3 local = prefab.transform.InverseTransformPoint(
                        filter.transform.TransformPoint(vertex));
                    float across = new Vector2(local.x, local.z).magnitude;
                    if (across < 0.5f)
                    {
                        continue; // the transition walls come to the centre below their level
                    }
                    // Bearing mapped to one of ProfileSteps bins; the modulo catches a turn of
                    // exactly 1 landing on ProfileSteps.
                    int direction = Mathf.FloorToInt(Turn(local.x, local.z) * ProfileSteps) % ProfileSteps;
                    inner[direction] = Mathf.Min(inner[direction], across);
                    outer[direction] = Mathf.Max(outer[direction], across);
                }
            }

            // A direction is known once any vertex landed in its bin; if none did, there is no
            // profile and Setup falls back to a circle.
            bool[] known = new bool[ProfileSteps];
            bool any = false;
            for (int i = 0; i < ProfileSteps; i++)
            {
                known[i] = inner[i] < float.MaxValue;
                any |= known[i];
            }
            if (!any)
            {
                return false;
            }
            // Fill the directions the meshes never reached, between the ones they did.
            for (int i = 0; i < ProfileSteps; i++)
            {
                if (known[i])
                {
                    continue;
                }
                // Walk both ways round the ring to the nearest known directions; this ends because
                // at least one is known.
                int before = 1;
                while (!known[(i - before + ProfileSteps) % ProfileSteps])
                {
                    before++;
                }
                int after = 1;
                while (!known[(i + after) % ProfileSteps])
                {
                    after++;
                }
                int lower = (i - before + ProfileSteps) % ProfileSteps;
                int upper = (i + after) % ProfileSteps;
                // Weight by distance to each neighbour. E.g. 1 step from the lower and 3 from the
                // upper gives t = 0.25, a quarter of the way to the upper.
                float t = (float)before / (before + after);
                inner[i] = Mathf.Lerp(inner[lower], inner[upper], t);
                outer[i] = Mathf.Lerp(outer[lower], outer[upper], t);
            }
            return true;
        }

        /// <summary>
        /// The bearing of a local point in turns: 0 at +X, rising towards +Z.
        /// </summary>
        private static float Turn(float x, float z)
        {
            float turn = Mathf.Atan2(z, x) / (2f * Mathf.PI);
            return turn < 0f ? turn + 1f : turn;
        }

        /// <summary>
        /// The profile's distance at an offset from the centre, linearly between the two nearest directions.
        /// </summary>
        private float Edge(float[] profile, float fallback, Vector3 offset)
        {
            if (profile == null || profile.Length != ProfileSteps)
            {
                return fallback;
            }
            // Offsets are in world space but profiles are in the prefab's own frame, so the pond's
            // rotation is undone first.
            Vector3 local = transform.InverseTransformDirection(new Vector3(offset.x, 0f, offset.z));
            // Bins are centred half a step in, so half a step is taken off before interpolating
            // between neighbouring bins.
            float exact = Turn(local.x, local.z) * ProfileSteps - 0.5f;
            int first = Mathf.FloorToInt(exact);
            float t = exact - first;
            // Adding ProfileSteps keeps the index positive when first is -1, just below bearing
            // zero.
            return Mathf.Lerp(profile[(first + ProfileSteps) % ProfileSteps],
                              profile[(first + 1) % ProfileSteps], t);
        }

        internal float InnerEdge(Vector3 offset)
        {
            return Edge(m_inner, m_radius, offset);
        }

        private float OuterEdge(Vector3 offset)
        {
            return Edge(m_outer, m_reach, offset);
        }

        private static float Across(Vector3 offset)
        {
            return new Vector2(offset.x, offset.z).magnitude;
        }

        // ------------------------------------------------------------ the water

        /// <summary>
        /// The vanilla water as a structure of its own: a copy of the vanilla <c>WaterLiquid</c> prefab with
        /// every piece component stripped.
        /// </summary>
        private static GameObject CreateLiquidPrefab(
            GameObject pondPrefab, Transform marker, GameObject vanilla, float reach)
        {
            // The liquid gets a name of its own from the pond's, e.g. mm_place_pond_a becomes
            // mm_pond_a_water.
            string name = pondPrefab.name.Replace("mm_place_", "mm_") + "_water";
            GameObject liquid = PrefabManager.Instance.CreateClonedPrefab(name, vanilla);
            if (liquid == null)
            {
                return null;
            }

            foreach (ZNetView netView in liquid.GetComponents<ZNetView>())
            {
                Object.DestroyImmediate(netView); // the prefab's own ZDO, not the structure's
            }
            foreach (WearNTear wearNTear in liquid.GetComponents<WearNTear>())
            {
                Object.DestroyImmediate(wearNTear);
            }
            foreach (Piece piece in liquid.GetComponents<Piece>())
            {
                Object.DestroyImmediate(piece);
            }

            // How far the water marker sits below the pivot, as a positive depth; zero if it sits
            // above.
            float depth = Mathf.Max(0f, -pondPrefab.transform.InverseTransformPoint(marker.position).y);
            LiquidVolume volume = liquid.GetComponent<LiquidVolume>();
            volume.m_liquidType = LiquidType.Water;
            volume.m_scale = 1f;
            // The grid is an even number of cells covering the reach plus margin on both sides.
            // E.g. reach 4.3 gives ceil(6.3) = 7, so 14 cells.
            volume.m_width = Mathf.CeilToInt(reach + LiquidMargin) * 2;
            // Room for the dug depth plus 3 m, rounded up.
            volume.m_maxDepth = Mathf.Ceil(depth) + 3f;
            // Starts empty; Fill sets the depths per grid point.
            volume.m_initialVolume = 0f;
            volume.m_groundLayer = LayerMask.GetMask("terrain");
            FitTrigger(liquid, volume, reach);
            WithoutSnow(liquid);
            return liquid;
        }

        /// <summary>
        /// No snow on standing water: any material carrying the ground shader's <c>_AddSnow</c> gets a private
        /// copy with it switched off.
        /// </summary>
        private static void WithoutSnow(GameObject prefab)
        {
            foreach (Renderer renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                Material[] materials = renderer.sharedMaterials;
                bool changed = false;
                for (int i = 0; i < materials.Length; i++)
                {
                    if (materials[i] == null || !materials[i].HasProperty(AddSnowId) ||
                        materials[i].GetFloat(AddSnowId) == 0f)
                    {
                        continue;
                    }
                    // A new material per renderer, so the shared vanilla material keeps its snow.
                    materials[i] = new Material(materials[i]) { name = materials[i].name + " (no snow)" };
                    materials[i].SetFloat(AddSnowId, 0f);
                    changed = true;
                }
                if (changed)
                {
                    renderer.sharedMaterials = materials;
                }
            }
        }

        /// <summary>
        /// The liquid's trigger, which is what keeps it and its shader animation alive, sized to the pond.
        /// </summary>
        private static void FitTrigger(GameObject liquid, LiquidVolume volume, float reach)
        {
            // The trigger spans the pond's diameter, but never more than the liquid grid.
            float diameter = Mathf.Min(reach * 2f, volume.m_width * volume.m_scale);
            foreach (BoxCollider box in liquid.GetComponentsInChildren<BoxCollider>(true))
            {
                if (!box.isTrigger)
                {
                    continue;
                }
                box.center = Vector3.zero;
                // Twice the max depth high, centred on the liquid, so it covers above and below
                // its origin.
                box.size = new Vector3(diameter, volume.m_maxDepth * 2f, diameter);
            }
        }

        /// <summary>
        /// How far from the root's pivot (x and z only, in the root's own frame) a child's mesh extends.
        /// Conservative: it takes the mesh's eight bound corners through the child's transform. Good enough
        /// to size a circular water surface that covers the pond's footprint.
        /// </summary>
        private static float HorizontalReach(Transform root, Transform child, Bounds bounds)
        {
            float reach = 0f;
            for (int corner = 0; corner < 8; corner++)
            {
                Vector3 point = bounds.center + Vector3.Scale(bounds.extents, new Vector3(
                    (corner & 1) == 0 ? -1f : 1f, (corner & 2) == 0 ? -1f : 1f, (corner & 4) == 0 ? -1f : 1f));
                Vector3 local = root.InverseTransformPoint(child.TransformPoint(point));
                reach = Mathf.Max(reach, new Vector2(local.x, local.z).magnitude);
            }
            return reach;
        }

        private static Transform FindChild(Transform root, string name)
        {
            foreach (Transform transform in root.GetComponentsInChildren<Transform>(true))
            {
                if (transform.name == name)
                {
                    return transform;
                }
            }
            return null;
        }

        // --------------------------------------------------------------- runtime

        private void Awake()
        {
            _nview = GetComponent<ZNetView>();
            _marker = FindChild(transform, WaterMarkerName);
            _levelMarker = FindChild(transform, LevelMarkerName);

            WearNTear wearNTear = GetComponent<WearNTear>();
            if (wearNTear != null)
            {
                wearNTear.m_onDestroyed += RestoreTerrain;
            }
        }

        private void Start()
        {
            _started = true;
            if (_nview != null && _nview.IsValid())
            {
                // Only live networked instances are listed; the placement ghost has no valid view
                // and so never counts as water or guarded ground.
                Loaded.Add(this);
            }
            // Covers a pond loaded already placed or dug, so the build resumes on load and on
            // every client.
            ResumeBuild();
        }

        private void OnDestroy()
        {
            Loaded.Remove(this);
        }

        /// <summary>
        /// The level of any pond water standing at <paramref name="point"/>, or false when none covers it.
        /// </summary>
        internal static bool TryGetWaterLevel(Vector3 point, out float level)
        {
            foreach (PondWater pond in Loaded)
            {
                if (pond == null || pond._marker == null || pond._nview == null || !pond._nview.IsValid() ||
                    pond._nview.GetZDO().GetInt(StateHash, 0) < StateDug)
                {
                    continue;
                }
                Vector3 offset = point - pond.transform.position;
                if (Across(offset) <= pond.InnerEdge(offset))
                {
                    level = pond._nview.GetZDO().GetFloat(LevelHash, 0f);
                    return true;
                }
            }
            level = 0f;
            return false;
        }

        /// <summary>
        /// Arms the dig once the piece has been placed by a builder.
        /// </summary>
        private void MarkPlaced()
        {
            // Arms only once: a pond already placed or dug keeps its state and its undo.
            if (_nview == null || !_nview.IsValid() || _nview.GetZDO().GetInt(StateHash, 0) != StateNone)
            {
                return;
            }
            _nview.GetZDO().Set(StateHash, StatePlaced, false);
            // Before Start, Start runs ResumeBuild itself.
            if (_started)
            {
                ResumeBuild();
            }
        }

        private void ResumeBuild()
        {
            // Not run twice, not after the water is in, and never without the water marker.
            if (_building || _water != null || _marker == null || _nview == null || !_nview.IsValid())
            {
                return;
            }
            if (_nview.GetZDO().GetInt(StateHash, 0) >= StatePlaced)
            {
                StartCoroutine(Build());
            }
        }

        private IEnumerator Build()
        {
            _building = true;
            yield return null; // let ZDO sync and the world finish settling first

            float[] previous = null;
            float giveUp = Time.time + TerrainTimeout;
            // Gives up after TerrainTimeout seconds; the pond is then left dug but without water
            // until it is next loaded.
            while (_nview.IsValid() && Time.time < giveUp)
            {
                ZDO zdo = _nview.GetZDO();
                // Only the owner digs; others wait for the state to turn to dug through the ZDO.
                if (zdo.GetInt(StateHash, 0) == StatePlaced)
                {
                    if (_nview.IsOwner())
                    {
                        // Frozen on the instance that did the work, so a late joiner is given the spawn time
                        // instead of being handed a whole school at once.
                        zdo.Set(LevelHash, WaterLevel());
                        zdo.Set(FishStartHash, (long)(ZNet.instance.GetTimeSeconds() * 1000.0));
                        zdo.Set(UndoHash, Dig());
                        // The state is written last, so anyone who sees it dug already has the
                        // level, fish start time and undo.
                        zdo.Set(StateHash, StateDug, false);
                    }
                    yield return new WaitForSeconds(TerrainPoll);
                    continue;
                }

                // Every instance that sees the piece lets the water up once the ground has settled.
                if (ZNet.instance != null && ZNet.instance.IsDedicated())
                {
                    break; // the liquid is a client visual; without it there is nothing to fill
                }
                float level = zdo.GetFloat(LevelHash, 0f);
                float[] ground = SampleGround();
                // Two samples in a row are needed, and they must agree, before filling, so the
                // water does not come up over ground still being rebuilt.
                if (ground != null && previous != null && Settled(previous, ground) && IsDug(ground, level))
                {
                    Fill(ground, level);
                    break;
                }
                previous = ground;
                yield return new WaitForSeconds(TerrainPoll);
            }
            _building = false;
        }

        // --------------------------------------------------------------- level

        /// <summary>
        /// A level the whole of the inside of the pond can sit under: the level marker's line (or just under
        /// the pond's pivot without one), taken down to the lowest ground along the pond's inner edge, with a
        /// little freeboard.
        /// </summary>
        private float WaterLevel()
        {
            Vector3 at = transform.position;
            // The pivot-based line sits Freeboard under the pivot.
            float line = _levelMarker != null ? _levelMarker.position.y : transform.position.y - Freeboard;
            float lowest = float.MaxValue;
            for (int i = 0; i < ProfileSteps; i++)
            {
                float angle = i * Mathf.PI * 2f / ProfileSteps;
                Vector3 outward = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                Vector3 point = at + outward * InnerEdge(outward);
                // Directions with no ground height are skipped; if none have one, the level is the
                // marker line alone.
                if (ZoneSystem.instance.GetGroundHeight(point, out float height))
                {
                    lowest = Mathf.Min(lowest, height);
                }
            }
            float level = Mathf.Min(line, lowest - Freeboard);
            // Never below the marker, the bottom of the dug bed.
            return Mathf.Max(level, _marker.position.y);
        }

        // --------------------------------------------------------- terrain dig

        /// <summary>
        /// Lowers every vertex of every nearby heightmap that lies inside the pond down to its floor, and
        /// bares the ground there. This writes into the terrain's own modification arrays, saves them and
        /// pokes the heightmap, so saving, multiplayer sync, grass and minimap refresh are all done the way
        /// they are everywhere else. Returns the changes it made so the pond can put them back if it is ripped
        /// up (<see cref="RestoreTerrain"/>); an empty patch says the pond cut no ground.
        /// </summary>
        private byte[] Dig()
        {
            Vector3 center = transform.position;
            float floor = _marker.position.y;
            float radius = m_radius;
            float minLevel = MyDirtyHoeMod.Min();
            float maxLevel = MyDirtyHoeMod.Max();
            List<ZPackage> changes = new List<ZPackage>();

            foreach (Heightmap heightmap in Heightmap.GetAllHeightmaps())
            {
                if (heightmap == null || heightmap.IsDistantLod)
                {
                    continue;
                }
                Vector3 hp = heightmap.transform.position;
                float half = heightmap.m_width * heightmap.m_scale * 0.5f;
                // Skip heightmaps whose square does not overlap the pond's square of radius
                // m_radius.
                if (hp.x + half < center.x - radius || hp.x - half > center.x + radius ||
                    hp.z + half < center.z - radius || hp.z - half > center.z + radius)
                {
                    continue;
                }

                TerrainComp comp = heightmap.GetAndCreateTerrainCompiler();
                // An uninitialised compiler has no arrays to write into yet; such a heightmap is
                // left undug and is not recorded.
                if (comp == null || !Terrain_Comp.Initialized(comp))
                {
                    continue;
                }
                ZNetView nview = Terrain_Comp.NView(comp);
                if (nview == null || !nview.IsValid())
                {
                    continue;
                }
                if (!nview.IsOwner())
                {
                    // Ownership is taken so the writes below are kept.
                    nview.ClaimOwnership(); // writes to a ZDO this instance does not own are thrown away on sync
                }

                float[] level = Terrain_Comp.LevelDelta(comp);
                // The terrain stores deltas, not heights: level[index] is added to the base, so
                // the cut is (target - ground) plus the smooth delta folded in, since smooth is
                // zeroed next. E.g. ground 3.0, target 1.2, smooth 0.2: level gains -1.6 and the
                // vertex lands at 1.2. The result is clamped to the mod's own level range, so a
                // very deep floor may stop short of it.
                float[] smooth = Terrain_Comp.SmoothDelta(comp);
                bool[] modified = Terrain_Comp.ModifiedHeight(comp);
                bool[] paintModified = Terrain_Comp.ModifiedPaint(comp);
                Color[] paint = Terrain_Comp.PaintMask(comp);
                int vertices = Terrain_Comp.Width(comp) + 1;
                int halfCells = heightmap.m_width / 2;

                // What this pass changes, for RestoreTerrain to put back when the pond is ripped up. Read
                // before the change, so each entry holds what the vertex had.
                ZPackage heights = new ZPackage();
                int heightCount = 0;
                ZPackage tints = new ZPackage();
                int tintCount = 0;

                heightmap.WorldToVertex(
                    new Vector3(center.x - radius, 0f, center.z - radius), out int x0, out int z0);
                heightmap.WorldToVertex(
                    new Vector3(center.x + radius, 0f, center.z + radius), out int x1, out int z1);
                // Vertex ranges are clamped to the grid, so a pond over a border is split across
                // heightmaps, each handling its own part.
                for (int z = Mathf.Max(z0, 0); z <= Mathf.Min(z1, vertices - 1); z++)
                {
                    for (int x = Mathf.Max(x0, 0); x <= Mathf.Min(x1, vertices - 1); x++)
                    {
                        Vector3 offset = new Vector3(
                            hp.x + (x - halfCells) * heightmap.m_scale - center.x,
                            0f,
                            hp.z + (z - halfCells) * heightmap.m_scale - center.z);
                        float edge = InnerEdge(offset);
                        // A ratio to the inner edge in this direction, so 1 is the edge whatever
                        // the pond's shape.
                        float across = Across(offset) / edge;
                        if (across > 1f)
                        {
                            continue;
                        }
                        int index = z * vertices + x;
                        float ground = heightmap.GetHeight(x, z);
                        // The floor is in world space and heights are relative to the heightmap's
                        // own y, so the target is taken in the same frame as GetHeight.
                        float wanted = floor - hp.y;
                        // Within FlatFraction of the edge distance the bed is flat at the floor;
                        // beyond it SmoothStep eases from floor back to the ground, reaching it
                        // exactly at the edge. E.g. across 0.35 gives the floor, across 0.675
                        // gives halfway, across 1 gives the ground.
                        float target = across <= FlatFraction
                            ? wanted
                            : Mathf.Lerp(wanted, ground, Mathf.SmoothStep(0f, 1f, (across - FlatFraction) / (1f - FlatFraction)));
                        // Only lowers: vertices already at or below the target (within 5 mm) are
                        // left alone and not recorded, so the undo holds only real cuts.
                        if (target >= ground - 0.005f)
                        {
                            continue;
                        }
                        // Each entry is index, level, smooth, modified, in that order;
                        // RestoreTerrain reads them back in the same order, so both must change
                        // together.
                        heights.Write(index);
                        heights.Write(level[index]);
                        heights.Write(smooth[index]);
                        heights.Write(modified[index]);
                        heightCount++;
                        level[index] = Mathf.Clamp(level[index] + (target - ground) + smooth[index], minLevel, maxLevel);
                        smooth[index] = 0f;
                        modified[index] = true;
                    }
                }

                // Bare the ground the hole cuts into with the vanilla dirt paint, keeping each vertex's
                // old paint for the undo.
                heightmap.WorldToVertexMask(
                    new Vector3(center.x - radius, 0f, center.z - radius), out x0, out z0);
                heightmap.WorldToVertexMask(
                    new Vector3(center.x + radius, 0f, center.z + radius), out x1, out z1);
                for (int z = Mathf.Max(z0, 0); z <= Mathf.Min(z1, vertices - 1); z++)
                {
                    for (int x = Mathf.Max(x0, 0); x <= Mathf.Min(x1, vertices - 1); x++)
                    {
                        int index = z * vertices + x;
                        // Paint cells sit half a vertex off the height grid, hence the extra 0.5
                        // step on both axes.
                        Vector3 offset = new Vector3(
                            hp.x + (x - halfCells - 0.5f) * heightmap.m_scale - center.x,
                            0f,
                            hp.z + (z - halfCells - 0.5f) * heightmap.m_scale - center.z);
                        if (Across(offset) > InnerEdge(offset) || index >= paint.Length)
                        {
                            continue;
                        }
                        // Each entry is index, r, g, b, a, modified; RestoreTerrain reads them
                        // back in this order.
                        tints.Write(index);
                        tints.Write(paint[index].r);
                        tints.Write(paint[index].g);
                        tints.Write(paint[index].b);
                        tints.Write(paint[index].a);
                        tints.Write(paintModified[index]);
                        tintCount++;
                        // An unmodified cell's stored paint is not what shows, so the live mask is
                        // used as the starting colour; only its alpha is kept, under the dirt
                        // colours.
                        Color before = paintModified[index] ? paint[index] : heightmap.GetPaintMask(x, z);
                        Color dirt = Heightmap.m_paintMaskDirt;
                        paint[index] = new Color(dirt.r, dirt.g, dirt.b, before.a);
                        paintModified[index] = true;
                    }
                }

                // Save before Poke so the rebuilt heightmap and the synced ZDO both see the
                // changed arrays.
                Terrain_Comp.Save(comp, false);
                heightmap.Poke(0, false);

                // One package per heightmap: its position (used to find it again on restore), then
                // heights and paint, each as a count and a package.
                ZPackage change = new ZPackage();
                change.Write(hp);
                change.Write(heightCount);
                change.Write(heights);
                change.Write(tintCount);
                change.Write(tints);
                changes.Add(change);
            }

            // Lift the grass already growing there.
            if (ClutterSystem.instance != null)
            {
                // Grass inside the dig radius is cleared and regrown against the new ground.
                ClutterSystem.instance.ResetGrass(center, radius);
            }

            // Stored layout: version, heightmap count, then one package per heightmap. A different
            // version is ignored on restore.
            ZPackage undo = new ZPackage();
            undo.Write(UndoVersion);
            undo.Write(changes.Count);
            foreach (ZPackage change in changes)
            {
                undo.Write(change);
            }
            return undo.GetArray();
        }

        /// <summary>
        /// Puts back the ground the pond's dig changed, by the same route the dig took.
        /// </summary>
        private void RestoreTerrain()
        {
            // Nothing to put back when the ZDO holds no undo, e.g. the pond was never dug.
            byte[] stored = _nview != null && _nview.IsValid()
                ? _nview.GetZDO().GetByteArray(UndoHash) : null;
            if (stored == null)
            {
                return;
            }
            ZPackage undo = new ZPackage(stored);
            if (undo.ReadInt() != UndoVersion)
            {
                return; // a pond of some other version: nothing known to undo with
            }
            int heightmapCount = undo.ReadInt();
            for (int i = 0; i < heightmapCount; i++)
            {
                ZPackage change = undo.ReadPackage();
                Vector3 position = change.ReadVector3();
                Heightmap heightmap = Heightmap.FindHeightmap(position);
                TerrainComp comp = heightmap != null ? heightmap.GetAndCreateTerrainCompiler() : null;
                ZNetView nview = comp != null && Terrain_Comp.Initialized(comp)
                    ? Terrain_Comp.NView(comp) : null;
                // A heightmap not loaded now is skipped for good; its undo entry is not kept.
                if (nview == null || !nview.IsValid())
                {
                    Jotunn.Logger.LogWarning("Could not put back the terrain under a removed pond at " + position +
                                             "; that part of the ground isn't loaded.");
                    continue;
                }
                if (!nview.IsOwner())
                {
                    nview.ClaimOwnership();
                }

                float[] level = Terrain_Comp.LevelDelta(comp);
                float[] smooth = Terrain_Comp.SmoothDelta(comp);
                bool[] modified = Terrain_Comp.ModifiedHeight(comp);
                int heightCount = change.ReadInt();
                ZPackage heights = change.ReadPackage();
                for (int j = 0; j < heightCount; j++)
                {
                    int index = heights.ReadInt();
                    float wasLevel = heights.ReadSingle();
                    float wasSmooth = heights.ReadSingle();
                    bool wasModified = heights.ReadBool();
                    // Stored indices are checked against the current arrays, so a heightmap of a
                    // different size cannot be written past.
                    if (index < 0 || index >= level.Length)
                    {
                        continue;
                    }
                    level[index] = wasLevel;
                    smooth[index] = wasSmooth;
                    modified[index] = wasModified;
                }
                bool[] paintModified = Terrain_Comp.ModifiedPaint(comp);
                Color[] paint = Terrain_Comp.PaintMask(comp);
                int tintCount = change.ReadInt();
                ZPackage tints = change.ReadPackage();
                for (int j = 0; j < tintCount; j++)
                {
                    int index = tints.ReadInt();
                    Color wasPaint = new Color(
                        tints.ReadSingle(), tints.ReadSingle(), tints.ReadSingle(), tints.ReadSingle());
                    bool wasModified = tints.ReadBool();
                    if (index < 0 || index >= paint.Length)
                    {
                        continue;
                    }
                    paint[index] = wasPaint;
                    paintModified[index] = wasModified;
                }
                Terrain_Comp.Save(comp, false);
                heightmap.Poke(0, false);
            }

            if (ClutterSystem.instance != null)
            {
                ClutterSystem.instance.ResetGrass(transform.position, m_radius);
            }
            // Clears remembered terrain undo inside the pond's reach once its ground has been put
            // back.
            TerrainUndo.Forget(transform.position, m_reach);
        }

        /// <summary>
        /// Captures the heights and paint of every loaded pond's ground on a heightmap before a terrain
        /// operation runs, so that <see cref="Restore(TerrainGuard)"/> can put them back afterwards.
        /// </summary>
        internal static TerrainGuard Guard(TerrainComp comp)
        {
            // Captured before each terrain operation; null when no loaded pond reaches this
            // heightmap, which Restore treats as nothing touched.
            Heightmap heightmap = comp != null && Terrain_Comp.Initialized(comp)
                ? Terrain_Comp.Hmap(comp) : null;
            if (heightmap == null)
            {
                return null;
            }
            TerrainGuard guard = null;
            foreach (PondWater pond in Loaded)
            {
                if (pond != null && pond._nview != null && pond._nview.IsValid())
                {
                    pond.AddToGuard(comp, heightmap, ref guard);
                }
            }
            return guard;
        }

        /// <summary>
        /// Adds every vertex of the heightmap within this pond's outer edge to the guard, creating it on the
        /// first one.
        /// </summary>
        private void AddToGuard(TerrainComp comp, Heightmap heightmap, ref TerrainGuard guard)
        {
            Vector3 center = transform.position;
            Vector3 hp = heightmap.transform.position;
            float reach = m_reach;
            int vertices = Terrain_Comp.Width(comp) + 1;
            int halfCells = heightmap.m_width / 2;
            float[] level = Terrain_Comp.LevelDelta(comp);
            float[] smooth = Terrain_Comp.SmoothDelta(comp);
            bool[] modified = Terrain_Comp.ModifiedHeight(comp);
            Color[] paint = Terrain_Comp.PaintMask(comp);
            bool[] paintModified = Terrain_Comp.ModifiedPaint(comp);

            heightmap.WorldToVertex(
                new Vector3(center.x - reach, 0f, center.z - reach), out int x0, out int z0);
            heightmap.WorldToVertex(
                new Vector3(center.x + reach, 0f, center.z + reach), out int x1, out int z1);
            for (int z = Mathf.Max(z0, 0); z <= Mathf.Min(z1, vertices - 1); z++)
            {
                for (int x = Mathf.Max(x0, 0); x <= Mathf.Min(x1, vertices - 1); x++)
                {
                    Vector3 offset = new Vector3(
                        hp.x + (x - halfCells) * heightmap.m_scale - center.x,
                        0f,
                        hp.z + (z - halfCells) * heightmap.m_scale - center.z);
                    // The guard covers the whole outer edge, wider than the dig, so the rim and
                    // the pond's own ground stay as dug.
                    if (Across(offset) > OuterEdge(offset))
                    {
                        continue;
                    }
                    int index = z * vertices + x;
                    // Created on the first guarded vertex, so heightmaps with no pond nearby cost
                    // no allocation.
                    if (guard == null)
                    {
                        guard = new TerrainGuard { Comp = comp };
                    }
                    guard.HeightIndices.Add(index);
                    guard.Levels.Add(level[index]);
                    guard.Smooths.Add(smooth[index]);
                    guard.Modified.Add(modified[index]);
                }
            }

            heightmap.WorldToVertexMask(
                new Vector3(center.x - reach, 0f, center.z - reach), out x0, out z0);
            heightmap.WorldToVertexMask(
                new Vector3(center.x + reach, 0f, center.z + reach), out x1, out z1);
            for (int z = Mathf.Max(z0, 0); z <= Mathf.Min(z1, vertices - 1); z++)
            {
                for (int x = Mathf.Max(x0, 0); x <= Mathf.Min(x1, vertices - 1); x++)
                {
                    int index = z * vertices + x;
                    Vector3 offset = new Vector3(
                        hp.x + (x - halfCells - 0.5f) * heightmap.m_scale - center.x,
                        0f,
                        hp.z + (z - halfCells - 0.5f) * heightmap.m_scale - center.z);
                    if (Across(offset) > OuterEdge(offset) || index >= paint.Length)
                    {
                        continue;
                    }
                    if (guard == null)
                    {
                        guard = new TerrainGuard { Comp = comp };
                    }
                    guard.PaintIndices.Add(index);
                    guard.Colours.Add(paint[index]);
                    guard.Painted.Add(paintModified[index]);
                }
            }
        }

        internal static bool Restore(TerrainGuard guard)
        {
            return Restore(guard, out _);
        }

        /// <summary>
        /// Puts guarded pond vertices back after a vanilla terrain operation. Returns whether an operation
        /// touched that ground and how many heightmap vertices it would have lowered or raised.
        /// </summary>
        internal static bool Restore(TerrainGuard guard, out int restoredHeights)
        {
            restoredHeights = 0;
            if (guard == null || guard.Comp == null || !Terrain_Comp.Initialized(guard.Comp))
            {
                return false;
            }
            bool attempted = false;
            float[] level = Terrain_Comp.LevelDelta(guard.Comp);
            float[] smooth = Terrain_Comp.SmoothDelta(guard.Comp);
            bool[] modified = Terrain_Comp.ModifiedHeight(guard.Comp);
            for (int i = 0; i < guard.HeightIndices.Count; i++)
            {
                int index = guard.HeightIndices[i];
                // Counted only when the operation changed a value; all guarded vertices are
                // written back either way.
                if (level[index] != guard.Levels[i] || smooth[index] != guard.Smooths[i] ||
                    modified[index] != guard.Modified[i])
                {
                    attempted = true;
                    restoredHeights++;
                }
                // Overlapping ponds may guard the same index twice; both entries hold the same
                // pre-operation value, so writing both is harmless.
                level[index] = guard.Levels[i];
                smooth[index] = guard.Smooths[i];
                modified[index] = guard.Modified[i];
            }

            Color[] paint = Terrain_Comp.PaintMask(guard.Comp);
            bool[] paintModified = Terrain_Comp.ModifiedPaint(guard.Comp);
            for (int i = 0; i < guard.PaintIndices.Count; i++)
            {
                int index = guard.PaintIndices[i];
                attempted |= paint[index] != guard.Colours[i] || paintModified[index] != guard.Painted[i];
                paint[index] = guard.Colours[i];
                paintModified[index] = guard.Painted[i];
            }
            return attempted;
        }

        internal static void ShowProtected()
        {
            // Messages are at most one per ProtectedMessageInterval seconds, so a held tool does
            // not spam.
            if (Player.m_localPlayer == null ||
                (_protectedMessageAt >= 0f && Time.time - _protectedMessageAt < ProtectedMessageInterval))
            {
                return;
            }
            _protectedMessageAt = Time.time;
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, "$mm_pond_protected");
        }

        private static void TellProtected(long peer)
        {
            // The operation's sender gets the message, locally or through the routed RPC; sender 0
            // means unknown and nobody is told.
            if (peer == ZDOMan.GetSessionID())
            {
                ShowProtected();
            }
            else if (peer != 0L && ZRoutedRpc.instance != null)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(peer, ProtectedRpc);
            }
        }

        // ------------------------------------------------------------ filling

        private LiquidVolume LiquidTemplate
        {
            get { return m_liquidPrefab != null ? m_liquidPrefab.GetComponent<LiquidVolume>() : null; }
        }

        private Vector3 WaterPosition
        {
            get { return transform.position; }
        }

        /// <summary>
        /// The ground height under each of the liquid's grid points inside the pond (NaN outside it), or null
        /// when there is no liquid or some of that ground isn't there yet.
        /// </summary>
        private float[] SampleGround()
        {
            LiquidVolume template = LiquidTemplate;
            if (template == null)
            {
                return null;
            }
            Vector3 origin = WaterPosition;
            int side = template.m_width + 1;
            float start = template.m_width * template.m_scale * -0.5f;
            float top = origin.y + template.m_maxDepth;
            int mask = template.m_groundLayer.value;
            float[] ground = new float[side * side];
            for (int z = 0; z < side; z++)
            {
                for (int x = 0; x < side; x++)
                {
                    int index = z * side + x;
                    ground[index] = float.NaN;
                    Vector3 from = new Vector3(
                        origin.x + start + x * template.m_scale, top, origin.z + start + z * template.m_scale);
                    // The grid border is always dry, and only points inside the inner edge are
                    // sampled.
                    if (x == 0 || z == 0 || x == side - 1 || z == side - 1 ||
                        Across(from - origin) > InnerEdge(from - origin))
                    {
                        continue;
                    }
                    if (!Physics.Raycast(from, Vector3.down, out RaycastHit hit, template.m_maxDepth * 2f, mask))
                    {
                        // One missed ray means that ground is not loaded yet; the whole sample is
                        // dropped and retried.
                        return null;
                    }
                    ground[index] = hit.point.y;
                }
            }
            return ground;
        }

        /// <summary>
        /// Whether no sampled point moved by more than the freeboard between two samples.
        /// </summary>
        private static bool Settled(float[] previous, float[] ground)
        {
            for (int i = 0; i < ground.Length; i++)
            {
                // Points outside the pond are NaN in both samples and ignored.
                if (!float.IsNaN(ground[i]) && Mathf.Abs(ground[i] - previous[i]) > Freeboard)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Whether the ground at the pond's centre already lies well under the water level.
        /// </summary>
        private bool IsDug(float[] ground, float level)
        {
            int side = LiquidTemplate.m_width + 1;
            // The centre grid point, which sits on the pond's pivot because the grid is centred on
            // it.
            float middle = ground[side / 2 * side + side / 2];
            // At least 10 cm under the level, so the water is not let in before the dig has
            // reached the ground here.
            return !float.IsNaN(middle) && middle < level - 0.1f;
        }

        /// <summary>
        /// Puts the liquid in and fills every grid point below the level up to it, then lets the fish in.
        /// </summary>
        private void Fill(float[] ground, float level)
        {
            _water = Object.Instantiate(m_liquidPrefab, WaterPosition, Quaternion.identity, transform);
            LiquidVolume volume = _water.GetComponent<LiquidVolume>();
            // The liquid's mesh data is guarded by its own lock, so depths are written under it.
            lock (MeshDataLock(volume))
            {
                List<float> depths = Depths(volume);
                for (int i = 0; i < ground.Length && i < depths.Count; i++)
                {
                    // Depth is level minus ground where ground is lower; everywhere else,
                    // including outside the pond, it is zero.
                    depths[i] = !float.IsNaN(ground[i]) && ground[i] < level ? level - ground[i] : 0f;
                }
            }
            ZDO zdo = _nview.GetZDO();
            PondFish.Spawn(this, level, _marker.position.y, zdo.m_uid.GetHashCode(),
                           zdo.GetLong(FishStartHash, 0L) / 1000.0);
        }

        private static long _operationSender;
        private static float _protectedMessageAt = -1f;
        private const float ProtectedMessageInterval = 0.5f;
        private const string ProtectedRpc = "MDH_PondProtected";

        [HarmonyPatch(typeof(Game), "Start")]
        private static class Game_Start_Patch
        {
            private static void Prefix()
            {
                ZRoutedRpc.instance?.Register(
                    ProtectedRpc, _ => ShowProtected());
            }
        }

        [HarmonyPatch(typeof(TerrainComp), "RPC_ApplyOperation")]
        private static class TerrainComp_RPC_ApplyOperation_Patch
        {
            /// <summary>
            /// The sender is kept for the nested InternalDoOperation postfix, to know who to tell.
            /// </summary>
            private static void Prefix(long sender)
            {
                _operationSender = sender;
            }

            /// <summary>
            /// A finalizer runs even if the operation throws, so a stale sender is never blamed for
            /// a later local edit.
            /// </summary>
            private static void Finalizer()
            {
                _operationSender = 0L;
            }
        }

        [HarmonyPatch(typeof(TerrainComp), "InternalDoOperation")]
        private static class TerrainComp_InternalDoOperation_Patch
        {
            /// <summary>
            /// The pond ground is captured before any vanilla operation and put back straight after
            /// it.
            /// </summary>
            private static void Prefix(TerrainComp __instance, out TerrainGuard __state)
            {
                __state = Guard(__instance);
            }

            private static void Postfix(TerrainGuard __state)
            {
                if (Restore(__state))
                {
                    TellProtected(_operationSender);
                }
            }
        }

        [HarmonyPatch(typeof(ZNetScene), "OnZDODestroyed")]
        private static class ZNetScene_OnZDODestroyed_Patch
        {
            private static void Prefix(ZNetScene __instance, ZDO zdo)
            {
                // Remembered terrain undo over a destroyed pond is cleared as its ZDO goes.
                ZNetView view = __instance.FindInstance(zdo);
                PondWater pond = view != null ? view.GetComponent<PondWater>() : null;
                if (pond != null)
                {
                    TerrainUndo.Forget(pond.transform.position, pond.m_reach);
                }
            }
        }

        /// The soft check: the ghost goes invalid where the finished hole wouldn't fit. The hard
        /// check is in TryPlacePiece; this makes it visible before the click.
        [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
        private static class Player_UpdatePlacementGhost_Patch
        {
            private static void Postfix(Player __instance, GameObject ___m_placementGhost)
            {
                // Only the local player's ghost is checked.
                PondWater ghost = __instance == Player.m_localPlayer ? GhostPond(___m_placementGhost) : null;
                if (ghost != null && ghost.Blocked() != null)
                {
                    ___m_placementGhost.GetComponent<Piece>().SetInvalidPlacementHeightlight(true);
                }
            }
        }

        /// The hard check: the click is refused outright where the finished pond wouldn't fit.
        [HarmonyPatch(typeof(Player), "TryPlacePiece")]
        private static class Player_TryPlacePiece_Patch
        {
            private static bool Prefix(Player __instance, GameObject ___m_placementGhost, ref bool __result)
            {
                PondWater ghost = GhostPond(___m_placementGhost);
                string why = ghost != null ? ghost.Blocked() : null;
                if (why == null)
                {
                    // Placement goes on as normal for anything but a pond, or a pond that fits.
                    return true;
                }
                __instance.Message(MessageHud.MessageType.Center, why);
                __result = false;
                return false;
            }
        }

        /// A builder's placement arms the dig.
        [HarmonyPatch(typeof(Piece), "SetCreator")]
        private static class Piece_SetCreator_Patch
        {
            private static void Postfix(Piece __instance)
            {
                PondWater pond = __instance.GetComponent<PondWater>();
                if (pond != null)
                {
                    pond.MarkPlaced();
                }
            }
        }

        private static PondWater GhostPond(GameObject ghost)
        {
            return ghost != null && ghost.activeInHierarchy ? ghost.GetComponent<PondWater>() : null;
        }

        /// <summary>
        /// Why this pond can't go in at its ghost's spot, or null when it fits: too close to another pond,
        /// or over a tree, a rock or another building.
        /// </summary>
        private string Blocked()
        {
            List<Piece> pieces = new List<Piece>();
            // The radius reaches any pond whose outer edge could come within the gap; the extra 10
            // m leaves room for reach larger than this pond's.
            Piece.GetAllPiecesInRadius(transform.position, m_reach * 2f + PondGap + 10f, pieces);
            foreach (Piece piece in pieces)
            {
                PondWater other = piece.GetComponent<PondWater>();
                if (other == null || other == this)
                {
                    continue;
                }
                Vector3 offset = other.transform.position - transform.position;
                // Uses the outer edge of each pond facing the other, plus PondGap of land between
                // them.
                if (Across(offset) < OuterEdge(offset) + other.OuterEdge(-offset) + PondGap)
                {
                    return "$msg_needspace";
                }
            }
            Vector3 position = transform.position;
            foreach (Collider collider in Physics.OverlapCapsule(
                position + Vector3.down * 2f, position + Vector3.up * 3f, m_reach, BlockerMask))
            {
                // The pond's own colliders never block it.
                if (collider.transform.IsChildOf(transform))
                {
                    continue;
                }
                // Only what comes within the pond's outer edge counts.
                Vector3 offset = collider.bounds.ClosestPoint(position) - position;
                if (Across(offset) > OuterEdge(offset))
                {
                    continue;
                }
                string blocked = Blocker(collider);
                if (blocked != null)
                {
                    return blocked;
                }
            }
            return null;
        }

        /// <summary>
        /// The thing a collider belongs to, if it's one a pond may not stand on: a tree, a rock (vanilla or
        /// modded), or another building. Null for ground and everything else.
        /// </summary>
        private static string Blocker(Collider collider)
        {
            if (collider.GetComponentInParent<TreeBase>() != null ||
                collider.GetComponentInParent<TreeLog>() != null)
            {
                return "$mm_pond_blocked_tree";
            }
            // Stumps and other tree-type breakables count as trees too.
            Destructible destructible = collider.GetComponentInParent<Destructible>();
            if (destructible != null && destructible.m_destructibleType == DestructibleType.Tree)
            {
                return "$mm_pond_blocked_tree";
            }
            if (collider.GetComponentInParent<MineRock>() != null ||
                collider.GetComponentInParent<MineRock5>() != null)
            {
                return "$mm_pond_blocked_rock";
            }
            if (collider.GetComponentInParent<Pickable>() != null)
            {
                // Pickables are checked before pieces, so a pickable piece never blocks.
                return null;
            }
            Piece piece = collider.GetComponentInParent<Piece>();
            string prefab = Utils.GetPrefabName(
                piece != null ? piece.gameObject :
                collider.attachedRigidbody != null ? collider.attachedRigidbody.gameObject : collider.transform.root.gameObject).ToLowerInvariant();
            if (piece != null)
            {
                // Vanilla pieces and other ponds pass here; the pond spacing is checked separately
                // in Blocked.
                if (!prefab.StartsWith("mm_place_") || prefab.StartsWith(PiecePrefix))
                {
                    return null;
                }
                // the other placed pieces of this mod count as rock
                return "$mm_pond_blocked_rock";
            }
            // Loose world objects count as rock by their prefab name.
            return prefab.Contains("rock") || prefab.Contains("stone") || prefab.Contains("boulder")
                ? "$mm_pond_blocked_rock" : null;
        }

        private static readonly int BlockerMask = LayerMask.GetMask(
            "Default", "static_solid", "Default_small", "piece", "piece_nonsolid");
    }
}
