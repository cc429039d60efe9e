// Stand-in for the MoreMountains Tools library (MoreMountains.Tools): the on-screen touch joystick.
using UnityEngine;
using UnityEngine.EventSystems;

namespace MoreMountains.Tools
{
    /// <summary>
    /// An on-screen joystick knob. Dragging moves the knob up to MaxRange away from its neutral
    /// position and sets the joystick value (each axis from -1 to 1); ending the drag puts it back.
    /// </summary>
    public class MMTouchJoystick : MonoBehaviour, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler
    {
        /// whether the knob moves on each axis
        public bool HorizontalAxisEnabled = true;
        public bool VerticalAxisEnabled = true;
        /// how far, in screen units, the knob may move from its neutral position
        public float MaxRange = 1.5f;
        /// the knob's opacity while pressed and at rest
        public float PressedOpacity = 0.5f;
        public float RestOpacity = 1f;

        protected Vector2 _neutralPosition;
        /// the current value, each axis from -1 to 1
        protected Vector2 _joystickValue;
        protected Vector2 _newTargetPosition;
        protected Vector3 _newJoystickPosition;
        protected float _initialZPosition;
        protected CanvasGroup _canvasGroup;

        protected virtual void Start()
        {
            Initialize();
        }

        /// <summary>
        /// Takes the current position as neutral and the canvas group for the opacity.
        /// </summary>
        public virtual void Initialize()
        {
            SetNeutralPosition(transform.position);
            _initialZPosition = transform.position.z;
            _canvasGroup = GetComponent<CanvasGroup>();
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = RestOpacity;
            }
        }

        public virtual void SetNeutralPosition(Vector3 newPosition)
        {
            _neutralPosition = newPosition;
        }

        /// <summary>
        /// Maps a knob offset on one axis (from -MaxRange to MaxRange) to -1..1.
        /// </summary>
        public virtual float EvaluateInputValue(float vectorPosition)
        {
            if (MaxRange <= 0f)
            {
                return 0f;
            }
            return Mathf.Clamp01(Mathf.Abs(vectorPosition) / MaxRange) * Mathf.Sign(vectorPosition);
        }

        /// <summary>
        /// Moves the knob toward the pointer, at most MaxRange from neutral, and updates the value.
        /// </summary>
        protected virtual void OnDrag(PointerEventData eventData)
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = PressedOpacity;
            }

            _newTargetPosition = Vector2.ClampMagnitude(eventData.position - _neutralPosition, MaxRange);

            if (!HorizontalAxisEnabled)
            {
                _newTargetPosition.x = 0f;
            }
            if (!VerticalAxisEnabled)
            {
                _newTargetPosition.y = 0f;
            }

            _joystickValue.x = EvaluateInputValue(_newTargetPosition.x);
            _joystickValue.y = EvaluateInputValue(_newTargetPosition.y);

            _newJoystickPosition = _neutralPosition + _newTargetPosition;
            _newJoystickPosition.z = _initialZPosition;
            transform.position = _newJoystickPosition;
        }

        /// <summary>
        /// Puts the knob back at neutral, zeroes the value and restores the rest opacity.
        /// </summary>
        public virtual void OnEndDrag(PointerEventData eventData)
        {
            _newJoystickPosition = _neutralPosition;
            _newJoystickPosition.z = _initialZPosition;
            transform.position = _newJoystickPosition;
            _joystickValue = Vector2.zero;
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = RestOpacity;
            }
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            OnPointerDownInternal(eventData);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            OnPointerUpInternal(eventData);
        }

        /// <summary>
        /// A press shows the knob at the pressed opacity.
        /// </summary>
        protected virtual void OnPointerDownInternal(PointerEventData eventData)
        {
            if (_canvasGroup != null)
            {
                _canvasGroup.alpha = PressedOpacity;
            }
        }

        /// <summary>
        /// A release ends the drag.
        /// </summary>
        protected virtual void OnPointerUpInternal(PointerEventData eventData)
        {
            OnEndDrag(eventData);
        }
    }
}
