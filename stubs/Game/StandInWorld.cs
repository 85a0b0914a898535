// Stand-in for the game loading a world (host-facing), in the order the game does it.
//   StandInWorld.Load(): the "main" scene; _NetScene with ZNet and ZNetScene (its prefabs from
//   StandInContent, then Awake); _GameMain with ObjectDB (items, terrain ops, then Awake), Game
//   and MaterialMan; the terrain (Heightmap.CreateWorld, which also makes the ZoneSystem); the
//   ClutterSystem with the placeholder clutter; the GUI (Hud, MessageHud, Console, Chat, Menu,
//   TextInput, InventoryGui, Minimap); the main camera (GameCamera); Localization; then the local
//   Player at the origin on the ground with Wood and Stone, holding the DirtyHoe (the vanilla Hoe
//   when the plug-in's hoe is not in the ObjectDB).
//   StandInWorld.Unload(): destroys the world and goes back to the "start" scene.
// Helpers for hosts and tests: Spawn (a prefab into the world), OnGround (a point on the
// terrain), Give / Equip (items for the local player).
using System;
using UnityEngine;

public static partial class StandInWorld
{
    public static bool IsLoaded;
    public static float GroundHeight = 32f;

    public static Player Load(int tilesAcross = 3, float groundHeight = 32f)
    {
        if (IsLoaded) Unload();
        StandInContent.Build();
        GroundHeight = groundHeight;
        UnityEngine.SceneManagement.SceneManager.SetActiveScene("main");

        GameObject net = new GameObject("_NetScene");
        net.AddComponent<ZNet>();
        WithAwake<ZNetScene>(net, scene => scene.m_prefabs.AddRange(StandInContent.AllPrefabs()));

        GameObject main = new GameObject("_GameMain");
        WithAwake<ObjectDB>(main, db =>
        {
            db.m_items.AddRange(StandInContent.s_items);
            db.m_terrainOps.AddRange(StandInContent.s_terrainOps);
        });
        Game game = main.AddComponent<Game>();
        game.m_playerPrefab = StandInContent.Get("Player");
        main.AddComponent<MaterialMan>();

        Heightmap.CreateWorld(tilesAcross, groundHeight);
        WithAwake<ClutterSystem>(new GameObject("_ClutterSystem"), clutter => clutter.m_clutter.AddRange(StandInContent.s_clutter));

        GameObject gui = new GameObject("_GameGUI", typeof(RectTransform));
        gui.AddComponent<Canvas>();
        ((RectTransform)gui.transform).sizeDelta = new Vector2(1920f, 1080f); // a root canvas spans the screen
        gui.AddComponent<Hud>();
        gui.AddComponent<MessageHud>();
        gui.AddComponent<Console>();
        gui.AddComponent<Chat>();
        gui.AddComponent<Menu>();
        gui.AddComponent<TextInput>();
        gui.AddComponent<InventoryGui>();
        gui.AddComponent<Minimap>();

        GameObject camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<GameCamera>();

        _ = Localization.instance;

        Player player = game.SpawnPlayer(OnGround(0f, 0f));
        Give("Wood", 50);
        Give("Stone", 50);
        if (!Equip("DirtyHoe")) Equip("Hoe");
        GameCamera.instance.UpdateCamera();
        IsLoaded = true;
        return player;
    }

    public static void Unload()
    {
        Heightmap.DestroyWorld();
        Frames.UnloadScene();
        UnityEngine.SceneManagement.SceneManager.SetActiveScene("start");
        IsLoaded = false;
    }

    // Adds the component to an inactive object, lets the caller fill its fields as the scene
    // would have them, then activates the object so Awake runs with them.
    public static T WithAwake<T>(GameObject go, Action<T> setup) where T : Component
    {
        bool active = go.activeSelf;
        go.SetActive(false);
        T component = go.AddComponent<T>();
        setup(component);
        go.SetActive(active);
        return component;
    }

    // The terrain (or whatever stands on it) under a point, from high above.
    public static Vector3 OnGround(float x, float z)
    {
        int mask = LayerMask.GetMask("terrain", "Default", "static_solid", "Default_small", "piece");
        if (Physics.Raycast(new Vector3(x, 1000f, z), Vector3.down, out RaycastHit hit, 2000f, mask, QueryTriggerInteraction.Ignore)) return hit.point;
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(new Vector3(x, 0f, z), out float height)) return new Vector3(x, height, z);
        return new Vector3(x, GroundHeight, z);
    }

    // Puts a networked prefab of the ZNetScene into the world, as the world itself would.
    public static GameObject Spawn(string prefabName, Vector3 position, float yaw = 0f)
    {
        GameObject prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefabName) : null;
        return prefab == null ? null : UnityEngine.Object.Instantiate(prefab, position, Quaternion.Euler(0f, yaw, 0f));
    }

    public static bool Give(string itemName, int amount)
    {
        Player player = Player.m_localPlayer;
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemName) : null;
        return player != null && prefab != null && player.GetInventory().AddItem(prefab, amount);
    }

    // Puts the item in the local player's hands (taking it into the inventory first if needed).
    public static bool Equip(string itemName)
    {
        Player player = Player.m_localPlayer;
        GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(itemName) : null;
        ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (player == null || drop == null) return false;
        ItemDrop.ItemData item = player.GetInventory().GetItem(drop.m_itemData.m_shared.m_name);
        if (item == null)
        {
            if (!player.GetInventory().AddItem(prefab, 1)) return false;
            item = player.GetInventory().GetItem(drop.m_itemData.m_shared.m_name);
        }
        return player.EquipItem(item);
    }
}
