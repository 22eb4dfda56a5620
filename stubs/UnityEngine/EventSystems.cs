// Stand-in for the Unity engine's event system: pointer events, their handler interfaces and the
// bubbling that delivers an event to the first object, from the target up, that handles it.
using System.Linq;

namespace UnityEngine.EventSystems {
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	public class BaseEventData {
		public BaseEventData(EventSystem eventSystem) { }
	}

	public struct RaycastResult {
		public GameObject gameObject;
		public Vector3 worldPosition;
	}

	public class PointerEventData : BaseEventData {
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		// -1 left, -2 right, -3 middle mouse button.
		public int pointerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public bool dragging { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
	}

	public class EventSystem : MonoBehaviour {
		public GameObject currentSelectedGameObject { get; private set; }
		public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
	}

	public static class ExecuteEvents {
		public delegate void EventFunction<T>(T handler, BaseEventData eventData);

		/// <summary>
		/// Runs the function on every enabled handler of the first object, from root up through its
		/// parents, that has one; returns that object, or null.
		/// </summary>
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> function) where T : IEventSystemHandler {
			for (Transform t = root ? root.transform : null; t != null; t = t.parent) {
				var handlers = t.GetComponents<T>().Where(h => h is not Behaviour b || b.enabled).ToList();
				if (!t.gameObject.activeInHierarchy || handlers.Count == 0) continue;
				foreach (T h in handlers) {
					// Like the engine, an exception in a handler is logged and the event goes on.
					try {
						function(h, eventData);
					} catch (System.Exception e) {
						Debug.LogException(e);
					}
				}
				return t.gameObject;
			}
			return null;
		}
	}
}
