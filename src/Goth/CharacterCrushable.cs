/*
 * A character ability that kills its character by crushing when it touches different objects above
 * and below and one of them carries a crushing tag. Each frame ProcessAbility reads the
 * controller's collision state. On a moving one-way platform it drops the character through
 * instead of crushing. It kills at most once until Reset, and logs the death type to analytics.
 */
using CoreFramework;
using UnityEngine;
using MoreMountains.CorgiEngine;
using MoreMountains.Tools;

namespace Goth
{
    public sealed class CharacterCrushable : CharacterAbility
    {
        /// <summary>
        /// Guards Kill so it runs once per life; Reset clears it.
        /// </summary>
        private bool m_crushed;

        public override void ProcessAbility()
        {
            if (_controller.State.IsCollidingBelow && _controller.State.IsCollidingAbove)
            {
                if (_controller.State.ObjectAbove == null)
                {
                    Debug.LogWarning("IsCollidingAbove is true but ObjectAbove is null");
                    return;
                }

                if (_controller.State.ObjectBelow == null)
                {
                    Debug.LogWarning("IsCollidingBelow is true but ObjectBelow is null");
                    return;
                }

                if (_controller.State.ObjectAbove == _controller.State.ObjectBelow)
                {
                    // No crush needed as our ceiling and floor is same gameobject
                    return;
                }

                // Dropping through a moving one-way platform takes priority over any crush, and
                // returns before the tag checks.
                if (_controller.State.OnAMovingPlatform && _controller.MovingOneWayPlatformMask.Contains(_controller.StandingOn.layer))
                {
                    _characterJump.JumpDownFromOneWayPlatform();
                    return;
                }

                bool crusherAboveOrBelow = _controller.State.ObjectAbove.CompareTag("Crusher") || _controller.State.ObjectBelow.CompareTag("Crusher");
                bool stomperAbove = _controller.State.ObjectAbove.CompareTag("Stomper");
                if (crusherAboveOrBelow || stomperAbove)
                {
                    if (_controller.State.OnAMovingPlatform)
                    {
                        // Dont crush while standing on a platform
                        if (!_controller.MovingOneWayPlatformMask.Contains(_controller.StandingOn.layer))
                        {
                            HandleCrushed();
                        }
                    }
                    else
                    {
                        HandleCrushed();
                    }

                    // The analytics entry is logged on every frame the tag condition holds, even
                    // after m_crushed blocks a second kill.
                    var analyticsService = GlobalDirector.Service<AnalyticsService>();
                    var deathTypeStr = "NA";
                    if (crusherAboveOrBelow)
                    {
                        deathTypeStr = "timedCrusherObstacle";
                    }
                    // When both tags match, "stomperObstacle" overwrites the crusher label.
                    if (stomperAbove)
                    {
                        deathTypeStr = "stomperObstacle";
                    }
                    analyticsService.LogParameter("deathType", deathTypeStr);
                }
            }
        }

        public override void Reset()
        {
            base.Reset();

            m_crushed = false;
        }

        private void HandleCrushed()
        {
            if (!m_crushed)
            {
                m_crushed = true;
                _health.Kill(MoreMountains.CorgiEngine.Health.CauseOfDeath.Crush);
            }
        }

    }
}
