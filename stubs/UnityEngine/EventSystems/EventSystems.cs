// Engine stand-in: pointer event data and the event handler interfaces (UnityEngine.EventSystems); the host or a test calls the handlers.
namespace UnityEngine.EventSystems
{
	public class BaseEventData { }

	/// <summary>
	/// This type is built without an EventSystem, unlike Unity's PointerEventData, whose
	/// constructor takes one.
	/// </summary>
	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left, Right, Middle }

		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Camera pressEventCamera { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
