/*
 * Builds and switches between the level select screens: zone select, a zone's level area,
 * character select, the level info panel and the loot box store. Initialise loads each view from
 * its prefab, wires it to the level select controller and camera, and caches services; the other
 * methods assume it has run. The Set...State methods toggle which views, background, vignette and
 * light mood are active, and UpdateZoneLighting recolours the light mood for each zone. A
 * character switch refreshes the last zone, and a daily reward can be offered after a short delay.
 */
using CoreFramework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
	public sealed class LevelSelectUIController : MonoBehaviour
	{
		#region Constants

		public const string k_prefabPathZoneSelectUI = "Prefabs/UI/LevelSelect/ZoneSelectUI";
		public const string k_prefabPathLevelAreaUI = "Prefabs/UI/LevelSelect/LevelSelectUI";
		public const string k_prefabPathCharacterSelectUI = "Prefabs/UI/LevelSelect/CharacterSelectUI";
		public const string k_prefabPathLevelInfoUI = "Prefabs/UI/LevelSelect/LevelInfoUI";
		public const string k_prefabPathDebugUI = "Prefabs/UI/LevelSelect/LevelSelectDebugMenu";

		#endregion

		#region Fields (Serialised)

		[SerializeField] GameObject m_levelSelectBackground = null;
		[SerializeField] GameObject m_objectLevelVignette = null;
		[SerializeField] LightMoodComponent m_lightMood = null;

		#endregion

		#region Fields (Non-Serialised)

		// UI Views
		ZoneSelectUIView m_zoneSelectView = null;
		LevelSelectUIView m_levelSelectAreaUI = null;
		LootBoxStoreController m_lootBoxStoreController = null;
		CharacterSelectUIView m_characterSelect = null;
		LevelInfoUIView m_levelInfoUI = null;

		ProgressionService m_progressionService = null;

		GothSceneService m_sceneService = null;
		LootBoxService m_lootBoxService = null;

		/// <summary>
		/// Initialise resets this and ShowDailyReward sets it, so the reward is offered at most
		/// once per initialisation.
		/// </summary>
		bool dailyRewardPresented = false;

		/// <summary>
		/// Set on the first quit click and never cleared in this class, so only one scene switch is
		/// requested.
		/// </summary>
		bool m_transitioning = false;

		/// <summary>
		/// The last zone passed to Refresh, reused when a character switch triggers a refresh.
		/// </summary>
		int m_targetZone = 0;

		DateTime currentDate;
		DateTime oldDate;

		#endregion

		#region Properties

		public ZoneSelectUIView ZoneSelectView { get { return m_zoneSelectView; } } 
		public CharacterSelectUIView CharacterSelectUI { get { return m_characterSelect; } }

		public LootBoxStoreController LootBoxStoreUI { get { return m_lootBoxStoreController; } }

		#endregion

		#region Properties (Readonly)

		/// <summary>
		/// Stays true while the hide animation plays, because only LevelInfoUIView.TriggerDismissed
		/// deactivates the panel.
		/// </summary>
		public bool IsLevelInfoOpen()
		{
			return m_levelInfoUI.gameObject.activeSelf;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Background, vignette and light mood start hidden. SetViewingZoneLevelsState and
		/// SetZoneCompleteCeremonyState turn them on.
		/// </summary>
		void Awake()
		{
			m_levelSelectBackground.SetActive(false);
			m_objectLevelVignette.SetActive(false);
			m_lightMood.gameObject.SetActive(false);

		}

		void OnDestroy()
		{
			m_progressionService.OnCharacterSwitched -= OnCharacterSwitched;
		}

		public void Initialise(LocalDirector localDirector, LevelSelectController levelSelectController, LevelSelectCameraController cameraController)
		{
			m_progressionService = GlobalDirector.Service<ProgressionService>();
			// Removing the handler before adding it keeps a single subscription if Initialise runs
			// more than once.
			m_progressionService.OnCharacterSwitched -= OnCharacterSwitched;
			m_progressionService.OnCharacterSwitched += OnCharacterSwitched;

			//Zone Select
			GameObject zoneSelectInstance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathZoneSelectUI);
			m_zoneSelectView = zoneSelectInstance.GetComponentOrAssert<ZoneSelectUIView>();
			m_zoneSelectView.Initialise(localDirector, levelSelectController, cameraController.Camera);
			m_zoneSelectView.OnQuitClicked += OnQuitClicked;

			//Level Area Select
			GameObject levelAreaInstance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathLevelAreaUI);
			m_levelSelectAreaUI = levelAreaInstance.GetComponentOrAssert<LevelSelectUIView>();
			m_levelSelectAreaUI.Initialise(levelSelectController, m_progressionService, cameraController.Camera);

			// Character Select
			GameObject characterSelectInstance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathCharacterSelectUI);
			m_characterSelect = characterSelectInstance.GetComponentOrAssert<CharacterSelectUIView>();
			m_characterSelect.Initialise(levelSelectController, m_levelSelectAreaUI, cameraController.Camera);
			// Character select and level info are created inactive; only their Set...State methods
			// activate them.
			characterSelectInstance.SetActive(false);

			//Pre-start level info
			GameObject goLevelInfoUI = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathLevelInfoUI);
			m_levelInfoUI = goLevelInfoUI.GetComponentOrAssert<LevelInfoUIView>();
			m_levelInfoUI.Initialise(levelSelectController, cameraController.Camera);
			goLevelInfoUI.SetActive(false);

			//Loot Box Store
			m_lootBoxStoreController = new LootBoxStoreController(localDirector, m_levelSelectAreaUI);

			//Debug Menu
			GameObject debugMenuInstance = ResourceUtils.LoadAndInstantiateGameObject(k_prefabPathDebugUI);
			LevelSelectDebugMenu debugMenu = debugMenuInstance.GetComponentOrAssert<LevelSelectDebugMenu>();
			debugMenu.Initialise(localDirector, levelSelectController);

			m_sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;
			m_lootBoxService = GlobalDirector.Service<LootBoxService>();
			
			dailyRewardPresented = false;
		}

		public void Refresh(int targetZone)
		{
			// Returns early if Initialise has not yet created the level area view.
			if (m_levelSelectAreaUI == null)
			{
				return;
			}

			m_targetZone = targetZone;
			m_levelSelectAreaUI.Refresh(m_targetZone);
		}



		public void SetLightMoodCamera(LevelSelectCameraController cameraController)
		{
			m_lightMood.Initialise(cameraController.Camera);
		}

		public void SetViewingZoneLevelsState(int zoneNumber)
		{
			m_characterSelect.gameObject.SetActive(false);// hide character select

			m_zoneSelectView.gameObject.SetActive(false);

			m_levelSelectBackground.SetActive(true);
			m_objectLevelVignette.SetActive(true);
			m_lightMood.gameObject.SetActive(true);

			m_levelSelectAreaUI.gameObject.SetActive(true);

			UpdateZoneLighting(zoneNumber);

			m_levelSelectAreaUI.SetViewingZoneLevelsState();
		}

		public void ShowDailyReward()
		{
			// Both checks must pass, and the flag stops a repeat even while the time check would
			// still succeed.
			if(ShouldShowDailyReward() && !dailyRewardPresented)
			{
				dailyRewardPresented = true;
				StartCoroutine(DelayDailyReward());
			}
		}

		IEnumerator DelayDailyReward()
		{
			// The reward appears 1.5 seconds after ShowDailyReward, using the contents of the
			// "LootBoxTimed" loot box.
			yield return new WaitForSeconds(1.5f);
			m_levelSelectAreaUI.ShowDailyReward(m_lootBoxService, GetLootBoxItems("LootBoxTimed"));
		}

		public void SetZoneSelectState()
		{
			m_levelSelectAreaUI.SetZoneSelectState();

			m_levelSelectBackground.SetActive(false);
			m_objectLevelVignette.SetActive(false);
			m_lightMood.gameObject.SetActive(false);

			m_zoneSelectView.gameObject.SetActive(true);
		}

		public void SetViewingCharacterSelectState(PlayerType playerType)
		{
			AnalyticsService    analyticsService =  GlobalDirector.Service<AnalyticsService>();
			analyticsService.LogParameter("locationSource","characterSelect");
			analyticsService.LogParameter("shopType", "characterStore");

			m_characterSelect.gameObject.SetActive(true);
			m_characterSelect.Refresh(playerType);
		}

		public void SetViewingLevelInfoState(int levelNumber)
		{
			// Refresh runs before activation and Show, so the panel's contents are filled when it
			// appears.
			m_levelInfoUI.Refresh(m_progressionService.LevelContentsTable.GetData(levelNumber));

			m_levelInfoUI.gameObject.SetActive(true);
			m_levelInfoUI.Show();
		}

		public void SetViewingLootBoxStoreState()
		{
			m_lootBoxStoreController.ShowStore();
		}

		public void ExitViewingLevelInfoState()
		{
			// Only starts the hide animation; the panel stays active until its dismissal callback
			// runs.
			m_levelInfoUI.Hide();
		}

		public void SetZoneCompleteCeremonyState(int zoneNumber)
		{
			m_levelSelectAreaUI.gameObject.SetActive(false);
			m_zoneSelectView.gameObject.SetActive(false);

			m_objectLevelVignette.SetActive(true);
			m_lightMood.gameObject.SetActive(true);

			UpdateZoneLighting(zoneNumber);


		}

		public void SetLevelCompleteCeremonyState()
		{
			m_levelSelectAreaUI.gameObject.SetActive(false);
			m_zoneSelectView.gameObject.SetActive(false);
		}

		public void SetHotelButtonState(bool state)
		{
			m_levelSelectAreaUI.SetHotelButtonState(state);
		}

		public void TriggerEnergyUseCeremony(Action callback)
		{
			m_levelInfoUI.EnergyUI.TriggerEnergyUseCeremony(callback);
		}

		private void UpdateZoneLighting(int zoneNumber)
		{
			// A zone missing from the colour table logs an error and leaves the current light
			// colours unchanged.
			if (!ColourIdentifiers.k_moodLightingLevelSelect.ContainsKey(zoneNumber))
			{
				Debug.LogErrorFormat("No light mood data found for zone: {0}", zoneNumber);
				return;
			}

			ColourIdentifiers.LightMoodSet lightMoodColours = ColourIdentifiers.k_moodLightingLevelSelect[zoneNumber];
			m_lightMood.SetColour(lightMoodColours.m_top, LightType.Top);
			m_lightMood.SetColour(lightMoodColours.m_bottom, LightType.Bottom);
		}

		void OnQuitClicked()
		{
			if (!m_transitioning)
			{
				m_transitioning = true;
				m_sceneService.SwitchToScene("LevelSelect", null, true);
			}
		}

		void OnCharacterSwitched()
		{
			Refresh(m_targetZone);
		}

		bool ShouldShowDailyReward()
		{
			// A first-level variation that disables daily rewards returns false before any stored
			// time is read.
			bool? variation = FirstLevelVariationsConfig.GetFirstLevelVariation().DailyRewardAvaliable;
			if((!variation).Value){ return false; }

			// With no stored time yet, the reward is due.
			if(!PlayerPrefs.HasKey("LastDailyReward"))
			{
				return true;
			}
			
			currentDate = DateTime.Now;

			//get old
			DateTime oldDate = DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("LastDailyReward")));

			// The stored string is parsed as a DateTime in Int64 binary form. Example: stored at
			// 10:00 and now 09:59 the next day gives 23.98 hours, so no reward; at 10:00 it is
			// exactly 24 and the reward is due.
			if ( (currentDate.Subtract(oldDate).TotalHours) >= 24 )
			{
				return true;
			}

			return false;
		}
		List<LootBoxContentsData> GetLootBoxItems(string lootboxFile)
		{
			// Casts the metadata service's LootBoxData loader to LootBoxDataLoader and returns the
			// m_contents list of the named item.
			LootBoxDataLoader lootBoxLoader = GlobalDirector.Service<MetadataService>().GetLoader<LootBoxData>() as LootBoxDataLoader;
			return lootBoxLoader.GetItem(lootboxFile).m_contents;
		}

		#endregion
	}
}
