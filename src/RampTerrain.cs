using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;

namespace MyDirtyHoe
{
    // The terrain itself: a ramp is written straight into the terrain's own
    // deltas - the same ones the hoe writes - rather than placed as a piece.
    //
    // Two rules the build keeps:
    //   1. No compiler, no edit. Heights are only written through an
    //      initialised TerrainComp the player owns.
    //   2. Never push deltas that can't reach their height. A plan whose
    //      deltas would leave the allowed window is refused up front, and
    //      every written delta is clamped to that window.
    internal static class RampTerrain
    {
        // A line shorter than this builds nothing.
        internal const float MinLength = 2f;

        // --- Placement -------------------------------------------------------

        // Snaps a world position to the nearest heightmap vertex, returning the
        // position with its true terrain height. False over distant land,
        // where there are no vertices you can edit.
        public static bool TrySnapToVertex(Vector3 position, out Vector3 snapped)
        {
            snapped = position;
            Heightmap heightmap = Heightmap.FindHeightmap(position);
            if (heightmap == null || heightmap.IsDistantLod)
            {
                return false;
            }

            heightmap.WorldToVertex(position, out int x, out int y);
            Vector3 origin = heightmap.transform.position;
            // Vertex indices run from 0 to m_width, so subtracting half puts vertex (half, half)
            // at the heightmap's origin. With m_width 64 and scale 1, vertex 40 sits 8 m from the
            // origin.
            int half = heightmap.m_width / 2;

            snapped = new Vector3(
                origin.x + (x - half) * heightmap.m_scale,
                origin.y + heightmap.GetHeight(x, y),
                origin.z + (y - half) * heightmap.m_scale);
            return true;
        }

        // Plans a straight ramp: every vertex the track touches, its new
        // height, and the rules above checked before anything is touched.
        public static RampPlan BuildPlan(RampShape shape)
        {
            // The plan keeps the shape so the third click can pass it to CheckAccess as the path.
            RampPlan plan = BuildPlan(shape, MainConfig.rampPaint.Value, "ramp_err_size");
            plan.Shape = shape;
            return plan;
        }

        // Plans any path with a width and a ground finish applied across it.
        public static RampPlan BuildPlan(ITerrainPath path, MainConfig.RampPaint paint, string sizeToken)
        {
            RampPlan plan = new RampPlan { Path = path, Paint = paint };

            float maxSlope = MainConfig.rampMaxSlope.Value;
            int maxVertices = MainConfig.rampMaxVertices.Value;

            // Before any of the heavier checks, so a failure here is a message
            // about what the player did rather than about the terrain.
            if (path.Length < MinLength)
            {
                plan.Reason = RampText.Get("ramp_err_short");
                return plan;
            }

            // Checked before the area so a steep stretch reports as steep, not
            // as merely big.
            if (path.SlopeDegrees > maxSlope)
            {
                plan.Reason = RampText.Get("ramp_err_slope", path.SlopeDegrees.ToString("F0"), maxSlope.ToString("F0"));
                return plan;
            }

            // Cheap upper bound first, so a runaway brush is refused before the
            // vertex walk.
            path.GetBounds(out float minX, out float maxX, out float minZ, out float maxZ);
            // Area alone decides this refusal, so the bounds fetched just above serve only the
            // walk. The factor of three is loose on purpose: a brush up to three times the vertex
            // limit still reaches the exact count below.
            if (path.EstimatedArea > maxVertices * 3f)
            {
                plan.Reason = RampText.Get(sizeToken);
                return plan;
            }

            // Min and Max bound the total delta a vertex may carry. The same pair clamps each
            // write in Apply, so the two must stay in step.
            float lower = MyDirtyHoeMod.Min();
            float upper = MyDirtyHoeMod.Max();
            bool tooHigh = false;

            foreach (Heightmap heightmap in Heightmap.GetAllHeightmaps())
            {
                if (heightmap == null || heightmap.IsDistantLod)
                {
                    continue;
                }

                Vector3 center = heightmap.transform.position;
                // This is half the heightmap's side in metres. Heightmaps that don't overlap the
                // path's bounds are skipped without walking any vertex.
                float reach = heightmap.m_width * heightmap.m_scale * 0.5f;
                if (center.x + reach < minX || center.x - reach > maxX ||
                    center.z + reach < minZ || center.z - reach > maxZ)
                {
                    continue;
                }

                // There is one more vertex than cells along each side, so rows are count long and
                // index is vy * count + vx.
                int count = heightmap.m_width + 1;

                heightmap.WorldToVertex(new Vector3(minX, 0f, minZ), out int x0, out int z0);
                heightmap.WorldToVertex(new Vector3(maxX, 0f, maxZ), out int x1, out int z1);
                x0 = Mathf.Max(x0, 0); z0 = Mathf.Max(z0, 0);
                // Clamped because the path's bounds may reach past this heightmap. Only its own
                // vertices are walked.
                x1 = Mathf.Min(x1, count - 1); z1 = Mathf.Min(z1, count - 1);

                // Existing deltas, so a height that would push the total delta
                // out of its window is refused up front (rule 2).
                TerrainComp compiler = TerrainComp.FindTerrainCompiler(center);
                float[] deltas = null;
                float[] smooth = null;
                // Without an initialised compiler the existing deltas are unknown. The check then
                // counts only the new change, and Apply skips that heightmap.
                if (compiler != null && Terrain_Comp.Initialized(compiler))
                {
                    deltas = Terrain_Comp.LevelDelta(compiler);
                    smooth = Terrain_Comp.SmoothDelta(compiler);
                }

                RampHeightmapEdit edit = new RampHeightmapEdit { Heightmap = heightmap };
                int half = heightmap.m_width / 2;

                for (int vy = z0; vy <= z1; vy++)
                {
                    for (int vx = x0; vx <= x1; vx++)
                    {
                        float x = center.x + (vx - half) * heightmap.m_scale;
                        float z = center.z + (vy - half) * heightmap.m_scale;

                        if (!path.Sample(x, z, out float blend, out float target))
                        {
                            continue;
                        }

                        float current = heightmap.GetHeight(vx, vy);
                        // Heights are compared in heightmap-local terms, like GetHeight.
                        target -= center.y;

                        // Full strength takes the target height; anything
                        // weaker blends from the current ground towards it.
                        float height = blend >= 1f ? target : Mathf.Lerp(current, target, blend);
                        // A change under 5 mm is dropped so unchanged ground adds no vertices and
                        // no count towards the limit.
                        if (Mathf.Abs(height - current) < 0.005f)
                        {
                            continue;
                        }

                        int index = vy * count + vx;

                        // The total delta this vertex would end up with: rule 2.
                        float delta = height - current;
                        if (deltas != null)
                        {
                            // The smooth delta is added too, because Apply folds it into the level
                            // delta.
                            delta += deltas[index] + smooth[index];
                        }
                        if (delta < lower - 0.001f || delta > upper + 0.001f)
                        {
                            // A vertex out of the window doesn't stop the walk, so the size limit
                            // can still report first. Only after every heightmap is the plan
                            // refused as too high.
                            tooHigh = true;
                        }

                        edit.Vertices.Add(new RampVertex { X = vx, Y = vy, Height = height });
                    }
                }

                // The ground finish runs over the same band - a width, not a
                // line.
                if (plan.Paint != MainConfig.RampPaint.None)
                {
                    // With None chosen, no paint pixels are gathered. Any other finish marks
                    // paint even where no height changes.
                    CollectPaint(path, heightmap, minX, maxX, minZ, maxZ, edit.Paint);
                }

                if (edit.Vertices.Count > 0 || edit.Paint.Count > 0)
                {
                    plan.Edits.Add(edit);
                    plan.VertexCount += edit.Vertices.Count;
                    // The count adds up across heightmaps, so a ramp over a seam is limited as a
                    // whole.
                    if (plan.VertexCount > maxVertices)
                    {
                        plan.Reason = RampText.Get(sizeToken);
                        return plan;
                    }
                }
            }

            if (tooHigh)
            {
                plan.Reason = RampText.Get("ramp_err_height",
                    Mathf.Max(Mathf.Abs(lower), upper).ToString("F0"));
                return plan;
            }

            plan.IsValid = true;
            return plan;
        }

        private static void CollectPaint(ITerrainPath path, Heightmap heightmap,
            float minX, float maxX, float minZ, float maxZ, List<RampPaintPixel> pixels)
        {
            Vector3 center = heightmap.transform.position;
            int count = heightmap.m_width + 1;

            heightmap.WorldToVertexMask(new Vector3(minX, 0f, minZ), out int x0, out int z0);
            heightmap.WorldToVertexMask(new Vector3(maxX, 0f, maxZ), out int x1, out int z1);
            x0 = Mathf.Max(x0, 0); z0 = Mathf.Max(z0, 0);
            x1 = Mathf.Min(x1, count - 1); z1 = Mathf.Min(z1, count - 1);

            int half = heightmap.m_width / 2;

            for (int vy = z0; vy <= z1; vy++)
            {
                for (int vx = x0; vx <= x1; vx++)
                {
                    // Paint pixels are sampled half a cell off the vertex grid, at the mask cell's
                    // centre rather than at the vertex.
                    float x = center.x + (vx - half - 0.5f) * heightmap.m_scale;
                    float z = center.z + (vy - half - 0.5f) * heightmap.m_scale;
                    float strength = path.PaintWeight(x, z);
                    // Weights at or below 0.02 are skipped so a faint fringe leaves the ground's
                    // paint as it is.
                    if (strength > 0.02f)
                    {
                        pixels.Add(new RampPaintPixel { X = vx, Y = vy, Strength = strength });
                    }
                }
            }
        }

        private static Color PaintColor(MainConfig.RampPaint paint)
        {
            switch (paint)
            {
                case MainConfig.RampPaint.Cultivated: return Heightmap.m_paintMaskCultivated;
                case MainConfig.RampPaint.Paved:      return Heightmap.m_paintMaskPaved;
                case MainConfig.RampPaint.Grass:      return Heightmap.m_paintMaskNothing;
            }
            // Any finish not listed, Dirt included, paints dirt.
            return Heightmap.m_paintMaskDirt;
        }

        // --- Checks ----------------------------------------------------------

        // Building on someone else's private land or inside a no-build
        // location is refused at every access point the path reports.
        public static bool CheckAccess(ITerrainPath path, out string reason)
        {
            reason = string.Empty;
            foreach (Vector3 point in path.AccessPoints())
            {
                // A single point failing either check refuses the whole build.
                if (!PrivateArea.CheckAccess(point) || Location.IsInsideNoBuildLocation(point))
                {
                    reason = RampText.Get("ramp_err_access");
                    return false;
                }
            }

            return true;
        }

        // --- Building --------------------------------------------------------

        // Applies a validated plan. Heightmaps without a usable terrain
        // compiler are skipped.
        public static void Apply(RampPlan plan)
        {
            float lower = MyDirtyHoeMod.Min();
            float upper = MyDirtyHoeMod.Max();
            Vector3 centre = plan.Path.Centre;
            float radius = plan.Path.Radius;

            foreach (RampHeightmapEdit edit in plan.Edits)
            {
                Heightmap heightmap = edit.Heightmap;
                if (heightmap == null)
                {
                    continue;
                }

                // Unlike the planning pass, this creates a compiler where none existed yet.
                TerrainComp compiler = heightmap.GetAndCreateTerrainCompiler();
                if (compiler == null || !Terrain_Comp.Initialized(compiler))
                {
                    continue;
                }

                ZNetView view = Terrain_Comp.NView(compiler);
                if (view == null || !view.IsValid())
                {
                    continue;
                }

                if (!view.IsOwner())
                {
                    // The compiler's deltas are written and then saved, which the player should
                    // own (rule 1).
                    view.ClaimOwnership();
                }

                // The undo record is taken before any delta or paint is touched, so undo can
                // return to the ground as it was.
                TerrainUndo.Record(plan, compiler, centre, radius);

                // The guard is taken before the writes, and Restore after them decides whether the
                // protected message shows.
                PondWater.TerrainGuard guard = PondWater.Guard(compiler);
                float[] deltas = Terrain_Comp.LevelDelta(compiler);
                float[] smooth = Terrain_Comp.SmoothDelta(compiler);
                bool[] modified = Terrain_Comp.ModifiedHeight(compiler);
                int count = Terrain_Comp.Width(compiler) + 1;

                foreach (RampVertex vertex in edit.Vertices)
                {
                    int i = vertex.Y * count + vertex.X;

                    // Fold the smooth delta into the level delta and clear it,
                    // so the vertex keeps exactly its planned height.
                    float current = heightmap.GetHeight(vertex.X, vertex.Y);
                    // The plan was checked against the ground of planning time. Height is
                    // recomputed from the current ground here, and the clamp holds the window even
                    // if that ground has moved since.
                    deltas[i] = Mathf.Clamp(deltas[i] + (vertex.Height - current) + smooth[i], lower, upper);
                    smooth[i] = 0f;
                    modified[i] = true;
                }

                if (edit.Paint.Count > 0)
                {
                    bool[] paintModified = Terrain_Comp.ModifiedPaint(compiler);
                    Color[] mask = Terrain_Comp.PaintMask(compiler);
                    Color target = PaintColor(plan.Paint);

                    foreach (RampPaintPixel pixel in edit.Paint)
                    {
                        int i = pixel.Y * count + pixel.X;
                        // Paint indices come from WorldToVertexMask, and this skips any that fall
                        // outside the mask array.
                        if (i >= mask.Length)
                        {
                            continue;
                        }

                        // An unmodified pixel takes its base colour from the heightmap, so
                        // blending starts from what is shown rather than an empty entry.
                        Color current = paintModified[i] ? mask[i] : heightmap.GetPaintMask(pixel.X, pixel.Y);
                        mask[i] = new Color(
                            Mathf.Lerp(current.r, target.r, pixel.Strength),
                            Mathf.Lerp(current.g, target.g, pixel.Strength),
                            Mathf.Lerp(current.b, target.b, pixel.Strength),
                            current.a);
                        paintModified[i] = true;
                    }
                }

                if (PondWater.Restore(guard))
                {
                    PondWater.ShowProtected();
                }

                Terrain_Comp.Save(compiler, false);
                // The heightmap is poked after saving so it rebuilds from the new deltas.
                heightmap.Poke(1, false);
            }

            // Regrow the grass over the changed ground.
            if (ClutterSystem.instance != null)
            {
                ClutterSystem.instance.ResetGrass(centre, radius);
            }
        }
    }
}
