/*
 * Starts a tutorial when a Player-tagged collider enters; Initialise must supply the import data
 * and service first. After firing, the volume disables its own collider, so it stays silent while
 * that collider remains disabled.
 */
using UnityEngine;

namespace Goth
{
	public sealed class TutorialTriggerVolume : MonoBehaviour
	{
		private TutorialTriggerImportData m_importData;

		private TutorialService m_tutorialService;

		private Collider2D m_collider;

		private void Awake()
		{
			// Cached in Awake so TriggerOnEnter can switch the collider off without another
			// lookup.
			m_collider = base.gameObject.GetComponentOrAssert<Collider2D>();
		}

		private void OnTriggerEnter2D(Collider2D other)
		{
			if (other.CompareTag("Player"))
			{
				TriggerOnEnter();
			}
		}

		public void Initialise(TutorialTriggerImportData importData, TutorialService tutorialService)
		{
			m_importData = importData;
			m_tutorialService = tutorialService;
		}

		private void TriggerOnEnter()
		{
			m_tutorialService.TriggerTutorial(m_importData.m_tutorialID);
			m_collider.enabled = false;
		}
	}
}
