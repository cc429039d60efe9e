/*
 * Shows one sub-objective as a panel. Initialise stores the objective, adds an icon chosen by its
 * concrete type, and then calls Refresh, which writes the target text and toggles the complete and
 * incomplete object sets. Refresh can be called again later to show progress.
 */
namespace Goth
{
	using CoreFramework;
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine;

	public sealed class SubObjectivePanelView : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI m_targetText;
		[SerializeField] private Transform m_objectiveIconContainer;

		[Header("SubObjective Icon Prefabs")]
		[Space]
		[SerializeField] private GameObject m_prefabIconCollectHeads;
		[SerializeField] private GameObject m_prefabIconEndLevel;
		[SerializeField] private GameObject m_prefabIconScore;
		[SerializeField] private GameObject m_prefabIconTime;

		private ISubObjective m_subObjective;

		[SerializeField] private List<GameObject> m_objectiveCompleteObjects = new List<GameObject>();
		[SerializeField] private List<GameObject> m_objectiveIncompleteObjects = new List<GameObject>();

		private void Awake()
		{
			TMP_FontAsset cyrFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
			if (cyrFont != null) {
				m_targetText.font = cyrFont;
			}
		}

		public void Initialise(ISubObjective subObjective)
		{
			m_subObjective = subObjective;

			// Only these four types get an icon; any other type leaves the container empty. Each
			// call adds another icon, so a panel should be initialised once.
			if (m_subObjective is SubObjectiveCollect) {
				Instantiate(m_prefabIconCollectHeads, m_objectiveIconContainer);
			}
			else if (m_subObjective is SubObjectiveEndLevel) {
				Instantiate(m_prefabIconEndLevel, m_objectiveIconContainer);
			}
			else if (m_subObjective is SubObjectiveScore) {
				Instantiate(m_prefabIconScore, m_objectiveIconContainer);
			}
			else if (m_subObjective is SubObjectiveTime) {
				Instantiate(m_prefabIconTime, m_objectiveIconContainer);
			}

			Refresh();
		}

		public void Refresh()
		{
			m_targetText.text = m_subObjective.GetTargetString();

			// The two lists always end in opposite states: a completed objective activates every
			// complete object and hides every incomplete one.
			foreach (GameObject completeObject in m_objectiveCompleteObjects) {
				completeObject.SetActive(m_subObjective.IsCompleted());
			}

			foreach (GameObject incompleteObject in m_objectiveIncompleteObjects) {
				incompleteObject.SetActive(!m_subObjective.IsCompleted());
			}
		}
	}
}
