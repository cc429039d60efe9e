/*
 * Runs the level success ceremony. It gathers the level's results into public properties and
 * passes itself to the view for display, then plays a highlight on a focus target; when the
 * highlight finishes, it reveals the main ceremony and posts a notification. Retry and quit
 * requests from the UI are re-raised as OnLevelRetry and OnLevelQuit.
 */
namespace Goth
{
	using CoreFramework;
	using System;
	using UnityEngine;

	public sealed class SuccessUIController : Entity
	{
		public event Action OnLevelQuit;
		public event Action OnLevelRetry;

		public bool m_highscore { get; private set; }
		public bool m_wolfpupInLevel { get; private set; }
		public bool m_wolfpupCollected { get; private set; }
		public int m_score { get; private set; }
		public float m_levelTime { get; private set; }
		public int m_shrunkenHeads { get; private set; }
		public int m_grindcollected { get; private set; }

		private ObjectivesService m_objectivesService;
		private NotificationService m_notificationService;

		private LevelUIController m_levelUIController;

		private SuccessUIView m_view;

		public SuccessUIController(LocalDirector localDirector, SuccessUIView view, LevelUIController levelUIController) : base(localDirector)
		{
			m_view = view;
			m_objectivesService = localDirector.GetService<ObjectivesService>();
			m_notificationService = GlobalDirector.Service<NotificationService>();
			m_levelUIController = levelUIController;
		}

		public void TriggerSuccessCeremony(LocalDirector localDirector, int levelNumber, Func<Vector2> getFocusTarget)
		{
			// Data is gathered before the highlight starts, so the view is already filled in when
			// it is revealed.
			GatherData(localDirector, levelNumber);

			m_view.TriggerHighlight(getFocusTarget, () => {
				TriggerReveal();
			});
		}

		public void TriggerLevelRetry()
		{
			OnLevelRetry.SafeInvoke();
		}

		public void TriggerLevelQuit()
		{
			OnLevelQuit.SafeInvoke();
		}

		private void GatherData(LocalDirector localDirector, int levelNumber)
		{
			BankAccount levelAccount = GlobalDirector.Service<BankService>().GetAccount("LevelAccount");
			m_score = levelAccount.GetBalance("Score");

			ProgressionService progressionService = GlobalDirector.Service<ProgressionService>();
			// A level with no saved data always counts as a high score; otherwise the score must
			// strictly beat the saved one, so a score of 500 against a saved 500 is not a high
			// score.
			m_highscore = true;
			if (progressionService.ProgressionData.m_levelData.ContainsKey(levelNumber)) {
				int highscore = progressionService.ProgressionData.m_levelData[levelNumber].m_score;
				m_highscore = m_score > highscore;
			}

			LevelContentData levelData = progressionService.LevelContentsTable.GetData(levelNumber);
			m_wolfpupInLevel = levelData.m_uniqueCollectible;

			int wolfPup = levelAccount.GetBalance("WolfPup");
			// Only a balance of exactly one counts as collected.
			m_wolfpupCollected = wolfPup == 1;

			m_levelTime = localDirector.GetService<LevelTimeService>().GetCurrentTime();
			m_shrunkenHeads = levelAccount.GetBalance("ShrunkenHead");
			m_grindcollected = levelAccount.GetBalance("Grind");

			// Runs only after every property is set, since the view reads them from this
			// controller.
			m_view.Refresh(this, m_objectivesService.GetObjectives(), levelNumber);
		}

		private void TriggerReveal()
		{
			// The level UI controller is optional here; without it the vignette is left as it is.
			if (m_levelUIController != null) {
				m_levelUIController.SetVignetteActive(false);
			}

			m_view.TriggerReveal();
			m_view.TriggerMainCeremony();
			m_notificationService.PostNotification(GothNotifications.k_successCeremonyMainBegan);
		}
	}
}
