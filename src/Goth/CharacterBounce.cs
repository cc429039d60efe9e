/*
 * Adds a bounce to the Corgi Engine character. A bounce force waiting on the controller is applied
 * as an upward force once. The character is then marked Bouncing until it starts to fall.
 */
using MoreMountains.Tools;
using UnityEngine;
using MoreMountains.CorgiEngine;

namespace Goth
{
    [AddComponentMenu("Corgi Engine/Character/Abilities/Character Bounce")]
    public class CharacterBounce : CharacterAbility
    {
        public override void ProcessAbility()
        {
            base.ProcessAbility();
            if (!AbilityPermitted)
            {
                return;
            }
            if (_controller.BounceForce > 0)
            {
                _controller.SetVerticalForce(_controller.BounceForce);
                // The force is cleared right after use, so the same bounce is not applied again
                // next frame.
                _controller.SetBounceForce(0f);
                _movement.ChangeState(CharacterStates.MovementStates.Bouncing);
            }
            else if(!_controller.State.IsGrounded && (_movement.CurrentState == CharacterStates.MovementStates.Bouncing))
            {
                // Only a downward speed ends the bounce. While rising or at the top, the character
                // stays in Bouncing.
                if(_controller.Speed.y < 0)
                {
                    _movement.ChangeState(CharacterStates.MovementStates.Falling);
                }
            }
        }
    }
}
