/*
 * Builds one SubObjectivePanelView per sub-objective from the objectives service and refreshes all
 * of them on request. PauseScreenView initialises it and calls RefreshView each time the game is
 * paused.
 */
namespace Goth
{
	using CoreFramework;
	using System.Collections.Generic;
	using UnityEngine;

	public sealed class SubObjectivesUIController : MonoBehaviour
	{
		[SerializeField] private GameObject m_subObjectivePrefab;

		private ObjectivesService m_objectiveService;
		private Dictionary<ISubObjective, SubObjectivePanelView> m_panels = new Dictionary<ISubObjective, SubObjectivePanelView>();

		public void Initialise(LocalDirector localDirector)
		{
			// The service is fetched once and reused on later calls.
			if (m_objectiveService == null) {
				m_objectiveService = localDirector.GetService<ObjectivesService>();
			}

			List<ISubObjective> subObjectives = m_objectiveService.GetObjectives();

			foreach (ISubObjective subObjective in subObjectives) {

				// Keying panels by objective means repeated Initialise calls only add panels for
				// objectives not seen before.
				if (!m_panels.ContainsKey(subObjective)) {
					GameObject go = Instantiate(m_subObjectivePrefab, transform);
					SubObjectivePanelView panel = go.GetComponentOrAssert<SubObjectivePanelView>();
					panel.Initialise(subObjective);
					m_panels.Add(subObjective, panel);
				}
			}

			RefreshView();
		}

		public void RefreshView()
		{
			foreach (KeyValuePair<ISubObjective, SubObjectivePanelView> panel in m_panels) {
				panel.Value.Refresh();
			}
		}
	}
}
