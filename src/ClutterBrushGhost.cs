/*
 * Shows, on a brush's placement ghost only, a ground-following ring at the brush's current radius
 * and, for the eraser, a vertical mark at each patch it would remove. Whether the object is a
 * ghost is fixed once in Awake, where the ghost is also counted with ClutterPatch; OnDestroy
 * undoes that count and frees the material. Lines are built lazily on the first Draw, and each
 * Draw call repositions them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MyDirtyHoe;

// While the brush is the placement ghost, draws a ring at the brush's radius following the
// ground, so the player can see the area it works on.
//
// For Remove Clutter it also marks the patches the eraser would remove.
internal sealed class ClutterBrushGhost : MonoBehaviour
{
    private const int RingSegments = 48;
    private static readonly Color PaintColor = new Color(0.2f, 1f, 0.2f, 0.9f);   // green = paint
    private static readonly Color EraseColor = new Color(1f, 0.25f, 0.25f, 0.9f); // red = erase

    private ClutterBrush _brush;
    private LineRenderer _ring;
    private readonly List<LineRenderer> _eraseLines = new List<LineRenderer>();
    private Material _material;
    private bool _ringFailed;

    private readonly List<ClutterPatch> _hits = new List<ClutterPatch>();
    /// <summary>
    /// Read once in Awake; non-ghost copies never draw and are never counted.
    /// </summary>
    private bool isGhost = false;

    private void Awake() {
        _brush = GetComponent<ClutterBrush>();
        isGhost = ZNetView.m_forceDisableInit;
        if (isGhost) {
            // Paired with RemoveGhost in OnDestroy, which runs only under the same condition.
            ClutterPatch.AddGhost();
        }
    }

    internal void Draw() {
        // The ring is made on the first Draw; if that fails, every later Draw does nothing.
        if (_brush == null || !isGhost || (_ring == null && !CreateRing())) {
            return;
        }

        float radius = _brush.CurrentRadius;
        DrawRing(radius);

        if (_brush.EraseMode) {
            DrawEraseLines(radius);
        }
    }

    private void OnDestroy() {
        if (isGhost) {
            ClutterPatch.RemoveGhost();
        }

        if (_material != null) {
            Destroy(_material);
        }
    }

    private bool CreateRing() {
        // Remembers a failed shader lookup so Shader.Find is not repeated on every call.
        if (_ringFailed) {
            return false;
        }

        var shader = Shader.Find("Sprites/Default");
        if (shader == null) {
            _ringFailed = true;
            return false;
        }
        // One material serves the ring and every erase mark, and OnDestroy destroys it.
        _material = new Material(shader);

        // Red for the eraser and forestry tool, green for the clutter brushes.
        var color = _brush.EraseMode || _brush.ClearForestry ? EraseColor : PaintColor;
        _ring = NewLine("_MDH_BrushRing", RingSegments, 0.1f, color, color);
        // Joins the last point to the first to close the circle.
        _ring.loop = true;
        return true;
    }

    private LineRenderer NewLine(string lineName, int points, float width, Color start, Color end) {
        var child = new GameObject(lineName);
        child.transform.SetParent(transform, false);

        var line = child.AddComponent<LineRenderer>();
        line.useWorldSpace = true;
        line.positionCount = points;
        line.widthMultiplier = width;
        line.material = _material;
        line.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        line.receiveShadows = false;
        line.startColor = start;
        line.endColor = end;
        return line;
    }

    private void DrawRing(float radius) {
        for (int i = 0; i < RingSegments; i++) {
            // E.g. point 12 of 48 is at angle π/2, straight along +z.
            float angle = i / (float)RingSegments * Mathf.PI * 2f;
            var point = transform.position + new Vector3(Mathf.Cos(angle) * radius, 0f, Mathf.Sin(angle) * radius);
            ClutterScatter.TryGetGround(point, out var ground, out var up);
            // Lifted 0.05 along the ground normal so the ring sits just above the surface.
            _ring.SetPosition(i, ground + up * 0.05f);
        }
    }

    private void DrawEraseLines(float radius) {
        // Rebuilt each call from every live patch whose area meets the circle.
        _hits.Clear();
        foreach (var patch in ClutterPatch.All) {
            if (patch != null && patch.OverlapsCircle(transform.position, radius)) {
                _hits.Add(patch);
            }
        }

        // The pool of marks only grows; surplus marks are disabled below.
        while (_eraseLines.Count < _hits.Count) {
            _eraseLines.Add(NewLine("_MDH_EraseMark", 2, 0.05f, EraseColor, new Color(EraseColor.r, EraseColor.g, EraseColor.b, 0.1f)));
        }

        for (int i = 0; i < _eraseLines.Count; i++) {
            _eraseLines[i].enabled = i < _hits.Count;
            if (i < _hits.Count) {
                ClutterScatter.TryGetGround(_hits[i].transform.position, out var ground, out var up);
                // Uses world up rather than the ground normal, so each mark stands vertical from
                // 0.05 to 1.2 above the patch.
                _eraseLines[i].SetPosition(0, ground + Vector3.up * 0.05f);
                _eraseLines[i].SetPosition(1, ground + Vector3.up * 1.2f);
            }
        }
    }
}
