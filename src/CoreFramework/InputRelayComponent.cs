/*
 * Forwards the five pointer events to UnityEvents assigned in the inspector and drops the event
 * data. It inherits the consume flag, so by default it also stops InputService from dispatching to
 * objects behind it.
 */
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CoreFramework
{
	public sealed class InputRelayComponent : InputComponent, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public UnityEvent PointerClick;
		public UnityEvent PointerEnter;
		public UnityEvent PointerExit;
		public UnityEvent PointerDown;
		public UnityEvent PointerUp;

		public void OnPointerClick(PointerEventData eventData)
		{
			PointerClick.Invoke();
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			PointerDown.Invoke();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			PointerUp.Invoke();
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			PointerEnter.Invoke();
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			PointerExit.Invoke();
		}
	}
}
