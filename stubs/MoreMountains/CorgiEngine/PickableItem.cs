// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the base of items a player picks up by touching them.
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// An item picked up when a player character's collider enters its trigger: PickItem checks
    /// that it may be picked, plays the effects, then calls Pick, which subclasses fill in.
    /// </summary>
    public class PickableItem : MonoBehaviour
    {
        /// the object touching the item in the current OnTriggerEnter2D, else null
        protected GameObject _collidingObject;

        /// <summary>
        /// A collider touched the item: try to pick it for that collider's character.
        /// </summary>
        public virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (collider == null)
            {
                return;
            }

            _collidingObject = collider.gameObject;
            try
            {
                PickItem();
            }
            finally
            {
                _collidingObject = null;
            }
        }

        /// <summary>
        /// Picks the item when overrideCheck is set or CheckIfPickable allows it: Effects, then Pick.
        /// </summary>
        public virtual void PickItem(bool overrideCheck = false)
        {
            if (overrideCheck || CheckIfPickable())
            {
                Effects();
                Pick();
            }
        }

        /// <summary>
        /// True when the item is active and enabled and, if something is touching it, that thing
        /// is a player character (on the collider's object or a parent).
        /// </summary>
        protected bool CheckIfPickable()
        {
            if (!enabled || !gameObject.activeInHierarchy)
            {
                return false;
            }

            if (_collidingObject != null)
            {
                Character character = _collidingObject.GetComponent<Character>();
                if (character == null)
                {
                    character = _collidingObject.GetComponentInParent<Character>();
                }
                if (character == null || !character.IsPlayer)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Shows the pick effect; none is set here.
        /// </summary>
        protected void Effects()
        {
        }

        /// <summary>
        /// What picking the item does; the base does nothing more.
        /// </summary>
        protected virtual void Pick()
        {
        }
    }
}
