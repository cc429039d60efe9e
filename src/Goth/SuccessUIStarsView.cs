/*
 * Animates the three result stars. Refresh works out from the sub-objectives whether the second
 * and third stars are earned and which icons they show, and resets all stars to hidden. Trigger
 * then plays the stars in order with a DOTween sequence and calls back at the end. Refresh must
 * run before Trigger, because Trigger reads the completion flags that Refresh sets.
 */
namespace Goth
{
	using DG.Tweening;
	using CoreFramework;
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;

	public sealed class SuccessUIStarsView : MonoBehaviour
	{
		private const float k_delayStarsAnimate = 0.75f;

		[SerializeField] private List<GameObject> m_starsActive;
		[SerializeField] private List<Image> m_imagesStarActive;

		[SerializeField] private List<GameObject> m_starsInactive;
		[SerializeField] private List<GameObject> m_starIconContainers;

		[SerializeField] private List<Animator> m_animators;

		// Active container icon objectives.
		[SerializeField] private List<GameObject> m_objectsIconStar2Time;
		[SerializeField] private List<GameObject> m_objectsIconStar2Score;
		[SerializeField] private List<GameObject> m_objectsIconStar3Time;
		[SerializeField] private List<GameObject> m_objectsIconStar3Heads;

		private Sequence m_sequence;

		private bool m_star2Complete;
		private bool m_star3Complete;

		/// <summary>
		/// Static animator hash for the TriggerPlay parameter, recomputed in each instance's Awake.
		/// </summary>
		private static int m_animationKeyTrigger;

		GothAudioService m_audioServiceInstance;
		/// <summary>
		/// Resolves the audio service on first use and caches it for later calls.
		/// </summary>
		private GothAudioService m_audioService
		{
			get
			{
				if (m_audioServiceInstance == null) {
					m_audioServiceInstance = GlobalDirector.Service<AudioService>() as GothAudioService;
				}
				return m_audioServiceInstance;
			}
		}

		private void Awake()
		{
			m_animationKeyTrigger = Animator.StringToHash("TriggerPlay");
		}
		private void OnDestroy()
		{
			// Kills any running sequence without completing it, so its callbacks do not fire on a
			// destroyed view.
			TweenUtils.Stop(m_sequence, complete: false);
		}

		public void Refresh(List<ISubObjective> objectives)
		{
			SubObjectiveScore subScore = null;
			SubObjectiveCollect subCollect = null;
			SubObjectiveTime subTime = null;

			foreach (ISubObjective sub in objectives) {
				if (sub is SubObjectiveScore) {
					subScore = sub as SubObjectiveScore;
				}
				else if (sub is SubObjectiveCollect) {
					subCollect = sub as SubObjectiveCollect;
				}
				else if (sub is SubObjectiveTime) {
					subTime = sub as SubObjectiveTime;
				}
			}

			// Create temp vars for easier/cleaner navigation.
			bool star2UsesTime = subScore == null;
			// The second star follows the score objective and the third follows the collect
			// objective; where either is absent, that star uses the time objective instead.
			bool star3UsesTime = subCollect == null;
			m_star2Complete = star2UsesTime ? subTime.IsCompleted() : subScore.IsCompleted();
			m_star3Complete = star3UsesTime ? subTime.IsCompleted() : subCollect.IsCompleted();


			// Each icon list needs at least three entries. At every index the loop shows either
			// the score or heads icon, or the time icon, never both.
			for (int i=0; i<3; i++) {
				m_objectsIconStar2Score[i].SetActive(!star2UsesTime);
				m_objectsIconStar2Time[i].SetActive(star2UsesTime);

				m_objectsIconStar3Time[i].SetActive(star3UsesTime);
				m_objectsIconStar3Heads[i].SetActive(!star3UsesTime);
			}

			foreach (GameObject obj in m_starIconContainers) {
				obj.SetActive(false);
			}

			// Active star images start fully transparent and the star containers start hidden, so
			// Trigger begins from an empty display.
			foreach (Image img in m_imagesStarActive) {
				Color c = img.color;
				c.a = 0;
				img.color = c;
			}

			foreach (GameObject obj in m_starsActive) {
				obj.SetActive(false);
			}
		}

		public void Trigger(Action callback)
		{
			// Stopping the previous sequence lets Trigger be called again without overlapping
			// animations.
			TweenUtils.Stop(m_sequence, complete: false);
			m_sequence = DOTween.Sequence();

			// The first star always plays, whatever the objectives.
			m_sequence.AppendCallback(() => {
				m_animators[0].SetTrigger(m_animationKeyTrigger);
				m_starIconContainers[0].SetActive(true);
				m_audioService.Play2DSound("CeremonyStar1", 0);
			});

			if (m_star2Complete) {
				m_sequence.AppendInterval(k_delayStarsAnimate);
				m_sequence.AppendCallback(() => {
					m_animators[1].SetTrigger(m_animationKeyTrigger);
					m_starIconContainers[1].SetActive(true);
					m_audioService.Play2DSound("CeremonyStar2", 0);
				});
			}

			if (m_star3Complete) {
				m_sequence.AppendInterval(k_delayStarsAnimate);
				m_sequence.AppendCallback(() => {
					m_animators[2].SetTrigger(m_animationKeyTrigger);
					m_starIconContainers[2].SetActive(true);
					// The sound follows the order in which stars appear: when star two was
					// skipped, star three plays the second star's sound.
					m_audioService.Play2DSound(m_star2Complete ? "CeremonyStar3" : "CeremonyStar2", 0);
				});
			}

			// With both extra stars earned, the callback fires after three 0.75 second delays,
			// about 2.25 seconds; with neither, it fires after 0.75 seconds.
			m_sequence.AppendInterval(k_delayStarsAnimate);

			m_sequence.AppendCallback(() => {
				callback.Invoke();
			});

			m_sequence.Play();

			// Runs as soon as Play is called, not at the end of the sequence.
			foreach (GameObject obj in m_starsActive) {
				obj.SetActive(true);
			}
		}
	}
}
