/*
 * Reports two-pointer pinches as a change in the distance between the pointers. Down and up events
 * record and drop pressed pointers with their positions. While exactly two are recorded, each
 * Update compares their stored distance with their current distance, raises OnPinchZoom with the
 * difference, and stores the new positions.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CoreFramework
{
	public class PinchableComponent : InputComponent, IPointerDownHandler, IPointerUpHandler
	{
		public delegate void PinchZoomDelegate(float pixelDistance);
		public event PinchZoomDelegate OnPinchZoom;

		[SerializeField]
		private float m_pinchZoomScalar = 1.0f;

		private Dictionary<int, Vector2> m_pointerData = new Dictionary<int, Vector2>();

		public void OnPointerDown(PointerEventData eventData)
		{
			// The first pointer's stored position may be from when it was pressed, so it is
			// refreshed before the second is added; otherwise the first pinch event would include
			// any movement before the second press.
			if (m_pointerData.Keys.Count == 1)
			{
				// Update our single press point to ensure pinch distance is correct.
				int pointerID = m_pointerData.First().Key;
				m_pointerData[pointerID] = InputService.GetPointerPosition(pointerID);
			}

			m_pointerData[eventData.pointerId] = eventData.position;
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			if (m_pointerData.ContainsKey(eventData.pointerId))
			{
				m_pointerData.Remove(eventData.pointerId);
			}

			// Ensure pinch distance is correct with updated positions.
			if (m_pointerData.Keys.Count == 2)
			{
				var pointerIDS = m_pointerData.Keys.ToArray();
				foreach (int pointerID in pointerIDS)
				{
					m_pointerData[pointerID] = InputService.GetPointerPosition(pointerID);
				}
			}
		}

		private void Update()
		{
			// Nothing happens with one pointer or with three or more.
			if (m_pointerData.Keys.Count == 2)
			{
				var pointerIDS = m_pointerData.Keys.ToList();
				if (InputService.IsPointerActive(pointerIDS[0]) && InputService.IsPointerActive(pointerIDS[1]))
				{
					Vector2[] positions = new Vector2[]
					{
					InputService.GetPointerPosition(pointerIDS[0]),
					InputService.GetPointerPosition(pointerIDS[1])
					};

					float oldDistance = Vector2.Distance(m_pointerData[pointerIDS[0]], m_pointerData[pointerIDS[1]]);
					float newDistance = Vector2.Distance(positions[0], positions[1]);

					// The result is scaled by m_pinchZoomScalar. Example: an old distance of 200
					// and a new one of 230 with scalar 0.5 gives 15; moving apart is positive,
					// moving together negative.
					OnPinchZoom((newDistance - oldDistance) * m_pinchZoomScalar);

					m_pointerData[pointerIDS[0]] = positions[0];
					m_pointerData[pointerIDS[1]] = positions[1];
				}
				else
				{
					// If one pointer is no longer active, only that one is dropped; the other
					// stays until a new second pointer arrives.
					if (!InputService.IsPointerActive(pointerIDS[0])) m_pointerData.Remove(pointerIDS[0]);
					if (!InputService.IsPointerActive(pointerIDS[1])) m_pointerData.Remove(pointerIDS[1]);
				}
			}
		}
	}
}
