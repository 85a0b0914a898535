// Stand-in for the Unity engine's EventSystems: the pointer/drag handler interfaces, the event
// data, and ExecuteEvents to deliver an event to a GameObject's handlers (a host or test drives
// them; there is no real pointer).
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public partial class EventSystem : UIBehaviour
    {
        public static EventSystem u_current;
        public static EventSystem current { get => u_current; set => u_current = value; }
        public GameObject u_selected;
        public GameObject currentSelectedGameObject => u_selected;
        public bool sendNavigationEvents = true;
        public int pixelDragThreshold = 10;
        public void SetSelectedGameObject(GameObject go) => u_selected = go;
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;
        public void OnEnable() { if (u_current == null) u_current = this; }
        public void OnDisable() { if (u_current == this) u_current = null; }
    }

    public partial class BaseEventData
    {
        public EventSystem u_system;
        public bool used;
        public BaseEventData(EventSystem eventSystem) { u_system = eventSystem; }
        public void Use() => used = true;
        public void Reset() => used = false;
        public GameObject selectedObject { get => u_system?.currentSelectedGameObject; set => u_system?.SetSelectedGameObject(value); }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button;
        public Vector2 position, delta, pressPosition, scrollDelta;
        public int pointerId, clickCount;
        public float clickTime;
        public bool dragging, eligibleForClick, useDragThreshold = true;
        public GameObject pointerDrag, pointerPress, pointerEnter, rawPointerPress;
        public Camera pressEventCamera, enterEventCamera;
    }

    public partial interface IEventSystemHandler { }
    public partial interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public partial interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public partial interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public partial interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public partial interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public partial interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public partial interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public partial interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public partial interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public static partial class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);
        public static EventFunction<IPointerClickHandler> pointerClickHandler => (h, d) => h.OnPointerClick((PointerEventData)d);
        public static EventFunction<IPointerDownHandler> pointerDownHandler => (h, d) => h.OnPointerDown((PointerEventData)d);
        public static EventFunction<IPointerUpHandler> pointerUpHandler => (h, d) => h.OnPointerUp((PointerEventData)d);
        public static EventFunction<IBeginDragHandler> beginDragHandler => (h, d) => h.OnBeginDrag((PointerEventData)d);
        public static EventFunction<IDragHandler> dragHandler => (h, d) => h.OnDrag((PointerEventData)d);
        public static EventFunction<IEndDragHandler> endDragHandler => (h, d) => h.OnEndDrag((PointerEventData)d);
        public static EventFunction<IScrollHandler> scrollHandler => (h, d) => h.OnScroll((PointerEventData)d);

        // Calls the handler on every enabled component of the object that implements T.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null) return false;
            var handlers = new List<T>();
            foreach (Component c in target.u_components)
                if (c is T h && !c.u_destroyed && (c is not Behaviour b || b.isActiveAndEnabled)) handlers.Add(h);
            foreach (T h in handlers) functor(h, eventData);
            return handlers.Count > 0;
        }
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root?.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }
    }
}
