/*
 * Forwards pointer down, drag and up events to a ScrollRect as begin-drag, drag and end-drag.
 * Before each call, the pointer position is multiplied by the ScrollRect's lossy scale on each
 * axis.
 */
using CoreFramework;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Goth
{
    public sealed class GothScrollView : DraggableComponent
    {
        [SerializeField]
        private ScrollRect m_scrollRect;

        void Start()
        {

        }

        protected override void OnDrag(PointerEventData eventData)
        {
            // Example: position (400, 200) with lossy scale (0.5, 0.5) becomes (200, 100). The
            // event's position is overwritten in place, so later readers of this event see the
            // scaled value.
            Vector2 scaledPosition = eventData.position;
            scaledPosition.x *= m_scrollRect.transform.lossyScale.x;
            scaledPosition.y *= m_scrollRect.transform.lossyScale.y;
            eventData.position = scaledPosition;
            m_scrollRect.OnDrag(eventData);
        }

        protected override void OnPointerUpInternal(PointerEventData eventData)
        {
            Vector2 scaledPosition = eventData.position;
            scaledPosition.x *= m_scrollRect.transform.lossyScale.x;
            scaledPosition.y *= m_scrollRect.transform.lossyScale.y;
            eventData.position = scaledPosition;
            m_scrollRect.OnEndDrag(eventData);
        }

        protected override void OnPointerDownInternal(PointerEventData eventData)
        {
            Vector2 scaledPosition = eventData.position;
            scaledPosition.x *= m_scrollRect.transform.lossyScale.x;
            scaledPosition.y *= m_scrollRect.transform.lossyScale.y;
            eventData.position = scaledPosition;
            // Starts the ScrollRect's drag so the following OnDrag calls move its content.
            m_scrollRect.OnBeginDrag(eventData);
        }
    }
}
