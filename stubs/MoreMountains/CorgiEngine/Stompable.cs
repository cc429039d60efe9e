// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the component that lets a character be stomped from above.
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// While enabled, a CorgiController entering this object's trigger from above (its bottom at
    /// or over this collider's centre, not moving up) stomps it: the stomper bounces, a
    /// Goth.MMStompEvent (the stomped character, the stomper) is raised, then this object's
    /// Health takes DamagePerStomp.
    /// </summary>
    public class Stompable : MonoBehaviour
    {
        /// the damage each stomp deals
        public int DamagePerStomp = 1;
        /// the vertical speed given to the stomper
        public float KnockbackForce = 15f;

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (!enabled || !gameObject.activeInHierarchy || collider == null)
            {
                return;
            }

            CorgiController stomper = collider.GetComponent<CorgiController>();
            if (stomper == null || stomper.gameObject == gameObject || stomper.Speed.y > 0f)
            {
                return;
            }

            Collider2D ownCollider = GetComponent<Collider2D>();
            float centreY = ownCollider != null ? ownCollider.bounds.center.y : transform.position.y;
            if (stomper.ColliderBottomPosition.y < centreY)
            {
                return;
            }

            stomper.SetVerticalForce(KnockbackForce);

            Character character = GetComponent<Character>();
            if (character == null)
            {
                character = GetComponentInParent<Character>();
            }
            MMEventManager.TriggerEvent(new Goth.MMStompEvent(character, stomper.gameObject));

            Health health = GetComponent<Health>();
            if (health == null && character != null)
            {
                health = character._health;
            }
            if (health != null)
            {
                health.Damage(DamagePerStomp, stomper.gameObject);
            }
        }
    }
}
