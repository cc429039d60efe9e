/*
 * Relays Unity's 2D trigger enter, stay and exit callbacks to UnityEvents set in the inspector,
 * skipping any event that is null.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Goth
{
    public sealed class CollisionComponent : MonoBehaviour
    {
        /// <summary>
        /// A concrete non-generic subclass lets Unity serialise the event fields and show them in
        /// the inspector.
        /// </summary>
        [System.Serializable]
        public sealed class CollisionEvent : UnityEvent<Collider2D>
        {

        }

        public CollisionEvent OnEnterTrigger;
        public CollisionEvent OnStayTrigger;
        public CollisionEvent OnExitTrigger;

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (OnEnterTrigger != null)
            {
                OnEnterTrigger.Invoke(collision);
            }
        }

        /// <summary>
        /// Called on every physics step while the colliders overlap.
        /// </summary>
        private void OnTriggerStay2D(Collider2D collision)
        {
            if (OnStayTrigger != null)
            {
                OnStayTrigger.Invoke(collision);
            }
        }

        private void OnTriggerExit2D(Collider2D collision)
        {
            if (OnExitTrigger != null)
            {
                OnExitTrigger.Invoke(collision);
            }
        }
    }
}
