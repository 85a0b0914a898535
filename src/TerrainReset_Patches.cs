using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Terrain reset (hotkey, the Reset Terrain piece and modifier + tool), the key checks every
    /// hotkey goes through, and what a placed hoe tool takes along: its changed radius and an
    /// undo step.
    /// </summary>
    internal static class TerrainReset_Patches
    {
        internal const string ResetPieceName = "mm_reset_terrain";

        /// <summary>The hoe tool being placed by the local player, for TerrainOp.Awake.</summary>
        private static Piece placing;

        /// <summary>True while the chat, the console, a text field or a menu has the keyboard.</summary>
        internal static bool IgnoreKeyPresses()
        {
            return Console.IsVisible() || (Chat.instance != null && Chat.instance.HasFocus())
                || TextInput.IsVisible() || Menu.IsVisible() || InventoryGui.IsVisible();
        }

        internal static bool CheckKeyDown(KeyCode key)
        {
            return key != KeyCode.None && Input.GetKeyDown(key);
        }

        internal static bool CheckShortcutDown(KeyboardShortcut shortcut)
        {
            return shortcut.MainKey != KeyCode.None && shortcut.IsDown();
        }

        internal static bool IsResetPiece(Piece piece)
        {
            return piece != null && Utils.GetPrefabName(piece.gameObject.name) == ResetPieceName;
        }

        internal static bool UsesConfigRadius(Piece piece)
        {
            return IsResetPiece(piece) && MyDirtyHoeMod.GetToolRadius() > 0f;
        }

        /// <summary>The Tool Reset Radius, or with 0 the tool's own radius (as resized).</summary>
        internal static float PieceRadius(Piece piece)
        {
            if (MyDirtyHoeMod.GetToolRadius() > 0f) { return MyDirtyHoeMod.GetToolRadius(); }
            TerrainOp op = piece != null ? piece.GetComponent<TerrainOp>() : null;
            float radius = op != null ? op.GetRadius() : 0f;
            return MyDirtyHoeMod.lastModdedRadius > 0f ? MyDirtyHoeMod.lastModdedRadius : radius;
        }

        /// <summary>The heightmaps whose square overlaps the square of radius around center.</summary>
        private static List<Heightmap> Touched(Vector3 center, float radius)
        {
            List<Heightmap> heightmaps = new List<Heightmap>();
            Heightmap.FindHeightmap(center, radius, heightmaps);
            return heightmaps;
        }

        /// <summary>
        /// Puts the player-made height and paint edits inside the circle or square back as the
        /// world made them; returns how many vertex edits were reset.
        /// </summary>
        internal static int ResetTerrain(Vector3 center, float radius, bool square)
        {
            int edits = 0;
            object step = new object();
            foreach (Heightmap heightmap in Touched(center, radius))
            {
                TerrainComp comp = TerrainComp.FindTerrainCompiler(heightmap.transform.position);
                if (comp == null || !Terrain_Comp.Initialized(comp)) { continue; }
                ZNetView view = Terrain_Comp.NView(comp);
                if (view == null || !view.IsValid()) { continue; }
                if (!view.IsOwner()) { view.ClaimOwnership(); }

                TerrainUndo.Record(step, comp, center, radius);
                PondWater.TerrainGuard guard = PondWater.Guard(comp);

                bool[] modifiedHeight = Terrain_Comp.ModifiedHeight(comp);
                float[] levelDelta = Terrain_Comp.LevelDelta(comp);
                float[] smoothDelta = Terrain_Comp.SmoothDelta(comp);
                bool[] modifiedPaint = Terrain_Comp.ModifiedPaint(comp);
                Color[] paintMask = Terrain_Comp.PaintMask(comp);
                int vertices = Terrain_Comp.Width(comp) + 1;
                int changed = 0;
                for (int y = 0; y < vertices; y++)
                {
                    for (int x = 0; x < vertices; x++)
                    {
                        Vector3 world = heightmap.transform.position + new Vector3((x - heightmap.m_width / 2) * heightmap.m_scale, 0f, (y - heightmap.m_width / 2) * heightmap.m_scale);
                        float dx = Mathf.Abs(world.x - center.x);
                        float dz = Mathf.Abs(world.z - center.z);
                        if (square ? Mathf.Max(dx, dz) > radius : dx * dx + dz * dz > radius * radius) { continue; }

                        int i = y * vertices + x;
                        if (modifiedHeight[i])
                        {
                            modifiedHeight[i] = false;
                            levelDelta[i] = 0f;
                            smoothDelta[i] = 0f;
                            changed++;
                        }
                        if (i < paintMask.Length && modifiedPaint[i])
                        {
                            modifiedPaint[i] = false;
                            paintMask[i] = Color.black;
                            changed++;
                        }
                    }
                }
                if (PondWater.Restore(guard)) { PondWater.ShowProtected(); }
                if (changed == 0) { continue; }

                edits += changed;
                Terrain_Comp.Save(comp, false);
                heightmap.Poke(0, false);
            }

            if (edits > 0 && ClutterSystem.instance != null)
            {
                ClutterSystem.instance.ResetGrass(center, radius * 1.4143f);
            }
            return edits;
        }

        /// <summary>
        /// The Reset Terrain piece, and a hoe tool placed while Reset ModKey is held, reset at the
        /// ghost and place nothing; any other hoe tool is remembered for TerrainOp.Awake.
        /// </summary>
        [HarmonyPatch(typeof(Player), "PlacePiece", typeof(Piece), typeof(Vector3), typeof(Quaternion), typeof(bool), typeof(bool))]
        private static class Player_PlacePiece_Patch
        {
            private static bool Prefix(Player __instance, Piece piece, Vector3 pos)
            {
                if (__instance != Player.m_localPlayer || piece == null) { return true; }

                if (IsResetPiece(piece))
                {
                    ResetTerrain(pos, PieceRadius(piece), MainConfig.resetShape.Value == MainConfig.Shape.Square);
                    return false;
                }

                TerrainOp op = piece.GetComponent<TerrainOp>();
                if (!TerrainOP_Registry_Patches.IsOurs(op)) { return true; }

                if (MyDirtyHoeMod.GetToolModKey() != KeyCode.None && Input.GetKey(MyDirtyHoeMod.GetToolModKey()))
                {
                    ResetTerrain(pos, PieceRadius(piece), op.m_settings.m_square);
                    return false;
                }

                placing = piece;
                return true;
            }

            private static void Finalizer()
            {
                placing = null;
            }
        }

        /// <summary>
        /// The placed tool's own settings take the radius set with the scroll wheel or the +/-
        /// keys, and the terrain it reaches is recorded for the Undo Hotkey before it changes.
        /// </summary>
        [HarmonyPatch(typeof(TerrainOp), "Awake")]
        private static class TerrainOp_Awake_Patch
        {
            private static void Prefix(TerrainOp __instance)
            {
                if (placing == null || ZNetView.m_forceDisableInit
                    || Utils.GetPrefabName(__instance.gameObject.name) != placing.gameObject.name) { return; }

                float delta = MyDirtyHoeMod.lastOriginalRadius > 0f ? MyDirtyHoeMod.lastModdedRadius - MyDirtyHoeMod.lastOriginalRadius : 0f;
                if (delta != 0f)
                {
                    __instance.m_settings = Radius_Patches.WithDelta(__instance.m_settings, delta);
                }

                Vector3 center = __instance.transform.position;
                float radius = __instance.GetRadius();
                foreach (Heightmap heightmap in Touched(center, radius))
                {
                    TerrainUndo.Record(__instance, heightmap.GetAndCreateTerrainCompiler(), center, radius);
                }
            }
        }
    }
}
