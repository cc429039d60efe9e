// Stand-in for the Corgi Engine platformer toolkit (MoreMountains.CorgiEngine): the base of zones a player activates (level end flags, finish zones).
using MoreMountains.Tools;
using UnityEngine;

namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// A zone activated by a player character (no physics runs here, so nothing enters it);
    /// activation calls TriggerButtonAction. Uses are not limited: CheckNumberOfUses is always
    /// true.
    /// </summary>
    public class ButtonActivated : MonoBehaviour
    {
        /// <summary>
        /// What activating the zone does. The base raises an MMCharacterEvent of type
        /// ButtonActivation.
        /// </summary>
        public virtual void TriggerButtonAction()
        {
            MMEventManager.TriggerEvent(new MMCharacterEvent(MMCharacterEventTypes.ButtonActivation));
        }

        /// <summary>
        /// True: the zone can always be activated.
        /// </summary>
        protected bool CheckNumberOfUses()
        {
            return true;
        }

        /// <summary>
        /// Counts one use; uses are not limited.
        /// </summary>
        protected void ZoneActivated()
        {
        }
    }
}
