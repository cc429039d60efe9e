/*
 * Drives a checkpoint's Spine skeleton and particle objects between a not-active look and an
 * activated look. Initialise must be called before the triggers, because it hooks the completion
 * handler; it then shows NotActive. Activation plays Activated and queues the looping Idle_01
 * after it. The completion handler queues an empty animation after any other one-shot animation
 * that has nothing following it. Dispose, which also runs on destroy, clears the tracks, unhooks
 * the handler and drops the skeleton reference, after which the animation methods do nothing.
 */
using System;
using System.Collections.Generic;
using Spine;
using Spine.Unity;
using UnityEngine;

namespace Goth
{
	public class CheckPointView : MonoBehaviour
	{
		[SerializeField] private SkeletonAnimation m_skeletonAnimation;
		[SerializeField] private GameObject[] m_activeParticlesObject;

		/// <summary>
		/// Only these names play with looping on; every other animation plays once.
		/// </summary>
		private static readonly HashSet<string> k_loopingAnimations = new HashSet<string>()
		{
			"Idle_01",
			"NotActive"
		};

		private void Awake()
		{
			ShowParticles(false);
		}

		private void OnDestroy()
		{
			Dispose();
		}

		public void Initialise()
		{
			m_skeletonAnimation.AnimationState.Complete += OnAnimationComplete;

			TriggerNotActive();
		}

		public void Dispose()
		{
			if (m_skeletonAnimation != null)
			{
				m_skeletonAnimation.AnimationState.ClearTracks();
				m_skeletonAnimation.AnimationState.Complete -= OnAnimationComplete;
				m_skeletonAnimation = null;
			}
		}

		public void TriggerActive()
		{
			TriggerAnimation("Activated");
			AddAnimation("Idle_01");
			ShowParticles(true);
		}

		public void TriggerNotActive()
		{
			TriggerAnimation("NotActive");
			ShowParticles(false);
		}

		private void TriggerAnimation(string animationName, Action callback = null, int trackIndex = 0)
		{
			// Skips the request when the skeleton is gone or its current AnimationName already
			// equals the requested one, so a repeated trigger does not restart the animation.
			if (m_skeletonAnimation != null && m_skeletonAnimation.AnimationName != animationName)
			{
				if (m_skeletonAnimation.HasAnimation(animationName))
				{
					var loop = k_loopingAnimations.Contains(animationName);
					m_skeletonAnimation.AnimationState.SetAnimation(trackIndex, animationName, loop);
				}
				else
				{
					Debug.LogWarningFormat("{0} has not animation: {1}", name, animationName);
				}
			}
		}

		private void AddAnimation(string animationName, Action callback = null, int trackIndex = 0)
		{
			if (m_skeletonAnimation != null && m_skeletonAnimation.AnimationName != animationName)
			{
				if (m_skeletonAnimation.HasAnimation(animationName))
				{
					var loop = k_loopingAnimations.Contains(animationName);
					m_skeletonAnimation.AnimationState.AddAnimation(trackIndex, animationName, loop, 0f);
				}
				else
				{
					Debug.LogWarningFormat("{0} has not animation: {1}", name, animationName);
				}
			}
		}

		private void OnAnimationComplete(TrackEntry trackEntry)
		{
			var notLoopingAnimation = !trackEntry.Loop;
			var isAnimationDestroyed = trackEntry.Animation.Name == "Destroyed";
			var isNextAnimEmpty = trackEntry.Next == null;
			var isSameAnimationEmpty = trackEntry.Animation.Name == "<empty>";

			// Destroyed and the empty animation itself are excluded, so those end states stay in
			// place and no empty animation is chained after another empty one.
			if (notLoopingAnimation && !isAnimationDestroyed && isNextAnimEmpty && !isSameAnimationEmpty)
			{
				m_skeletonAnimation.AnimationState.AddEmptyAnimation(trackEntry.TrackIndex, AnimationIdentifiers.k_emptyTransitionDuration, 0f);
			}
		}

		private void ShowParticles(bool show)
		{
			for (int i = 0; i < m_activeParticlesObject.Length; i++)
			{
				m_activeParticlesObject[i].SetActive(show);
			}
		}
	}
}
