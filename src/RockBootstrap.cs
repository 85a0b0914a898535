/*
 * Turns vanilla rock prefabs into buildable pieces on the plugin's hoe piece table. Tick is polled
 * repeatedly, and for each new ZNetScene it retries Register until that scene is recorded as done,
 * at first on every call and then on a timer. Register waits until the plugin's template piece and
 * any cost items exist, then removes rock pieces left from an earlier pass. It clones each rock
 * found in the scene, strips and rebuilds the clone's components, and registers the clone with the
 * scene and the table. It then reorders the table and applies HD textures. The Prefabs map holds
 * the current clones, which ApplyStation walks, while ApplyHd finds rocks by their name prefix.
 */
using System;
using System.Collections.Generic;
using Jotunn.Managers;
using UnityEngine;

namespace MyDirtyHoe
{
    internal static class RockBootstrap
    {
        /// <summary>
        /// Prepended to each vanilla name to name its clone, so Rock_3 becomes mm_place_Rock_3;
        /// ApplyHd and the table cleanup recognise rocks by this prefix.
        /// </summary>
        internal const string PiecePrefix = "mm_place_";

        /// <summary>
        /// Jotunn piece table the rocks are added to; until it exists, Register does nothing.
        /// </summary>
        private const string TableName = "_DirtyHoePieceTable";
        /// <summary>
        /// An existing piece in that table whose category, place effect and fallback icon each rock
        /// copies; if it is absent, the plugin's own pieces are not loaded yet.
        /// </summary>
        private const string TemplatePieceName = "mm_place_rock_01";
        /// <summary>
        /// Seconds between attempts once the fast window is over, or after a failure.
        /// </summary>
        private const float RetryInterval = 2f;
        /// <summary>
        /// Seconds after a new scene appears during which Tick retries on every call.
        /// </summary>
        private const float FastRetryWindow = 10f;

        // The cost curve, clamped to 1..50
        private const float CostScale = 1.75f;
        /// <summary>
        /// Cost is round(1.75 * volume^0.74): volume 1 gives 2, a 2x2x2 box (volume 8) gives 8, and
        /// volume 100 gives 53, which the clamp cuts to 50.
        /// </summary>
        private const float CostExponent = 0.74f;
        private const int CostMax = 50;
        /// <summary>
        /// Used when a rock has no mesh to measure.
        /// </summary>
        private const int CostFallback = 25;

        /// <summary>
        /// Cost item for every rock not listed in CostItems.
        /// </summary>
        private const string DefaultCostItem = "Stone";

        // The first set goes in front of the rocks, the last set to the end of the list
        private static readonly string[] FirstPieces = { "mm_place_stone", "mm_place_rock_01", "mm_place_rock_02" };
        /// <summary>
        /// Moved to the end one at a time, so they end up in this order.
        /// </summary>
        private static readonly string[] LastPieces = { "mm_place_pond_01", "mm_place_pond_02", "mm_pond_frog" };

        // The vanilla rocks. The ones that are not found get no piece
        internal static readonly string[] PrefabNames =
        {
            "Rock_7_meadows",
            "Rock_3", "Rock_4", "Rock_4_plains", "Rock_7",
            "BigRock",
            "highstone", "highstone_2", "widestone", "widestone_2",
            "RockDolmen_1", "RockDolmen_2", "RockDolmen_3",
            "lavarock_ashlands1",
            "HoleRock_root1", "HoleRock_rootBush1"
        };

        /// <summary>
        /// Rocks that cost something other than Stone; the values are also items Register must find
        /// before it goes on.
        /// </summary>
        private static readonly Dictionary<string, string> CostItems = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { "lavarock_ashlands1", "Grausten" },
            { "HoleRock_root1", "Frostwood" },
            { "HoleRock_rootBush1", "Frostwood" }
        };

        /// <summary>
        /// Full type names of components from other mods that are removed from each clone.
        /// </summary>
        private static readonly HashSet<string> ForeignComponents =
            new HashSet<string>(StringComparer.Ordinal) { "ValheimMod.RockAnimator" };

        /// <summary>
        /// Clone name to clone for the current pass; Register destroys and empties it before
        /// building new clones, and the table cleanup uses its keys to tell rocks apart from other
        /// prefixed pieces.
        /// </summary>
        private static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>(StringComparer.Ordinal);
        /// <summary>
        /// Rendered icons by vanilla name; kept across passes so each rock is normally rendered
        /// only once.
        /// </summary>
        private static readonly Dictionary<string, Sprite> Icons = new Dictionary<string, Sprite>(StringComparer.Ordinal);

        /// <summary>
        /// Holder for all clones, built on first use by Root.
        /// </summary>
        private static GameObject _root;
        /// <summary>
        /// Scene for which Register completed; Tick and Register skip their work while it is still
        /// the current scene.
        /// </summary>
        private static ZNetScene _registeredScene;
        /// <summary>
        /// Last scene Tick saw, used to start the fast window once per new scene.
        /// </summary>
        private static ZNetScene _watchedScene;
        /// <summary>
        /// Until this time, a due try sets the next try to 0, which the next Tick passes at once.
        /// </summary>
        private static float _fastRetryUntil;
        private static float _nextTry;

        private static Transform Root
        {
            get
            {
                // Unity's overloaded == also catches a holder that was destroyed, so it is
                // rebuilt.
                if (_root == null)
                {
                    _root = new GameObject("MyDirtyHoe_RockPrefabs");
                    _root.hideFlags = HideFlags.HideInHierarchy;
                    // Kept across scene loads and inactive, so clones parented here stay out of
                    // the world and their scripts do not start.
                    UnityEngine.Object.DontDestroyOnLoad(_root);
                    _root.SetActive(false);
                }
                return _root.transform;
            }
        }

        internal static void Tick()
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene == null)
            {
                return;
            }

            // A new scene starts a 10-second window: a scene first seen at t=100 is retried on
            // every Tick until t=110, then every 2 seconds.
            if (scene != _watchedScene)
            {
                _watchedScene = scene;
                _fastRetryUntil = Time.time + FastRetryWindow;
            }

            if (scene == _registeredScene || Time.time < _nextTry)
            {
                return;
            }

            _nextTry = Time.time < _fastRetryUntil ? 0f : Time.time + RetryInterval;
            TryRegister();
        }

        internal static void TryRegister()
        {
            try
            {
                Register();
            }
            catch (Exception e)
            {
                // A throwing pass ends the fast window, so the error is logged at most every 2
                // seconds rather than on every frame.
                _fastRetryUntil = 0f;
                _nextTry = Time.time + RetryInterval;
                Jotunn.Logger.LogError("[MyDirtyHoe] Could not add the rock pieces: " + e);
            }
        }

        private static void Register()
        {
            ZNetScene scene = ZNetScene.instance;
            if (!MainConfig.modEnabled.Value || scene == null || scene == _registeredScene)
            {
                return;
            }

            PieceTable table = PieceManager.Instance.GetPieceTable(TableName);
            if (table == null)
            {
                return;
            }

            // The null check comes first because the list can hold destroyed entries.
            GameObject templateObject = table.m_pieces.Find(
                delegate (GameObject piece) { return piece != null && piece.name == TemplatePieceName; });
            Piece template = templateObject == null ? null : templateObject.GetComponent<Piece>();
            if (template == null)
            {
                // The plugin's own pieces are not up yet
                return;
            }

            // Resolve the cost items first; while one is missing, try again later
            Dictionary<string, ItemDrop> costItems = new Dictionary<string, ItemDrop>(StringComparer.Ordinal);
            // With costs off, the map stays empty, CostItemFor returns null and every rock is
            // free.
            if (MainConfig.resourceCosts.Value)
            {
                // The set drops duplicates, so Frostwood is looked up once; a missing item leaves
                // _registeredScene unset, and Tick tries again later.
                HashSet<string> names = new HashSet<string>(CostItems.Values) { DefaultCostItem };
                foreach (string name in names)
                {
                    ItemDrop item = FindItem(scene, name);
                    if (item == null)
                    {
                        return;
                    }
                    costItems[name] = item;
                }
            }

            // A previous pass may have half-finished, so start from a clean table
            table.m_pieces.RemoveAll(
                delegate (GameObject piece)
                {
                    // Only prefixed names that are also keys of Prefabs are removed, so the
                    // plugin's own mm_place_ pieces, such as the template, stay in the table.
                    return piece == null
                        || (piece.name.StartsWith(PiecePrefix, StringComparison.Ordinal) && Prefabs.ContainsKey(piece.name));
                });
            // The old clones are already out of the table; Destroy removes them at the end of the
            // frame.
            foreach (GameObject old in Prefabs.Values)
            {
                if (old != null)
                {
                    UnityEngine.Object.Destroy(old);
                }
            }
            Prefabs.Clear();

            int added = 0;
            List<string> missing = new List<string>();
            foreach (string name in PrefabNames)
            {
                // Rocks without a ZNetView are skipped too, because CreateRock needs one to mark
                // the clone persistent.
                GameObject vanilla = FindVanilla(scene, name);
                if (vanilla == null)
                {
                    missing.Add(name);
                    continue;
                }

                try
                {
                    // AddToTable returns false on a name clash, and that rock is not counted.
                    bool ok = AddToTable(scene, table, CreateRock(vanilla, template, CostItemFor(costItems, name)));
                    if (ok)
                    {
                        added++;
                    }
                }
                catch (Exception e)
                {
                    // One broken prefab should not cost the rest of the list
                    Jotunn.Logger.LogWarning("[MyDirtyHoe] Skipped rock '" + name + "': " + e.Message);
                }
            }

            // The front set is placed before the first rock, then the end set goes after
            // everything, including the rocks.
            MoveBeforeRocks(table, FirstPieces);
            MoveToEnd(table, LastPieces);

            // Set only after the full pass, so any early return above leads to another try.
            _registeredScene = scene;
            ApplyHd();
            Jotunn.Logger.LogInfo("[MyDirtyHoe] Added " + added + " rocks to the Landscaping category");
            if (missing.Count > 0)
            {
                Jotunn.Logger.LogWarning("[MyDirtyHoe] Vanilla rocks not found, so they have no piece: " + string.Join(", ", missing));
            }
        }

        // Pull the given pieces out first, then put the set back as one block just in front
        // of the rocks.
        private static void MoveBeforeRocks(PieceTable table, string[] names)
        {
            // Collected in the order of names, which is the order they are put back in; names not
            // found are skipped.
            List<GameObject> held = new List<GameObject>();
            foreach (string name in names)
            {
                GameObject piece = table.m_pieces.Find(delegate (GameObject p) { return p != null && p.name == name; });
                if (piece != null)
                {
                    held.Add(piece);
                }
            }

            table.m_pieces.RemoveAll(delegate (GameObject p) { return held.Contains(p); });

            // Looked up after the removal, so the index points at the first rock in the shortened
            // list; with no rocks, the block goes to the end.
            int at = table.m_pieces.FindIndex(delegate (GameObject piece) { return piece != null && Prefabs.ContainsKey(piece.name); });
            table.m_pieces.InsertRange(at < 0 ? table.m_pieces.Count : at, held);
        }

        private static void MoveToEnd(PieceTable table, string[] names)
        {
            foreach (string name in names)
            {
                GameObject piece = table.m_pieces.Find(delegate (GameObject p) { return p != null && p.name == name; });
                if (piece != null)
                {
                    table.m_pieces.Remove(piece);
                    table.m_pieces.Add(piece);
                }
            }
        }

        // Re-point the rock prefabs and the rocks already in the world at the HD textures.
        internal static void ApplyHd()
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene == null)
            {
                return;
            }

            bool hd = MainConfig.hdTextures.Value;

            // The scene list includes the rock clones registered there and any other prefab
            // carrying the prefix.
            foreach (GameObject prefab in scene.m_prefabs)
            {
                if (prefab != null && prefab.name.StartsWith(PiecePrefix, StringComparison.Ordinal))
                {
                    HdTextures.Apply(prefab, hd, HdTextures.RockFolder);
                }
            }

            // Instances already placed in the world, matched by the name of the prefab they came
            // from.
            foreach (Piece piece in UnityEngine.Object.FindObjectsByType<Piece>(FindObjectsSortMode.None))
            {
                if (Utils.GetPrefabName(piece.gameObject).StartsWith(PiecePrefix, StringComparison.Ordinal))
                {
                    HdTextures.Apply(piece.gameObject, hd, HdTextures.RockFolder);
                }
            }
        }

        // Re-applies the paving station to every rock prefab
        internal static void ApplyStation()
        {
            foreach (GameObject prefab in Prefabs.Values)
            {
                AddPrefabs.ApplyPavingStation(prefab);
            }
        }

        private static bool AddToTable(ZNetScene scene, PieceTable table, GameObject prefab)
        {
            // A clash destroys the clone, so it never appears in Prefabs or the table.
            if (!RegisterInZNetScene(scene, prefab))
            {
                Jotunn.Logger.LogWarning("[MyDirtyHoe] Rock prefab name clash: " + prefab.name);
                UnityEngine.Object.Destroy(prefab);
                return false;
            }

            Prefabs[prefab.name] = prefab;
            table.m_pieces.Add(prefab);
            return true;
        }

        private static GameObject FindVanilla(ZNetScene scene, string name)
        {
            GameObject prefab = scene.GetPrefab(name);
            return prefab == null || prefab.GetComponent<ZNetView>() == null ? null : prefab;
        }

        private static ItemDrop CostItemFor(Dictionary<string, ItemDrop> costItems, string prefabName)
        {
            string name;
            if (!CostItems.TryGetValue(prefabName, out name))
            {
                name = DefaultCostItem;
            }
            ItemDrop item;
            // Returns null when the item was not resolved, which happens for every rock while
            // costs are off.
            return costItems.TryGetValue(name, out item) ? item : null;
        }

        private static ItemDrop FindItem(ZNetScene scene, string name)
        {
            GameObject prefab = scene.GetPrefab(name);
            return prefab == null ? null : prefab.GetComponent<ItemDrop>();
        }

        private static GameObject CreateRock(GameObject vanilla, Piece template, ItemDrop costItem)
        {
            // Parented under the inactive Root, so the copy is not live in the world.
            GameObject prefab = UnityEngine.Object.Instantiate(vanilla, Root);
            prefab.name = PiecePrefix + vanilla.name;

            // Strip what a placed piece must not carry, including any foreign component.
            DestroyAll<LodFadeInOut>(prefab);
            DestroyAll<StaticPhysics>(prefab);
            DestroyAll<ZSyncTransform>(prefab);
            DestroyAll<Rigidbody>(prefab);
            // The rock's real Piece is added below.
            DestroyAll<Piece>(prefab);
            // Matching by full type name removes another mod's component without referencing its
            // assembly.
            DestroyForeign(prefab);

            // FindVanilla only passes rocks that carry a ZNetView, so this is not null; the view
            // is marked persistent so placed rocks are kept.
            ZNetView view = prefab.GetComponent<ZNetView>();
            view.m_persistent = true;

            LandscapeScale.EnableScaleSync(prefab);

            // DestroyImmediate above already removed any Piece, so this is the only Piece on the
            // clone.
            Piece piece = prefab.AddComponent<Piece>();
            // Localization key from the lower-cased vanilla name, so Rock_3 gives
            // $piece_hoe_rock_rock_3.
            piece.m_name = "$piece_hoe_rock_" + vanilla.name.ToLowerInvariant();
            piece.m_description = "$piece_hoe_rock_desc";
            // Falls back to the template's icon when rendering failed.
            piece.m_icon = IconFor(vanilla) ?? template.m_icon;
            piece.m_category = template.m_category;
            piece.m_enabled = true;
            piece.m_groundPiece = true;
            piece.m_canRotate = true;
            piece.m_canBeRemoved = false;
            piece.m_placeEffect = template.m_placeEffect;

            SetDestroyedEffect(prefab);
            AddPrefabs.ApplyPavingStation(prefab);

            // One requirement whose amount comes from the vanilla rock's size and is given back on
            // removal; without a cost item, the list is empty and the rock is free.
            piece.m_resources = costItem == null
                ? new Piece.Requirement[0]
                : new[]
                {
                    new Piece.Requirement
                    {
                        m_resItem = costItem,
                        m_amount = ResourceCost(vanilla),
                        m_recover = true
                    }
                };

            return prefab;
        }

        private static void SetDestroyedEffect(GameObject prefab)
        {
            // With no effect loaded, the vanilla effects are left in place.
            EffectList effect = AddPrefabs.rockDestroy;
            if (effect == null)
            {
                return;
            }

            // Inactive children count too, so every destructible part shows the same effect.
            foreach (Destructible destructible in prefab.GetComponentsInChildren<Destructible>(true))
            {
                destructible.m_destroyedEffect = effect;
            }

            foreach (MineRock rock in prefab.GetComponentsInChildren<MineRock>(true))
            {
                rock.m_destroyedEffect = effect;
            }

            foreach (MineRock5 rock5 in prefab.GetComponentsInChildren<MineRock5>(true))
            {
                rock5.m_destroyedEffect = effect;
            }

            foreach (WearNTear structure in prefab.GetComponentsInChildren<WearNTear>(true))
            {
                structure.m_destroyedEffect = effect;
            }
        }

        private static Sprite IconFor(GameObject vanilla)
        {
            Sprite cached;
            // A cached null is not trusted, so a rock whose render failed is tried again on the
            // next pass.
            if (Icons.TryGetValue(vanilla.name, out cached) && cached != null)
            {
                return cached;
            }

            Sprite rendered;
            try
            {
                rendered = RenderManager.Instance.Render(new RenderManager.RenderRequest(vanilla)
                {
                    Rotation = RenderManager.IsometricRotation,
                    UseCache = true
                });
            }
            catch (Exception e)
            {
                Jotunn.Logger.LogWarning("[MyDirtyHoe] Could not render an icon for '" + vanilla.name + "': " + e.Message);
                rendered = null;
            }

            // Stores null on failure too, which the lookup above treats as a miss.
            Icons[vanilla.name] = rendered;
            return rendered;
        }

        private static int ResourceCost(GameObject prefab)
        {
            // Measures all meshes in the rock's own space, so the root's placement does not affect
            // the cost.
            Matrix4x4 worldToLocal = prefab.transform.worldToLocalMatrix;
            Bounds bounds = default(Bounds);
            bool any = false;

            foreach (MeshFilter filter in prefab.GetComponentsInChildren<MeshFilter>())
            {
                Mesh mesh = filter.sharedMesh;
                if (mesh == null)
                {
                    continue;
                }

                // Maps mesh coordinates through the part's transform into root space, so child
                // offsets, rotations and scales count.
                Matrix4x4 toPiece = worldToLocal * filter.transform.localToWorldMatrix;
                Vector3 center = mesh.bounds.center;
                Vector3 extents = mesh.bounds.extents;

                // Map all eight corners, so a part that is not axis-aligned still counts
                for (int i = 0; i < 8; i++)
                {
                    // Bits 0, 1 and 2 of i choose the sign on x, y and z, giving all eight corners
                    // of the mesh box.
                    Vector3 corner = center + Vector3.Scale(extents, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
                    Vector3 point = toPiece.MultiplyPoint3x4(corner);
                    if (any)
                    {
                        bounds.Encapsulate(point);
                    }
                    else
                    {
                        // The first corner seeds a zero-size box, and the remaining corners grow
                        // it.
                        bounds = new Bounds(point, Vector3.zero);
                        any = true;
                    }
                }
            }

            if (!any)
            {
                return CostFallback;
            }

            // This is the volume of the bounding box, not of the mesh; a flat box gives 0, which
            // the clamp lifts to a cost of 1.
            float volume = bounds.size.x * bounds.size.y * bounds.size.z;
            return Mathf.Clamp(Mathf.RoundToInt(CostScale * Mathf.Pow(volume, CostExponent)), 1, CostMax);
        }

        private static bool RegisterInZNetScene(ZNetScene scene, GameObject prefab)
        {
            // ZNetScene keys prefabs by the stable hash of the name, so a different name with the
            // same hash also counts as a clash.
            int hash = prefab.name.GetStableHashCode();
            GameObject existing;
            if (scene.m_namedPrefabs.TryGetValue(hash, out existing))
            {
                // Same object registered twice is harmless. Anything else is a clash.
                return existing == prefab;
            }

            // The prefab must sit in m_prefabs for the object pool to clone it when the rock
            // is placed.
            if (!scene.m_prefabs.Contains(prefab))
            {
                scene.m_prefabs.Add(prefab);
            }
            scene.m_namedPrefabs.Add(hash, prefab);
            return true;
        }

        private static void DestroyForeign(GameObject root)
        {
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (behaviour != null && ForeignComponents.Contains(behaviour.GetType().FullName))
                {
                    // Removed at once, so the component is gone before the clone is used later in
                    // this pass.
                    UnityEngine.Object.DestroyImmediate(behaviour);
                }
            }
        }

        private static void DestroyAll<T>(GameObject root) where T : Component
        {
            foreach (T component in root.GetComponentsInChildren<T>(true))
            {
                // Immediate removal lets a Piece be added right after without the old one still
                // being found.
                UnityEngine.Object.DestroyImmediate(component);
            }
        }
    }
}
