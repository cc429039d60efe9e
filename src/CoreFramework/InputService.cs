/*
 * Sends pointer events to scene objects without relying on the EventSystem's own dispatch. The
 * constructor builds a topmost overlay canvas with an invisible Raycastable, so every press and
 * release reaches InputCaptureSystem, which only sets each pointer's down flag. ServiceUpdate
 * refreshes pointer positions, raycasts the UI and then the physics scene under each pointer, and
 * calls enter, down, up and click handlers on hit objects until one blocks. Objects no longer
 * under the pointer get an exit. Copying the down flag into m_pointerDownPreviously at the end of
 * each frame makes down and up fire only on the frame the flag changes.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections.Generic;

namespace CoreFramework
{
	public sealed class InputService : Service
	{
		private delegate void EventDelegate<HandlerType>(HandlerType handler);

		/// <summary>
		/// Per-pointer state: the position comes from UpdatePointerData, the down flag from the
		/// capture callbacks, and m_pointerDownData maps each object pressed on to when and where
		/// the press began.
		/// </summary>
		private class PointerData
		{
			public int m_pointerID;
			public Vector2 m_position = Vector2.zero;
			public bool m_pointerDown;
			public bool m_pointerDownPreviously;
			public Dictionary<GameObject, PointerDownData> m_pointerDownData = new Dictionary<GameObject, PointerDownData>();
		}

		private struct PointerDownData
		{
			// Time Down
			public float m_timeStart;
			public Vector2 m_pointerPosition;
		}

		/// <summary>
		/// Entries are only added; the scene-change handler is the only place that removes them, so
		/// an ended touch keeps its last position with its down flag false.
		/// </summary>
		private Dictionary<int, PointerData> m_pointerData = new Dictionary<int, PointerData>();
		/// <summary>
		/// Objects under each pointer last frame. During a frame, objects found again are removed
		/// from the list, so what is left at the end of the pointer's pass is the set that should
		/// get an exit.
		/// </summary>
		private Dictionary<int, List<GameObject>> m_previousObjectsUnderPointers = new Dictionary<int, List<GameObject>>();

		/// <summary>
		/// These three are reused for every pointer each frame instead of being allocated per
		/// raycast.
		/// </summary>
		private List<GameObject> m_objectsUnderPointerNoAlloc = new List<GameObject>(10);
		private List<RaycastResult> m_raycastsNoAlloc = new List<RaycastResult>(10);
		private PointerEventData m_pointerDataNoAlloc = new PointerEventData(UnityEngine.EventSystems.EventSystem.current);

		public static readonly int k_mousePointerID = -1;

		private const string k_inputSystemObjectName = "InputCaptureSystem";
		/// <summary>
		/// Puts the capture canvas above overlay canvases with a lower sorting order, so it is hit
		/// by every press.
		/// </summary>
		private const int k_inputCanvasSortOrder = 32767;
		private const float k_worldRaycastMaxDistance = 1000f;

		public event Action OnBackButtonPressed;

		private GameObject m_inputSystemObject = null;
		private InputCaptureSystem m_inputSystemComponent = null;

		// Lower to prevent accidental triggers
		private const float k_maxTimeAllowClick = 0.5f;

		// Higher to allow 'accidental' movement
		private const float k_maxPointerDeltaAllowClick = 0.5f;

		public InputService()
		{
			CreateInputServiceObject();
			// Clearing on a scene change drops pointer-down and hover records that point at
			// objects from the old scene; the capture object survives because it is marked
			// DontDestroyOnLoad.
			SceneManager.activeSceneChanged += (arg0, arg1) => 
			{ m_pointerData.Clear(); m_previousObjectsUnderPointers.Clear(); };
		}

		public override void ServiceUpdate()
		{
			UpdatePointerData();

			foreach (KeyValuePair<int, PointerData> elem in m_pointerData)
			{
				PointerData pointerData = m_pointerData[elem.Key];
				m_objectsUnderPointerNoAlloc.Clear();

				m_raycastsNoAlloc.Clear();
				m_pointerDataNoAlloc.position = pointerData.m_position;
				UnityEngine.EventSystems.EventSystem.current.RaycastAll(m_pointerDataNoAlloc, m_raycastsNoAlloc);

				bool hitMenu = false;
				foreach (var raycast in m_raycastsNoAlloc)
				{
					// The capture object is hit by every press, so it is skipped; otherwise it
					// would get handlers and could block.
					if (raycast.gameObject != m_inputSystemObject)
					{
						hitMenu = HandlePointerOverObject(raycast.gameObject, pointerData, ref m_objectsUnderPointerNoAlloc);

						if (hitMenu)
						{
							break;
						}
					}
				}

				// World objects are only tried when no UI object blocked, and they are handled
				// nearest first because RaycastAll returns hits in no set order.
				if (!hitMenu && Camera.main != null)
				{
					Ray screenPointRay = Camera.main.ScreenPointToRay(pointerData.m_position);
					RaycastHit[] worldRaycasts = Physics.RaycastAll(screenPointRay, k_worldRaycastMaxDistance);
					if(worldRaycasts.Length > 0)
					{
						worldRaycasts = worldRaycasts.OrderBy(hit => hit.distance).ToArray();
						foreach(var raycast in worldRaycasts)
						{
							hitMenu = HandlePointerOverObject(raycast.collider.gameObject, pointerData, ref m_objectsUnderPointerNoAlloc);

							if (hitMenu)
							{
								break;
							}
						}
					}
				}

				if (m_previousObjectsUnderPointers.ContainsKey(elem.Key))
				{
					foreach (GameObject previousTarget in m_previousObjectsUnderPointers[elem.Key])
					{
						if (previousTarget != null)
						{
							// Leaving an object discards its press record, so dragging off and
							// back before release cannot produce a click.
							if (m_pointerData[elem.Key].m_pointerDownData.ContainsKey(previousTarget))
							{
								m_pointerData[elem.Key].m_pointerDownData.Remove(previousTarget);
							}

							IPointerExitHandler[] pointerExitHandlers = previousTarget.GetComponents<IPointerExitHandler>();
							foreach (IPointerExitHandler handler in pointerExitHandlers)
							{
								handler.OnPointerExit(CreateEventData(pointerData));
							}
						}
					}
				}

				// A copy is stored because the scratch list is cleared for the next pointer.
				m_previousObjectsUnderPointers[elem.Key] = new List<GameObject>(m_objectsUnderPointerNoAlloc);
			}

			// Update state AFTER iteration is over.
			foreach (KeyValuePair<int, PointerData> elem in m_pointerData)
			{
				// This must come after every pointer has been dispatched, or the down and up edges
				// in HandlePointerOverObject would never be seen.
				elem.Value.m_pointerDownPreviously = elem.Value.m_pointerDown;
			}
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				OnBackButtonPressed.SafeInvoke();
			}
		}

		~InputService()
		{
			if (m_inputSystemObject != null)
			{
				InputCaptureSystem capture = m_inputSystemObject.GetComponent<InputCaptureSystem>();
				capture.PointerUp -= OnPointerUp;
				capture.PointerDown -= OnPointerDown;
				UnityEngine.Object.Destroy(m_inputSystemObject);
			}
		}

		/// <summary>
		/// Returns (0,0) for an unknown touch id and logs an error only when no mouse is present.
		/// </summary>
		public static Vector2 GetPointerPosition(int pointerID)
		{
			Vector2 position = Vector2.zero;

			if (IsPointerMouse(pointerID))
			{
				position = Input.mousePosition;
			}
			else
			{
				bool foundTouch = false;
				int touchCount = Input.touchCount;
				for (int touchIdx = 0; touchIdx < touchCount; touchIdx++)
				{
					Touch touch = Input.GetTouch(touchIdx);
					if (touch.fingerId == pointerID)
					{
						position = touch.position;
						foundTouch = true;
					}
				}

				if (!foundTouch && !Input.mousePresent)
				{
					Debug.LogError(string.Format("Failed to get touch for PointerID '{0}'", pointerID));
				}
			}

			return position;
		}

		/// <summary>
		/// The mouse counts as active whenever a mouse is present, pressed or not; a touch counts
		/// as active while its fingerId is among the current touches.
		/// </summary>
		public static bool IsPointerActive(int pointerID)
		{
			bool isActive = false;
			if (IsPointerMouse(pointerID))
			{
				if (Input.mousePresent)
				{
					isActive = true;
				}
			}
			else
			{
				int touchCount = Input.touchCount;
				for (int touchIdx = 0; touchIdx < touchCount; touchIdx++)
				{
					Touch touch = Input.GetTouch(touchIdx);
					if (touch.fingerId == pointerID)
					{
						isActive = true;
						break;
					}
				}
			}
			return isActive;
		}

		private void CreateInputServiceObject()
		{
			m_inputSystemObject = new GameObject(k_inputSystemObjectName);
			UnityEngine.Object.DontDestroyOnLoad(m_inputSystemObject);

			Canvas canvas = m_inputSystemObject.AddComponent<Canvas>();
			canvas.sortingOrder = k_inputCanvasSortOrder;
			canvas.renderMode = RenderMode.ScreenSpaceOverlay;

			// We need to add a raycasting component for the eventsystem to raycast against.  Since we want to just detect inputs, we'll use a nonrenderable graphic.
			m_inputSystemObject.AddComponent<Raycastable>();
			m_inputSystemObject.AddComponent<GraphicRaycaster>();
			m_inputSystemComponent = m_inputSystemObject.AddComponent<InputCaptureSystem>();
			m_inputSystemComponent.PointerUp += OnPointerUp;
			m_inputSystemComponent.PointerDown += OnPointerDown;
		}

		/// <summary>
		/// Clearing the previous list makes every object under the pointer count as newly entered
		/// on this press, so each one gets an enter before its down.
		/// </summary>
		private void OnPointerDown(PointerEventData eventData)
		{
			if (!m_pointerData.ContainsKey(eventData.pointerId))
			{
				m_pointerData.Add(eventData.pointerId, new PointerData());
				m_previousObjectsUnderPointers.Add(eventData.pointerId, new List<GameObject>());
			}
			m_pointerData[eventData.pointerId].m_pointerDown = true;
			m_previousObjectsUnderPointers[eventData.pointerId].Clear();
		}

		private void OnPointerUp(PointerEventData eventData)
		{
			if (!m_pointerData.ContainsKey(eventData.pointerId))
			{
				m_pointerData[eventData.pointerId] = new PointerData();
			}
			m_pointerData[eventData.pointerId].m_pointerDown = false;
		}

		/// <summary>
		/// Touches are handled only while down, but the mouse is handled while hovering too.
		/// Returns true when the object blocks: a Button always does; a CanvasGroup does only if it
		/// both blocks raycasts and is interactable; otherwise an InputComponent blocks if its
		/// consume flag is set.
		/// </summary>
		private bool HandlePointerOverObject(GameObject pointerOverObject, PointerData pointerData, ref List<GameObject> objectsUnderPointer)
		{
			bool hitMenu = false;
			if (IsPointerMouse(pointerData.m_pointerID) || pointerData.m_pointerDown)
			{
				objectsUnderPointer.Add(pointerOverObject);
				HandlePointerEntering(pointerOverObject, pointerData);

				if (pointerData.m_pointerDown && !pointerData.m_pointerDownPreviously)
				{
					ApplyPointerDown(pointerOverObject, pointerData);
				}

				// Check for blocking input.
				Button button = pointerOverObject.GetComponent<Button>();
				CanvasGroup group = pointerOverObject.GetComponent<CanvasGroup>();
				if (button != null)
				{
					hitMenu = true;
				}
				else if (group != null)
				{
					hitMenu = group.blocksRaycasts && group.interactable;
				}

				if (!hitMenu)
				{
					var input = pointerOverObject.GetComponent<InputComponent>();
					if (input != null)
					{
						hitMenu = input.DoesConsume();
					}
				}
			}

			// This is outside the check above because a released touch is no longer down, yet the
			// objects under it still need their up and a possible click.
			if (!pointerData.m_pointerDown && pointerData.m_pointerDownPreviously)
			{
				ApplyPointerUp(pointerOverObject, pointerData);
			}

			return hitMenu;
		}

		/// <summary>
		/// Does nothing for a pointer that has no previous list yet.
		/// </summary>
		private void HandlePointerEntering(GameObject pointerOverObject, PointerData pointerData)
		{
			if (m_previousObjectsUnderPointers.ContainsKey(pointerData.m_pointerID))
			{
				if (!m_previousObjectsUnderPointers[pointerData.m_pointerID].Contains(pointerOverObject))
				{
					IPointerEnterHandler[] pointerEnterHandlers = pointerOverObject.GetComponents<IPointerEnterHandler>();
					foreach (IPointerEnterHandler handler in pointerEnterHandlers)
					{
						handler.OnPointerEnter(CreateEventData(pointerData));
					}
				}
				else
				{
					m_previousObjectsUnderPointers[pointerData.m_pointerID].Remove(pointerOverObject);
				}
			}
		}

		private void ApplyPointerDown(GameObject targetObject, PointerData pointerData)
		{
			PointerDownData pointerDownData = new PointerDownData();
			pointerDownData.m_pointerPosition = pointerData.m_position;
			pointerDownData.m_timeStart = Time.time;

			if (m_pointerData.ContainsKey(pointerData.m_pointerID))
			{
				m_pointerData[pointerData.m_pointerID].m_pointerDownData[targetObject] = pointerDownData;
			}

			IPointerDownHandler[] pointerDownHandlers = targetObject.GetComponents<IPointerDownHandler>();
			foreach (IPointerDownHandler handler in pointerDownHandlers)
			{
				handler.OnPointerDown(CreateEventData(pointerData));
			}

			// A touch with no previous list never gets an enter from HandlePointerEntering, so it
			// gets one here together with the down.
			if (!IsPointerMouse(pointerData.m_pointerID) && !m_previousObjectsUnderPointers.ContainsKey(pointerData.m_pointerID))
			{
				IPointerEnterHandler[] pointerEnterHandlers = targetObject.GetComponents<IPointerEnterHandler>();
				foreach (IPointerEnterHandler handler in pointerEnterHandlers)
				{
					handler.OnPointerEnter(CreateEventData(pointerData));
				}
			}
		}

		private void ApplyPointerUp(GameObject targetObject, PointerData pointerData)
		{
			if (m_pointerData.ContainsKey(pointerData.m_pointerID))
			{
				if (m_pointerData[pointerData.m_pointerID].m_pointerDownData.ContainsKey(targetObject))
				{
					// A click needs a press recorded on this same object. The record is removed
					// afterwards whether or not the click was valid.
					if (IsClickValid(m_pointerData[pointerData.m_pointerID].m_pointerDownData[targetObject], pointerData))
					{
						IPointerClickHandler[] pointerClickHandlers = targetObject.GetComponents<IPointerClickHandler>();
						foreach (IPointerClickHandler handler in pointerClickHandlers)
						{
							handler.OnPointerClick(CreateEventData(pointerData));
						}
					}

					m_pointerData[pointerData.m_pointerID].m_pointerDownData.Remove(targetObject);
				}
			}

			IPointerUpHandler[] pointerUpHandlers = targetObject.GetComponents<IPointerUpHandler>();
			foreach (IPointerUpHandler handler in pointerUpHandlers)
			{
				handler.OnPointerUp(CreateEventData(pointerData));
			}

			// A released touch gets its exit here only when the object is not still in the
			// previous list; objects still in that list get theirs from the end-of-frame loop in
			// ServiceUpdate, so each object gets one exit.
			if (!IsPointerMouse(pointerData.m_pointerID) && !(m_previousObjectsUnderPointers.ContainsKey(pointerData.m_pointerID) && m_previousObjectsUnderPointers[pointerData.m_pointerID].Contains(targetObject)))
			{
				IPointerExitHandler[] pointerExitHandlers = targetObject.GetComponents<IPointerExitHandler>();
				foreach (IPointerExitHandler handler in pointerExitHandlers)
				{
					handler.OnPointerExit(CreateEventData(pointerData));
				}
			}
		}

		/// <summary>
		/// A click needs a hold of at most 0.5 s and a movement no longer than the pixel length
		/// that ScreenUtils.CentimetersToPixels gives for 0.5. Example: a press at 2.0 s and a
		/// release at 2.3 s passes the time test; if that length were 80 px, a 30 px move would
		/// click and a 100 px move would not.
		/// </summary>
		private bool IsClickValid(PointerDownData pointerDownData, PointerData pointerData)
		{
			bool isValid = true;
			float holdTime = Time.time - pointerDownData.m_timeStart;
			if (holdTime > k_maxTimeAllowClick)
			{
				isValid = false;
			}
			else
			{
				Vector2 delta = pointerData.m_position - pointerDownData.m_pointerPosition;
				float magnitude = delta.magnitude;
				if (magnitude > ScreenUtils.CentimetersToPixels(k_maxPointerDeltaAllowClick))
				{
					isValid = false;
				}
			}

			return isValid;
		}

		private void UpdatePointerData()
		{
			// This only updates ids and positions; the down flag comes only from the capture
			// callbacks.
			if (Input.touchSupported)
			{
				int touchCount = Input.touchCount;
				for (int touchIdx = 0; touchIdx < touchCount; touchIdx++)
				{
					Touch touch = Input.GetTouch(touchIdx);
					int pointerID = touch.fingerId;

					if (!m_pointerData.ContainsKey(pointerID))
					{
						m_pointerData[pointerID] = new PointerData();
					}
					m_pointerData[pointerID].m_pointerID = touch.fingerId;
					m_pointerData[pointerID].m_position = touch.position;
				}
			}

			if (Input.mousePresent)
			{
				if (!m_pointerData.ContainsKey(k_mousePointerID))
				{
					m_pointerData[k_mousePointerID] = new PointerData();
				}
				m_pointerData[k_mousePointerID].m_pointerID = k_mousePointerID;
				m_pointerData[k_mousePointerID].m_position = Input.mousePosition;
			}
		}

		/// <summary>
		/// Each handler call gets a new event object, so a handler that changes it does not affect
		/// the next handler.
		/// </summary>
		private PointerEventData CreateEventData(PointerData pointerData)
		{
			PointerEventData returnData = new PointerEventData(UnityEngine.EventSystems.EventSystem.current);
			returnData.pointerId = pointerData.m_pointerID;
			returnData.position = pointerData.m_position;
			return returnData;
		}

		private static bool IsPointerMouse(int pointerId)
		{
			return pointerId == k_mousePointerID;
		}
	}
}
