// Stand-in for the Unity engine's EventSystems: the drag handler interfaces and the pointer event
// data (there is no real pointer; a host or test calls the handlers with the data).
namespace UnityEngine.EventSystems
{
    public partial class UIBehaviour : MonoBehaviour { }

    public partial class EventSystem : UIBehaviour { }

    public partial class BaseEventData
    {
        public EventSystem u_system;
        public BaseEventData(EventSystem eventSystem) { u_system = eventSystem; }
    }

    public partial class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button;
        public Vector2 position, delta;
    }

    public partial interface IEventSystemHandler { }
    public partial interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public partial interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public partial interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
