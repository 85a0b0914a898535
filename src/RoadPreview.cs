/*
 * Draws a road preview from world-space LineRenderers and one TextMesh, all children of a root
 * kept across scene loads. The constructor takes its material from RampPreview.CreateMaterial;
 * without one it stops early, IsUsable stays false and Show does nothing. Each Show recolours
 * everything, grows the pole list to match the waypoints, rebuilds the centre line and outlines
 * from the shape's points, and moves the label. Hide and Dispose check root, so they also work on
 * an unusable instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Jotunn;

namespace MyDirtyHoe
{
    // Where a road will run while it's being drawn - a line along its centre,
    // an outline for its edges and its shoulders, a pole at each waypoint and
    // a label over the last one. Drawn with plain LineRenderers over the
    // terrain rather than building a mesh.
    internal sealed class RoadPreview
    {
        // Raised a little above the ground so the lines don't vanish into it.
        private const float LineHeight = 0.2f;
        /// <summary>
        /// The label sits a quarter metre above the top of a pole.
        /// </summary>
        private const float PoleHeight = 1.5f;
        private const float LabelHeight = 1.75f;

        /// <summary>
        /// Green for a valid shape, red for an invalid one, gold when it is ready to build.
        /// </summary>
        private static readonly Color ValidColor = new Color(0.45f, 1f, 0.55f, 0.75f);
        private static readonly Color InvalidColor = new Color(1f, 0.35f, 0.3f, 0.75f);
        private static readonly Color BuildColor = new Color(1f, 0.85f, 0.3f, 0.85f);

        private readonly GameObject root;
        private readonly Material material;
        private readonly LineRenderer centreLine;
        private readonly LineRenderer outline;
        private readonly LineRenderer shoulderOutline;
        private readonly Transform label;
        private readonly TextMesh labelText;
        /// <summary>
        /// Poles are created as needed and never removed; extra ones are only disabled.
        /// </summary>
        private readonly List<LineRenderer> poles = new List<LineRenderer>();
        /// <summary>
        /// SetLine copies the positions into the renderer at once, so one buffer is cleared and
        /// reused for every line.
        /// </summary>
        private readonly List<Vector3> scratch = new List<Vector3>();

        public bool IsUsable { get; }

        public RoadPreview()
        {
            // A null material leaves root, lines and label unset, which is why IsUsable guards
            // Show.
            material = RampPreview.CreateMaterial();
            if (material == null)
            {
                return;
            }

            root = new GameObject("MyDirtyHoe_RoadPreview");
            // The root survives scene loads, so only Dispose removes it.
            UnityEngine.Object.DontDestroyOnLoad(root);

            centreLine = CreateLine("CentreLine", 0.04f, false);
            outline = CreateLine("Outline", 0.055f, true);
            shoulderOutline = CreateLine("ShoulderOutline", 0.03f, true);
            labelText = CreateLabel(out label);

            // Hidden until the first Show.
            Hide();
            IsUsable = true;
        }

        public void Hide()
        {
            if (root != null)
            {
                root.SetActive(false);
            }
        }

        public void Dispose()
        {
            if (root != null)
            {
                // Destroying the root also takes its child lines and label; the material is
                // created separately, so it is destroyed on its own.
                UnityEngine.Object.Destroy(root);
            }

            if (material != null)
            {
                UnityEngine.Object.Destroy(material);
            }
        }

        public void Show(RoadShape shape, IList<Vector3> waypoints, bool valid, bool readyToBuild)
        {
            if (!IsUsable)
            {
                return;
            }

            root.SetActive(true);

            // Ready to build overrides valid.
            Color color = readyToBuild ? BuildColor : valid ? ValidColor : InvalidColor;
            // Same hue at lower alpha, used for the shoulder outline.
            Color faint = new Color(color.r, color.g, color.b, 0.4f);

            while (poles.Count < waypoints.Count)
            {
                poles.Add(CreateLine("Pole" + poles.Count, 0.06f, false));
            }

            for (int i = 0; i < poles.Count; i++)
            {
                // Poles beyond the current waypoint count stay in the list but are disabled.
                poles[i].enabled = i < waypoints.Count;
                if (i < waypoints.Count)
                {
                    SetLine(poles[i], color, waypoints[i], waypoints[i] + Vector3.up * PoleHeight);
                }
            }

            // A line needs at least two points; the shoulder outline also needs a shoulder wider
            // than 0.01.
            bool hasLine = shape != null && shape.Points.Count >= 2;
            centreLine.enabled = hasLine;
            outline.enabled = hasLine;
            shoulderOutline.enabled = hasLine && shape.Shoulder > 0.01f;

            if (hasLine)
            {
                scratch.Clear();
                foreach (Vector3 point in shape.Points)
                {
                    scratch.Add(point + Vector3.up * LineHeight);
                }

                SetLine(centreLine, color, scratch);
                SetOutline(outline, shape, shape.HalfWidth, color);
                if (shoulderOutline.enabled)
                {
                    SetOutline(shoulderOutline, shape, shape.HalfWidth + shape.Shoulder, faint);
                }
            }

            // Show needs at least one waypoint, since the label stands on the last one.
            Vector3 foot = waypoints[waypoints.Count - 1];
            // With a line, the label shows length and width on one row and slope below, so length
            // 42.4 and width 4 give "42 m, 4 m " plus the wide token. With a shape but no line, it
            // shows only the width; with no shape, it is empty.
            string text = hasLine
                ? shape.Length.ToString("F0") + " m, " + shape.Width.ToString("F0") + " m " + RampText.Get("road_label_wide") +
                  "\n" + shape.SlopeDegrees.ToString("F0") + "°"
                : shape != null
                    ? shape.Width.ToString("F0") + " m " + RampText.Get("road_label_wide")
                    : string.Empty;
            if (readyToBuild)
            {
                text = text + "\n" + RampText.Get("road_label_build");
            }

            SetLabel(foot, text, color);
        }

        // One closed loop: down the left side, back up the right.
        private void SetOutline(LineRenderer line, RoadShape shape, float across, Color color)
        {
            // Three points give six positions: the left edge forwards, then the right edge
            // backwards. The loop renderer closes the last point back to the first. Across is the
            // half width, or the half width plus the shoulder.
            scratch.Clear();
            for (int i = 0; i < shape.Points.Count; i++)
            {
                scratch.Add(shape.Points[i] + shape.LeftNormal(i) * across + Vector3.up * LineHeight);
            }

            for (int i = shape.Points.Count - 1; i >= 0; i--)
            {
                scratch.Add(shape.Points[i] - shape.LeftNormal(i) * across + Vector3.up * LineHeight);
            }

            SetLine(line, color, scratch);
        }

        private void SetLabel(Vector3 foot, string text, Color color)
        {
            labelText.text = text;
            labelText.color = color;
            label.position = foot + Vector3.up * LabelHeight;

            Camera camera = Utils.GetMainCamera();
            if (camera != null)
            {
                // Each Show points the label's forward away from the camera, so the text reads the
                // right way round for the viewer.
                label.rotation = Quaternion.LookRotation(label.position - camera.transform.position);
            }
        }

        private TextMesh CreateLabel(out Transform labelTransform)
        {
            GameObject node = new GameObject("RoadLabel");
            node.transform.SetParent(root.transform, false);

            TextMesh mesh = node.AddComponent<TextMesh>();
            mesh.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            // A large font size at a small character size keeps the text sharp while it stays
            // small in the world.
            mesh.characterSize = 0.12f;
            mesh.fontSize = 64;
            mesh.anchor = TextAnchor.MiddleCenter;
            mesh.alignment = TextAlignment.Center;

            MeshRenderer renderer = node.GetComponent<MeshRenderer>();
            // The font's own material is needed for the glyphs to render.
            renderer.sharedMaterial = mesh.font.material;
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;

            labelTransform = node.transform;
            return mesh;
        }

        private LineRenderer CreateLine(string name, float width, bool loop)
        {
            GameObject node = new GameObject(name);
            node.transform.SetParent(root.transform, false);

            LineRenderer line = node.AddComponent<LineRenderer>();
            line.sharedMaterial = material;
            // Points are given in world coordinates, so the root's transform has no effect on
            // them.
            line.useWorldSpace = true;
            line.loop = loop;
            line.widthMultiplier = width;
            line.numCapVertices = 2;
            line.numCornerVertices = 2;
            line.shadowCastingMode = ShadowCastingMode.Off;
            line.receiveShadows = false;
            // Turns each line towards the camera so the thin width stays visible.
            line.alignment = LineAlignment.View;
            return line;
        }

        /// <summary>
        /// Used for two-point poles; the list overload below is used for lines built in scratch.
        /// </summary>
        private static void SetLine(LineRenderer line, Color color, params Vector3[] points)
        {
            line.positionCount = points.Length;
            line.SetPositions(points);
            line.startColor = color;
            line.endColor = color;
        }

        private static void SetLine(LineRenderer line, Color color, List<Vector3> points)
        {
            line.positionCount = points.Count;
            for (int i = 0; i < points.Count; i++)
            {
                line.SetPosition(i, points[i]);
            }

            line.startColor = color;
            line.endColor = color;
        }
    }
}
