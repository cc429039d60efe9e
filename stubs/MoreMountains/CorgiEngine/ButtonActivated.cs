// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the base of zones a player activates (level end flags, finish zones).
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// A zone activated by a player character. With AutoActivation the zone activates as soon as
    /// the player enters its trigger; activation calls TriggerButtonAction. A zone may be used
    /// MaxNumberOfActivations times (0 for no limit): ZoneActivated counts a use and
    /// CheckNumberOfUses is false once they are spent.
    /// </summary>
    public class ButtonActivated : MonoBehaviour
    {
        /// whether the zone can be activated at all
        public bool Activable = true;
        /// whether entering the zone activates it
        public bool AutoActivation = true;
        /// how many times it may be used (0 for no limit)
        public int MaxNumberOfActivations = 0;

        protected int _numberOfActivationsLeft = -1;
        protected Character _characterButtonActivation;

        /// <summary>
        /// What activating the zone does. The base raises an MMCharacterEvent of type
        /// ButtonActivation for the activating character.
        /// </summary>
        public virtual void TriggerButtonAction()
        {
            MMEventManager.TriggerEvent(new MMCharacterEvent(_characterButtonActivation, MMCharacterEventTypes.ButtonActivation));
        }

        /// <summary>
        /// True while the zone can be activated and has uses left.
        /// </summary>
        protected bool CheckNumberOfUses()
        {
            if (!Activable)
            {
                return false;
            }
            if (MaxNumberOfActivations <= 0)
            {
                return true;
            }
            if (_numberOfActivationsLeft < 0)
            {
                _numberOfActivationsLeft = MaxNumberOfActivations;
            }
            return _numberOfActivationsLeft > 0;
        }

        /// <summary>
        /// Counts one use; the zone stops being activable when none are left.
        /// </summary>
        protected void ZoneActivated()
        {
            if (MaxNumberOfActivations <= 0)
            {
                return;
            }
            if (_numberOfActivationsLeft < 0)
            {
                _numberOfActivationsLeft = MaxNumberOfActivations;
            }
            _numberOfActivationsLeft--;
            if (_numberOfActivationsLeft <= 0)
            {
                Activable = false;
            }
        }

        protected virtual void OnTriggerEnter2D(Collider2D collider)
        {
            if (!enabled || !Activable || !AutoActivation || collider == null)
            {
                return;
            }

            Character character = collider.GetComponent<Character>();
            if (character == null)
            {
                character = collider.GetComponentInParent<Character>();
            }
            if (character == null || !character.IsPlayer)
            {
                return;
            }

            _characterButtonActivation = character;
            TriggerButtonAction();
        }
    }
}
