/*
 * Plugin entry point for the hoe mod. Awake loads config, the asset bundle, the hoe item, its
 * piece table, commands and Harmony patches, and subscribes handlers that save config on sync.
 * Update runs every frame: it ticks the helper systems, handles the reset, shape, HD and undo
 * hotkeys, and resizes the selected hoe piece from the scroll wheel or the radius keys. Each piece
 * keeps its own radius delta in savedDeltas, which is persisted into the local player's custom
 * data. SetRadius turns that delta into an effective radius and scales the placement ghost to
 * match. UpdateHoeSettings copies config values into the registered prefabs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace MyDirtyHoe
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.ClientMustHaveMod, VersionStrictness.Major)]
    internal class MyDirtyHoeMod : BaseUnityPlugin
    {
        internal const string PluginName = "MyDirtyHoe";
        internal const string PluginVersion = "2.3.4";
        internal const string PluginAuthor = "CyvaNix";
        internal const string PluginGUID = PluginAuthor + "." + PluginName;

        internal const string PluginLink = "https://www.nexusmods.com/profile/CyvaNixMods/mods";

        /// <summary>
        /// Shared so the static hotkey handlers can call Save explicitly.
        /// </summary>
        internal static ConfigFile ConfigFile;
        // The translations folder that Translations.Load makes.
        internal static string TranslationFilePath => Path.Combine(Paths.ConfigPath, PluginName, "Translations");
        internal static ConfigFileWatcher ConfigFileWatcher;

        /// <summary>
        /// Replaced in Awake by the instance that CreateAndPatchAll returns.
        /// </summary>
        private Harmony harmony = new Harmony(PluginGUID);
        public static string dirtyhoeBundle = "mydirtyhoe";

        public static MyDirtyHoeMod plugininstance;
        public static AssetBundle dirtyhoe;
        public static CustomStatusEffect _hoeStamina;

        /// <summary>
        /// Set by OnMainConfigChanged and cleared again by UpdatePlugin.
        /// </summary>
        public static bool MainConfigChanged = false;
        /// <summary>
        /// Derived in UpdateHoeSettings: true unless the tool shape is Circle.
        /// </summary>
        internal static bool Square = true;
        /// <summary>
        /// Maps a piece prefab name to its accumulated radius change. It holds deltas for pieces
        /// that are not currently selected and mirrors the string stored under SavedRadiiKey.
        /// </summary>
        private static readonly Dictionary<string, float> savedDeltas = new Dictionary<string, float>();
        /// <summary>
        /// Field accessors for the player's private build table and placement ghost, used on every
        /// frame in which the hoe is in use.
        /// </summary>
        private static readonly AccessTools.FieldRef<Player, PieceTable> BuildPiecesField = AccessTools.FieldRefAccess<Player, PieceTable>("m_buildPieces");
        private static readonly AccessTools.FieldRef<Player, GameObject> PlacementGhostField = AccessTools.FieldRefAccess<Player, GameObject>("m_placementGhost");
        private static readonly MethodInfo UpdateEquipmentStatusEffectsMethod = AccessTools.Method(typeof(Humanoid), "UpdateEquipmentStatusEffects");
        /// <summary>
        /// 0 means "not yet measured for the current piece and ghost"; SetRadius measures it again
        /// whenever it sees 0.
        /// </summary>
        public static float lastOriginalRadius;
        public static float lastModdedRadius;
        /// <summary>
        /// Radius change of the active piece. It is stashed into savedDeltas when the selection
        /// changes.
        /// </summary>
        public static float lastTotalDelta;
        private static string activePieceName;
        private static GameObject activeGhost;
        /// <summary>
        /// A different Player instance (for example a new character) triggers a reload of
        /// savedDeltas from that player's custom data.
        /// </summary>
        private static Player deltasLoadedFor;

        private const string SavedRadiiKey = "mdh_radii";

        /// <summary>
        /// A held increase or decrease key steps the radius at most once per 0.1 s, so at most 10
        /// steps a second.
        /// </summary>
        private const float HotkeyRepeatInterval = 0.1f;
        private float nextHotkeyStep;

        public static KeyboardShortcut GetHotKey() { return MainConfig.hotKey.Value; }
        public static float GetHotKeyRadius() { return MainConfig.hotKeyRadius.Value; }

        public static KeyCode GetToolModKey() { return MainConfig.modKey.Value; }
        public static float GetToolRadius() { return MainConfig.toolRadius.Value; }

        /// <summary>
        /// Height limits come from config when the heightmap option is on and are ±8 otherwise.
        /// MinAbs of the default -8 is 8.
        /// </summary>
        public static float Min() { return MainConfig.enableHeightmap.Value ? MainConfig.MinHeight.Value : -8.0f; }
        public static float Max() { return MainConfig.enableHeightmap.Value ? MainConfig.MaxHeight.Value : 8.0f; }
        public static float MinAbs() { return Math.Abs(Min()); }

        /// <summary>
        /// Config comes first because the bundle, commands, piece table and patches below are only
        /// set up when modEnabled is true. Asset loading must run before LoadAssets,
        /// LoadStatusEffect and LoadHoeTable, which all read from the dirtyhoe bundle.
        /// </summary>
        public void Awake()
        {
            plugininstance = this;
            ConfigFile = this.Config;
            ConfigFileWatcher = new ConfigFileWatcher(this.Config, 1000);
            // Value setters no longer write the file; the hotkey handlers and UpdatePlugin call
            // Save themselves.
            this.Config.SaveOnConfigSet = false;

            MainConfig.InitConfigs(this.Config);

            CyvaNix.ModSettings.ModSettings.Init(this);

            UpdatePlugin(true, true);

            if (MainConfig.modEnabled.Value)
            {
                LoadAssetBundle();
                LoadAssets();
                LoadStatusEffect();

                if (MainConfig.enableCommands.Value)
                {
                    AddCommands();
                }

                LoadHoeTable();
                // LoadTablePrefabs removes itself from this event after its first run.
                PrefabManager.OnVanillaPrefabsAvailable += LoadTablePrefabs;
                PieceManager.OnPiecesRegistered += PlantingCategory.Register;
                FarmGrid.SetupConfigurations();
                LocalisedText.AddLocalisations();
                Translations.Load(this);

                harmony = Harmony.CreateAndPatchAll(Assembly.GetExecutingAssembly(), PluginGUID);

                // A reload from disk passes saveConfig false, so the file just read is not written
                // back; a closed config window or a server sync does save.
                ConfigFileWatcher.OnConfigFileReloaded += () =>
                {
                    UpdatePlugin(false, false);
                };

                SynchronizationManager.OnConfigurationWindowClosed += () =>
                {
                    UpdatePlugin(true, false);
                };

                SynchronizationManager.OnConfigurationSynchronized += (a, b) =>
                {
                    UpdatePlugin(true, false);
                };

                Game.isModded = true;
            }
        }

        public void OnDestroy()
        {
            RampTool.Dispose();
            RoadTool.Dispose();
            Translations.Unload();
        }

        public void Update()
        {
            // Read before RampTool and RoadTool update this frame, so the undo key is judged by
            // the placing state at the start of the frame.
            bool toolPlacing = RampTool.IsPlacing || RoadTool.IsPlacing;

            if (MainConfig.modEnabled.Value)
            {
                ClutterBootstrap.Tick();
                RockBootstrap.Tick();
                Clutter_Patches.RecordPlaceClick();

                PlantUndo.Update();
                RoadTravel.Update();
            }

            LandscapeScale.Update();

            if (MainConfig.modEnabled.Value && MainConfig.enableRamp.Value)
            {
                RampTool.Update();
            }
            if (MainConfig.modEnabled.Value && MainConfig.enableRoad.Value)
            {
                RoadTool.Update();
            }

            Translations.Tick();

            CheckResetHotkey();

            // With no world scene loaded, both undo histories are emptied, so their entries never
            // carry into another session.
            if (ZNetScene.instance == null && TerrainUndo.Count > 0)
            {
                TerrainUndo.Clear();
            }

            if (ZNetScene.instance == null && PlantUndo.Count > 0)
            {
                PlantUndo.Clear();
            }

            // Mod off, hoe not held, or piece menu open: the active piece's delta is stashed and
            // the ghost scale is reset.
            if (!MainConfig.modEnabled.Value || !Selection_Patches.IsUsingHoe(Player.m_localPlayer) || Hud.IsPieceSelectionVisible())
            {
                StashActivePiece();
                // Only the first frame after leaving the hoe resets the ghost; later frames find
                // lastOriginalRadius already 0.
                if (lastOriginalRadius != 0)
                {
                    lastOriginalRadius = 0;
                    lastModdedRadius = 0;
                    ResetGhostScale();
                }
                return;
            }

            SyncSelectedPiece();

            // No piece is selected in the hoe table, so there is nothing to resize.
            if (activePieceName == null) { return; }

            if (TerrainReset_Patches.IgnoreKeyPresses())
            {
                return; // chat / console / text field has focus
            }

            CheckShapeHotkey();
            CheckHdHotkey();

            CheckUndoHotkey(toolPlacing);

            // A modifier of None means plain scrolling resizes. The Game_Patches prefix zeroes the
            // game's own scroll value under the same conditions, so the build menu does not also
            // scroll.
            if (MainConfig.useScrollWheel.Value
                && (MainConfig.scrollModKey.Value == KeyCode.None || Input.GetKey(MainConfig.scrollModKey.Value))
                && Input.mouseScrollDelta.y != 0)
            {
                // Scroll is not throttled; for example, one notch with y = 1 and a scale of 0.5
                // adds 0.5 m. The return keeps the keys from stepping in the same frame.
                SetRadius(Input.mouseScrollDelta.y * MainConfig.scrollWheelScale.Value);
                return;
            }

            // If both keys are held, increase wins.
            if (Input.GetKey(MainConfig.increaseHotKey.Value))
            {
                StepRadius(MainConfig.hotkeyScale.Value);
            }
            else if (Input.GetKey(MainConfig.decreaseHotKey.Value))
            {
                StepRadius(-MainConfig.hotkeyScale.Value);
            }
        }

        // Reset key: removes the player-painted terrain in a radius.
        private static void CheckResetHotkey()
        {
            KeyboardShortcut hotKey = GetHotKey();
            if (!MainConfig.modEnabled.Value || hotKey.MainKey == KeyCode.None
                || !Player.m_localPlayer || TerrainReset_Patches.IgnoreKeyPresses()
                || !TerrainReset_Patches.CheckShortcutDown(hotKey)) { return; }

            // The reset area is square only when resetShape is Square; the returned edit count is
            // shown to the player.
            int edits = TerrainReset_Patches.ResetTerrain(
                Player.m_localPlayer.transform.position,
                GetHotKeyRadius(),
                MainConfig.resetShape.Value == MainConfig.Shape.Square);
            Player.m_localPlayer.Message(MessageHud.MessageType.TopLeft, string.Format("{0} edits reset.", edits));
        }

        // Shape hotkey: hoe, raise and reset share one shape.
        private static void CheckShapeHotkey()
        {
            KeyboardShortcut shapeKey = MainConfig.shapeHotKey.Value;
            if (shapeKey.MainKey == KeyCode.None || !TerrainReset_Patches.CheckShortcutDown(shapeKey)) { return; }

            // The new shape is the opposite of toolShape alone, and all three settings take it.
            // For example, tool Circle with raise Square makes all three Square.
            MainConfig.Shape shape = MainConfig.toolShape.Value == MainConfig.Shape.Square ? MainConfig.Shape.Circle : MainConfig.Shape.Square;
            MainConfig.toolShape.Value = shape;
            MainConfig.raiseShape.Value = shape;
            MainConfig.resetShape.Value = shape;
            // Needed because SaveOnConfigSet is false.
            ConfigFile.Save();
            string shapeText = RampText.Get(shape == MainConfig.Shape.Square ? "hoe_shape_square" : "hoe_shape_circle");
            Player.m_localPlayer.Message(MessageHud.MessageType.Center, RampText.Get("hoe_shape_changed", shapeText));
        }

        // HD hotkey: toggles the HD Textures config.
        private static void CheckHdHotkey()
        {
            KeyboardShortcut hdKey = MainConfig.hdHotKey.Value;
            if (hdKey.MainKey == KeyCode.None || !TerrainReset_Patches.CheckShortcutDown(hdKey)) { return; }

            MainConfig.hdTextures.Value = !MainConfig.hdTextures.Value;
            ConfigFile.Save();
            Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                RampText.Get(MainConfig.hdTextures.Value ? "hoe_hd_on" : "hoe_hd_off"));
        }

        // Undo hotkey; skipped while the ramp/road tool is placing.
        private static void CheckUndoHotkey(bool toolPlacing)
        {
            KeyboardShortcut undoKey = MainConfig.undoHotKey.Value;
            if (undoKey.MainKey == KeyCode.None || toolPlacing || !TerrainReset_Patches.CheckShortcutDown(undoKey)) { return; }

            // UndoLast returning false shows the "too far" message instead of the remaining count.
            if (TerrainUndo.Count == 0)
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, RampText.Get("hoe_undo_empty"));
            }
            else if (TerrainUndo.UndoLast())
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, RampText.Get("hoe_undo_done", TerrainUndo.Count));
            }
            else
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, RampText.Get("hoe_undo_too_far"));
            }
        }

        /// <summary>
        /// Moves the active delta into savedDeltas and clears the active state, so the next piece
        /// starts from its own saved value. This does not write to player data; only SaveDeltas
        /// does.
        /// </summary>
        private static void StashActivePiece()
        {
            if (activePieceName != null)
            {
                savedDeltas[activePieceName] = lastTotalDelta;
                activePieceName = null;
            }
            activeGhost = null;
            lastTotalDelta = 0.0f;
        }

        /// <summary>
        /// Runs every frame while the hoe is in use. An unchanged piece and ghost returns at once.
        /// A new piece name stashes the old delta and restores the new one. A new ghost alone only
        /// clears the measured radii. A nonzero restored delta is applied again through
        /// SetRadius(0), which rescales the ghost without changing the delta, showing a message or
        /// saving.
        /// </summary>
        private void SyncSelectedPiece()
        {
            Player player = Player.m_localPlayer;
            // Loading clears activePieceName, so the check below treats the current selection as
            // new and restores its saved delta.
            if (player != deltasLoadedFor) { LoadDeltas(player); }

            PieceTable pieceTable = BuildPiecesField.Invoke(player);
            Piece selected = pieceTable != null ? pieceTable.GetSelectedPiece() : null;
            string name = selected != null ? selected.gameObject.name : null;
            GameObject ghost = PlacementGhostField.Invoke(player);

            if (name == activePieceName && ghost == activeGhost) { return; }

            if (name != activePieceName)
            {
                StashActivePiece();
                activePieceName = name;
                // For example, a saved entry mm_raise=1.5 makes lastTotalDelta 1.5 when mm_raise
                // is selected.
                lastTotalDelta = name != null && savedDeltas.TryGetValue(name, out float saved) ? saved : 0.0f;
            }
            activeGhost = ghost;
            lastOriginalRadius = 0;
            lastModdedRadius = 0;

            if (name != null && lastTotalDelta != 0)
            {
                SetRadius(0);
            }
        }

        /// <summary>
        /// Parses "name=value;name=value" with invariant culture, as SaveDeltas writes it.
        /// LastIndexOf lets a name containing '=' still parse. Entries with an empty name or an
        /// unparsable value are skipped. For example, "mm_raise=1.5;mm_flatten=-0.5" gives two
        /// entries.
        /// </summary>
        private static void LoadDeltas(Player player)
        {
            deltasLoadedFor = player;
            savedDeltas.Clear();
            activePieceName = null;
            activeGhost = null;

            // No stored key, or an empty string, leaves savedDeltas empty.
            if (!player.m_customData.TryGetValue(SavedRadiiKey, out string serialized) || string.IsNullOrEmpty(serialized)) { return; }

            foreach (string entry in serialized.Split(';'))
            {
                int equals = entry.LastIndexOf('=');
                if (equals > 0 && float.TryParse(entry.Substring(equals + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                {
                    savedDeltas[entry.Substring(0, equals)] = value;
                }
            }
        }

        /// <summary>
        /// Writes the active delta first so it is included. Zero deltas are left out, and the key
        /// is removed entirely when nothing remains. The "R" format writes each float so that it
        /// parses back to the same value.
        /// </summary>
        private static void SaveDeltas(Player player)
        {
            if (activePieceName != null)
            {
                savedDeltas[activePieceName] = lastTotalDelta;
            }

            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, float> pair in savedDeltas)
            {
                if (pair.Value != 0)
                {
                    if (builder.Length > 0) { builder.Append(';'); }
                    builder.Append(pair.Key).Append('=').Append(pair.Value.ToString("R", CultureInfo.InvariantCulture));
                }
            }

            if (builder.Length > 0)
            {
                player.m_customData[SavedRadiiKey] = builder.ToString();
            }
            else
            {
                player.m_customData.Remove(SavedRadiiKey);
            }
        }

        /// <summary>
        /// The first press steps at once; holding the key repeats every HotkeyRepeatInterval.
        /// </summary>
        private void StepRadius(float delta)
        {
            if (Time.time < nextHotkeyStep) { return; }
            nextHotkeyStep = Time.time + HotkeyRepeatInterval;
            SetRadius(delta);
        }

        /// <summary>
        /// Puts the ghost's _GhostOnly child back to scale 1 after SetRadius has scaled it.
        /// </summary>
        private static void ResetGhostScale()
        {
            if (!Player.m_localPlayer) { return; }
            Transform ghostOnly = Traverse.Create(Player.m_localPlayer).Field("m_placementGhost").GetValue<GameObject>()?.transform.Find("_GhostOnly");
            if (ghostOnly != null) { ghostOnly.localScale = Vector3.one; }
        }

        public static void LoadAssetBundle()
        {
            dirtyhoe = AssetUtils.LoadAssetBundleFromResources(dirtyhoeBundle, Assembly.GetExecutingAssembly());

            if (!dirtyhoe)
            {
                Jotunn.Logger.LogError("Failed to load asset bundle with name: " + dirtyhoeBundle);
            }
        }

        /// <summary>
        /// Tries a Sprite under the bare name, then with ".png". If neither exists, it wraps a
        /// Texture2D of that name in a sprite pivoted at its center. Returns null when the bundle
        /// is missing or nothing matches.
        /// </summary>
        internal static Sprite LoadBundleIcon(string assetName)
        {
            if (dirtyhoe == null) { return null; }

            foreach (string candidate in new[] { assetName, assetName + ".png" })
            {
                Sprite sprite = dirtyhoe.LoadAsset<Sprite>(candidate);
                if (sprite != null) { return sprite; }
            }

            Texture2D texture = dirtyhoe.LoadAsset<Texture2D>(assetName);
            return texture != null ? Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : null;
        }

        /// <summary>
        /// Assumes LoadAssetBundle succeeded; dirtyhoe is used without a null check here and in
        /// LoadStatusEffect.
        /// </summary>
        public static void LoadAssets()
        {
            GameObject myStone = dirtyhoe.LoadAsset<GameObject>("mm_stone");
            ItemManager.Instance.AddItem(new CustomItem(myStone, true));
        }

        public static void LoadStatusEffect()
        {
            _hoeStamina = new CustomStatusEffect(dirtyhoe.LoadAsset<SE_Stats>("SE_Hoe_Stamina"), false);

            ItemManager.Instance.AddStatusEffect(_hoeStamina);
        }

        private void AddCommands()
        {
            CommandManager.Instance.AddConsoleCommand(new ConsoleCommands.RemoveForestry());
            CommandManager.Instance.AddConsoleCommand(new ConsoleCommands.RemovePieces());
        }

        private void LoadHoeTable()
        {
            PieceTableConfig tableConfig = new PieceTableConfig();
            tableConfig.CanRemovePieces = true;
            // With GuessUsage off, the table has to be linked to the hoe item rather than
            // inferred.
            tableConfig.GuessUsage = false;

            CustomPieceTable hoeTable = new CustomPieceTable(dirtyhoe, "_DirtyHoePieceTable", tableConfig);
            PieceManager.Instance.AddPieceTable(hoeTable);

            LoadHoeTool();
        }

        /// <summary>
        /// Recipe: workbench level 1, 1 Wood and 1 Stone, each +1 per upgrade level. Drain values
        /// are written to the prefab before AddItem, and only when enabled; UpdateHoeSettings later
        /// sets them in both directions.
        /// </summary>
        private void LoadHoeTool()
        {
            GameObject DirtyHoe = dirtyhoe.LoadAsset<GameObject>("DirtyHoe");
            bool fixReference = true;
            CustomItem ci;
            var config = new ItemConfig();
            config.Amount = 1;
            config.CraftingStation = "piece_workbench";
            config.RepairStation = "piece_workbench";
            config.MinStationLevel = 1;
            config.Requirements = new RequirementConfig[2] { new RequirementConfig() { Item = "Wood", Amount = 1, AmountPerLevel = 1 }, new RequirementConfig() { Item = "Stone", Amount = 1, AmountPerLevel = 1 } };
            ci = new CustomItem(DirtyHoe, fixReference, config);

            // Durability drain on use
            if (MainConfig.durabilityDrain.Value)
            {
                DirtyHoe.GetComponent<ItemDrop>().m_itemData.m_shared.m_useDurabilityDrain = 1;
            }

            // Stamina drain on use
            if (MainConfig.staminaUsage.Value)
            {
                DirtyHoe.GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.m_attackStamina = 5f;
            }

            ApplyHoeStatusEffect(DirtyHoe);

            ItemManager.Instance.AddItem(ci);
        }

        /// <summary>
        /// Runs once: the finally block unsubscribes even after an exception, so a failed load is
        /// logged and not retried.
        /// </summary>
        private void LoadTablePrefabs()
        {
            try
            {
                AddPrefabs.LoadPrefabs();
            }
            catch (Exception ex)
            {
                Jotunn.Logger.LogError("Exception caught while loading Hoe Table Prefabs: " + ex);
            }
            finally
            {
                PrefabManager.OnVanillaPrefabsAvailable -= LoadTablePrefabs;
            }
        }

        /// <summary>
        /// A Null graphics device means no rendering, as on a dedicated server.
        /// </summary>
        public static bool IsHeadless()
        {
            return SystemInfo.graphicsDeviceType == GraphicsDeviceType.Null;
        }

        /// <summary>
        /// Returns without change when no piece is selected, the piece uses the config radius, or
        /// it has neither a TerrainOp registered as this mod's nor a ClutterBrush. The delta is
        /// added before clamping. The base radius is measured once per piece and ghost. The result
        /// is shown, saved when delta is nonzero, and applied as a uniform ghost scale.
        /// </summary>
        public void SetRadius(float delta)
        {
            Piece selectedPiece = Traverse.Create(Player.m_localPlayer).Field("m_buildPieces")?.GetValue<PieceTable>()?.GetSelectedPiece();

            if (selectedPiece == null || TerrainReset_Patches.UsesConfigRadius(selectedPiece))
            {
                return;
            }

            TerrainOp terrainOp = selectedPiece.gameObject.GetComponent<TerrainOp>();
            // A TerrainOp not registered as this mod's is ignored, as if absent.
            if (!TerrainOP_Registry_Patches.IsOurs(terrainOp))
            {
                terrainOp = null;
            }
            ClutterBrush brush = selectedPiece.gameObject.GetComponent<ClutterBrush>();
            if (terrainOp == null && brush == null)
            {
                return;
            }

            float radius = 0.0f;
            lastTotalDelta += delta;

            // The base radius is the largest of the brush base radius and every enabled operation
            // radius. For example, level 2 and smooth 3 give 3. If none is enabled it stays 0 and
            // is measured again on the next call.
            if (lastOriginalRadius == 0)
            {
                if (brush != null)
                {
                    radius = brush.BaseRadius;
                }
                if (terrainOp != null)
                {
                    if (terrainOp.m_settings.m_level && radius < terrainOp.m_settings.m_levelRadius)
                    {
                        radius = terrainOp.m_settings.m_levelRadius;
                    }
                    if (terrainOp.m_settings.m_raise && radius < terrainOp.m_settings.m_raiseRadius)
                    {
                        radius = terrainOp.m_settings.m_raiseRadius;
                    }
                    if (terrainOp.m_settings.m_smooth && radius < terrainOp.m_settings.m_smoothRadius)
                    {
                        radius = terrainOp.m_settings.m_smoothRadius;
                    }
                    if (terrainOp.m_settings.m_paintCleared && radius < terrainOp.m_settings.m_paintRadius)
                    {
                        radius = terrainOp.m_settings.m_paintRadius;
                    }
                }
                lastOriginalRadius = radius;
            }

            if (brush != null)
            {
                // Keeps base + delta within the brush limits; the radius then comes from the brush
                // itself.
                lastTotalDelta = Mathf.Clamp(lastTotalDelta, ClutterBrush.MinRadius - brush.BaseRadius, ClutterBrush.MaxRadius - brush.BaseRadius);
                radius = brush.CurrentRadius;
            }
            else
            {
                // The delta cannot go below -original. For example, original 3 with delta -5 is
                // clamped to -3, so the radius is 0 and never negative.
                if (lastOriginalRadius > 0)
                {
                    lastTotalDelta = Mathf.Max(lastTotalDelta, -lastOriginalRadius);
                }
                radius = Mathf.Max(lastOriginalRadius + lastTotalDelta, 0.0f);
            }

            float previousModded = lastModdedRadius;
            lastModdedRadius = radius;

            // Nothing is shown when a step is clamped at a limit, because the radius did not
            // change.
            if (delta != 0.0f && lastOriginalRadius > 0 && !Mathf.Approximately(previousModded, radius))
            {
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, RampText.Get("hoe_radius_changed", radius.ToString("0.0")));
            }

            if (delta != 0.0f)
            {
                SaveDeltas(Player.m_localPlayer);
            }

            // if last original radius is not zero and lastModdedRadius is not zero, then scale the placment ghost to match the difference.
            if (lastOriginalRadius > 0 && lastModdedRadius > 0)
            {
                Transform ghostOnly = Traverse.Create(Player.m_localPlayer).Field("m_placementGhost").GetValue<GameObject>()?.transform.Find("_GhostOnly");
                if (ghostOnly != null)
                {
                    // For example, an original radius of 3 widened to 4.5 scales the ghost by 1.5
                    // on every axis.
                    ghostOnly.localScale = new Vector3(lastModdedRadius / lastOriginalRadius, lastModdedRadius / lastOriginalRadius, lastModdedRadius / lastOriginalRadius);
                }
            }
        }

        /// <summary>
        /// Prefabs are updated right away only in the "main" scene; the flag records the change in
        /// every scene.
        /// </summary>
        public static void OnMainConfigChanged(object obj, EventArgs args)
        {
            MainConfigChanged = true;

            if ("main".Equals(SceneManager.GetActiveScene().name)) { UpdateHoeSettings(); }
        }

        /// <summary>
        /// Clears the change flag and, when asked, writes the config to disk.
        /// </summary>
        private void UpdatePlugin(bool saveConfig = true, bool initialUpdate = false)
        {
            if (MainConfigChanged || initialUpdate) { MainConfigChanged = false; }

            if (saveConfig) { Config.Save(); }
        }

        /// <summary>
        /// Resolves a prefab to its item data; prefabs without an ItemDrop are skipped.
        /// </summary>
        internal static void ApplyHoeStatusEffect(GameObject prefab)
        {
            ItemDrop itemDrop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
            if (itemDrop == null) { return; }

            ApplyHoeStatusEffect(itemDrop.m_itemData);
        }

        internal static void ApplyHoeStatusEffect(Humanoid humanoid)
        {
            if (humanoid == null) { return; }

            // Only a held item whose drop prefab is named "DirtyHoe" is changed, in either hand.
            foreach (ItemDrop.ItemData item in new[] { humanoid.RightItem, humanoid.LeftItem })
            {
                if (item != null && item.m_dropPrefab != null && item.m_dropPrefab.name == "DirtyHoe") { ApplyHoeStatusEffect(item); }
            }
        }

        private static void ApplyHoeStatusEffect(ItemDrop.ItemData item)
        {
            // The equip effect is the hoe stamina effect when enabled and loaded, and null
            // otherwise, so turning the option off removes it.
            item.m_shared.m_equipStatusEffect = MainConfig.enableSE.Value && _hoeStamina != null ? _hoeStamina.StatusEffect : null;
        }

        /// <summary>
        /// Calls the private Humanoid method through reflection. The Game_Patches prefix on that
        /// method applies the hoe status effect again before it runs.
        /// </summary>
        private static void RefreshEquipmentStatusEffects(Humanoid humanoid)
        {
            if (humanoid != null) { UpdateEquipmentStatusEffectsMethod?.Invoke(humanoid, null); }
        }

        /// <summary>
        /// Copies config into prefabs: the flatten pieces share the tool shape, raise uses its own
        /// shape, and the hoe prefab gets drain and stamina values in both directions. The held
        /// item's equip effect is refreshed at once. The paving-station and rock-station updates
        /// run only when the DirtyHoe prefab is found.
        /// </summary>
        internal static void UpdateHoeSettings()
        {
            Square = MainConfig.toolShape.Value != MainConfig.Shape.Circle;

            // update the prefabs with settings from MainConfig
            string[] flattenPrefabs = new string[]
            {
                "mm_flatten",
                "mm_cultivate_flatten",
                "mm_paved_flatten",
            };

            // Prefabs not found are skipped.
            foreach (string prefabName in flattenPrefabs)
            {
                TerrainOp terrainOp = PrefabManager.Instance.GetPrefab(prefabName)?.GetComponent<TerrainOp>();
                if (terrainOp != null)
                {
                    terrainOp.m_settings.m_square = Square;
                }
            }

            TerrainOp raiseComponent = PrefabManager.Instance.GetPrefab("mm_raise")?.GetComponent<TerrainOp>();
            if (raiseComponent != null)
            {
                raiseComponent.m_settings.m_square = MainConfig.raiseShape.Value == MainConfig.Shape.Square;
            }

            GameObject Hoe = PrefabManager.Instance.GetPrefab("DirtyHoe");
            if (Hoe != null)
            {
                // Update durability drain on use based on config
                if (MainConfig.durabilityDrain.Value)
                {
                    Hoe.GetComponent<ItemDrop>().m_itemData.m_shared.m_useDurabilityDrain = 1;
                }
                else
                {
                    Hoe.GetComponent<ItemDrop>().m_itemData.m_shared.m_useDurabilityDrain = 0;
                }

                // Update stamina usage based on config
                if (MainConfig.staminaUsage.Value)
                {
                    Hoe.GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.m_attackStamina = 5f;
                }
                else
                {
                    Hoe.GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.m_attackStamina = 0f;
                }

                // Updates the prefab and then the local player's equipment, so a hoe already held
                // picks up the change without being re-equipped.
                ApplyHoeStatusEffect(Hoe);
                RefreshEquipmentStatusEffects(Player.m_localPlayer);

                // Update paving stones with workstation value
                string[] pavingPrefabs = new string[] {
                    "mm_paved_smooth",
                    "mm_paved_flatten",
                    "mm_paint_paved",
                    "mm_place_stone",
                    "mm_place_rock_01",
                    "mm_place_rock_02",
                    "mm_place_pond_01",
                    "mm_place_pond_02",
                };

                foreach (string pavingPrefab in pavingPrefabs)
                {
                    AddPrefabs.ApplyPavingStation(PrefabManager.Instance.GetPrefab(pavingPrefab));
                }

                RockBootstrap.ApplyStation();
            }
        }
    }
}
