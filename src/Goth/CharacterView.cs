/*
 * Drives a character's Spine skeleton from gameplay code. Subclasses call TriggerAnimation or
 * AddAnimation with a clip name, and a per-track callback is stored and fired once a non-looping
 * clip on that track completes. Start subscribes the complete, event and start handlers on the
 * skeleton's animation state. Dispose, also reached from OnDestroy, clears the state and removes
 * those handlers. Spine events are forwarded through OnSpineEvent, and each Trigger method here
 * only logs an invalid-state error, so a subclass must override the ones its character supports.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Spine;
using Spine.Unity;
using CoreFramework;

namespace Goth
{
    public abstract class CharacterView : MonoBehaviour
    {
        public event Action<TrackEntry, Spine.Event> OnSpineEvent;

        [SerializeField]
        protected SkeletonAnimation m_skeletonAnimation = default;

        /// <summary>
        /// Names listed here play with looping on; any other name plays once, which is what lets
        /// OnAnimationComplete fire its callback.
        /// </summary>
        public abstract HashSet<string> LoopingAnimations { get; }

        protected GothAudioService m_audioService = default;

        /// <summary>
        /// Maps a Spine track index to the callback waiting for that track's non-looping animation
        /// to complete; a fired entry is set to null rather than removed.
        /// </summary>
        protected Dictionary<int, Action> m_animationCallbacks = new Dictionary<int, Action>();

        // Start is called before the first frame update
        protected virtual void Start()
        {
            // Confirm we have the skeleton animation serialised.
            if (m_skeletonAnimation == null)
            {
                Debug.LogWarningFormat("Character '{0}' has no skeleton animation set", gameObject.name);
            }
            else
            {
                m_skeletonAnimation.AnimationState.Complete += OnAnimationComplete;
                m_skeletonAnimation.state.Event += OnEvent;
                m_skeletonAnimation.state.Start += OnStart;
            }

            // Uses 'as', so m_audioService stays null if the registered audio service is not a
            // GothAudioService.
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
        }
        private void OnDestroy()
        {
            Dispose();
        }
        /// <summary>
        /// Reset runs before the handlers are removed, and the reference is nulled last, so a
        /// second call, such as an explicit Dispose followed by OnDestroy, does nothing.
        /// </summary>
        public virtual void Dispose()
        {
            if (m_skeletonAnimation != null)
            {
                Reset();
                m_skeletonAnimation.AnimationState.Complete -= OnAnimationComplete;
                m_skeletonAnimation.state.Event -= OnEvent;
                m_skeletonAnimation.state.Start -= OnStart;
                m_skeletonAnimation = null;
            }
        }
        public virtual void Pause()
        {
            m_skeletonAnimation.timeScale = 0;
        }
        public virtual void Unpause()
        {
            m_skeletonAnimation.timeScale = 1;
        }
        public virtual void Reset()
        {
            if (m_skeletonAnimation != null)
            {
                m_skeletonAnimation.ClearState();
            }
        }
        public void SetSkeletonAlpha(float alpha)
        {
            if (m_skeletonAnimation != null)
            {
                // Clamps into 0 to 1, so 1.5 becomes 1 and -0.2 becomes 0.
                m_skeletonAnimation.skeleton.A = Mathf.Clamp01(alpha);
            }
        }

        /// <summary>
        /// Each base Trigger method only logs the animation name it stands for; overriding classes
        /// call TriggerAnimation with that name instead.
        /// </summary>
        public virtual void TriggerIdle()
        {
            InvalidStateError("Idle_01");
        }
        public virtual void TriggerRun()
        {
            InvalidStateError("Run");
        }
        public virtual void TriggerSliding()
        {
            InvalidStateError("SlipperyGround");
        }
        public virtual void TriggerJump()
        {
            InvalidStateError("Jump_TakeOff");
        }
        public virtual void TriggerDoubleJump()
        {
            InvalidStateError("Jump_Double");
        }
        public virtual void TriggerFalling()
        {
            InvalidStateError("Jump_Fall");
        }
        public virtual void TriggerGrounded()
        {
            InvalidStateError("Jump_Land");
        }
        public virtual void TriggerHurt(Action callback = null)
        {
            InvalidStateError("Hurt");
        }
        public virtual void TriggerDeath(Action callback = null)
        {
            InvalidStateError("Destroyed");
        }
        public virtual void TriggerWallCling()
        {
            InvalidStateError("Wall_Stick");
        }
        public virtual void TriggerWallJump()
        {
            InvalidStateError("Wall_Jump");
        }
        public virtual void TriggerProjectile(Action callback = null)
        {
            InvalidStateError("Projectile");
        }
        public virtual void TriggerIdleProjectile(Action callback = null)
        {
            InvalidStateError("Projectile_FromIdle");
        }
        public virtual void TriggerCelebration(Action callback = null)
        {
            InvalidStateError("Celebrate_01");
        }
        /// <summary>
        /// Clears every track so no death or hurt pose lingers, restores full opacity, then relies
        /// on an overridden TriggerIdle to play anything.
        /// </summary>
        public virtual void OnRevive()
        {
            Reset();
            SetSkeletonAlpha(1);
            TriggerIdle();
        }

        protected void TriggerAnimation(string animationName, Action callback = null, int trackIndex = 0)
        {
            if (m_skeletonAnimation != null)
            {
                if (SpineUtils.HasAnimation(m_skeletonAnimation, animationName))
                {
                    bool loop = LoopingAnimations.Contains(animationName);
                    m_skeletonAnimation.AnimationState.SetAnimation(trackIndex, animationName, loop);
                    // Once a track has an entry, a null callback still overwrites it, so a
                    // callback from an interrupted animation cannot fire when the new one
                    // completes; with no entry yet, a null callback adds nothing.
                    if (m_animationCallbacks.ContainsKey(trackIndex) || callback != null)
                    {
                        m_animationCallbacks[trackIndex] = callback;
                    }
                }
                else
                {
                    Debug.LogWarningFormat("{0} has no animation: {1}", gameObject.name, animationName);
                }
            }
        }
        protected void AddAnimation(string animationName, Action callback = null, int trackIndex = 0)
        {
            // Skipped when the skeleton's current AnimationName already equals the requested name,
            // so a clip is not queued after itself.
            if (m_skeletonAnimation != null && m_skeletonAnimation.AnimationName != animationName)
            {
                if (SpineUtils.HasAnimation(m_skeletonAnimation, animationName))
                {
                    bool loop = LoopingAnimations.Contains(animationName);
                    m_skeletonAnimation.AnimationState.AddAnimation(trackIndex, animationName, loop, 0);
                    if (m_animationCallbacks.ContainsKey(trackIndex) || callback != null)
                    {
                        m_animationCallbacks[trackIndex] = callback;
                    }
                }
                else
                {
                    Debug.LogWarningFormat("{0} has no animation: {1}", gameObject.name, animationName);
                }
            }
        }
        protected void OnAnimationComplete(TrackEntry trackEntry)
        {
            // Looping animations raise Complete on every cycle, so they never fire or clear a
            // callback here.
            if (!trackEntry.Loop)
            {
                if (m_animationCallbacks.ContainsKey(trackEntry.TrackIndex))
                {
                    // The slot is cleared before the invoke, so a callback that starts another
                    // animation on the same track keeps the new callback it stores.
                    var callback = m_animationCallbacks[trackEntry.TrackIndex];
                    m_animationCallbacks[trackEntry.TrackIndex] = null;
                    callback.SafeInvoke();
                }
                // Avoid leaving the track empty with no animation at the end. Instead,
                // queue an empty animation that mixes the pose off over a short duration.
                int trackCount = m_skeletonAnimation.AnimationState.Tracks.Count;
                if (trackEntry.trackIndex >= trackCount)
                {
                    Debug.LogError("Invalid track index");
                    return;
                }

                // The empty animation is queued only when the completed entry is still current on
                // its track, has nothing queued after it and is not itself the empty animation, so
                // replaced or chained clips keep playing and the empty entry never requeues
                // itself.
                var currentEntry = m_skeletonAnimation.AnimationState.Tracks.Items[trackEntry.trackIndex];
                if (trackEntry == currentEntry && trackEntry.Next == null && !string.Equals(trackEntry.Animation.Name, "<empty>"))
                {
                    m_skeletonAnimation.AnimationState.AddEmptyAnimation(trackEntry.TrackIndex, AnimationIdentifiers.k_emptyTransitionDuration, 0);
                }
            }
        }
        protected virtual void OnStart(TrackEntry entry) { }
        protected void InvalidStateError(string stateName)
        {
            Debug.LogErrorFormat("{0} - Invalid state animation: {1}", gameObject.name, stateName);
        }

        private void OnEvent(TrackEntry entry, Spine.Event e)
        {
            OnSpineEvent.SafeInvoke(entry, e);
        }
    }
}
