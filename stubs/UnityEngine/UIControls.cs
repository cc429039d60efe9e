// Stand-in for the Unity engine (UnityEngine.UI): the controls Selectable, Button, Slider and ScrollRect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>The base of the interactive controls: interactable unless a canvas group on the
    /// object or above it turns that off.</summary>
    public class Selectable : UIBehaviour
    {
        /// <summary>Allowed by every canvas group above it.</summary>
        public virtual bool IsInteractable()
        {
            return CanvasGroup.AllGroupsAllow(transform, group => group.interactable);
        }
    }

    /// <summary>A clickable button: a left click on an active, interactable button invokes
    /// <see cref="onClick"/>. No input device clicks it here; the game's InputService or a test
    /// calls <see cref="OnPointerClick"/> (or invokes onClick directly).</summary>
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get { return m_OnClick; }
            set { m_OnClick = value; }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            m_OnClick.Invoke();
        }
    }

    /// <summary>A slider: its value is kept within [0, 1].</summary>
    public class Slider : Selectable
    {
        [SerializeField] private float m_Value;

        public virtual float value
        {
            get { return m_Value; }
            set { m_Value = Mathf.Clamp01(value); }
        }
    }

    /// <summary>
    /// A scroll view, plain. The normalised position (0..1 per axis; x 0 = left, y 1 = top) is
    /// held as set, and moves the content when the content is larger than the view on that axis
    /// (content laid out as a direct child of the view). A drag (OnBeginDrag, OnDrag, OnEndDrag,
    /// left button only) scrolls by the pointer's travel over the scrollable length, clamped to
    /// 0..1, and sets <see cref="velocity"/> (units per second); after the drag, LateUpdate carries
    /// the movement on and slows it by <see cref="k_decelerationRate"/> per second. Each change
    /// of position invokes <see cref="onValueChanged"/>.
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private const float k_stopSpeed = 1f;
        private const float k_decelerationRate = 0.135f;

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        [NonSerialized] private Vector2 m_Velocity;
        [NonSerialized] private bool m_Dragging;
        [NonSerialized] private Vector2 m_PointerStartPosition;
        [NonSerialized] private Vector2 m_DragStartNormalizedPosition;
        [NonSerialized] private Vector2 m_LastPointerPosition;

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(new Vector2(value, m_NormalizedPosition.y)); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(new Vector2(m_NormalizedPosition.x, value)); }
        }

        /// <summary>The rect the content scrolls in: the viewport, or this object's rect.</summary>
        private RectTransform viewRect
        {
            get { return m_Viewport != null ? m_Viewport : transform as RectTransform; }
        }

        public virtual void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!IsDragAllowed(eventData))
            {
                return;
            }
            m_Velocity = Vector2.zero;
            m_PointerStartPosition = eventData.position;
            m_LastPointerPosition = eventData.position;
            m_DragStartNormalizedPosition = m_NormalizedPosition;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || !IsDragAllowed(eventData))
            {
                return;
            }
            Vector2 length = GetScrollableLength();
            Vector2 travel = eventData.position - m_PointerStartPosition;
            Vector2 target = m_DragStartNormalizedPosition;
            Vector2 moved = Vector2.zero;
            if (m_Horizontal && length.x > 0f)
            {
                target.x = Mathf.Clamp01(m_DragStartNormalizedPosition.x - travel.x / length.x);
                moved.x = eventData.position.x - m_LastPointerPosition.x;
            }
            if (m_Vertical && length.y > 0f)
            {
                target.y = Mathf.Clamp01(m_DragStartNormalizedPosition.y - travel.y / length.y);
                moved.y = eventData.position.y - m_LastPointerPosition.y;
            }
            float deltaTime = Time.unscaledDeltaTime;
            m_Velocity = deltaTime > 0f ? moved / deltaTime : Vector2.zero;
            m_LastPointerPosition = eventData.position;
            SetNormalizedPosition(target);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            m_Dragging = false;
        }

        /// <summary>Carries an inertial movement on after a drag.</summary>
        protected virtual void LateUpdate()
        {
            if (m_Dragging || m_Velocity == Vector2.zero)
            {
                return;
            }
            float deltaTime = Time.unscaledDeltaTime;
            if (deltaTime <= 0f)
            {
                return;
            }
            Vector2 length = GetScrollableLength();
            Vector2 target = m_NormalizedPosition;
            Vector2 nextVelocity = m_Velocity * Mathf.Pow(k_decelerationRate, deltaTime);
            if (m_Horizontal && length.x > 0f)
            {
                target.x = m_NormalizedPosition.x - m_Velocity.x * deltaTime / length.x;
                if (target.x < 0f || target.x > 1f)
                {
                    target.x = Mathf.Clamp01(target.x);
                    nextVelocity.x = 0f;
                }
            }
            else
            {
                nextVelocity.x = 0f;
            }
            if (m_Vertical && length.y > 0f)
            {
                target.y = m_NormalizedPosition.y - m_Velocity.y * deltaTime / length.y;
                if (target.y < 0f || target.y > 1f)
                {
                    target.y = Mathf.Clamp01(target.y);
                    nextVelocity.y = 0f;
                }
            }
            else
            {
                nextVelocity.y = 0f;
            }
            if (Mathf.Abs(nextVelocity.x) < k_stopSpeed)
            {
                nextVelocity.x = 0f;
            }
            if (Mathf.Abs(nextVelocity.y) < k_stopSpeed)
            {
                nextVelocity.y = 0f;
            }
            m_Velocity = nextVelocity;
            SetNormalizedPosition(target);
        }

        private bool IsDragAllowed(PointerEventData eventData)
        {
            return eventData != null && eventData.button == PointerEventData.InputButton.Left && IsActive();
        }

        /// <summary>How far the content can move on each axis: its size less the view's, or 0.</summary>
        private Vector2 GetScrollableLength()
        {
            RectTransform view = viewRect;
            if (m_Content == null || view == null)
            {
                return Vector2.zero;
            }
            Vector2 contentSize = m_Content.rect.size;
            Vector2 viewSize = view.rect.size;
            return new Vector2(Mathf.Max(0f, contentSize.x - viewSize.x), Mathf.Max(0f, contentSize.y - viewSize.y));
        }

        private void SetNormalizedPosition(Vector2 value)
        {
            if (value == m_NormalizedPosition)
            {
                return;
            }
            m_NormalizedPosition = value;
            MoveContent();
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }

        /// <summary>Puts the content where the normalised position says, on the axes it can scroll.</summary>
        private void MoveContent()
        {
            Vector2 length = GetScrollableLength();
            RectTransform view = viewRect;
            if (m_Content == null || view == null)
            {
                return;
            }
            Rect viewBounds = view.rect;
            Rect contentBounds = m_Content.rect;
            Vector3 position = m_Content.localPosition;
            if (length.x > 0f)
            {
                position.x = viewBounds.xMin - m_NormalizedPosition.x * length.x - contentBounds.xMin;
            }
            if (length.y > 0f)
            {
                position.y = viewBounds.yMin - m_NormalizedPosition.y * length.y - contentBounds.yMin;
            }
            if (position != m_Content.localPosition)
            {
                m_Content.localPosition = position;
            }
        }
    }
}
