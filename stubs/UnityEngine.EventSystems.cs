// Stand-in of the Unity engine's UI event system, for building and running the project outside Unity: the handler
// interfaces and the pointer data. The host plays the event system and calls the handlers itself.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class PointerEventData
    {
        public enum InputButton { Left = 0, Right = 1 }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public int clickCount { get; set; }
    }
}
