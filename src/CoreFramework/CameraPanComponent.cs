using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CoreFramework
{
	/// <summary>
	/// CameraPanComponent
	/// 
	/// This CameraPanComponent allows you to pan a camera around. The pan is locked to
	/// specific rays set horizontally and vertically.
	/// 
	/// How to use:
	/// 
	/// > Place this component on a gameObject with a collider in your scene.
	/// > Setup the Axis and Bounds and assign a camera to move around.
	/// > Turn the component off or on to reset the bounds and axis' start points.
	/// 
	/// WARNING: For this component to work your game needs to have a collider in the scene that
	/// the attached gameObject can have a raycast hit registered with.
	/// </summary>
	[RequireComponent(typeof(Collider))]
	public class CameraPanComponent : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		// Inspector
		[SerializeField]
		private bool m_startActive = true;
		[SerializeField]
		private Camera m_camera = null;
		[SerializeField]
		private Vector3 m_verticalVector = Vector3.forward;
		[SerializeField]
		private Vector3 m_horizontalVector = Vector3.right;
		[SerializeField]
		private RangeFloat m_verticalBounds = new RangeFloat(-1.0f, 1.0f);
		[SerializeField]
		private RangeFloat m_horizontalBounds = new RangeFloat(-1.0f, 1.0f);
		[SerializeField]
		private float m_maxRaycastDistance = 100.0f;
		[SerializeField]
		private Vector2 m_dragVelocityScalar = Vector2.zero;

		private bool m_firstTimeActive = true;
		private Transform m_cameraTransform = null;
		private Vector2 m_movementTotal = Vector2.zero;

		private Collider m_collider = null;
		/// <summary>
		/// Keyed by pointer id; each value is the last point on the collider that pointer hit, so a
		/// frame's movement is the new hit minus this stored one.
		/// </summary>
		private Dictionary<int, Vector3> m_touchingPointers = new Dictionary<int, Vector3>();
		private bool m_dragged = false;
		/// <summary>
		/// int.MinValue marks "no active pointer"; UpdateActivePointer resets to it whenever the
		/// count is not exactly one.
		/// </summary>
		private int m_activePointer = int.MinValue;

		private Vector2 m_velocity = Vector2.zero;
		/// <summary>
		/// Velocity is the mean of up to this many frame deltas, which smooths the fling speed when
		/// a drag ends.
		/// </summary>
		private const int k_numAverageFrames = 5;
		private List<Vector2> m_previousDeltas = new List<Vector2>(k_numAverageFrames);
		/// <summary>
		/// Set in OnDisable and read by OnEnable and GetPositionOnAxis to learn how far the camera
		/// was moved while this component was off.
		/// </summary>
		private Vector3 m_positionWhenDisabled;

		#region Monobehaviour callbacks

		private void Awake()
		{
			m_collider = GetComponent<Collider>();

			// The axes are normalised so that dot products with them give world distances along
			// each axis.
			m_verticalVector.Normalize();
			m_horizontalVector.Normalize();

			if (m_startActive)
			{
				// Only cached here when starting active; otherwise SetActive(true, camera) has to
				// supply it before OnEnable can use it.
				m_cameraTransform = m_camera.transform;
				SetActive(true);
			}
			else
			{
				SetActive(false);
			}
		}

		private void OnEnable()
		{
			// Don't run this on the first activation as we don't want to change the first position 
			// when the game actually starts
			if (m_firstTimeActive)
			{
				m_firstTimeActive = false;
				return;
			}

			// Work out the delta between the position the camera was at when it was disabled
			// and where it is now
			Vector3 movementUsed = m_cameraTransform.position - m_positionWhenDisabled;

			// The magnitude of the per-component product only equals the distance along the axis
			// when the axis is a world axis such as Vector3.right; the dot product below only
			// supplies the sign.
			float horizontalAmount = Vector3.Magnitude(Vector3.Scale(m_horizontalVector, movementUsed));
			if (Vector3.Dot(m_horizontalVector, movementUsed) < 0)
			{
				horizontalAmount = -horizontalAmount;
			}

			float verticalAmount = Vector3.Magnitude(Vector3.Scale(m_verticalVector, movementUsed));
			if (Vector3.Dot(m_verticalVector, movementUsed) < 0)
			{
				verticalAmount = -verticalAmount;
			}

			Vector2 delta = new Vector2(horizontalAmount, verticalAmount);

			// Apply it to the movement total
			Vector2 originalDelta = delta;
			// Clamp the running total into the bounds and keep only the part of the delta that
			// fits. Example: total 0.8, delta 0.5, upper 1 gives delta 0.2.
			delta.x = Mathf.Clamp(m_movementTotal.x + delta.x, m_horizontalBounds.Lower, m_horizontalBounds.Upper) - m_movementTotal.x;
			delta.y = Mathf.Clamp(m_movementTotal.y + delta.y, m_verticalBounds.Lower, m_verticalBounds.Upper) - m_movementTotal.y;
			m_movementTotal.x += delta.x;
			m_movementTotal.y += delta.y;

			// The part outside the bounds is taken back off the camera, so it ends at the limit.
			Vector2 unusedMovement = originalDelta - delta;
			Vector3 moveBack = m_horizontalVector * unusedMovement.x;
			moveBack += m_verticalVector * unusedMovement.y;
			m_cameraTransform.position -= moveBack;
		}

		private void OnDisable()
		{
			// Remember where the camera is when it was disabled so if it is reactivated it will start
			// moving from this position and not the new position of the camera.
			// Only do this if the camera has been initialised
			if (m_cameraTransform != null)
			{
				m_positionWhenDisabled = m_cameraTransform.position;
			}
		}

		private void Update()
		{
			if (m_dragged)
			{
				// Update the most current touch pointer
				if (InputService.IsPointerActive(m_activePointer))
				{
					Vector3 currentTouchPoint;
					Vector2 pointerPosition = InputService.GetPointerPosition(m_activePointer);

					if (ScreenToCollider(pointerPosition, out currentTouchPoint))
					{
						// This is a world-space drag distance on the collider, measured from the
						// point stored on the previous frame or on pointer down.
						Vector3 movementUsed = (currentTouchPoint - m_touchingPointers[m_activePointer]);
						// Project the movement onto the x and y axis (the rays)
						Vector2 delta = new Vector2(
							Vector3.Dot(m_horizontalVector, movementUsed),
							Vector3.Dot(m_verticalVector, movementUsed)
							);

						ApplyDrag(delta);

						m_previousDeltas.Add(delta);
						if(m_previousDeltas.Count() > k_numAverageFrames)
						{
							m_previousDeltas.RemoveAt(0);
						}

						Vector2 avgSum = Vector2.zero;
						foreach(Vector2 val in m_previousDeltas)
						{
							avgSum += val;
						}
						// This always divides by k_numAverageFrames, even when fewer deltas are
						// stored, so the first frames after a pointer change give a lower speed.
						// Example: one delta of 5 gives an average of 1.
						avgSum *= 1.0f/k_numAverageFrames;

						// Turn a per-frame distance into units per second, so the coast below can
						// scale it by Time.deltaTime again.
						m_velocity = avgSum / Time.deltaTime;

						// The same raycast was already tested above, so this branch only differs
						// if the physics scene changed in between.
						if (!ScreenToCollider(pointerPosition, out currentTouchPoint))
						{
							// Take them out of the list and update the active pointer
							m_touchingPointers.Remove(m_activePointer);
							UpdateActivePointer();
						}
						else
						{
							// Store the current touch point
							m_touchingPointers[m_activePointer] = currentTouchPoint;
						}
					}
				}
				else
				{
					// Take them out of the list and update the active pointer
					m_touchingPointers.Remove(m_activePointer);
					UpdateActivePointer();
				}
			}
			else
			{
				// Several touching pointers means a multi-touch gesture, so no drag is applied.
				// Released pointers are pruned here because no Update drag branch runs for them.
				if (m_touchingPointers.Count > 1)
				{
					// Check the other pointers as we're not being updated directly
					var keys = m_touchingPointers.Keys.ToArray();
					foreach (int pointerId in keys)
					{
						if (!InputService.IsPointerActive(pointerId))
						{
							// Remove it!
							m_touchingPointers.Remove(pointerId);
						}
					}

					UpdateActivePointer();
				}

				// Apply the drag
				m_velocity.x *= m_dragVelocityScalar.x;
				m_velocity.y *= m_dragVelocityScalar.y;
				ApplyDrag(m_velocity * Time.deltaTime);
			}
		}

		#endregion

		#region IPointerDownHandler and IPointerUpHandler implementation

		/// <summary>
		/// OnPointerDown - Called when the collider is pressed on
		/// </summary>
		/// <param name="eventData"></param>
		public void OnPointerDown(PointerEventData eventData)
		{
			Vector3 currentTouchPoint;
			if (ScreenToCollider(eventData.position, out currentTouchPoint))
			{
				// Store the current touch point
				m_touchingPointers[eventData.pointerId] = currentTouchPoint;

				// Check if this pointer should take focus
				if (m_touchingPointers.Count == 1 && m_dragged == false)
				{
					m_dragged = true;
					m_activePointer = eventData.pointerId;
				}
			}
			else
			{
				Debug.LogError("OnPointerDown called but the raycast to the collider failed");
			}

			UpdateActivePointer();
		}

		/// <summary>
		/// OnPointerUp - Called when the collider is no longer pressed on
		/// </summary>
		/// <param name="eventData"></param>
		public void OnPointerUp(PointerEventData eventData)
		{
			// Remove the pointer from the list
			if (m_touchingPointers.ContainsKey(eventData.pointerId))
			{
				m_touchingPointers.Remove(eventData.pointerId);
			}

			// Update the active pointer
			UpdateActivePointer();
		}

		#endregion

		#region Public methods

		/// <summary>
		/// SetActive - Turns the component on and off.
		/// WARNING: If state is true and camera is valid, it will enable the component
		/// </summary>
		/// <param name="state">True/false to turn on or off</param>
		/// <param name="camera">Main camera</param>
		public void SetActive(bool state, Camera camera = null)
		{
			if (state)
			{
				if (camera != null)
				{
					m_camera = camera;
					m_cameraTransform = m_camera.transform;
				}

				// Checked after the optional camera argument, so a serialized camera still counts
				// when none is passed.
				if (m_camera == null)
				{
					Debug.LogError("Trying to enable CameraPanComponent with null camera");
					return;
				}

				if (m_cameraTransform == null)
				{
					m_cameraTransform = m_camera.transform;
				}

				// Enable the component
				enabled = true;
			}
			else
			{
				enabled = false;
			}
		}

		/// <summary>
		/// SetHorizontalBounds - Set boundary positions for panning along the horizontal vector
		/// </summary>
		/// <param name="horizontalBounds"></param>
		public void SetHorizontalBounds(RangeFloat horizontalBounds)
		{
			// Back up the bounds
			m_horizontalBounds = horizontalBounds;

			// Move us to the new bound
			float clampedDelta = 0;
			{
				// Example: total 0.8 with new bounds (-0.5, 0.5) gives -0.3, which moves the
				// camera back onto the new edge.
				clampedDelta = Mathf.Clamp(m_movementTotal.x, m_horizontalBounds.Lower, m_horizontalBounds.Upper) - m_movementTotal.x;
				m_movementTotal.x += clampedDelta;
			}
			Vector3 viewportMove = m_horizontalVector * clampedDelta;
			// Needs m_cameraTransform, which is only set once the component has been activated
			// with a camera.
			m_cameraTransform.position += viewportMove;
		}

		/// <summary>
		/// SetVerticalBounds - Set boundary positions for panning along the vertical vector
		/// </summary>
		/// <param name="verticalBounds"></param>
		public void SetVerticalBounds(RangeFloat verticalBounds)
		{
			// Back up the bounds
			m_verticalBounds = verticalBounds;

			// Move us to the new bound
			float clampedDelta = 0;
			{
				clampedDelta = Mathf.Clamp(m_movementTotal.y, m_verticalBounds.Lower, m_verticalBounds.Upper) - m_movementTotal.y;
				m_movementTotal.y += clampedDelta;
			}

			Vector3 viewportMove = m_verticalVector * clampedDelta;
			m_cameraTransform.position += viewportMove;
		}

		/// <summary>
		/// GetPositionOnAxis - Calculates the position that the camera is on, based on the x and y ratios
		/// </summary>
		/// <param name="axisXRatio">X axis ratio (-1 to 1)</param>
		/// <param name="axisYRatio">Y axis ratio (-1 to 1)</param>
		/// <returns>Current position</returns>
		public Vector3 GetPositionOnAxis(float axisXRatio, float axisYRatio)
		{
			Vector3 position;
			if(enabled)
			{
				position = m_cameraTransform.position;
			}
			else
			{
				position = m_positionWhenDisabled;
			}

			// Our axis ratios
			Vector2 currentPosRatio = Vector2.zero;

			// Equal to the world space movements on each axis
			float horizontalMovement = 0;
			float verticalMovement = 0;

			// Horizontal axis movement is changed based on this ratio
			if (m_horizontalBounds.Length() > 0)
			{
				if (!enabled)
				{
					// When disabled, the ratio is measured from the lower bound (0 to 1). When
					// enabled, it is measured from the origin. The two branches can therefore give
					// different positions for the same total.
					currentPosRatio.x = (m_movementTotal.x - m_horizontalBounds.Lower) / m_horizontalBounds.Length();
				}
				else
				{ 
					currentPosRatio.x = m_movementTotal.x / m_horizontalBounds.Length();
				}

				// The target offset is the ratio difference times the span. Example: span 2,
				// current ratio 0.25, target 0.5 gives 0.5 world units.
				horizontalMovement = (axisXRatio - currentPosRatio.x) * m_horizontalBounds.Length();
			}

			// Vertical axis movement is changed based on this ratio
			if (m_verticalBounds.Length() > 0)
			{
				if (!enabled)
				{
					currentPosRatio.y = (m_movementTotal.y - m_verticalBounds.Lower) / m_verticalBounds.Length();
				}
				else
				{
					currentPosRatio.y = m_movementTotal.y / m_verticalBounds.Length();
				}

				verticalMovement = (axisYRatio - currentPosRatio.y) * m_verticalBounds.Length();
			}

			// Move the camera
			Vector3 viewportMove = m_horizontalVector * horizontalMovement;
			viewportMove += m_verticalVector * verticalMovement;
			position += viewportMove;

			return position;
		}

		/// <summary>
		/// ResetToAxisRatio - Snap to a position on the axis based on a ratio.
		/// </summary>
		/// <param name="axisXRatio">X axis ratio (-1 to 1)</param>
		/// <param name="axisYRatio">Y axis ratio (-1 to 1)</param>
		public void ResetToAxisRatio(float axisXRatio, float axisYRatio)
		{
			Vector3 position = GetPositionOnAxis(axisXRatio, axisYRatio);

			// Move to that position
			m_cameraTransform.localPosition = position;

			// Update reference point
			m_movementTotal.x = axisXRatio * m_horizontalBounds.Length();
			m_movementTotal.y = axisYRatio * m_verticalBounds.Length();
		}

		public void ResetVelocity()
		{
			m_velocity.x = 0;
			m_velocity.y = 0;
		}

		/// <summary>
		/// ApplyDrag - Bias the camera based on the drag distance.
		/// Provides a way to push the camera around manually
		/// </summary>
		/// <param name="distance">Drag</param>
		public void ApplyDrag(Vector2 distance)
		{
			// Get the opposite delta
			Vector2 delta = -distance;

			// Work out the clamped movement values
			{
				delta.x = Mathf.Clamp(m_movementTotal.x + delta.x, m_horizontalBounds.Lower, m_horizontalBounds.Upper) - m_movementTotal.x;
				delta.y = Mathf.Clamp(m_movementTotal.y + delta.y, m_verticalBounds.Lower, m_verticalBounds.Upper) - m_movementTotal.y;
				m_movementTotal.x += delta.x;
				m_movementTotal.y += delta.y;
			}

			// Transform it into world space movements on the horizontal and vertical directions
			Vector3 viewportMove = m_horizontalVector * delta.x;
			viewportMove += m_verticalVector * delta.y;

			// Move
			m_cameraTransform.position += viewportMove;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// ScreenToCollider - Converts a screen position to a world position on the collider in 3D space
		/// </summary>
		/// <param name="screenPosition"></param>
		/// <param name="colliderHitPosition"></param>
		/// <returns>true if the raycast succeeded with the collider</returns>
		private bool ScreenToCollider(Vector2 screenPosition, out Vector3 colliderHitPosition)
		{
			colliderHitPosition = Vector3.zero;
			bool success = false;

			// Raycast from screen position to the scene, find if any colliders are hit
			Ray ray = m_camera.ScreenPointToRay(screenPosition);
			RaycastHit[] hits = Physics.RaycastAll(ray, m_maxRaycastDistance);
			foreach (RaycastHit hit in hits)
			{
				// Other colliders along the ray are ignored; only hits on this object's collider
				// count.
				if (hit.collider == m_collider)
				{
					colliderHitPosition = hit.point;
					success = true;
					break;
				}
			}

			return success;
		}

		/// <summary>
		/// UpdateActivePointer - Update the currently selected pointer.
		/// If there is more than one active pointer we do not use the camera, but it stays active in case
		/// all but one pointer is released, so we don't lose the original point
		/// </summary>
		private void UpdateActivePointer()
		{
			if (m_touchingPointers.Count == 1)
			{
				// Set the active pointer to this one
				m_activePointer = m_touchingPointers.First().Key;
				Vector3 currentTouchPoint;
				// On a failed raycast the method returns early, so m_dragged and the stored point
				// keep their previous values.
				if (!ScreenToCollider(InputService.GetPointerPosition(m_activePointer), out currentTouchPoint))
				{
					Debug.LogError("Pointer position failed to raycast onto this objects collider");
					return;
				}
				m_dragged = true;

				m_activePointer = m_touchingPointers.First().Key;
				// The stored point is replaced with the current position, so the remaining pointer
				// does not jump by the distance it moved during multi-touch.
				m_touchingPointers[m_activePointer] = currentTouchPoint;

				// Old deltas belong to another gesture; clearing them stops them inflating the
				// next velocity.
				m_previousDeltas.Clear();
			}
			else
			{
				// Deactivate
				m_dragged = false;
				m_activePointer = int.MinValue;
			}
		}
		#endregion
	}
}
