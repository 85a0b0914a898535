/*
 * Keeps an undo history of terrain edits by copying the edited part of a terrain compiler's height
 * and paint arrays before each edit. Record snapshots a square window around the edit. It adds the
 * snapshot to the last Change while the same non-null source keeps editing; otherwise it starts a
 * new Change and trims the history to the configured step count. UndoLast checks every region of
 * the newest Change before removing it and writing the saved values back. Forget drops changes
 * near a given spot.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MyDirtyHoe
{
    internal static class TerrainUndo
    {
        /// <summary>
        /// Saved copy of one compiler's arrays within the window X0..X1, Y0..Y1 of a grid Pitch
        /// vertices wide; HeightmapPosition finds that compiler again on undo.
        /// </summary>
        private sealed class Region
        {
            public Vector3 HeightmapPosition;
            public int Pitch;
            public int X0, Y0, X1, Y1;
            public bool[] ModifiedHeight;
            public float[] LevelDelta;
            public float[] SmoothDelta;
            public bool[] ModifiedPaint;
            public Color[] PaintMask;
        }

        /// <summary>
        /// One undoable step, made of all regions touched while one source kept editing, plus the
        /// area used to reset grass and to match Forget.
        /// </summary>
        private sealed class Change
        {
            public object Source;
            public Vector3 Center;
            public float Radius;
            public readonly List<Region> Regions = new List<Region>();
        }

        /// <summary>
        /// Oldest change first; undo takes from the end.
        /// </summary>
        private static readonly LinkedList<Change> history = new LinkedList<Change>();

        /// <summary>
        /// Extra vertices added on each side of the window.
        /// </summary>
        private const int Margin = 2;

        internal static int Count { get { return history.Count; } }

        internal static void Clear()
        {
            history.Clear();
        }

        internal static void Forget(Vector3 center, float radius)
        {
            for (LinkedListNode<Change> node = history.First; node != null;)
            {
                // Next is read before a possible removal, which would detach the node.
                LinkedListNode<Change> next = node.Next;
                Change change = node.Value;
                Vector2 delta = new Vector2(change.Center.x - center.x, change.Center.z - center.z);
                // 1.4143 is about the square root of 2, so the square's corners count; a change of
                // radius 4 reaches (4 + 2) * 1.4143 ≈ 8.49, so with radius 3 any change centred
                // within 11.49 is dropped.
                if (delta.magnitude <= (change.Radius + Margin) * 1.4143f + radius)
                {
                    history.Remove(node);
                }
                node = next;
            }
        }

        internal static void Record(object source, TerrainComp comp, Vector3 center, float radius)
        {
            Region snapshot = Snapshot(comp, center, radius);
            if (snapshot == null)
            {
                return;
            }

            Change change = history.Last == null ? null : history.Last.Value;
            // A null source never merges, so each such call becomes its own step.
            if (change == null || source == null || change.Source != source)
            {
                change = new Change { Source = source, Center = center, Radius = radius };
                history.AddLast(change);

                // At least one step is kept even if the setting is 0 or negative, and the oldest
                // changes go first.
                int max = Math.Max(MainConfig.undoSteps.Value, 1);
                while (history.Count > max)
                {
                    history.RemoveFirst();
                }
            }

            // A heightmap already saved in this change keeps its first snapshot, which is the
            // state before the whole step.
            foreach (Region existing in change.Regions)
            {
                if (existing.HeightmapPosition == snapshot.HeightmapPosition)
                {
                    return;
                }
            }
            change.Regions.Add(snapshot);
        }

        private static Region Snapshot(TerrainComp comp, Vector3 center, float radius)
        {
            if (comp == null || !Terrain_Comp.Initialized(comp))
            {
                return null;
            }

            Heightmap hmap = Terrain_Comp.Hmap(comp);
            if (hmap == null)
            {
                return null;
            }

            // Vertices per row of the compiler's arrays, one more than the width.
            int pitch = Terrain_Comp.Width(comp) + 1;
            // Window half-size in vertices: radius 3 at scale 1 gives r = 5, so around vertex (10,
            // 10) the window is 5..15 on each axis, 121 entries.
            int r = Mathf.CeilToInt(radius / hmap.m_scale) + Margin;

            int cx, cy;
            hmap.WorldToVertex(center, out cx, out cy);

            Region region = new Region
            {
                HeightmapPosition = hmap.transform.position,
                Pitch = pitch,
                X0 = Mathf.Max(cx - r, 0),
                Y0 = Mathf.Max(cy - r, 0),
                X1 = Mathf.Min(cx + r, pitch - 1),
                Y1 = Mathf.Min(cy + r, pitch - 1)
            };

            // After clamping, the window is empty when the center lies far enough outside this
            // grid.
            if (region.X0 > region.X1 || region.Y0 > region.Y1)
            {
                return null;
            }

            int count = (region.X1 - region.X0 + 1) * (region.Y1 - region.Y0 + 1);
            region.ModifiedHeight = new bool[count];
            region.LevelDelta = new float[count];
            region.SmoothDelta = new float[count];
            region.ModifiedPaint = new bool[count];
            region.PaintMask = new Color[count];

            Copy(comp, region, false);
            return region;
        }

        // Puts every vertex back to where the last edit found it. Nothing outside the recorded
        // window was saved, so the rest is left as it is.
        internal static bool UndoLast()
        {
            Change change = history.Last == null ? null : history.Last.Value;
            if (change == null)
            {
                return false;
            }

            List<TerrainComp> comps = new List<TerrainComp>();
            foreach (Region region in change.Regions)
            {
                TerrainComp comp = TerrainComp.FindTerrainCompiler(region.HeightmapPosition);
                ZNetView view = comp == null ? null : Terrain_Comp.NView(comp);
                // Every region is checked before anything is written; on a failure, the change
                // stays in the history.
                if (view == null || !view.IsValid() || !Terrain_Comp.Initialized(comp) || Terrain_Comp.Width(comp) + 1 != region.Pitch)
                {
                    // The place changed shape: don't half-undo it
                    return false;
                }
                comps.Add(comp);
            }

            history.RemoveLast();

            for (int i = 0; i < comps.Count; i++)
            {
                TerrainComp comp = comps[i];
                ZNetView view = Terrain_Comp.NView(comp);

                // Ownership is taken before the arrays are written and saved.
                if (!view.IsOwner())
                {
                    view.ClaimOwnership();
                }

                // The pond guard is taken before the copy and passed to Restore after it;
                // ShowProtected runs when Restore returns true.
                PondWater.TerrainGuard guard = PondWater.Guard(comp);

                // Regions and comps share their index order, since comps was filled in the loop
                // above.
                Copy(comp, change.Regions[i], true);

                if (PondWater.Restore(guard))
                {
                    PondWater.ShowProtected();
                }

                Terrain_Comp.Save(comp, false);
                // A compiler whose heightmap is gone is saved but not poked.
                Terrain_Comp.Hmap(comp)?.Poke(1, false);
            }

            if (ClutterSystem.instance != null)
            {
                // Grass is reset over the same reach that Forget uses.
                ClutterSystem.instance.ResetGrass(change.Center, (change.Radius + Margin) * 1.4143f);
            }

            return true;
        }

        private static void Copy(TerrainComp comp, Region region, bool toTerrain)
        {
            bool[] modifiedHeight = Terrain_Comp.ModifiedHeight(comp);
            float[] levelDelta = Terrain_Comp.LevelDelta(comp);
            float[] smoothDelta = Terrain_Comp.SmoothDelta(comp);
            bool[] modifiedPaint = Terrain_Comp.ModifiedPaint(comp);
            Color[] paintMask = Terrain_Comp.PaintMask(comp);

            // index walks the saved arrays row by row, while i addresses the same vertex in the
            // full grid as y * Pitch + x.
            int index = 0;
            for (int y = region.Y0; y <= region.Y1; y++)
            {
                int row = y * region.Pitch;
                for (int x = region.X0; x <= region.X1; x++, index++)
                {
                    int i = row + x;
                    if (toTerrain)
                    {
                        modifiedHeight[i] = region.ModifiedHeight[index];
                        levelDelta[i] = region.LevelDelta[index];
                        smoothDelta[i] = region.SmoothDelta[index];
                    }
                    else
                    {
                        region.ModifiedHeight[index] = modifiedHeight[i];
                        region.LevelDelta[index] = levelDelta[i];
                        region.SmoothDelta[index] = smoothDelta[i];
                    }

                    // Paint entries are copied only where the index fits the paint array; beyond
                    // it, only heights are copied.
                    if (i < paintMask.Length)
                    {
                        if (toTerrain)
                        {
                            modifiedPaint[i] = region.ModifiedPaint[index];
                            paintMask[i] = region.PaintMask[index];
                        }
                        else
                        {
                            region.ModifiedPaint[index] = modifiedPaint[i];
                            region.PaintMask[index] = paintMask[i];
                        }
                    }
                }
            }
        }
    }
}
