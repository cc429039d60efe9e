/*
 * Turns pointer presses on this object into per-frame drag callbacks for subclasses. OnPointerDown
 * records each pressing pointer with its position, and the first press starts a drag with that
 * pointer as the active one. Each Update checks that the active pointer is still held and sends a
 * synthetic pointer up if it is not. While exactly one pointer remains, Update measures its
 * movement since the last frame and passes it to OnDrag. OnPointerUp and OnPointerExit remove
 * pointers and hand the active role to a remaining one, so a drag survives while any pointer
 * stays.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace CoreFramework
{
	public abstract class DraggableComponent : InputComponent, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
	{
		private bool m_activelyDragged = false;
		/// <summary>
		/// Pointer id mapped to the last screen position recorded for it; the active pointer's
		/// entry is the baseline for the next drag delta.
		/// </summary>
		private Dictionary<int, Vector2> m_touchingPointers = new Dictionary<int, Vector2>();
		public bool ActivelyDragged { get { return m_activelyDragged; } }
		/// <summary>
		/// Holds 0 until the first press, so it only has meaning while m_activelyDragged is true.
		/// </summary>
		private int m_activePointerID;

		protected virtual void Awake() { }

		/// <summary>
		/// The validity check runs first, so a pointer released outside any event gets its
		/// synthetic up before any delta is computed from it.
		/// </summary>
		private void Update()
		{
			if (m_activelyDragged)
			{
				// Sanity checks.
				CheckActivePointerValidity();

				// With two or more pointers down, OnDrag is not called; stored positions are only
				// refreshed, so lifting back to one pointer does not produce a jump.
				if (m_touchingPointers.Count == 1)
				{
					var pointerPosition = GetActivePointerPosition();
					PointerEventData eventData = new PointerEventData(UnityEngine.EventSystems.EventSystem.current) { delta = CalculateScreenPointerDelta(pointerPosition), position = pointerPosition };
					OnDrag(eventData);
				}
				else
				{
					UpdateTouchingPointerPositions();
				}
			}

			OnUpdateInternal();
		}

		public void OnPointerUp(PointerEventData eventData)
		{
			var pointID = eventData.pointerId;
			// A pointer that was never recorded is ignored here, but subclasses still get
			// OnPointerUpInternal below.
			if(m_touchingPointers.ContainsKey(pointID))
			{
				m_touchingPointers.Remove(pointID);
			}

			// If the active pointer lifts while others remain, the dictionary's first key becomes
			// the new active pointer and the drag goes on from that pointer's stored position.
			if(m_activePointerID == pointID)
			{
				// The active touch has ended and there are no other pointers, so we're no longer being dragged.
				if(m_touchingPointers.Keys.Count == 0)
				{
					m_activelyDragged = false;
				}
				else
				{
					m_activePointerID = m_touchingPointers.First().Key;
				}
			}
			OnPointerUpInternal(eventData);
		}

		/// <summary>
		/// Exits are treated as releases, except when the active pointer is the only one pressed;
		/// then nothing happens, and the drag keeps following it off the object until Update finds
		/// it released.
		/// </summary>
		public void OnPointerExit(PointerEventData eventData)
		{
			// Given that we're using OnPointerExit to check for when a touch has ended, we need to 'fake' a pointer up event for any touches that don't generate an exit event.
			if (eventData.pointerId != m_activePointerID)
			{
				// This is pretty safe to do.  None of the other touches will continue to receive OnPointerExit for this object as they've already left this object.
				OnPointerUp(eventData);
			}
			else if (m_touchingPointers.Count > 1)
			{
				OnPointerUp(eventData);
				m_touchingPointers.Remove(eventData.pointerId);
				if (m_touchingPointers.Count > 0)
				{
					m_activePointerID = m_touchingPointers.First().Key;
				}
				else
				{
					// Stop dragging if all pointers exit this object.
					m_activelyDragged = false;
				}
			}
		}

		public void OnPointerDown(PointerEventData eventData)
		{
			int pointerID = eventData.pointerId;
			// A second down for an id that is still recorded keeps its old position and only logs
			// an error.
			if (m_touchingPointers.ContainsKey(pointerID))
			{
				Debug.LogError("Pointer exited object without triggering pointer up.");
			}
			else
			{
				m_touchingPointers[eventData.pointerId] = eventData.position;
			}

			// Start a drag!
			if (!m_activelyDragged)
			{
				// A drag that is already running keeps its active pointer; later pointers are only
				// recorded.
				m_activelyDragged = true;
				m_activePointerID = pointerID;
			}
			OnPointerDownInternal(eventData);
		}

		protected virtual void OnDrag(PointerEventData eventData) { }
		protected virtual void OnPointerUpInternal(PointerEventData eventData) { }
		protected virtual void OnPointerDownInternal(PointerEventData eventData) { }
		protected virtual void OnUpdateInternal() { }

		/// <summary>
		/// The mouse counts as held while button 0 is down; a touch counts as held while its
		/// fingerId appears in Input's current touches.
		/// </summary>
		private void CheckActivePointerValidity()
		{
			bool done = false;
			if (m_activePointerID == InputService.k_mousePointerID)
			{
				if (!Input.GetMouseButton(0))
				{
					done = true;
				}
			}
			else
			{
				bool isFound = false;
				int count = Input.touchCount; // Check for multiple touches.
				for (int pointerIndex = 0; pointerIndex < count; ++pointerIndex)
				{
					Touch touch = Input.GetTouch(pointerIndex);
					if (touch.fingerId == m_activePointerID)
					{
						isFound = true;
						break;
					}
				}
				if (!isFound)
				{
					done = true;
				}
			}

			if (done)
			{
				// Only pointerId is set on the synthetic event, so OnPointerUpInternal gets a
				// default position for it.
				PointerEventData eventData = new PointerEventData(UnityEngine.EventSystems.EventSystem.current) { pointerId = m_activePointerID };
				OnPointerUp(eventData);
			}
		}

		/// <summary>
		/// Needs the active id to be in m_touchingPointers, or the dictionary read throws. Example:
		/// stored (100,200), current (110,195) gives (10,-5), and (110,195) becomes the new
		/// baseline.
		/// </summary>
		private Vector2 CalculateScreenPointerDelta(Vector2 currentPointerPosition)
		{
			var screenDelta = currentPointerPosition - m_touchingPointers[m_activePointerID];
			m_touchingPointers[m_activePointerID] = currentPointerPosition;
			return screenDelta;
		}

		/// <summary>
		/// If the active touch is missing, this logs an error and returns (0,0).
		/// </summary>
		private Vector2 GetActivePointerPosition()
		{
			Vector2 position = Vector2.zero;
			bool isPositionValid = false;
			if (m_activePointerID == InputService.k_mousePointerID)
			{
				position = Input.mousePosition;
				isPositionValid = true;
			}
			else
			{
				int count = Input.touchCount; // Check for multiple touches.
				for (int pointerIndex = 0; pointerIndex < count; ++pointerIndex)
				{
					Touch touch = Input.GetTouch(pointerIndex);
					if (m_activePointerID == touch.fingerId)
					{
						position = touch.position;
						isPositionValid = true;
						break;
					}
				}
			}

			if(!isPositionValid)
			{
				Debug.LogError("Could not find the current position of the active pointer on this DraggableComponent");
			}

			return position;
		}

		private void UpdateTouchingPointerPositions()
		{
			// The keys are copied first because assigning to a dictionary entry while enumerating
			// its keys would invalidate the enumerator.
			var keysList = m_touchingPointers.Keys.ToList();
			foreach (var pointerID in keysList)
			{
				m_touchingPointers[pointerID] = InputService.GetPointerPosition(pointerID);
			}
		}
	}
}
