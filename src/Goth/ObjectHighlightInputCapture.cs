/*
 * Relays Unity EventSystem pointer click, down and up callbacks on its game object to the matching
 * C# events, passing the PointerEventData through unchanged. With no subscribers, a callback does
 * nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Goth
{
    public sealed class ObjectHighlightInputCapture : MonoBehaviour,
        IPointerClickHandler,
        IPointerDownHandler,
        IPointerUpHandler
    {
        public delegate void PointerDelegate(PointerEventData eventData);

        public event PointerDelegate PointerClick;
        public event PointerDelegate PointerDown;
        public event PointerDelegate PointerUp;

        public void OnPointerClick(PointerEventData eventData)
        {
            PointerClick?.Invoke(eventData);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            PointerDown?.Invoke(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            PointerUp?.Invoke(eventData);
        }
    }
}
