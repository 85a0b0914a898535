// Stand-in for the game's own content: blank placeholder prefabs (prefab assets, outside the
// scene) with only the components and values that the game stand-in and the plug-in read.
//   Items: Wood, Stone, Grausten, Frostwood, seeds (CarrotSeeds, TurnipSeeds, BeechSeeds, FirCone),
//          the Hoe (table _HoePieceTable: path_v2, mud_road_v2, raise_v2) and the Cultivator
//          (table _CultivatorPieceTable, Farming skill: cultivate_v2, sapling_carrot,
//          sapling_turnip, Beech_Sapling, FirTree_Sapling).
//   Stations: piece_workbench, piece_stonecutter.  The Player prefab.
//   World objects: the rocks of RockBootstrap.PrefabNames (MineRock5 / MineRock / Destructible
//          with a box mesh; Rock_3 and Rock_4 with the textured material rockformation1),
//          Rock_destructible, Pickable_Stone, Beech1, FirTree, FirTree_log, stubbe, Bush01.  WaterLiquid (LiquidVolume).  The clutter prefabs of
//          ClutterCatalog.PrefabNames (an InstanceRenderer each) for the ClutterSystem.
//   Effects (TimedDestruction): vfx_Place_mud_road, sfx_build_hoe, vfx_Place_cultivate,
//          sfx_build_cultivator, vfx_pickable_pick, sfx_pickable_pick, vfx_RockDestroyed,
//          sfx_rock_destroyed, vfx_Place_workbench, sfx_build_hammer_default, vfx_RemovePiece,
//          sfx_remove_piece, vfx_destroyed.
// Built once per process (the game's assets live as long as the game).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public static partial class StandInContent
{
    public static bool s_built;
    public static readonly Dictionary<string, GameObject> s_prefabs = new Dictionary<string, GameObject>();
    public static readonly List<GameObject> s_items = new List<GameObject>();
    public static readonly List<TerrainOp> s_terrainOps = new List<TerrainOp>();
    public static readonly List<ClutterSystem.Clutter> s_clutter = new List<ClutterSystem.Clutter>();

    public static GameObject Get(string name) => s_prefabs.TryGetValue(name, out GameObject go) ? go : null;

    public static void Build()
    {
        if (s_built) return;
        s_built = true;
        bool wasBuilding = Frames.BuildingAssets;
        Frames.BuildingAssets = true;
        try
        {
            BuildEffects();
            BuildItems();
            BuildStations();
            BuildTools();
            BuildWorldObjects();
            BuildRocks();
            BuildClutter();
            BuildWater();
            BuildPlayer();
        }
        finally
        {
            Frames.BuildingAssets = wasBuilding;
        }
    }

    // ---- helpers ----
    public static GameObject New(string name, string layer = "Default")
    {
        GameObject go = new GameObject(name);
        int l = LayerMask.NameToLayer(layer);
        if (l >= 0) go.layer = l;
        s_prefabs[name] = go;
        return go;
    }

    public static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.layer = parent.layer;
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    public static Mesh BoxMesh(string name, Vector3 size)
    {
        Vector3 h = size * 0.5f;
        // Unlike the game's modelled meshes, this mesh is a plain box whose base sits at y 0, so a
        // placed object stands on its pivot rather than being centred on it.
        var mesh = new Mesh { name = name };
        mesh.vertices = new[]
        {
            new Vector3(-h.x, 0f, -h.z), new Vector3(h.x, 0f, -h.z), new Vector3(h.x, 0f, h.z), new Vector3(-h.x, 0f, h.z),
            new Vector3(-h.x, size.y, -h.z), new Vector3(h.x, size.y, -h.z), new Vector3(h.x, size.y, h.z), new Vector3(-h.x, size.y, h.z),
        };
        mesh.triangles = new[]
        {
            0, 2, 1, 0, 3, 2, 4, 5, 6, 4, 6, 7, 0, 1, 5, 0, 5, 4,
            1, 2, 6, 1, 6, 5, 2, 3, 7, 2, 7, 6, 3, 0, 4, 3, 4, 7,
        };
        mesh.RecalculateNormals();
        return mesh;
    }

    public static Material NewMaterial(string name, string shader = "Standard")
    {
        return new Material(Shader.Find(shader)) { name = name };
    }

    public static Sprite Icon(string name)
    {
        // Unlike the game's drawn icons, each icon here is a blank 4 by 4 texture named after its
        // prefab.
        Texture2D texture = new Texture2D(4, 4) { name = name };
        Sprite sprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f));
        sprite.name = name;
        return sprite;
    }

    // A model child with a box mesh, a renderer and a box collider.
    public static void Model(GameObject go, Vector3 size, string layer)
    {
        GameObject model = Child(go, "model");
        int l = LayerMask.NameToLayer(layer);
        if (l >= 0) model.layer = l;
        model.AddComponent<MeshFilter>().sharedMesh = BoxMesh(go.name, size);
        model.AddComponent<MeshRenderer>().sharedMaterial = NewMaterial(go.name + "_mat");
        BoxCollider box = model.AddComponent<BoxCollider>();
        box.size = size;
        box.center = new Vector3(0f, size.y * 0.5f, 0f);
    }

    public static ZNetView NetView(GameObject go, bool persistent = true)
    {
        ZNetView view = go.AddComponent<ZNetView>();
        view.m_persistent = persistent;
        return view;
    }

    public static EffectList Effects(params string[] names)
    {
        var list = new List<EffectList.EffectData>();
        foreach (string name in names)
        {
            GameObject prefab = Get(name);
            if (prefab != null) list.Add(new EffectList.EffectData { m_prefab = prefab });
        }
        return new EffectList { m_effectPrefabs = list.ToArray() };
    }

    // ---- content ----
    public static void BuildEffects()
    {
        foreach (string name in new[]
        {
            "vfx_Place_mud_road", "sfx_build_hoe", "vfx_Place_cultivate", "sfx_build_cultivator",
            "vfx_pickable_pick", "sfx_pickable_pick", "vfx_RockDestroyed", "sfx_rock_destroyed",
            "vfx_Place_workbench", "sfx_build_hammer_default", "vfx_RemovePiece", "sfx_remove_piece", "vfx_destroyed",
        })
        {
            GameObject fx = New(name, "effect");
            // These effect prefabs only remove themselves after one second; unlike the game's
            // effects, they hold no particles or sounds.
            fx.AddComponent<TimedDestruction>().m_timeout = 1f;
        }
    }

    public static GameObject Item(string name, string token, ItemDrop.ItemData.ItemType type, int stack, float weight)
    {
        GameObject go = New(name, "item");
        NetView(go);
        ItemDrop drop = go.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = token;
        drop.m_itemData.m_shared.m_itemType = type;
        drop.m_itemData.m_shared.m_maxStackSize = stack;
        drop.m_itemData.m_shared.m_weight = weight;
        drop.m_itemData.m_shared.m_icons = new[] { Icon(name) };
        drop.m_itemData.m_dropPrefab = go;
        Model(go, new Vector3(0.4f, 0.3f, 0.4f), "item");
        s_items.Add(go);
        return go;
    }

    public static void BuildItems()
    {
        Item("Wood", "$item_wood", ItemDrop.ItemData.ItemType.Material, 50, 2f);
        Item("Stone", "$item_stone", ItemDrop.ItemData.ItemType.Material, 50, 2f);
        Item("Grausten", "$item_grausten", ItemDrop.ItemData.ItemType.Material, 50, 2f);
        Item("Frostwood", "$item_frostwood", ItemDrop.ItemData.ItemType.Material, 50, 2f);
        Item("CarrotSeeds", "$item_carrotseeds", ItemDrop.ItemData.ItemType.Material, 100, 0.1f);
        Item("TurnipSeeds", "$item_turnipseeds", ItemDrop.ItemData.ItemType.Material, 100, 0.1f);
        Item("BeechSeeds", "$item_beechseeds", ItemDrop.ItemData.ItemType.Material, 100, 0.1f);
        Item("FirCone", "$item_fircone", ItemDrop.ItemData.ItemType.Material, 100, 0.1f);
    }

    public static Piece.Requirement[] Cost(string item, int amount)
    {
        return new[] { new Piece.Requirement { m_resItem = Get(item).GetComponent<ItemDrop>(), m_amount = amount, m_recover = true } };
    }

    public static Piece NewPiece(GameObject go, string token, Piece.PieceCategory category, EffectList placeEffect)
    {
        Piece piece = go.AddComponent<Piece>();
        piece.m_name = token;
        piece.m_description = token + "_description";
        piece.m_icon = Icon(go.name);
        piece.m_category = category;
        piece.m_placeEffect = placeEffect;
        return piece;
    }

    public static void BuildStations()
    {
        foreach (var (name, token, size) in new[]
        {
            ("piece_workbench", "$piece_workbench", new Vector3(2f, 1f, 1f)),
            ("piece_stonecutter", "$piece_stonecutter", new Vector3(1.5f, 1.2f, 1.5f)),
        })
        {
            GameObject go = New(name, "piece");
            NetView(go);
            Piece piece = NewPiece(go, token, Piece.PieceCategory.Crafting, Effects("vfx_Place_workbench", "sfx_build_hammer_default"));
            piece.m_resources = Cost(name == "piece_workbench" ? "Wood" : "Stone", 10);
            go.AddComponent<CraftingStation>().m_name = token;
            go.AddComponent<WearNTear>().m_destroyedEffect = Effects("vfx_destroyed");
            Model(go, size, "piece");
        }
    }

    // A terrain tool piece: ground only, no collider, with the given terrain operation.
    public static GameObject TerrainPiece(string name, string token, EffectList effect, System.Action<TerrainOp.Settings> setup)
    {
        GameObject go = New(name, "piece_nonsolid");
        NetView(go, false);
        Piece piece = NewPiece(go, token, Piece.PieceCategory.Misc, effect);
        piece.m_groundPiece = true;
        piece.m_groundOnly = true;
        piece.m_canBeRemoved = false;
        TerrainOp op = go.AddComponent<TerrainOp>();
        setup(op.m_settings);
        s_terrainOps.Add(op);
        return go;
    }

    public static GameObject Sapling(string name, string token, string seed, bool crop)
    {
        GameObject go = New(name, "piece_nonsolid");
        NetView(go);
        Piece piece = NewPiece(go, token, Piece.PieceCategory.Misc, Effects("vfx_Place_cultivate", "sfx_build_cultivator"));
        piece.m_resources = Cost(seed, 1);
        piece.m_groundPiece = true;
        piece.m_cultivatedGroundOnly = crop;
        piece.m_usage = Piece.UsageTagFlags.Farming;
        Plant plant = go.AddComponent<Plant>();
        plant.m_name = token;
        plant.m_needCultivatedGround = crop;
        plant.m_growRadius = crop ? 0.5f : 2f;
        Model(go, new Vector3(0.3f, 0.4f, 0.3f), "piece_nonsolid");
        return go;
    }

    public static GameObject Tool(string name, string token, PieceTable table)
    {
        GameObject go = Item(name, token, ItemDrop.ItemData.ItemType.Tool, 1, 2f);
        ItemDrop.ItemData.SharedData shared = go.GetComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_buildPieces = table;
        shared.m_useDurability = true;
        shared.m_useDurabilityDrain = 1f;
        shared.m_maxDurability = 100f;
        shared.m_attack.m_attackStamina = 5f;
        return go;
    }

    public static PieceTable Table(string name, Skills.SkillType skill, params GameObject[] pieces)
    {
        GameObject go = New(name);
        PieceTable table = go.AddComponent<PieceTable>();
        table.m_useCategories = false;
        table.m_canRemovePieces = false;
        table.m_skill = skill;
        table.m_pieces.AddRange(pieces);
        return table;
    }

    public static void BuildTools()
    {
        EffectList hoeEffect = Effects("vfx_Place_mud_road", "sfx_build_hoe");
        GameObject path = TerrainPiece("path_v2", "$piece_path", hoeEffect, s => { s.m_paintCleared = true; s.m_paintRadius = 2f; s.m_paintType = TerrainOp.PaintType.Dirt; });
        GameObject road = TerrainPiece("mud_road_v2", "$piece_mud_road", hoeEffect, s => { s.m_level = true; s.m_levelRadius = 2f; s.m_smooth = true; s.m_smoothRadius = 3f; s.m_paintCleared = true; s.m_paintRadius = 2f; s.m_paintType = TerrainOp.PaintType.Dirt; });
        GameObject raise = TerrainPiece("raise_v2", "$piece_raise", hoeEffect, s => { s.m_raise = true; s.m_raiseRadius = 2f; s.m_raiseDelta = 0.5f; s.m_raisePower = 1f; s.m_smooth = true; s.m_smoothRadius = 3f; });
        Piece raisePiece = raise.GetComponent<Piece>();
        raisePiece.m_resources = Cost("Stone", 2);
        Tool("Hoe", "$item_hoe", Table("_HoePieceTable", Skills.SkillType.None, path, road, raise));

        EffectList cultivateEffect = Effects("vfx_Place_cultivate", "sfx_build_cultivator");
        GameObject cultivate = TerrainPiece("cultivate_v2", "$piece_cultivate", cultivateEffect, s => { s.m_paintCleared = true; s.m_paintRadius = 2f; s.m_paintType = TerrainOp.PaintType.Cultivate; });
        Tool("Cultivator", "$item_cultivator", Table("_CultivatorPieceTable", Skills.SkillType.Farming, cultivate,
            Sapling("sapling_carrot", "$piece_sapling_carrot", "CarrotSeeds", true),
            Sapling("sapling_turnip", "$piece_sapling_turnip", "TurnipSeeds", true),
            Sapling("Beech_Sapling", "$piece_beech_sapling", "BeechSeeds", false),
            Sapling("FirTree_Sapling", "$piece_fir_sapling", "FirCone", false)));
    }

    public static void BuildWorldObjects()
    {
        GameObject stone = New("Pickable_Stone", "Default_small");
        NetView(stone);
        Pickable pickable = stone.AddComponent<Pickable>();
        pickable.m_itemPrefab = Get("Stone");
        pickable.m_pickEffector = Effects("vfx_pickable_pick", "sfx_pickable_pick");
        Model(stone, new Vector3(0.3f, 0.2f, 0.3f), "Default_small");

        GameObject rock = New("Rock_destructible", "static_solid");
        NetView(rock);
        rock.AddComponent<Destructible>().m_destroyedEffect = Effects("vfx_RockDestroyed", "sfx_rock_destroyed");
        Model(rock, new Vector3(1f, 0.8f, 1f), "static_solid");

        foreach (string name in new[] { "Beech1", "FirTree" })
        {
            GameObject tree = New(name, "static_solid");
            NetView(tree);
            tree.AddComponent<TreeBase>().m_destroyedEffect = Effects("vfx_destroyed");
            Model(tree, new Vector3(0.8f, 12f, 0.8f), "static_solid");
        }

        GameObject log = New("FirTree_log", "Default");
        NetView(log);
        log.AddComponent<TreeLog>();
        Model(log, new Vector3(0.6f, 0.6f, 8f), "Default");

        GameObject stub = New("stubbe", "static_solid");
        NetView(stub);
        stub.AddComponent<Destructible>().m_destructibleType = DestructibleType.Tree;
        Model(stub, new Vector3(0.9f, 0.5f, 0.9f), "static_solid");

        GameObject bush = New("Bush01", "Default_small");
        NetView(bush);
        bush.AddComponent<Destructible>().m_destructibleType = DestructibleType.Default;
        Model(bush, new Vector3(1.2f, 1f, 1.2f), "Default_small");
    }

    public static void BuildRocks()
    {
        // Rock_3 and Rock_4 share the game's rockformation1 material and its textures.
        Material formation = NewMaterial("rockformation1");
        formation.SetTexture("_MainTex", new Texture2D(4, 4) { name = "rockformation1_d" });
        formation.SetTexture("_BumpMap", new Texture2D(4, 4) { name = "rockformation1_n" });
        foreach (var (name, kind, size) in new (string, string, Vector3)[]
        {
            ("Rock_7_meadows", "MineRock5", new Vector3(4f, 3f, 4f)),
            ("Rock_3", "MineRock5", new Vector3(2.5f, 2f, 2.5f)),
            ("Rock_4", "MineRock5", new Vector3(3f, 2.5f, 3f)),
            ("Rock_4_plains", "MineRock5", new Vector3(3f, 2.5f, 3f)),
            ("Rock_7", "MineRock5", new Vector3(4f, 3f, 4f)),
            ("BigRock", "MineRock", new Vector3(6f, 5f, 6f)),
            ("highstone", "MineRock", new Vector3(3f, 10f, 3f)),
            ("highstone_2", "MineRock", new Vector3(3f, 12f, 3f)),
            ("widestone", "MineRock", new Vector3(10f, 4f, 6f)),
            ("widestone_2", "MineRock", new Vector3(12f, 4f, 7f)),
            ("RockDolmen_1", "Destructible", new Vector3(4f, 3f, 2f)),
            ("RockDolmen_2", "Destructible", new Vector3(4f, 3.5f, 2f)),
            ("RockDolmen_3", "Destructible", new Vector3(5f, 3f, 2.5f)),
            ("lavarock_ashlands1", "MineRock5", new Vector3(3f, 2f, 3f)),
            ("HoleRock_root1", "Destructible", new Vector3(5f, 4f, 5f)),
            ("HoleRock_rootBush1", "Destructible", new Vector3(5f, 4f, 5f)),
        })
        {
            GameObject go = New(name, "static_solid");
            NetView(go);
            go.AddComponent<StaticPhysics>();
            go.AddComponent<LodFadeInOut>();
            EffectList destroyed = Effects("vfx_RockDestroyed", "sfx_rock_destroyed");
            switch (kind)
            {
                case "MineRock5": go.AddComponent<MineRock5>().m_destroyedEffect = destroyed; break;
                case "MineRock": go.AddComponent<MineRock>().m_destroyedEffect = destroyed; break;
                default: go.AddComponent<Destructible>().m_destroyedEffect = destroyed; break;
            }
            Model(go, size, "static_solid");
            if (name == "Rock_3" || name == "Rock_4") go.GetComponentInChildren<MeshRenderer>().sharedMaterial = formation;
        }
    }

    public static void BuildClutter()
    {
        foreach (string name in new[]
        {
            "instanced_forest_groundcover", "instanced_forest_groundcover_brown", "instanced_heathflowers",
            "instanced_heathgrass", "instanced_ormbunke", "instanced_shrub", "instanced_swamp_grass",
            "instanced_swamp_ormbunke", "instanced_vass", "instanced_waterlilies",
        })
        {
            GameObject go = New(name, "InstanceRenderer");
            GameObject part = Child(go, "instance");
            InstanceRenderer renderer = part.AddComponent<InstanceRenderer>();
            renderer.m_mesh = BoxMesh(name + "_mesh", new Vector3(0.6f, 0.5f, 0.6f));
            renderer.m_material = NewMaterial(name + "_mat", "Custom/Vegetation");
            renderer.m_useLod = true;
            renderer.m_lodMinDistance = 10f;
            renderer.m_lodMaxDistance = 40f;
            renderer.m_shadowCasting = ShadowCastingMode.Off;
            bool water = name == "instanced_waterlilies";
            s_clutter.Add(new ClutterSystem.Clutter
            {
                m_name = name,
                m_enabled = true,
                m_prefab = go,
                m_amount = water ? 20 : 80,
                m_scaleMin = 0.8f,
                m_scaleMax = 1.2f,
                m_terrainTilt = !water,
                m_snapToWater = water,
                m_randomOffset = 0.1f,
            });
        }
    }

    public static void BuildWater()
    {
        GameObject go = New("WaterLiquid", "Water");
        go.AddComponent<LiquidVolume>();
    }

    public static void BuildPlayer()
    {
        GameObject go = New("Player", "character");
        NetView(go, false);
        go.AddComponent<Skills>();
        Player player = go.AddComponent<Player>();
        player.m_name = "$player";
        GameObject eye = Child(go, "EyePos");
        eye.transform.localPosition = new Vector3(0f, 1.6f, 0f);
        player.m_eye = eye.transform;
        player.m_removeEffects = Effects("vfx_RemovePiece", "sfx_remove_piece");
        CapsuleCollider capsule = go.AddComponent<CapsuleCollider>();
        capsule.height = 1.8f;
        capsule.radius = 0.4f;
        capsule.center = new Vector3(0f, 0.9f, 0f);
    }

    // Every prefab for the ZNetScene, in build order.
    public static List<GameObject> AllPrefabs() => new List<GameObject>(s_prefabs.Values);
}
