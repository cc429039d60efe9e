/*
 * Receives pointer down and up events from the EventSystem and re-raises them as C# events;
 * nothing happens when an event has no subscribers.
 */
using UnityEngine.EventSystems;

namespace CoreFramework
{
	public sealed class InputCaptureSystem : UnityEngine.MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		public delegate void PointerDelegate(PointerEventData eventData);

		public event PointerDelegate PointerDown;
		public event PointerDelegate PointerUp;

		public void OnPointerDown(PointerEventData eventData)
		{
			if (PointerDown != null)
			{
				PointerDown(eventData);
			}
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (PointerUp != null)
			{
				PointerUp(eventData);
			}
		}
	}
}
