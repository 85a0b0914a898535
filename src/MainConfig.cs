/*
 * Declares the plugin's BepInEx settings and holds them as static entries that the rest of the mod
 * reads. InitConfigs binds every entry through Jotunn's BindConfigInOrder, section by section. It
 * attaches SettingChanged handlers that pass live changes on to the mod, the farm grid, the HD
 * texture code and the frog. It then calls CarryOverOldSections, which reads the config file's
 * orphaned entries by reflection, copies each old value into a bound entry with the same key whose
 * section differs only in its leading number, and saves once. SectionName and SectionNumber split
 * a section name into its number prefix and its bare name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Configuration;
using Jotunn.Extensions;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Has no instance state: every setting is a static ConfigEntry field that stays null until
    /// InitConfigs has run, so any code that reads these fields has to run after that call.
    /// </summary>
    class MainConfig
    {
        /// <summary>
        /// CarryOverOldSections compares sections only after stripping a leading number and dash,
        /// so these section strings are what a renumbered section in an older file must still match
        /// to be carried over.
        /// </summary>
        internal const string GeneralSection = "General Settings";
        internal static ConfigEntry<bool> modEnabled;
        internal static ConfigEntry<bool> enableSE;
        internal static ConfigEntry<bool> enableClearForestry;
        internal static ConfigEntry<bool> enablePlanting;
        internal static ConfigEntry<bool> enableScaling;
        internal static ConfigEntry<bool> showHotkeysInPieces;
        internal const string RadiusSection = "Hoe Radius Settings";
        internal static ConfigEntry<bool> useScrollWheel;
        internal static ConfigEntry<float> scrollWheelScale;
        internal static ConfigEntry<KeyCode> scrollModKey;
        internal static ConfigEntry<KeyCode> increaseHotKey;
        internal static ConfigEntry<KeyCode> decreaseHotKey;
        internal static ConfigEntry<float> hotkeyScale;
        internal const string ResetSection = "Terrain Reset Settings";
        internal static ConfigEntry<float> hotKeyRadius;
        internal static ConfigEntry<float> toolRadius;
        /// <summary>
        /// A KeyboardShortcut holds a main key plus any modifiers, unlike the plain KeyCode entries
        /// around it, which each hold a single key.
        /// </summary>
        internal static ConfigEntry<KeyboardShortcut> hotKey;
        internal static ConfigEntry<KeyCode> modKey;
        internal const string RampSection = "Ramp Settings";
        internal static ConfigEntry<bool> enableRamp;
        internal static ConfigEntry<float> rampMaxSlope;
        internal static ConfigEntry<float> rampMinWidth;
        internal static ConfigEntry<float> rampMaxWidth;
        internal static ConfigEntry<float> rampShoulderWidth;
        internal static ConfigEntry<int> rampMaxVertices;
        /// <summary>
        /// Uses the RampPaint enum declared at the bottom of this class; roadPaint shares the same
        /// enum but defaults to Paved instead of None.
        /// </summary>
        internal static ConfigEntry<RampPaint> rampPaint;
        internal static ConfigEntry<KeyCode> rampCancelKey;
        internal const string RoadSection = "Road Settings";
        internal static ConfigEntry<bool> enableRoad;
        internal static ConfigEntry<float> roadWidth;
        internal static ConfigEntry<RampPaint> roadPaint;
        internal static ConfigEntry<KeyCode> roadPaintModKey;
        internal static ConfigEntry<float> dirtRoadBonus;
        internal static ConfigEntry<float> pavedRoadBonus;
        internal const string ScaleSection = "Landscaping Scale Settings";
        /// <summary>
        /// BepInEx writes enum settings to the file by member name, so renaming Circle or Square
        /// would stop saved values from parsing back into these entries.
        /// </summary>
        internal enum Shape { Circle, Square }
        internal static ConfigEntry<KeyCode> scaleUpKey;
        internal static ConfigEntry<KeyCode> scaleDownKey;
        internal static ConfigEntry<KeyCode> scaleResetKey;
        internal static ConfigEntry<KeyCode> scaleXModifier;
        internal static ConfigEntry<KeyCode> scaleYModifier;
        internal static ConfigEntry<float> scaleStep;
        internal static ConfigEntry<float> minScale;
        internal static ConfigEntry<float> maxScale;
        internal static ConfigEntry<int> scaleCostPerStep;
        internal const string FarmGridSection = "Farm Grid Settings";
        internal static ConfigEntry<bool> farmGridEnabled;
        internal static ConfigEntry<int> farmGridSnapAngles;
        internal static ConfigEntry<float> farmGridPlantSpacing;
        internal static ConfigEntry<int> farmGridSections;
        internal static ConfigEntry<float> farmGridYOffset;
        internal static ConfigEntry<string> farmGridCustomPlants;
        internal const string HeightmapSection = "Heightmap Settings";
        internal static ConfigEntry<bool> enableHeightmap;
        internal static ConfigEntry<float> MaxHeight;
        internal static ConfigEntry<float> MinHeight;
        internal const string CommandsSection = "Command Settings";
        internal static ConfigEntry<bool> enableCommands;
        internal static ConfigEntry<float> forestRadius;
        internal static ConfigEntry<float> pieceRadius;
        internal const string MiscSection = "Misc Settings";
        internal static ConfigEntry<bool> durabilityDrain;
        internal static ConfigEntry<bool> staminaUsage;
        internal static ConfigEntry<bool> resourceCosts;
        internal static ConfigEntry<float> frogVolume;
        internal static ConfigEntry<bool> needWorkbench;
        /// <summary>
        /// The flatten, raise and reset shapes are three separate entries of the same enum, so each
        /// one is saved and can be set on its own in the file.
        /// </summary>
        internal static ConfigEntry<Shape> toolShape;
        internal static ConfigEntry<Shape> raiseShape;
        internal static ConfigEntry<Shape> resetShape;
        internal static ConfigEntry<KeyboardShortcut> shapeHotKey;
        internal static ConfigEntry<float> clutterDensity;
        internal static ConfigEntry<bool> hdTextures;
        internal static ConfigEntry<KeyboardShortcut> hdHotKey;
        internal static ConfigEntry<KeyboardShortcut> undoHotKey;
        internal static ConfigEntry<int> undoSteps;

        /// <summary>
        /// Maps a bare section name, with its number stripped, to the bare names that section had
        /// before. CarryOverOldSections also treats an old entry as a match when its bare section
        /// name appears in the current section's array. The lookup only runs through TryGetValue,
        /// so a section with no entry here is matched by its own name alone.
        /// </summary>
        private static readonly Dictionary<string, string[]> OldSections = new Dictionary<string, string[]>();
        /// <summary>
        /// Binds every setting, subscribes its change handlers, and finishes with
        /// CarryOverOldSections. That order matters: the carry-over only searches entries that are
        /// already bound, so a setting bound after it could not receive a value from an old
        /// section.
        /// </summary>
        public static void InitConfigs(ConfigFile config)
        {
            // Binding creates the entry and loads a value saved under the same section and key. A
            // value saved under a differently numbered section is not loaded here; it stays among
            // the file's orphaned entries until CarryOverOldSections handles it.
            modEnabled = config.BindConfigInOrder(GeneralSection, "Enable Plugin", true, "Enable this plugin.\n", false);
            enableSE = config.BindConfigInOrder(GeneralSection, "Enable Status Effect", false, "Enable the status effect while using the hoe.\n(Restart required).\n", true);
            // Subscribing means that a change made while the game runs, for example through an
            // in-game config editor, reaches MyDirtyHoeMod.OnMainConfigChanged. The same handler
            // is attached to the heightmap entries and most of the Misc entries below.
            enableSE.SettingChanged += MyDirtyHoeMod.OnMainConfigChanged;
            enableClearForestry = config.BindConfigInOrder(GeneralSection, "Enable Clear Forestry Tool", false, "Adds the Clear Forestry piece to the Paint category, after Clear Clutter.\n"
                + "It removes trees, stumps, shrubs, rocks and pickables inside the brush circle, like the remove_forestry console command. Nothing is dropped.\n"
                + "Takes effect the next time a world is loaded.\n", true);
            enablePlanting = config.BindConfigInOrder(GeneralSection, "Enable Planting Category", true, "Adds a Planting category to the Dirty Hoe with the cultivator's seeds and saplings, including ones other mods add to the cultivator.\n"
                + "Planting with the hoe raises the Farming skill, like the cultivator.\n"
                + "Takes effect the next time the hoe is equipped.\n", true);
            enableScaling = config.BindConfigInOrder(GeneralSection, "Enable Scaling", false, "Let the size of Landscaping pieces be changed while placing them with the Dirty Hoe.\n"
                + "Pieces already placed keep their size either way.\n", true);
            showHotkeysInPieces = config.BindConfigInOrder(GeneralSection, "Show Hotkeys In Tool Descriptions", true, "Show the hotkeys that work with each Dirty Hoe tool, as they are set in this config, in a panel beside the selected piece's info.\n", false);

            useScrollWheel = config.BindConfigInOrder(RadiusSection, "Use Scroll Wheel", true, "Use scroll wheel to modify radius.\n", false);
            // BepInEx clamps a value outside an AcceptableValueRange into it when the value is
            // set, so a file value of 5 loads as 1 and 0.01 loads as 0.1.
            scrollWheelScale = config.BindConfigInOrder(RadiusSection, "Scroll Wheel Scale", 0.3f,
                "Scroll wheel change scale.\n", false, true, true,
                new AcceptableValueRange<float>(0.1f, 1f));
            scrollModKey = config.BindConfigInOrder(RadiusSection, "Scroll ModKey", KeyCode.LeftAlt, "Modifer key to allow scroll wheel change.\n", false);
            increaseHotKey = config.BindConfigInOrder(RadiusSection, "Increase HotKey", KeyCode.Equals, "Hotkey to increase radius.\n", false);
            decreaseHotKey = config.BindConfigInOrder(RadiusSection, "Decrease HotKey", KeyCode.Minus, "Hotkey to decrease radius.\n", false);
            hotkeyScale = config.BindConfigInOrder(RadiusSection, "Hotkey Scale", 0.3f,
                "Hotkey change scale.\n", false, true, true,
                new AcceptableValueRange<float>(0.1f, 1f));

            // This radius is used by the hotkey command, while toolRadius below is used by the
            // tool. The two are separate entries in the same section.
            hotKeyRadius = config.BindConfigInOrder(ResetSection, "Reset Radius", 10f, "Reset radius for hotkey command.\n", true);
            toolRadius = config.BindConfigInOrder(ResetSection, "Tool Reset Radius", 0f, "Reset radius for tool. Set to 0 to use the tool's actual radius.\n", true);
            hotKey = config.BindConfigInOrder(ResetSection, "Reset Hotkey", new KeyboardShortcut(KeyCode.None),
                "Hotkey to reset terrain.\nUse one key, or join keys with +, for example LeftControl + F6. Set to None to turn it off.\n" +
                "Please be very careful with this!\n", false);
            modKey = config.BindConfigInOrder(ResetSection, "Reset ModKey", KeyCode.LeftControl, "Modifier key to reset terrain when using tools.\n", false);

            enableRamp = config.BindConfigInOrder(RampSection, "Enable Ramp Tool", true,
                "Enable the terrain ramp tool.\n", true);
            rampMaxSlope = config.BindConfigInOrder(RampSection, "Max Slope", 40f,
                "Steepest ramp or road (in degrees) the ramp and road tools will build. For a road it is the steepest stretch between two of its points.\n", false, true, true,
                new AcceptableValueRange<float>(5f, 75f));
            rampMinWidth = config.BindConfigInOrder(RampSection, "Min Width", 2f,
                "Narrowest ramp or road (in metres) the ramp and road tools will build.\n", false, true, true,
                new AcceptableValueRange<float>(1f, 10f));
            rampMaxWidth = config.BindConfigInOrder(RampSection, "Max Width", 16f,
                "Widest ramp or road (in metres) the ramp and road tools will build.\n", true, true, true,
                new AcceptableValueRange<float>(2f, 40f));
            rampShoulderWidth = config.BindConfigInOrder(RampSection, "Shoulder Width", 3f,
                "Distance (in metres) around a ramp or road over which the terrain is blended back into the surrounding ground.\n", false, true, true,
                new AcceptableValueRange<float>(0f, 10f));
            // An int range works the same way as the float ranges, so a file value of 100000 loads
            // as 16384 and 10 loads as 64.
            rampMaxVertices = config.BindConfigInOrder(RampSection, "Max Vertices", 4096,
                "Largest number of terrain points a single ramp or road may change.\n", true, true, false,
                new AcceptableValueRange<int>(64, 16384));
            // Unlike most ramp settings, this value is a live choice while placing: its
            // description says the scroll wheel changes it while the ramp tool is selected.
            rampPaint = config.BindConfigInOrder(RampSection, "Ramp Paint", RampPaint.None,
                "Paint applied to the ramp surface. Takes effect immediately.\nScroll the mouse wheel while the ramp tool is selected to change it.\n", false);
            rampCancelKey = config.BindConfigInOrder(RampSection, "Step Back Key", KeyCode.Z,
                "Key to step back one point while placing a ramp or road.\nWith a Planting piece selected, it removes the last plant placed with the hoe and gives back its seeds.\n", false);

            enableRoad = config.BindConfigInOrder(RoadSection, "Enable Road Tool", true,
                "Enable the terrain road tool: click points along the way, then click the last one again to carve a road that curves smoothly through them all.\n" +
                "It uses the Max Slope, Min Width, Max Width, Shoulder Width and Max Vertices from the Ramp Settings.\n" +
                "(Restart required).\n", true);
            // The range here is 1 to 40 on its own. The extra limit of staying between the ramp's
            // Min Width and Max Width is not applied by this binding.
            roadWidth = config.BindConfigInOrder(RoadSection, "Road Width", 4f,
                "Width of the road (in metres). Kept between the ramp's Min Width and Max Width.\n"
                + "Scroll the mouse wheel while the road tool is selected to change it.\n", false, true, true,
                new AcceptableValueRange<float>(1f, 40f));
            roadPaint = config.BindConfigInOrder(RoadSection, "Road Paint", RampPaint.Paved,
                "Paint applied to the road surface.\nHold the Road Paint Modifier and scroll the mouse wheel while the road tool is selected to change it.\n", false);
            roadPaintModKey = config.BindConfigInOrder(RoadSection, "Road Paint Modifier", KeyCode.LeftShift,
                "Hold this key and scroll the mouse wheel to change the road paint instead of the road width.\n", false);
            // Both road bonuses are percentages from 0 to 100, so the default of 10 means 10
            // percent faster sprinting and 10 percent less sprint stamina on dirt.
            dirtRoadBonus = config.BindConfigInOrder(RoadSection, "Dirt Road Bonus", 10f,
                "Percent faster sprinting, and percent less sprint stamina, on dirt: roads, ramps, paths and any other dirt-painted ground. 0 turns it off.\n", true, true, true,
                new AcceptableValueRange<float>(0f, 100f));
            pavedRoadBonus = config.BindConfigInOrder(RoadSection, "Paved Road Bonus", 20f,
                "Percent faster sprinting, and percent less sprint stamina, on paved ground. 0 turns it off.\n", true, true, true,
                new AcceptableValueRange<float>(0f, 100f));

            scaleUpKey = config.BindConfigInOrder(ScaleSection, "Scale Up Key", KeyCode.RightBracket,
                "Make the Landscaping piece being placed bigger.\nAlone it scales all axes; hold an axis modifier to scale one axis. Hold the key to keep scaling.\n", false);
            scaleDownKey = config.BindConfigInOrder(ScaleSection, "Scale Down Key", KeyCode.LeftBracket,
                "Make the Landscaping piece being placed smaller.\nAlone it scales all axes; hold an axis modifier to scale one axis. Hold the key to keep scaling.\n", false);
            scaleResetKey = config.BindConfigInOrder(ScaleSection, "Scale Reset Key", KeyCode.End,
                "Reset the Landscaping piece being placed to its normal size.\n", false);
            scaleXModifier = config.BindConfigInOrder(ScaleSection, "X Axis Modifier", KeyCode.LeftAlt,
                "Hold with the scale keys to change only X (width).\nHold both axis modifiers to change only Z (depth). Either side of the keyboard works.\n", false);
            scaleYModifier = config.BindConfigInOrder(ScaleSection, "Y Axis Modifier", KeyCode.LeftShift,
                "Hold with the scale keys to change only Y (height).\nHold both axis modifiers to change only Z (depth). Either side of the keyboard works.\n", false);
            scaleStep = config.BindConfigInOrder(ScaleSection, "Scale Step", 0.1f,
                "How much each step changes the size, as a fraction of the current size (0.1 = 10%).\n", false, true, true,
                new AcceptableValueRange<float>(0.01f, 1f));
            // minScale and maxScale are multiples of the normal size. With the defaults, a piece
            // can range from a tenth of its size up to five times its size on each axis.
            minScale = config.BindConfigInOrder(ScaleSection, "Min Scale", 0.1f,
                "Smallest size allowed on any axis, as a multiple of the normal size.\n", true, true, true,
                new AcceptableValueRange<float>(0.01f, 1f));
            maxScale = config.BindConfigInOrder(ScaleSection, "Max Scale", 5f,
                "Largest size allowed on any axis, as a multiple of the normal size.\nVery large pieces can end up beyond the Remove button's reach.\n", true, true, true,
                new AcceptableValueRange<float>(1f, 20f));
            // Example from the description: with the default of 1, a piece two whole steps bigger
            // costs 2 more items, while a step on a single axis counts as a third of a step.
            scaleCostPerStep = config.BindConfigInOrder(ScaleSection, "Cost Per Size Step", 1,
                "How many more items a Landscaping piece costs for each step bigger, and how many fewer for each step smaller. 0 keeps the normal cost at every size.\n"
                + "A step that changes only one axis counts as a third of a step. A piece that costs something never costs less than 1.\n"
                + "Only applies when Enable Resource Costs is on.\n", true, true, true,
                new AcceptableValueRange<int>(0, 10));

            farmGridEnabled = config.BindConfigInOrder(FarmGridSection, "Enable Farm Grid", true, "Snap the Dirty Hoe's Planting pieces to a grid around nearby plants, spaced so each one has room to grow, and stop a plant being placed where it would crowd another.\n"
                + "Turned off automatically when FarmGrid, Farm Grid Remake, Farming Grid or Plant Easily is installed, as they do this themselves.\n", false);
            // A value of 0 is allowed by the range and means any starting angle. The default of 16
            // matches what the game uses for build pieces.
            farmGridSnapAngles = config.BindConfigInOrder(FarmGridSection, "Snap Angles", 16,
                "How many directions a new grid can start in around the first plant. The game uses 16 for build pieces; 0 lets it start at any angle.\n", false, true, true,
                new AcceptableValueRange<int>(0, 360));
            farmGridPlantSpacing = config.BindConfigInOrder(FarmGridSection, "Extra Plant Spacing", 0.01f,
                "Extra space (in metres) added between plants, on top of the room each plant needs to grow.\n", false, true, true,
                new AcceptableValueRange<float>(0f, 5f));
            farmGridSections = config.BindConfigInOrder(FarmGridSection, "Grid Size", 2,
                "How many grid squares to draw out from the centre in each direction.\n", false, true, true,
                new AcceptableValueRange<int>(0, 10));
            farmGridYOffset = config.BindConfigInOrder(FarmGridSection, "Grid Height", 0.1f,
                "How far above the ground (in metres) the grid lines are drawn.\n", false, true, true,
                new AcceptableValueRange<float>(0f, 2f));
            // Defaults to an empty string, and the Prefab:radius list is kept as raw text. It is
            // handed to the farm grid through the shared change handler below rather than parsed
            // here.
            farmGridCustomPlants = config.BindConfigInOrder(FarmGridSection, "Custom Plants", "",
                "Spacing for prefabs that aren't plants, or to override a plant's own spacing, as Prefab:radius pairs separated by commas.\n"
                + "For example: RaspberryBush:0.5, BlueberryBush:0.5\n", false);
            // One delegate is shared by all six farm grid entries, so changing any of them reruns
            // FarmGrid.SetupConfigurations, which rebuilds the grid from the current values of
            // them all.
            EventHandler farmGridChanged = (sender, args) => FarmGrid.SetupConfigurations();
            farmGridEnabled.SettingChanged += farmGridChanged;
            farmGridSnapAngles.SettingChanged += farmGridChanged;
            farmGridPlantSpacing.SettingChanged += farmGridChanged;
            farmGridSections.SettingChanged += farmGridChanged;
            farmGridYOffset.SettingChanged += farmGridChanged;
            farmGridCustomPlants.SettingChanged += farmGridChanged;

            // Max Height and Min Height are bound and subscribed whatever this switch is set to.
            // The switch is an entry of its own, and it shares the same change handler.
            enableHeightmap = config.BindConfigInOrder(HeightmapSection, "Enable Heightmap Settings", false, "Enable the heightmap settings.\nPlease be very careful with this!\nIf you change the Heightmap and uninstall this plugin all terrain edits will be erased and bases could end up being destroyed!\n", true);
            enableHeightmap.SettingChanged += MyDirtyHoeMod.OnMainConfigChanged;
            MaxHeight = config.BindConfigInOrder(HeightmapSection, "Max Height", 200f, "How high you can stack up relative to the heightmap's original position.\nPlease be very careful with this!\n", false);
            MaxHeight.SettingChanged += MyDirtyHoeMod.OnMainConfigChanged;
            MinHeight = config.BindConfigInOrder(HeightmapSection, "Min Height", -200f, "How far you can dig down relative to the heightmap's original position.\nPlease be very careful with this!\n", false);
            MinHeight.SettingChanged += MyDirtyHoeMod.OnMainConfigChanged;

            // The two removal radii below are clamped to 1 to 50 metres. That keeps the
            // remove_forestry and remove_pieces commands from running with a zero or negative
            // radius taken from the file.
            enableCommands = config.BindConfigInOrder(CommandsSection, "Enable Console Commands", false, "Enable the console commands.\n(Restart required).\n", true);
            forestRadius = config.BindConfigInOrder(CommandsSection, "Forest Remove Radius", 20f,
                "Radius to set when using the remove_forestry console command.\nPlease be very careful with this!\n", true, true, true,
                new AcceptableValueRange<float>(1f, 50f));
            pieceRadius = config.BindConfigInOrder(CommandsSection, "Piece Remove Radius", 20f,
                "Radius to set when using the remove_pieces console command.\nPlease be very careful with this!\n", true, true, true,
                new AcceptableValueRange<float>(1f, 50f));

            durabilityDrain = config.BindConfigInOrder(MiscSection, "Enable Durability Drain", true, "Enable durability drain for the hoe.\n", true);
            durabilityDrain.SettingChanged += MyDirtyHoeMod.OnMainConfigChanged;
            staminaUsage = config.BindConfigInOrder(MiscSection, "Enable Stamina Usage", true, "Enable stamina usage for the hoe.\n", true);
            staminaUsage.SettingChanged += MyDirtyHoeMod.OnMainConfigChanged;
            // Unlike staminaUsage and durabilityDrain, no SettingChanged handler is attached here,
            // which fits its description saying a restart is required.
            resourceCosts = config.BindConfigInOrder(MiscSection, "Enable Resource Costs", true, "Enable resource costs for the hoe.\nApplies to raising terrain, paving terrain, placed stones and rocks, the ramp and the road.\n(Restart required).\n", true);

            needWorkbench = config.BindConfigInOrder(MiscSection, "Workbench Requirement", true, "Enable requirement of stone-cutter workbench for paving terrain and placing Landscaping stones and rocks.\n", true);
            needWorkbench.SettingChanged += MyDirtyHoeMod.OnMainConfigChanged;
            toolShape = config.BindConfigInOrder(MiscSection, "Flatten Tool Shape", Shape.Square, "Use the Circle or Square shape when flattening terrain.\n", false);
            toolShape.SettingChanged += MyDirtyHoeMod.OnMainConfigChanged;
            raiseShape = config.BindConfigInOrder(MiscSection, "Raise Tool Shape", Shape.Square, "Use the Circle or Square shape when raising terrain.\nCircle rises highest in the middle and slopes off to the edge; Square raises the whole area.\n", false);
            raiseShape.SettingChanged += MyDirtyHoeMod.OnMainConfigChanged;
            resetShape = config.BindConfigInOrder(MiscSection, "Reset Tool Shape", Shape.Square, "Use the Circle or Square shape for the Reset Terrain piece and the Reset Hotkey.\nSquare shows a grid like the square flatten tool.\n", false);
            resetShape.SettingChanged += MyDirtyHoeMod.OnMainConfigChanged;
            // The default is a combination of S plus LeftAlt, and the description says that
            // setting this shortcut to None turns the toggle off.
            shapeHotKey = config.BindConfigInOrder(MiscSection, "Shape Toggle Hotkey",
                new KeyboardShortcut(KeyCode.S, KeyCode.LeftAlt),
                "Hotkey to switch the Flatten, Raise, and Reset tool shapes between Circle and Square while holding the hoe.\nAll three switch together.\nUse one key, or join keys with +, for example LeftControl + G. Set to None to turn it off.\n", false);
            clutterDensity = config.BindConfigInOrder(MiscSection, "Clutter Brush Density", 1f,
                "How thickly the clutter brushes in the Paint category paint.\n1 is the game's normal clutter density, higher is denser.\n"
                + "Only applies to clutter painted after the change.\n", true, true, true,
                new AcceptableValueRange<float>(0.25f, 8f));
            hdTextures = config.BindConfigInOrder(MiscSection, "HD Textures", true,
                "Use the mod's high resolution textures for the clutter brushes in the Paint category and the rocks in the Landscaping category, where it has one.\n"
                + "Only what you paint or place changes; the world's own grass and rocks keep the game's textures.\n", false);
            // Toggling HD textures runs three steps in order: ClutterCatalog.Invalidate,
            // ClutterPatch.RegenerateAll and RockBootstrap.ApplyHd. This refreshes both the
            // painted clutter and the placed rocks without needing a restart.
            hdTextures.SettingChanged += (sender, args) => {
                ClutterCatalog.Invalidate();
                ClutterPatch.RegenerateAll();
                RockBootstrap.ApplyHd();
            };
            hdHotKey = config.BindConfigInOrder(MiscSection, "HD Textures Hotkey",
                new KeyboardShortcut(KeyCode.H, KeyCode.LeftAlt),
                "Hotkey to turn HD Textures on or off while holding the hoe.\nUse one key, or join keys with +, for example LeftAlt + H. Set to None to turn it off.\n", false);
            undoHotKey = config.BindConfigInOrder(MiscSection, "Undo Hotkey",
                new KeyboardShortcut(KeyCode.C, KeyCode.LeftAlt),
                "Hotkey to undo the last terrain change made with the Dirty Hoe while holding it.\nCovers the terrain tools, the ramp, the Reset Terrain piece and the Reset Hotkey. Resources and durability are not given back.\nUse one key, or join keys with +, for example LeftAlt + C. Set to None to turn it off.\n", false);
            // A single entry sets two history lengths: the number of terrain changes the undo
            // hotkey remembers and the number of plants the step back key remembers. Both are
            // clamped to 1 to 20.
            undoSteps = config.BindConfigInOrder(MiscSection, "Undo Steps", 5,
                "How many terrain changes are remembered for the Undo Hotkey, and how many plants for the Step Back Key.\nThe history is cleared when you leave the world.\n", false, true, true,
                new AcceptableValueRange<int>(1, 20));
            frogVolume = config.BindConfigInOrder(MiscSection, "Frog Volume", 0.3f,
                "How loud the Frog in the Landscaping category croaks.\n1 is its normal volume, 0 is silent.\n", false, true, true,
                new AcceptableValueRange<float>(0f, 1f));
            // Applies the new volume to the frog as soon as the value changes, so its croak
            // matches the setting without waiting for a reload.
            frogVolume.SettingChanged += (sender, args) => PondFrog.ApplyVolume();
            // Runs last so that every entry above is already bound and can be found when old
            // values are matched.
            CarryOverOldSections(config);
        }

        // Settings saved by an older version may live under differently numbered section names.
        // Copy each one's value across once, and only when it's still the default, so nothing the player set is lost.
        static void CarryOverOldSections(ConfigFile config)
        {
            // Holds the key/value pairs read from the file that no bound entry claimed, keyed by
            // section and key, with each value still kept as serialized text.
            Dictionary<ConfigDefinition, string> orphaned;
            try
            {
                // BepInEx keeps these pairs in a property named OrphanedEntries. It is read with
                // both public and non-public flags, and the ?. turns a missing property into null,
                // which the check below treats as nothing to do.
                orphaned = typeof(ConfigFile)
                    .GetProperty("OrphanedEntries", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                    ?.GetValue(config) as Dictionary<ConfigDefinition, string>;
            }
            catch (Exception e)
            {
                // If reflection fails, only a warning is logged and no settings are carried over;
                // the bound entries keep the values they loaded.
                Jotunn.Logger.LogWarning("Could not look for settings under old section names: " + e.Message);
                return;
            }
            // An empty or missing orphan list means the file only had current section names, so
            // there is nothing to copy and nothing to save.
            if (orphaned == null || orphaned.Count == 0)
            {
                return;
            }

            int carried = 0;
            int removed = 0;
            // Tracks which bound entries have already been matched. This makes the highest
            // numbered old section win, and lets any later duplicate of the same entry be dropped
            // without overwriting it.
            var used = new HashSet<ConfigEntryBase>();
            bool saveOnSet = config.SaveOnConfigSet;
            // Turning off save-on-set stops every SetSerializedValue call from writing the file; a
            // single Save runs after the loop instead.
            config.SaveOnConfigSet = false;
            try
            {
                // Highest numbered section first, so a setting that was already there is kept
                // and its duplicate doesn't carry over a second time.
                foreach (var old in orphaned.Keys.OrderByDescending(d => SectionNumber(d.Section)).ToList())
                {
                    // ToList copies the keys before the loop starts, because orphaned.Remove
                    // inside the loop would otherwise change the dictionary while it is being
                    // enumerated. Sections without a number sort as -1 and are handled last.
                    string oldName = SectionName(old.Section);
                    // A bound entry matches when it has the same key, a section string that is not
                    // identical, and the same bare name. For example, an old "2 - Ramp
                    // Settings"/"Max Slope" matches a current "3 - Ramp Settings"/"Max Slope". It
                    // also matches when OldSections lists the old bare name for the current
                    // section.
                    ConfigEntryBase current = ((IDictionary<ConfigDefinition, ConfigEntryBase>)config).Values.FirstOrDefault(e =>
                        e.Definition.Key == old.Key
                        && e.Definition.Section != old.Section
                        && (SectionName(e.Definition.Section) == oldName
                            || (OldSections.TryGetValue(SectionName(e.Definition.Section), out string[] older)
                                && older.Contains(oldName))));
                    if (current != null)
                    {
                        // A value is copied only the first time an entry is matched and only while
                        // the entry still equals its default. Example: old sections 2 and 1 both
                        // hold Max Slope, and the current entry is at 40. Section 2's value is
                        // copied, then section 1 fails used.Add and is skipped.
                        if (used.Add(current) && Equals(current.BoxedValue, current.DefaultValue))
                        {
                            try
                            {
                                // SetSerializedValue parses the old text as the entry's type. A
                                // value that cannot be parsed throws, and that case is logged and
                                // skipped below.
                                current.SetSerializedValue(orphaned[old]);
                                carried++;
                            }
                            catch (Exception e)
                            {
                                Jotunn.Logger.LogWarning("Could not carry over " + old.Section + " / " + old.Key + ": " + e.Message);
                            }
                        }
                        // The old key is removed and counted even when its value was not copied,
                        // whether because it was a duplicate, the entry already had a non-default
                        // value, or parsing failed. As a result, any match at all leads to a save.
                        orphaned.Remove(old);
                        removed++;
                    }
                }
            }
            finally
            {
                // The finally block puts the caller's save-on-set setting back even if the loop
                // throws, so later changes save the way they did before.
                config.SaveOnConfigSet = saveOnSet;
            }

            // Saves only when at least one orphaned key was matched, and saves once, after the
            // save-on-set setting has been restored.
            if (removed > 0)
            {
                config.Save();
                Jotunn.Logger.LogInfo("Carried " + carried + " setting(s) over from old section names in the config file.");
            }
        }

        /// <summary>
        /// Removes a leading number, dash and the spaces around the dash. For example, "12 - Road
        /// Settings" and "12-Road Settings" both become "Road Settings", a name with no prefix is
        /// returned unchanged, and null becomes an empty string.
        /// </summary>
        private static string SectionName(string section)
        {
            return Regex.Replace(section ?? "", @"^\d+\s*-\s*", "");
        }

        /// <summary>
        /// Reads the leading number, so "12 - Road Settings" gives 12. Any name without a number
        /// followed by a dash, including null, gives -1, which makes it sort after every numbered
        /// section in the carry-over order.
        /// </summary>
        private static int SectionNumber(string section)
        {
            var match = Regex.Match(section ?? "", @"^(\d+)\s*-");
            return match.Success ? int.Parse(match.Groups[1].Value) : -1;
        }

        /// <summary>
        /// Shared by the rampPaint and roadPaint settings. Like Shape, its members are stored in
        /// the file by name.
        /// </summary>
        internal enum RampPaint { None, Dirt, Cultivated, Paved, Grass }
    }
}
