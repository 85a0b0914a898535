using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyvaNix.ModSettings;

internal sealed class DragMove : MonoBehaviour,
    IBeginDragHandler, IDragHandler, IEndDragHandler
{
    public RectTransform Target;
    public Action<Vector2> OnMoved;

    private Canvas m_canvas;

    public void OnBeginDrag(PointerEventData eventData) {
        // The root canvas is looked up once per drag; its scale factor turns screen-pixel deltas
        // into canvas units.
        m_canvas = GetComponentInParent<Canvas>()?.rootCanvas;
    }

    public void OnDrag(PointerEventData eventData) {
        if (Target == null || eventData.button != PointerEventData.InputButton.Left) {
            return;
        }

        // The delta is divided by the canvas scale, e.g. a 10 px drag at scale 2 moves 5 units;
        // without a canvas it is used unscaled.
        var scale = m_canvas != null ? m_canvas.scaleFactor : 1f;
        Target.anchoredPosition = Clamp(Target.anchoredPosition + eventData.delta / scale);
    }

    public void OnEndDrag(PointerEventData eventData) {
        if (Target != null) {
            // Reported only once the drag ends, so listeners get one final position rather than
            // every step.
            OnMoved?.Invoke(Target.anchoredPosition);
        }
    }

    // Keeps enough of the window inside its parent that it can still be grabbed.
    public Vector2 Clamp(Vector2 position) {
        var parent = Target.parent as RectTransform;
        if (parent == null) {
            return position;
        }

        var limits = parent.rect.size / 2f;
        var size = Target.rect.size;
        // At least 80 units of the window stay inside the parent horizontally and at the bottom;
        // the top edge may not leave the parent at all.
        const float margin = 80f;
        position.x = Mathf.Clamp(position.x, -limits.x - size.x / 2f + margin, limits.x + size.x / 2f - margin);
        position.y = Mathf.Clamp(position.y, -limits.y + size.y / 2f - size.y + margin, limits.y - size.y / 2f);
        return position;
    }
}
