using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace MyDirtyHoe
{
    /// <summary>
    /// Draws the tool's footprint on the placement ghost as line segments draped over the
    /// terrain: a square grid for square tools, a ring for round ones.
    /// Attached to the placement ghost while one of the mod's terrain tools is equipped.
    /// </summary>
    internal sealed class FlattenGridGhost : MonoBehaviour
    {
        /// <summary>
        /// Raises every line slightly above the sampled ground so it is not hidden inside the
        /// terrain surface.
        /// </summary>
        private const float Lift = 0.05f;
        private const float LineWidth = 0.06f;
        // Target length of one segment of the circle outline.
        private const float RingSegmentLength = 0.25f;
        // Semi-transparent light blue; the color carries the alpha.
        private static readonly Color LineColor = new Color(0.65f, 0.85f, 1f, 0.6f);
        /// <summary>
        /// Parent of all line objects; null until Create succeeds, so a null holder means nothing
        /// has been built yet.
        /// </summary>
        private GameObject _holder;
        // Every line created, kept across size changes so shrinking the tool hides the
        // unused ones instead of destroying them.
        private readonly List<LineRenderer> _gridLines = new List<LineRenderer>();
        private LineRenderer _border;
        private Material _material;
        // Particle renderers of the ghost's own ring marker, hidden while the outline is drawn.
        private readonly List<Renderer> _hiddenCircles = new List<Renderer>();
        /// <summary>
        /// Set once the shader cannot be found; after that the ghost never tries to draw again.
        /// </summary>
        private bool _failed;
        // Terrain heights at the current footprint.
        private float[] _heights = new float[0];

        [HarmonyPatch(typeof(Player), "UpdatePlacementGhost")]
        private static class Player_UpdatePlacementGhost_Patch
        {
            private static void Postfix(Player __instance, GameObject ___m_placementGhost, PieceTable ___m_buildPieces)
            {
                // Only the local player's own active ghost gets an outline; other players' updates
                // are ignored.
                if (!ReferenceEquals(__instance, Player.m_localPlayer) || ___m_placementGhost == null || !___m_placementGhost.activeInHierarchy)
                    return;

                FlattenGridGhost grid = ___m_placementGhost.GetComponent<FlattenGridGhost>();
                float radius = Outline(___m_buildPieces, out bool square);
                // A negative radius means none of the mod's tools is selected, so any existing
                // outline is hidden rather than removed.
                if (radius < 0f)
                {
                    if (grid != null)
                        grid.Hide();
                    return;
                }

                if (grid == null)
                    grid = ___m_placementGhost.AddComponent<FlattenGridGhost>();
                if (square)
                    grid.Draw(radius);
                else
                    grid.DrawCircle(radius);
            }

            /// <summary>
            /// Returns the preview radius and shape, or -1 when no outline applies. The radius
            /// includes the player's size adjustment and never drops below zero, e.g. radius 2 with
            /// a delta of -3 gives 0.
            /// </summary>
            private static float Outline(PieceTable buildPieces, out bool square)
            {
                square = false;
                if (!MainConfig.modEnabled.Value || buildPieces == null)
                    return -1f;
                Piece piece = buildPieces.GetSelectedPiece();
                TerrainOp op = piece != null ? piece.GetComponent<TerrainOp>() : null;
                // IsOurs is checked before m_settings is read, so op is not dereferenced when the
                // piece has no TerrainOp.
                if (!TerrainOP_Registry_Patches.IsOurs(op) || op.m_settings == null)
                    return -1f;

                // Reset pieces take their shape from a separate setting and their radius from the
                // reset patches, ignoring the size delta.
                if (TerrainReset_Patches.IsResetPiece(piece))
                {
                    square = MainConfig.resetShape.Value == MainConfig.Shape.Square;
                    return TerrainReset_Patches.PieceRadius(piece);
                }

                TerrainOp.Settings settings = op.m_settings;
                // Flatten can use either shape; the configured tool shape decides.
                if (settings.m_level && MainConfig.toolShape.Value != MainConfig.Shape.Circle)
                {
                    square = true;
                    return Mathf.Max(settings.m_levelRadius + MyDirtyHoeMod.lastTotalDelta, 0f);
                }

                // A square raise tool previews as a square too.
                if (settings.m_raise && settings.m_square)
                {
                    square = true;
                    return Mathf.Max(settings.m_raiseRadius + MyDirtyHoeMod.lastTotalDelta, 0f);
                }

                // Every other tool previews as a circle of its own radius.
                return Mathf.Max(op.GetRadius() + MyDirtyHoeMod.lastTotalDelta, 0f);
            }
        }

        /// <summary>
        /// Draws the square footprint covering <paramref name="radius"/> out from the
        /// cursor along both axes, draped over the terrain: interior grid lines along
        /// both axes plus the border.
        /// </summary>
        internal void Draw(float radius)
        {
            // Builds the line objects lazily on the first draw; a failed build turns the component
            // off for good.
            if (_failed || (_holder == null && !Create()))
                return;

            Vector3 pos = transform.position;
            Heightmap hmap = Heightmap.FindHeightmap(pos);
            // With no terrain under the cursor, or a zero radius, the whole outline is hidden.
            if (hmap == null || radius <= 0f)
            {
                _holder.SetActive(false);
                return;
            }

            _holder.SetActive(true);
            SetCirclesHidden(true);

            float scale = hmap.m_scale;
            // Snaps the grid centre to the heightmap vertex nearest the ghost so the lines follow
            // the actual vertex rows, e.g. scale 1 and width 64 give half 32, so vertex 40 lies 8
            // units from the heightmap origin.
            hmap.WorldToVertex(pos, out int cx, out int cy);
            int half = hmap.m_width / 2;
            Vector3 origin = hmap.transform.position;
            float midX = origin.x + (cx - half) * scale;
            float midZ = origin.z + (cy - half) * scale;

            // One grid point per heightmap vertex, reaching the radius out on each side.
            int reach = Mathf.CeilToInt(radius / scale);
            // For example radius 1.5 with scale 1 gives reach 2, so 5 points per side and 3
            // interior lines in each direction.
            int points = reach * 2 + 1;
            // Samples start at the corner of the square, reach vertices left of and below the
            // centre; the ghost height fills any point without terrain.
            SampleHeights(midX - reach * scale, midZ - reach * scale, scale, points, pos.y);

            // Interior lines along both axes; the border covers the outer rows.
            int interiorLines = points - 2;
            // Interior lines serve both axes, so twice as many lines as interior rows; a reach of
            // 0 gives no interior lines.
            EnsureGridLines(interiorLines * 2, points);
            for (int i = 0; i < interiorLines; i++)
            {
                LineRenderer gx = _gridLines[i];
                LineRenderer gz = _gridLines[interiorLines + i];
                for (int p = 0; p < points; p++)
                {
                    gx.SetPosition(p, Point(midX, midZ, scale, reach, p, i + 1, points));
                    gz.SetPosition(p, Point(midX, midZ, scale, reach, i + 1, p, points));
                }
            }

            // Border: the four edges in turn.
            int last = points - 1;
            // Each edge contributes last points and the line loops, so the first corner is not
            // repeated.
            _border.positionCount = last * 4;
            for (int i = 0; i < last; i++)
            {
                _border.SetPosition(i, Point(midX, midZ, scale, reach, i, 0, points));
                _border.SetPosition(last + i, Point(midX, midZ, scale, reach, last, i, points));
                _border.SetPosition(last * 2 + i, Point(midX, midZ, scale, reach, last - i, last, points));
                _border.SetPosition(last * 3 + i, Point(midX, midZ, scale, reach, 0, last - i, points));
            }
        }

        /// <summary>
        /// Draws a circular outline of <paramref name="radius"/> around the ghost, draped
        /// over the terrain, and hides the grid lines.
        /// </summary>
        internal void DrawCircle(float radius)
        {
            if (_failed || (_holder == null && !Create()))
                return;

            Vector3 pos = transform.position;
            // A zero radius or missing terrain hides the ring just as it hides the grid.
            if (radius <= 0f || Heightmap.FindHeightmap(pos) == null)
            {
                _holder.SetActive(false);
                return;
            }

            _holder.SetActive(true);
            SetCirclesHidden(true);
            // Disables every grid line left from an earlier square preview.
            EnsureGridLines(0, 0);

            // Segments of about RingSegmentLength, each at its own terrain height.
            int segments = Mathf.Clamp(Mathf.CeilToInt(radius * Mathf.PI * 2f / RingSegmentLength), 24, 512);
            _border.positionCount = segments;
            Heightmap cached = null;
            for (int i = 0; i < segments; i++)
            {
                float angle = i * Mathf.PI * 2f / segments;
                Vector3 point = new Vector3(pos.x + Mathf.Cos(angle) * radius, 0f, pos.z + Mathf.Sin(angle) * radius);

                float y;
                // The last heightmap found is reused until a point falls outside it, which avoids
                // a lookup for every segment.
                if (cached == null || !cached.GetWorldHeight(point, out y))
                {
                    cached = Heightmap.FindHeightmap(point);
                    if (cached == null || !cached.GetWorldHeight(point, out y))
                        y = pos.y;
                }
                point.y = y + Lift;
                _border.SetPosition(i, point);
            }
        }

        internal void Hide()
        {
            if (_holder != null)
                _holder.SetActive(false);
            // The ghost's own ring marker comes back whenever the outline is hidden.
            SetCirclesHidden(false);
        }

        private void OnDestroy()
        {
            // The material was created here, so it is destroyed here; the line objects go with the
            // ghost's hierarchy.
            if (_material != null)
                Destroy(_material);
        }

        private bool Create()
        {
            Shader shader = Shader.Find("Sprites/Default");
            if (shader == null)
            {
                _failed = true;
                return false;
            }

            _material = new Material(shader);
            _holder = new GameObject("_MDH_FlattenGrid");
            _holder.transform.SetParent(transform, false);
            _border = NewLine("_MDH_FlattenBorder", LineWidth, LineColor);
            _border.loop = true;
            // Hides the ghost's particle rings, including inactive ones, since the drawn outline
            // replaces them.
            foreach (ParticleSystemRenderer circle in GetComponentsInChildren<ParticleSystemRenderer>(true))
                _hiddenCircles.Add(circle);
            return true;
        }

        private LineRenderer NewLine(string lineName, float width, Color color)
        {
            GameObject line = new GameObject(lineName);
            line.transform.SetParent(_holder.transform, false);
            LineRenderer renderer = line.AddComponent<LineRenderer>();
            renderer.useWorldSpace = true;
            renderer.widthMultiplier = width;
            renderer.material = _material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.startColor = color;
            renderer.endColor = color;
            return renderer;
        }

        private void EnsureGridLines(int count, int points)
        {
            // Lines are only ever added; those beyond count are disabled so that they can be
            // reused later.
            while (_gridLines.Count < count)
                _gridLines.Add(NewLine("_MDH_FlattenGridLine", LineWidth, LineColor));

            for (int i = 0; i < _gridLines.Count; i++)
            {
                bool inUse = i < count;
                _gridLines[i].enabled = inUse;
                if (inUse)
                    _gridLines[i].positionCount = points;
            }
        }

        /// <summary>
        /// Hides or shows the particle renderers of the ghost's own ring marker.
        /// </summary>
        private void SetCirclesHidden(bool hidden)
        {
            foreach (Renderer circle in _hiddenCircles)
                if (circle != null)
                    circle.enabled = !hidden;
        }

        private void SampleHeights(float startX, float startZ, float scale, int size, float fallback)
        {
            // The buffer only grows; a smaller footprint reuses the front of the existing array.
            if (_heights.Length < size * size)
                _heights = new float[size * size];

            Heightmap cached = null;
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    Vector3 point = new Vector3(startX + x * scale, 0f, startZ + y * scale);
                    float height;
                    if (cached == null || !cached.GetWorldHeight(point, out height))
                    {
                        cached = Heightmap.FindHeightmap(point);
                        if (cached == null || !cached.GetWorldHeight(point, out height))
                            height = fallback;
                    }
                    _heights[y * size + x] = height;
                }
            }
        }

        private Vector3 Point(float midX, float midZ, float scale, int reach, int x, int y, int size)
        {
            // x and y index the sampled grid; the reach offset puts index reach at the snapped
            // centre.
            return new Vector3(midX + (x - reach) * scale, _heights[y * size + x] + Lift, midZ + (y - reach) * scale);
        }
    }
}
