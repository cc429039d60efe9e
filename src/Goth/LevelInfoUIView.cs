/*
 * Shows the pre-start details panel for one level: its title, best score and time, the wolf pup
 * collectible state, up to three sub-objective rows, and an energy icon when the level cannot be
 * played. Initialise must run first, because it caches the services and builds the three rows that
 * Refresh fills. Show and Hide only fire animator triggers. TriggerRevealed and TriggerDismissed
 * raise the static opened and closed events, and TriggerDismissed also deactivates the panel.
 */
using CoreFramework;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Goth
{
	public class LevelInfoUIView : MonoBehaviour
	{
		/// <summary>
		/// These events are static, so a listener hears from every instance. They are raised from
		/// TriggerRevealed and TriggerDismissed, not from Show and Hide.
		/// </summary>
		public static event Action OnLevelInfoOpened = null;
		public static event Action OnLevelInfoClosed = null;

		/// <summary>
		/// Second argument given to TimeUtils.GetFormattedTime, both for the best time and for the
		/// sub-objective time limit.
		/// </summary>
		const int k_textLettersSize = 25;

		const string k_prefabPathSubobjectiveElementUI = "Prefabs/UI/LevelSelect/LSSubObjectiveElementUI";

		[SerializeField] TextMeshProUGUI m_titleText = null;
		[SerializeField] Transform m_subobjectivesContainer = null;

		[SerializeField] TextMeshProUGUI m_timeText = null;
		[SerializeField] TextMeshProUGUI m_scoreText = null;
		[SerializeField] GameObject m_objectUniqueCollection = null;
		[SerializeField] TextMeshProUGUI m_textUniqueCollectionTitle = null;
		[SerializeField] GameObject m_objectUniqueCollectionComplete = null;
		[SerializeField] GameObject m_objectUniqueCollectionIncomplete = null;
		[SerializeField] GameObject m_statsPanel = null;

		[SerializeField] EnergyUIItem m_energyUI = null;

		[SerializeField] Animator m_animator = null;
		[SerializeField] Canvas m_canvas = null;

		[SerializeField] GameObject m_objectEnergyIcon = null;

		LevelSelectController m_levelSelectController = null;
		ProgressionService m_progressionService = null;

		LocalisationService m_localisationService = null;
		MetadataLoader<LevelData> m_levelDataLoader = null;

		GothAudioService m_audioService = null;

		/// <summary>
		/// Initialise fills this with three rows, and RefreshSubObjectives writes them in order
		/// from index 0.
		/// </summary>
		List<LSSubObjectiveUIView> m_subObjectiveViews = null;


		public EnergyUIItem EnergyUI { get { return m_energyUI; } }


		void Awake()
		{
			// When the language service returns a font, it replaces the font on the four text
			// fields; a null result keeps the prefab fonts.
			TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

			if (cyrillicFont != null)
			{
				m_titleText.font = cyrillicFont;
				m_timeText.font = cyrillicFont;
				m_scoreText.font = cyrillicFont;
				m_textUniqueCollectionTitle.font = cyrillicFont;
			}
		}

		/// <summary>
		/// Must be called before Refresh or the button handlers, because they read the controller
		/// and services cached here.
		/// </summary>
		public void Initialise(LevelSelectController levelSelectController, Camera camera)
		{
			m_levelSelectController = levelSelectController;
			m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
			m_progressionService = GlobalDirector.Service<ProgressionService>();
			m_localisationService = GlobalDirector.Service<LocalisationService>();
			m_levelDataLoader = GlobalDirector.Service<MetadataService>().GetLoader<LevelData>();

			m_canvas.worldCamera = camera;
			m_canvas.sortingLayerName = SortingLayerName.UI.ToString();

			// The three rows are built once here and reused by every later Refresh.
			m_subObjectiveViews = new List<LSSubObjectiveUIView>(3);

			for (int i = 0; i < 3; i++)
			{
				GameObject instance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathSubobjectiveElementUI, m_subobjectivesContainer);
				LSSubObjectiveUIView subObjectiveView = instance.GetComponentOrAssert<LSSubObjectiveUIView>();

				m_subObjectiveViews.Add(subObjectiveView);
			}

			m_energyUI.Initialise(false);
		}

		public void Refresh(LevelContentData levelContentData)
		{
			int levelNumber = levelContentData.m_levelNumber;

			string labelTitleTextLocalised = m_localisationService.GetLocalisedText("Game", "LevelTitle");
			labelTitleTextLocalised = labelTitleTextLocalised.Inject("0", levelNumber.ToString());
			m_titleText.text = labelTitleTextLocalised;

			ProgressionLevelData progressLevelData = null;

			// The collectible group is visible only when the level has a unique collectible. The
			// progress branch below still sets its children and title text even while the group is
			// hidden.
			m_objectUniqueCollection.SetActive(levelContentData.m_uniqueCollectible);

			//No existing progress
			if (!m_progressionService.ProgressionData.m_levelData.ContainsKey(levelNumber))
			{
				// A level with no progress record has no score or time to show, so the stats panel
				// is hidden. progressLevelData also stays null.
				m_statsPanel.SetActive(false);

				if (levelContentData.m_uniqueCollectible)
				{
					m_objectUniqueCollectionComplete.SetActive(false);
					m_objectUniqueCollectionIncomplete.SetActive(true);

					m_textUniqueCollectionTitle.text = m_localisationService.GetLocalisedText("Game", "LevelInfoWolfpupUncollected");
				}
			}
			//Existing progress
			else
			{
				progressLevelData = m_progressionService.ProgressionData.m_levelData[levelNumber];

				m_scoreText.text = progressLevelData.m_score.ToString();
				// Ceil rounds the best time up before formatting, so a fastest time of 61.2 is
				// shown as 62.
				m_timeText.text = TimeUtils.GetFormattedTime(Mathf.Ceil(progressLevelData.m_fastestTime), k_textLettersSize);

				m_objectUniqueCollectionComplete.SetActive(progressLevelData.m_wolfPup);
				m_objectUniqueCollectionIncomplete.SetActive(!progressLevelData.m_wolfPup);

				if (progressLevelData.m_wolfPup)
				{
					m_textUniqueCollectionTitle.text = m_localisationService.GetLocalisedText("Game", "LevelInfoWolfpupCollected");
				}
				else
				{
					m_textUniqueCollectionTitle.text = m_localisationService.GetLocalisedText("Game", "LevelInfoWolfpupUncollected");
				}

				m_statsPanel.SetActive(true);
			}

			// When no record exists, progressLevelData is null here, and RefreshSubObjectives then
			// marks every row incomplete.
			RefreshSubObjectives(levelContentData, progressLevelData);

			bool canPlay;
			GothEnergyService energyService = (GothEnergyService)GlobalDirector.Service<EnergyService>();
			// The energy icon is shown only when the energy service reports that the level cannot
			// be played.
			energyService.CanPlayLevel(levelNumber, out canPlay);

			m_objectEnergyIcon.SetActive(!canPlay);
		}

		public void TriggerBack()
		{
			m_audioService.Play2DSound("ButtonSelect_Negative");
			m_levelSelectController.TriggerExitViewingLevelInfo();
		}

		public void TriggerPlay()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive");
			m_levelSelectController.TriggerPlayTargetLevel();

		}

		public void Show()
		{
			m_animator.SetTrigger("Show");
		}

		public void Hide()
		{
			m_animator.SetTrigger("Hide");
		}

		public void TriggerRevealed()
		{
			OnLevelInfoOpened.SafeInvoke();
		}

		/// <summary>
		/// The panel is deactivated before the closed event is raised, so listeners already see it
		/// inactive, which is what the controller's IsLevelInfoOpen reads.
		/// </summary>
		public void TriggerDismissed()
		{
			gameObject.SetActive(false);

			OnLevelInfoClosed.SafeInvoke();
		}

		/// <summary>
		/// Fills rows in a fixed order (end level, collect, time, score) and advances the index
		/// only for objectives the level data enables. For example, with end level set, collect 0,
		/// time 0 and score 500, row 0 gets the end-level text and row 1 gets the score text.
		/// </summary>
		void RefreshSubObjectives(LevelContentData levelContentData, ProgressionLevelData levelProgressData)
		{
			LevelData levelData = m_levelDataLoader.GetItem(levelContentData.m_tiledID);

			int subObjectiveItemCount = 0;
			string subObjectiveLocalisedText;
			bool completed;

			//End Level
			if (levelData.m_objectiveEndLevel)
			{
				subObjectiveLocalisedText = m_localisationService.GetLocalisedText("Game", "SubObjectiveEndLevel");
				// Any stored progress record counts as having finished the level.
				completed = levelProgressData != null;
				m_subObjectiveViews[subObjectiveItemCount++].Refresh(subObjectiveLocalisedText, typeof(SubObjectiveEndLevel), completed);
			}

			//Collect Shrunken Heads
			if (levelData.m_objectiveCollect > 0)
			{
				subObjectiveLocalisedText = m_localisationService.GetLocalisedText("Game", "SubObjectiveCollect");
				subObjectiveLocalisedText = subObjectiveLocalisedText.Inject("0", levelData.m_objectiveCollect);

				completed = levelProgressData != null && levelProgressData.m_shrunkenHeads >= levelData.m_objectiveCollect;

				m_subObjectiveViews[subObjectiveItemCount++].Refresh(subObjectiveLocalisedText, typeof(SubObjectiveCollect), completed);
			}

			//Complete In X Time
			if (levelData.m_objectiveTime > 0)
			{
				subObjectiveLocalisedText = m_localisationService.GetLocalisedText("Game", "SubObjectiveTime");
				subObjectiveLocalisedText = subObjectiveLocalisedText.Inject("0", TimeUtils.GetFormattedTime(levelData.m_objectiveTime, k_textLettersSize));

				// The comparison is strict: with a limit of 60, a fastest time of exactly 60 does
				// not complete it. The collect and score checks accept equality.
				completed = levelProgressData != null &&
						   levelProgressData.m_fastestTime < levelData.m_objectiveTime;

				m_subObjectiveViews[subObjectiveItemCount++].Refresh(subObjectiveLocalisedText, typeof(SubObjectiveTime), completed);
			}

			//Score Above X 
			if (levelData.m_objectiveScore > 0)
			{
				subObjectiveLocalisedText = m_localisationService.GetLocalisedText("Game", "SubObjectiveScore");
				subObjectiveLocalisedText = subObjectiveLocalisedText.Inject("0", levelData.m_objectiveScore);

				completed = levelProgressData != null &&
						   levelProgressData.m_score >= levelData.m_objectiveScore;

				m_subObjectiveViews[subObjectiveItemCount++].Refresh(subObjectiveLocalisedText, typeof(SubObjectiveScore), completed);
			}
		}
	}
}
