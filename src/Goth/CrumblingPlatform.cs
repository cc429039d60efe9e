/*
 * A reactive platform that shakes sideways for the react wait when it reacts, turns off its
 * collider so the player falls through, then drops, tilts and fades every sprite at once before
 * telling its state machine to hide it. Entering idle or reviving puts back the sprite positions
 * cached at initialisation, along with colour, rotation and the collider. The one DOTween sequence
 * kept in a field is stopped on trigger, idle, revive and destroy, so only one crumble runs at a
 * time. InitialiseData supplies the dust particles, which every state entry uses without a null
 * check, so it has to be called before the state machine runs.
 */
using UnityEngine;
using DG.Tweening;
using CoreFramework;
using System.Collections.Generic;

namespace Goth
{
    /// <summary>
    /// Enables the player to pass through the platform, and triggers after an amount of time
    /// that will break it apart.
    /// </summary>
    public class CrumblingPlatform : ReactivePlatform
    {
        /// <summary>
        /// Default react wait set by InitialiseData; it is also the shake length in OnReactEnter,
        /// which shakes for m_timeBeforeReact.
        /// </summary>
        private const float k_defaultTimeBeforeReact = 0.5f;
        /// <summary>
        /// Each sprite's drop, tilt and fade all use this length and run side by side.
        /// </summary>
        private const float k_crumbleDuration = 1.5f;
        /// <summary>
        /// Lower bound in degrees of the tilt size; the sign is chosen at random, so a tilt falls
        /// in 15 to 60 degrees either way.
        /// </summary>
        private const float k_minRotationAngle = 15f;
        private const float k_maxRotationAngle = 60f;
        /// <summary>
        /// Used only as the x part of the shake vector, so the shake moves the platform left and
        /// right only.
        /// </summary>
        private const float k_shakeIntensity = 0.5f;

        /// <summary>
        /// Local Y target for each falling sprite. DOLocalMoveY moves to this value, not by it, so
        /// a draw of -2.5 ends that sprite at local y -2.5 after 1.5 seconds.
        /// </summary>
        private readonly RangeFloat k_crumbleYOffset = new RangeFloat(-3.2f, -2f);

        /// <summary>
        /// Null until the first reaction. OnReactEnter replaces it each time it runs.
        /// </summary>
        private Sequence m_reactSequence = null;
        private ParticleSystem m_dustParticle = null;

        /// <summary>
        /// World positions indexed like m_sprites. OnIdleEnter reads them by the same index, so
        /// this list has to be filled before idle is entered.
        /// </summary>
        private List<Vector3> m_initialSpritePositions = null;

        #region interface

        public void InitialiseData(ParticleSystem dustParticles)
        {
            m_dustParticle = dustParticles;

            // Set a default value for waiting time before react
            m_timeBeforeReact = k_defaultTimeBeforeReact;
        }

        /// <summary>
        /// Stops the dust and any running crumble before the base trigger handling runs.
        /// </summary>
        public override void OnTriggered()
        {
            m_dustParticle.Stop(true);
            m_reactSequence.Stop(true);
            base.OnTriggered();
        }

        #endregion

        #region MonoBehaviour

        protected override void OnDestroyInternal()
        {
            m_reactSequence.Stop(false);
        }

        #endregion

        #region ReactivePlatform

        /// <summary>
        /// Positions are read before any tween has moved the sprites, so they hold the rest layout.
        /// </summary>
        protected override void OnInitializationEnter()
        {
            // Cache initial sprites position
            m_initialSpritePositions = new List<Vector3>();

            for (int i = 0; i < m_sprites.Length; i++)
            {
                m_initialSpritePositions.Add(m_sprites[i].transform.position);
            }

            m_dustParticle.Stop(true);
        }

        /// <summary>
        /// Undoes everything OnReactEnter changed: platform position, each sprite's position, alpha
        /// through colour, and tilt. It also turns the collider back on, which the shake's
        /// completion turned off.
        /// </summary>
        protected override void OnIdleEnter()
        {
            base.OnIdleEnter();

            m_dustParticle.Stop(true);
            m_reactSequence.Stop(true);
            transform.position = m_initialPosition;

            for (int i = 0; i < m_sprites.Length; i++)
            {
                m_sprites[i].transform.position = m_initialSpritePositions[i];
                m_sprites[i].color = Color.white;
                m_sprites[i].transform.localRotation = Quaternion.identity;
            }

            m_collider2D.enabled = true;
        }

        protected override void OnReactEnter()
        {
            // The old sequence is stopped before the field is overwritten, so two crumbles never
            // drive the same sprites.
            m_reactSequence.Stop(false);
            m_dustParticle.Stop();

            // The sound is placed at the platform with z forced to 0.
            Vector3 position = transform.position;
            position.z = 0;
            m_audioService.Play3DSound("CrumblingPlatformBreak", position);

            m_reactSequence = DOTween.Sequence();

            // Shake initial
            var shake = transform.DOShakePosition(m_timeBeforeReact, new Vector3(k_shakeIntensity, 0, 0), 10, 90, false, true);
            // The collider goes off when the shake ends, which is also when the falling pieces
            // start. With the default values, that is 0.5 s after the react begins.
            shake.OnComplete(() =>
            {
                m_collider2D.enabled = false;
            });
            m_reactSequence.Append(shake);

            // Runs after the last crumble tween. With the defaults the platform hides 0.5 + 1.5 =
            // 2 s after reacting.
            m_reactSequence.OnComplete(() =>
            {
                DisablePlatform();
            });

            // Crumble
            for (int i = 0; i < m_sprites.Length; i++)
            {
                // A fresh random target for each sprite, so the pieces fall to different depths.
                var offset = k_crumbleYOffset.GetRandomValueInBounds();
                var moveTween = m_sprites[i].transform.DOLocalMoveY(offset, k_crumbleDuration);
                moveTween.SetEase(Ease.InSine);

                // Rotate randomly
                var randomAngle = Random.Range(k_minRotationAngle, k_maxRotationAngle) * (Random.value < 0.5f ? -1 : 1);
                // RotateMode.Fast takes the shortest way to the target angle. Because the angle is
                // within ±60 degrees of the rest rotation, the sprite turns less than a quarter
                // turn.
                var rotateTween = m_sprites[i].transform.DORotate(new Vector3(0, 0, randomAngle), k_crumbleDuration, RotateMode.Fast);
                rotateTween.SetEase(Ease.OutSine);

                var fadeTween = m_sprites[i].DOFade(0, k_crumbleDuration);
                fadeTween.SetEase(Ease.InCubic);

                // Append the first move after the shake, join the rest
                if (i == 0)
                    m_reactSequence.Append(moveTween);
                else
                    m_reactSequence.Join(moveTween);
                // Join ties the tilt and the fade to the group the first move started, so all
                // three tweens of every sprite begin together after the shake.
                m_reactSequence.Join(rotateTween);
                m_reactSequence.Join(fadeTween);
            }

            m_reactSequence.Play();

            // The dust starts together with the shake, not after it.
            m_dustParticle.Play();
        }

        protected override void OnHiddenEnter()
        {
            base.OnHiddenEnter();

            m_dustParticle.Stop(true);
        }

        #endregion

        /// <summary>
        /// Hides the platform and reloads the react timer with the full wait, so the next reaction
        /// waits the whole delay again.
        /// </summary>
        protected virtual void DisablePlatform()
        {
            m_fsm.ExecuteAction(ReactivePlatformFSM.Action.Hide);
            m_timerReact = m_timeBeforeReact;
        }

        /// <summary>
        /// The dust and the sequence are stopped first, so the Idle action restores sprites that no
        /// running tween is still moving.
        /// </summary>
        protected override void OnRevive()
        {
            m_dustParticle.Stop(true);
            m_reactSequence.Stop(true);
            m_fsm.ExecuteAction(ReactivePlatformFSM.Action.Idle);
        }
    }
}
