// Stand-in for the Unity engine (UnityEngine.EventSystems): UIBehaviour, EventSystem, pointer event data, raycast results and the handler interfaces.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    #region Handler interfaces

    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
    }

    public interface IDragHandler : IEventSystemHandler
    {
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
    }

    #endregion

    /// <summary>The MonoBehaviour base of the UI components.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        /// <summary>True while the component is enabled on an active object.</summary>
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    #region Event data

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>
    /// One pointer's event. No input device feeds it here: the game's InputService and the tests
    /// fill it and pass it to the handlers themselves.
    /// </summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            pointerId = -1;
            button = InputButton.Left;
        }

        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public InputButton button { get; set; }
        /// <summary>The camera of the press; null for an overlay canvas.</summary>
        public Camera pressEventCamera { get; set; }

        public override string ToString()
        {
            return "<b>Position</b>: " + position + "\n<b>delta</b>: " + delta + "\n<b>pointerId</b>: " + pointerId + "\n<b>button</b>: " + button;
        }
    }

    #endregion

    #region Raycasts

    /// <summary>One hit of a raycaster: the object hit and where it sorts.</summary>
    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public int index;
        public int depth;
        public int sortingOrder;

        public override string ToString()
        {
            return "Name: " + (gameObject != null ? gameObject.name : "null") + "\nmodule: " + module + "\ndistance: " + distance + "\nindex: " + index + "\ndepth: " + depth + "\nsortingOrder: " + sortingOrder;
        }
    }

    /// <summary>A component the EventSystem asks for hits (the UI's is GraphicRaycaster).</summary>
    public abstract class BaseRaycaster : UIBehaviour
    {
        /// <summary>Adds this raycaster's hits under the event's position to the list.</summary>
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        /// <summary>The camera the hits are seen through; null for screen-overlay canvases.</summary>
        public abstract Camera eventCamera { get; }
    }

    /// <summary>
    /// The scene's event system. No input module runs (there is no input device); what works is
    /// <see cref="RaycastAll"/>, which asks every active raycaster and sorts the hits front to back.
    /// <see cref="current"/> is the last one enabled; as the game's first scene holds one, when
    /// none exists a hidden one is made on first use and kept across scene loads.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        private const string k_hiddenObjectName = "EventSystem";

        private static EventSystem s_current;

        public static EventSystem current
        {
            get
            {
                if (s_current == null || !s_current.isActiveAndEnabled)
                {
                    s_current = null;
                    foreach (EventSystem system in FindObjectsOfType<EventSystem>())
                    {
                        if (system != null && system.isActiveAndEnabled)
                        {
                            s_current = system;
                            break;
                        }
                    }
                }
                if (s_current == null)
                {
                    GameObject holder = new GameObject(k_hiddenObjectName);
                    DontDestroyOnLoad(holder);
                    s_current = holder.AddComponent<EventSystem>();
                }
                return s_current;
            }
            set
            {
                s_current = value;
            }
        }

        protected virtual void OnEnable()
        {
            s_current = this;
        }

        protected virtual void OnDisable()
        {
            if (ReferenceEquals(s_current, this))
            {
                s_current = null;
            }
        }

        /// <summary>
        /// Clears the list, then fills it with the hits of every active raycaster under the
        /// event's position, front first: higher sorting order, then higher depth (drawn later),
        /// then nearer, then the raycaster's own order.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in FindObjectsOfType<BaseRaycaster>())
            {
                if (raycaster != null && raycaster.IsActive())
                {
                    raycaster.Raycast(eventData, raycastResults);
                }
            }
            raycastResults.Sort(CompareResults);
        }

        private static int CompareResults(RaycastResult lhs, RaycastResult rhs)
        {
            if (lhs.sortingOrder != rhs.sortingOrder)
            {
                return rhs.sortingOrder.CompareTo(lhs.sortingOrder);
            }
            if (lhs.depth != rhs.depth && ReferenceEquals(lhs.module, rhs.module))
            {
                return rhs.depth.CompareTo(lhs.depth);
            }
            if (lhs.distance != rhs.distance)
            {
                return lhs.distance.CompareTo(rhs.distance);
            }
            return lhs.index.CompareTo(rhs.index);
        }
    }

    #endregion
}
