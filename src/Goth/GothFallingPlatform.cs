/*
 * Drives a platform that, once the base state machine enters the reacting state, shakes and tilts
 * its sprite container for a short delay, then drops with accelerating ease and hides itself.
 * InitialiseData must run before the platform first reacts, because OnReactEnter reads the view
 * and particle system it sets. After hiding, the base class's ten-second timer returns it to idle.
 * OnIdleEnter then moves it back to its start position and restores the collider and sprites. A
 * revive cuts the sequence short and forces idle directly.
 */
using CoreFramework;
using DG.Tweening;
using System.Linq;
using UnityEngine;

namespace Goth
{
    public sealed class GothFallingPlatform : ReactivePlatform
    {
        /// <summary>
        /// Replaces the base default of 0.2 s once InitialiseData runs, and sets how long the shake
        /// and tilt last before the drop starts.
        /// </summary>
        private const float k_defaultTimeBeforeReact = 0.4f;
        private const float k_shakeIntensity = 0.4f;
        private const float k_rotateIntensity = 40.0f;
        private const int k_shakeVibrato = 25;
        private const float k_shakeRandomness = 2.0f;
        private const float k_rotateRandomness = 10.0f;
        private const float k_gravityForce = 9.0f;
        private float m_dropDuration = 2.0f;
        private Sequence m_reactSequence = null;
        private ParticleSystem m_fallingParticle = null;
        private PlatformView m_view = null;

        /// <summary>
        /// The factory calls this right after adding the component, and the values it stores are
        /// read in OnReactEnter.
        /// </summary>
        public void InitialiseData(float dropDuration, ParticleSystem fallingParticle)
        {
            m_dropDuration = dropDuration;
            m_timeBeforeReact = k_defaultTimeBeforeReact;
            m_fallingParticle = fallingParticle;

            if (m_view == null)
            {
                m_view = gameObject.AddComponent<PlatformView>();
            }
        }

        protected override void OnDestroyInternal()
        {
            TweenUtils.Stop(m_reactSequence);
        }

        protected override void OnIdleEnter()
        {
            transform.position = m_initialPosition;
            m_collider2D.enabled = true;
            SetSpritesVisible(true);
            base.OnIdleEnter();
        }

        protected override void OnReactEnter()
        {
            // Kills any earlier sequence first, so a repeated reaction does not leave two tweens
            // moving the same transform.
            TweenUtils.Stop(m_reactSequence);
            m_reactSequence = DOTween.Sequence();
            const float k_halfGravity = 45.0f / 10.0f;
            // 4.5 * t * t, or half of a gravity of 9 times t squared. With the default 2 s drop it
            // falls 18 units.
            float dropDistance = k_halfGravity * m_dropDuration * m_dropDuration;
            float targetY = transform.localPosition.y - dropDistance;
            
            // InQuad starts slowly and speeds up, matching the quadratic distance above so the
            // motion reads as a free fall.
            var dropTween = transform.DOLocalMoveY(targetY, m_dropDuration).SetEase(Ease.InQuad);

            var shakeTween = m_view.SpritesContainer.DOShakePosition(m_timeBeforeReact, new Vector3(k_shakeIntensity, 0.0f, 0.0f), k_shakeVibrato, k_shakeRandomness);
            var rotateTween = m_view.SpritesContainer.DOShakeRotation(m_timeBeforeReact, new Vector3(0.0f, 0.0f, k_rotateIntensity), k_shakeVibrato, k_rotateRandomness);

            // The shake is appended at time 0 and the rotation is inserted at time 0, so they run
            // together. The drop is appended after them, so with defaults it starts at 0.4 s and
            // ends at 2.4 s.
            m_reactSequence.Append(shakeTween);
            m_reactSequence.Insert(0.0f, rotateTween);
            m_reactSequence.Append(dropTween);
            m_reactSequence.OnComplete(() => { DisableFallingPlatform(); });

            m_reactSequence.Play();
            m_fallingParticle.Play();
        }
        /// <summary>
        /// The base class records the hide time and disables the collider; here the sprites are
        /// hidden and the falling particles stop.
        /// </summary>
        protected override void OnHiddenEnter()
        {
            base.OnHiddenEnter();
            SetSpritesVisible(false);
            m_fallingParticle.Stop();
        }

        /// <summary>
        /// Stops the running sequence before forcing idle, so a half-finished drop cannot later
        /// fire its completion and hide the platform again.
        /// </summary>
        protected override void OnRevive()
        {
            TweenUtils.Stop(m_reactSequence, true);
            m_fsm.ExecuteAction(ReactivePlatformFSM.Action.Idle);
        }

        /// <summary>
        /// Runs when the drop tween finishes; Hide moves the machine to Hidden, which starts the
        /// base reset countdown.
        /// </summary>
        private void DisableFallingPlatform()
        {
            m_fsm.ExecuteAction(ReactivePlatformFSM.Action.Hide);
            m_timerReact = m_timeBeforeReact;
        }
    }
}
