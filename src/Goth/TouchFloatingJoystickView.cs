/*
 * A touch joystick whose backing image jumps to wherever a press lands and then trails the finger.
 * Start works out a neutral rectangle inset from the view's rect and reparents the backing under
 * this object and the knob under the backing. A press moves both to the touch point, and each drag
 * moves the backing along when the finger goes more than MaxRange away inside the neutral area,
 * then clamps the knob offset to MaxRange and turns it into axis values. Ending the drag, or
 * lifting without one, recentres the knob and can put the backing back at its starting position.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using MoreMountains.Tools;

namespace Goth
{
    public class TouchFloatingJoystickView : MMTouchJoystick, IPointerDownHandler, IPointerUpHandler
	{
        [Header("Floating Joystick")]
        [Information("Here you can select an image for your joystick's knob, and decide if the joystick's detection zone should reset its position whenever the drag ends.", InformationAttribute.InformationType.Info,false)]
        [SerializeField] private CanvasGroup m_joystickBack;
        [SerializeField] private CanvasGroup m_joystickKnob;

        /// <summary>
        /// Fraction of the rect's width and height removed from the neutral area; half is taken
        /// from each side.
        /// </summary>
        [Range(0, 0.2f)]
        [SerializeField] private float m_relativeNeutralMargin;

        /// <summary>
        /// When set, the backing returns to its starting local position after each drag.
        /// </summary>
        [SerializeField] private bool m_restorePosition = true;

        protected RectTransform m_rectTransform;

        /// <summary>
        /// The backing's local position at Start, which OnEndDrag restores.
        /// </summary>
        protected Vector3 m_initialPosition;

        protected Vector3 m_newPosition;

        protected Vector3 m_backingPosition;

        /// <summary>
        /// In the rect's local space; only drags that land inside it move the backing along.
        /// </summary>
        protected Rect m_neutralRect;

        protected override void Start()
        {
            base.Start();

            m_rectTransform = GetComponent<RectTransform>();

            // A 400 by 200 rect with a margin of 0.1 gives a 360 by 180 neutral area, offset by
            // (20, 10) from the rect's corner.
            float neutralWidth = m_rectTransform.rect.width * (1 - m_relativeNeutralMargin);
            float neutralHeight = m_rectTransform.rect.height * (1 - m_relativeNeutralMargin);

            Vector2 origin = m_rectTransform.rect.position;
            Vector2 neutralOffset = new Vector2((m_rectTransform.rect.width - neutralWidth) / 2.0f, (m_rectTransform.rect.height - neutralHeight) / 2.0f);
            origin += neutralOffset;

            // The x and y passed here are the inset origin, so this Rect covers the inset area
            // worked out above.
            m_neutralRect = new Rect(origin.x, origin.y, neutralWidth, neutralHeight);

            // Recorded before reparenting, so it is the local position under the backing's
            // original parent.
            m_initialPosition = m_joystickBack.transform.localPosition;

            if (m_joystickBack != null)
            {
                m_joystickBack.transform.SetParent(this.gameObject.transform);
                m_joystickBack.name = "FloatingJoystickBack";
            }
            if (m_joystickKnob != null)
            {
                // The knob becomes a child of the backing and starts at its centre.
                m_joystickKnob.transform.SetParent(m_joystickBack.transform);
                m_joystickKnob.name = "FloatingJoystickKnob";
                m_joystickKnob.transform.localPosition = Vector3.zero;
            }
        }

        protected override void OnPointerDownInternal(PointerEventData eventData)
        {
            m_newPosition = eventData.position;
            // Keeps this view's depth so the images stay on the canvas plane.
            m_newPosition.z = transform.position.z;

            SetNeutralPosition(m_newPosition);

            m_joystickBack.transform.position = m_newPosition;
            m_joystickKnob.transform.position = m_newPosition;
        }

        protected override void OnDrag(PointerEventData eventData)
        {
            _canvasGroup.alpha = PressedOpacity;
            _newTargetPosition = eventData.position;

            Vector2 localPoint;
            // Only inside the neutral rectangle does the backing follow the finger; outside it the
            // backing stays put and the knob is clamped.
            if(RectTransformUtility.ScreenPointToLocalPointInRectangle(m_rectTransform, eventData.position, eventData.pressEventCamera, out localPoint) && m_neutralRect.Contains(localPoint))
            {
                Vector2 direction = _newTargetPosition - _neutralPosition;

                // Pulls the neutral point to MaxRange behind the finger: with MaxRange 100, a
                // neutral point of (0, 0) and the finger at (150, 0), the neutral point becomes
                // (50, 0).
                if(direction.magnitude > MaxRange)
                {
                    Vector2 normalisedDir = direction.normalized;
                    _neutralPosition = _newTargetPosition - (normalisedDir * MaxRange);
                }
            }

            m_backingPosition.Set(_neutralPosition.x, _neutralPosition.y, _initialZPosition);
            m_joystickBack.transform.position = m_backingPosition;
            // From here on this field holds the knob's offset from the neutral point, at most
            // MaxRange long.
            _newTargetPosition = Vector2.ClampMagnitude(_newTargetPosition - _neutralPosition, MaxRange);

            // A disabled axis is zeroed before evaluation, so both its input value and its knob
            // offset stay at zero.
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

            m_joystickKnob.transform.position = _newJoystickPosition;
        }

        public override void OnEndDrag(PointerEventData eventData)
        {
            base.OnEndDrag(eventData);

            if (m_restorePosition)
            {
                m_joystickBack.transform.localPosition = m_initialPosition;
            }

            // Zero offsets make the rect's edges match its anchors again.
            m_rectTransform.offsetMax = Vector2.zero;
            m_rectTransform.offsetMin = Vector2.zero;

            // The knob goes back to the backing's centre.
            m_joystickKnob.transform.localPosition = Vector3.zero;
        }

        protected override void OnPointerUpInternal(PointerEventData eventData)
        {
            // Routing a release through OnEndDrag means a tap with no drag also resets the knob
            // and backing.
            OnEndDrag(eventData);
        }
    }
}
