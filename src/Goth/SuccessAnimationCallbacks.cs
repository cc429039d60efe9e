/*
 * Forwards each public trigger method to the matching method on the assigned SuccessUIView,
 * letting components on this object step through the success ceremony;
 * TriggerAnimateNavigationButtons forwards to TriggerAnimateButtons. It holds no state of its own.
 */
namespace Goth
{
	using UnityEngine;

	public sealed class SuccessAnimationCallbacks : MonoBehaviour
	{
		[SerializeField] private SuccessUIView m_view;

		private void Awake()
		{
		}

		public void TriggerPanelLand()
		{
			m_view.TriggerPanelLand();
		}

		public void TriggerStarsLand()
		{
			m_view.TriggerStarsLand();
		}

		public void TriggerHighScoreBadgeLand()
		{
			m_view.TriggerHighScoreBadgeLand();
		}

		public void TriggerScoreIconLand()
		{
			m_view.TriggerScoreIconLand();
		}

		public void TriggerTimeLand()
		{
			m_view.TriggerTimeLand();
		}

		public void TriggerHeadsIconLand()
		{
			m_view.TriggerHeadsIconLand();
		}

		public void TriggerWolfpupIconLand()
		{
			m_view.TriggerWolfpupIconLand();
		}

		public void TriggerShowScore()
		{
			m_view.TriggerShowScore();
		}

		public void TriggerAnimateStars()
		{
			m_view.TriggerAnimateStars();
		}

		public void TriggerAnimateNavigationButtons()
		{
			m_view.TriggerAnimateButtons();
		}
	}
}
