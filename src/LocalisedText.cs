/*
 * Supplies the English wording for this mod's items, pieces, key hints, status messages and
 * errors, keyed by translation key, and registers it with Jotunn's localization. The text sits in
 * a fixed dictionary that is built once, when the class is first used. Nothing is registered until
 * AddLocalisations is called. That method writes into the shared Localization object only for keys
 * that have no English text yet, so English text already registered for a key is kept rather than
 * replaced. Some values contain numbered placeholders such as {0} and {1}. These are stored as
 * written and must be filled in by whatever formats the text.
 */
using Jotunn.Entities;
using Jotunn.Managers;
using System.Collections.Generic;

namespace MyDirtyHoe
{
    /// <summary>
    /// English text for every name, description and message this mod shows, added to the
    /// translation system for any key that isn't already translated.
    /// </summary>
    internal class LocalisedText
    {
        /// <summary>
        /// This is fetched once, during static initialisation of the class, so
        /// LocalizationManager.Instance must already be usable the first time any member of
        /// LocalisedText is touched. The same object is both queried with Contains and written to
        /// with AddTranslation below. Both steps therefore act on one translation store. The field
        /// is public and not readonly, so code elsewhere can swap it before AddLocalisations runs.
        /// </summary>
        public static CustomLocalization Localization = LocalizationManager.Instance.GetLocalization();

        /// <summary>Every key and its English text.</summary>
        private static readonly Dictionary<string, string> English = new Dictionary<string, string>
        {
            { "item_dirty_hoe",              "Dirty Hoe" },
            { "item_dirty_hoe_desc",         "A much dirtier Hoe!" },
            { "piece_hoe_smooth",            "Smooth Terrain" },
            { "piece_hoe_smooth_desc",       "Smooths out bumps and dips in the ground without changing its overall height. Leaves dirt behind." },
            { "piece_hoe_flatten",           "Flatten Terrain" },
            { "piece_hoe_flatten_desc",      "Flattens the ground to the height you are standing at, in a circle or a square. Leaves dirt behind." },
            { "piece_hoe_lower",             "Lower Terrain" },
            { "piece_hoe_lower_desc",        "Digs the ground down a little with each use." },
            { "piece_hoe_raise",             "Raise Terrain" },
            { "piece_hoe_raise_desc",        "Builds the ground up a little with each use, in a circle or a square. Leaves dirt behind." },
            { "piece_hoe_cultivate_smooth",  "Cultivate Smooth" },
            { "piece_hoe_cultivate_smooth_desc",  "Smooths the ground and cultivates it, ready for planting." },
            { "piece_hoe_cultivate_flatten", "Cultivate Flatten" },
            { "piece_hoe_cultivate_flatten_desc", "Flattens the ground to the height you are standing at and cultivates it, ready for planting." },
            { "piece_hoe_paved_smooth",      "Stone Paving Smooth" },
            { "piece_hoe_paved_smooth_desc", "Smooths the ground and paves it with stone." },
            { "piece_hoe_paved_flatten",     "Stone Paving Flatten" },
            { "piece_hoe_paved_flatten_desc","Flattens the ground to the height you are standing at and paves it with stone." },
            { "piece_hoe_path",              "Dirt Path" },
            { "piece_hoe_path_desc",         "Lays a round patch of dirt path without changing the ground's height." },
            { "piece_hoe_paint_dirt",        "Paint Dirt" },
            { "piece_hoe_paint_dirt_desc",   "Paints dirt on the ground without changing its height." },
            { "piece_hoe_paint_cultivate",   "Paint Cultivate" },
            { "piece_hoe_paint_cultivate_desc", "Cultivates the ground, ready for planting, without changing its height." },
            { "piece_hoe_paint_paved",       "Paint Paved" },
            { "piece_hoe_paint_paved_desc",  "Paves the ground with stone without changing its height." },
            { "piece_hoe_paint_grass",       "Paint Grass" },
            { "piece_hoe_paint_grass_desc",  "Removes dirt, cultivation and paving so the ground goes back to its natural look and grass grows back. Does not change its height." },
            { "piece_hoe_ramp",              "Terrain Ramp" },
            { "piece_hoe_ramp_desc",         "Click a start point, click an end point, then move sideways to set the width and click again. Carves a smooth ramp between the two heights." },
            { "piece_hoe_reset_terrain",     "Reset Terrain" },
            { "piece_hoe_reset_terrain_desc","Resets the terrain inside the circle or square back to how the world made it. Uses the Tool Reset Radius and Reset Tool Shape from the config; a Tool Reset Radius of 0 uses the hoe's radius." },
            { "hoe_radius_changed",          "Radius: {0} m" },
            { "hoe_height_raised",           "Raised: {0} / {1} m" },
            { "hoe_height_lowered",          "Lowered: {0} / {1} m" },
            { "hoe_shape_changed",           "Tool shape: {0}" },
            { "hoe_shape_circle",            "Circle" },
            { "hoe_shape_square",            "Square" },
            { "hoe_hd_on",                   "HD textures: On" },
            { "hoe_hd_off",                  "HD textures: Off" },
            { "hoe_undo_done",               "Terrain change undone ({0} left)" },
            { "hoe_undo_empty",              "Nothing to undo" },
            { "hoe_undo_too_far",            "Move closer to undo this change" },
            { "hoe_plant_undo_done",         "Plant removed ({0} left)" },
            { "hoe_plant_undo_empty",        "No plants to undo" },
            { "hoe_plant_undo_too_far",      "Move closer to undo this plant" },
            { "hoe_plant_too_close",         "Too close to another plant" },
            { "hoe_key_scroll",              "Scroll" },
            { "hoe_key_click",               "Click" },
            { "hoe_key_radius",              "Change the radius" },
            { "hoe_key_radius_up",           "Increase the radius" },
            { "hoe_key_radius_down",         "Decrease the radius" },
            { "hoe_key_shape",               "Switch between Circle and Square" },
            { "hoe_key_hd",                  "Turn HD textures on or off" },
            { "hoe_key_undo",                "Undo the last terrain change" },
            { "hoe_key_reset_tool",          "Reset the terrain instead" },
            { "hoe_key_reset_hotkey",        "Reset the terrain around you ({0} m)" },
            { "hoe_key_scale",               "Change the size" },
            { "hoe_key_scale_x",             "Hold to change only the width" },
            { "hoe_key_scale_y",             "Hold to change only the height" },
            { "hoe_key_scale_z",             "Hold to change only the depth" },
            { "hoe_key_scale_reset",         "Reset the size" },
            { "hoe_scale_changed",           "Size: X {0}  Y {1}  Z {2}" },
            { "hoe_scale_reset",             "Size reset" },
            { "hoe_key_ramp_paint",          "Change the ramp paint" },
            { "hoe_key_ramp_back",           "Step back one point" },
            { "hoe_key_plant_undo",          "Remove the last plant" },
            { "ramp_err_short",              "Too short. Pick a point further away." },
            { "ramp_err_slope",              "Too steep: {0}° (max {1}°)" },
            { "ramp_err_size",               "Ramp is too big to build in one go" },
            { "ramp_err_height",             "Too far from the original ground level ({0} m limit)" },
            { "ramp_err_access",             "You can't change the terrain here" },
            { "ramp_err_terrain",            "Aim at the ground to place a point" },
            { "ramp_built",                  "Ramp built" },
            { "ramp_paint_changed",          "Ramp paint: {0}" },
            { "ramp_paint_none",             "None" },
            { "ramp_paint_dirt",             "Dirt" },
            { "ramp_paint_cultivated",       "Cultivated" },
            { "ramp_paint_paved",            "Paved" },
            { "ramp_paint_grass",            "Grass" },
            { "piece_hoe_road",              "Terrain Road" },
            { "piece_hoe_road_desc",         "Click points along the way, then click the last one again to carve a road that curves smoothly through them all." },
            { "road_built",                  "Road built" },
            { "road_err_need_two",           "Place at least two points first" },
            { "road_err_size",               "Road is too big to build in one go" },
            { "road_paint_changed",          "Road paint: {0}" },
            { "road_point_removed",          "Point removed ({0} left)" },
            { "road_point_set",              "Point {0} set. Click it again to build the road" },
            { "road_width_changed",          "Road width: {0} m" },
            { "road_label_build",            "Click again to build" },
            { "road_label_wide",             "wide" },
            { "hoe_key_road_build",          "Add a point, or build on the last one" },
            { "hoe_key_road_width",          "Change the road width" },
            { "hoe_key_road_paint",          "Change the road paint" },
            { "hoe_key_road_back",           "Remove the last point" },
            { "piece_mm_place_stone",        "Stone" },
            { "piece_mm_place_rock_01",      "Rock" },
            { "piece_mm_place_rock_02",      "Large Rock" },
            { "mm_hoe_boost",                "Hoe Boost" },
            { "mm_hoe_boost_started",        "Hoe Boost Started!" },
            { "mm_hoe_boost_stopped",        "Hoe Boost Stopped!" },
            { "clutter_brush_desc",          "Paints clutter on the ground inside the brush circle. Change the radius like any other Paint piece. The density is set in the config." },
            { "clutter_eraser",              "Clear Clutter" },
            { "clutter_eraser_desc",         "Erases painted clutter inside the brush circle. Change the radius like any other Paint piece." },
            { "piece_hoe_clear_forestry",    "Clear Forestry" },
            { "piece_hoe_clear_forestry_desc","Removes trees, stumps, shrubs, rocks and pickables inside the brush circle. Nothing is dropped. Change the radius like any other Paint piece." },

            // Clutter option names.
            { "clutter_instanced_forest_groundcover",       "Clutter Forest Groundcover" },
            { "clutter_instanced_forest_groundcover_brown", "Clutter Forest Groundcover (Brown)" },
            { "clutter_instanced_heathflowers",             "Clutter Heath Flowers" },
            { "clutter_instanced_heathgrass",               "Clutter Heath Grass" },
            { "clutter_instanced_ormbunke",                 "Clutter Ferns" },
            { "clutter_instanced_shrub",                    "Clutter Shrub" },
            { "clutter_instanced_swamp_grass",              "Clutter Swamp Grass" },
            { "clutter_instanced_swamp_ormbunke",           "Clutter Swamp Ferns" },
            { "clutter_instanced_vass",                     "Clutter Reeds" },
            { "clutter_instanced_waterlilies",              "Clutter Water Lilies" },
            { "clutter_bush01_meadows",                     "Clutter Bush (Meadows)" },
            { "clutter_bush01_heath",                       "Clutter Bush (Heath)" },
            { "clutter_bush02_meadows",                     "Clutter Tall Bush (Meadows)" },
            { "clutter_bush02_heath",                       "Clutter Tall Bush (Heath)" },

            // Rock option names.
            { "piece_hoe_rock_desc",                        "A rock from the world. Rotate it like any other piece." },
            { "piece_hoe_rock_rock_7_meadows",              "Rock 7 (Meadows)" },
            { "piece_hoe_rock_rock_3",                      "Rock 3" },
            { "piece_hoe_rock_rock_4",                      "Rock 4" },
            { "piece_hoe_rock_rock_4_plains",               "Rock 4 (Plains)" },
            { "piece_hoe_rock_rock_7",                      "Rock 7" },
            { "piece_hoe_rock_bigrock",                     "Big Rock" },
            { "piece_hoe_rock_highstone",                   "High Stone" },
            { "piece_hoe_rock_highstone_2",                 "High Stone 2" },
            { "piece_hoe_rock_widestone",                   "Wide Stone" },
            { "piece_hoe_rock_widestone_2",                 "Wide Stone 2" },
            { "piece_hoe_rock_rockdolmen_1",                "Dolmen 1" },
            { "piece_hoe_rock_rockdolmen_2",                "Dolmen 2" },
            { "piece_hoe_rock_rockdolmen_3",                "Dolmen 3" },
            { "piece_hoe_rock_lavarock_ashlands1",          "Ashlands Lava Rock" },
            { "piece_hoe_rock_holerock_root1",              "Rock Roots" },
            { "piece_hoe_rock_holerock_rootbush1",          "Rock Roots Bush" },

            // Pond pieces.
            { "piece_mm_pond_01",                           "Pond" },
            { "piece_mm_pond_01_desc",                      "A rock-edged pond. Digs its own hollow and fills it with water. Removing it takes the water away and puts the ground back as it was." },
            { "piece_mm_pond_02",                           "Large Pond" },
            { "piece_mm_pond_02_desc",                      "A large, long rock-edged pond. Digs its own hollow and fills it with water. Removing it takes the water away and puts the ground back as it was." },
            { "piece_mm_pond_frog",                         "Frog" },
            { "piece_mm_pond_frog_desc",                    "A croaking frog to sit on a pond's rocks." },
            { "mm_pond_blocked_tree",                       "A tree is in the way" },
            { "mm_pond_blocked_rock",                       "A rock is in the way" },
            { "mm_pond_protected",                          "The ground under a pond can't be changed" },
        };

        /// <summary>
        /// Adds every entry in English to the English translation, skipping keys that are
        /// already translated.
        /// </summary>
        public static void AddLocalisations()
        {
            // The English dictionary is filled by a collection initializer, which calls Add for
            // each entry. A duplicate key would therefore throw while the type initialises, and
            // every later use of the class would fail with a TypeInitializationException. Check
            // that any new key is unique before adding it. Dictionary enumeration order is not
            // guaranteed. No step here depends on order, because each key is handled on its own.
            foreach (KeyValuePair<string, string> pair in English)
            {
                // The check is per key, not per language. If only some keys already have English
                // text, for example "item_dirty_hoe" but not "item_dirty_hoe_desc", the first is
                // skipped and the second is still added. The existing wording survives and the
                // gaps are filled. Because each key added on a first call is then present, a
                // second call to AddLocalisations finds every key already translated and adds
                // nothing.
                if (Localization.Contains("English", pair.Key))
                    continue;

                // The value is stored exactly as written, including its placeholders. For
                // instance, "Raised: {0} / {1} m" expects two arguments from the code that
                // displays it. Changing the number or order of placeholders in a value here
                // therefore changes what that display code must supply. The language name must
                // match the one used in the Contains check above. If the two differ, the skip test
                // would look in one language while text is written to another.
                Localization.AddTranslation("English", pair.Key, pair.Value);
            }
        }
    }
}
