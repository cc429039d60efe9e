/*
 * Drives the splash scene through a three-state machine. Initialising gathers services. AgeRating
 * shows the age gate only until it has been answered once. Ready waits before leaving the scene.
 * On a first play-through the scene switches to the intro level; otherwise it triggers a pending
 * hotel tutorial or loads level select.
 */
using CoreFramework;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Goth
{
	public sealed class SplashSceneController : Entity
	{
		private const float k_minSplashViewTime = 2.0f;
		private const int k_introLevel = 1;
		private const PlayerType k_introPlayerType = PlayerType.Mavis;

		/// <param name="localDirector"></param>
		/// <param name="view"></param>
		public SplashSceneController(LocalDirector localDirector, SplashSceneView view) : base(localDirector)
		{
			m_view = view;
			// FSM Setup
			m_fsm = new FSM<SplashSceneControllerFSMDescriptor>();
			m_fsm.AddStateBinding(SplashSceneControllerFSMDescriptor.State.Initialising, StartInitialisingState);
			m_fsm.AddStateBinding(SplashSceneControllerFSMDescriptor.State.AgeRating, StartAgeRatingState, null, EndAgeRatingState);
			m_fsm.AddStateBinding(SplashSceneControllerFSMDescriptor.State.Ready, StartReadyState, UpdateReadyState);
			m_fsm.Start(SplashSceneControllerFSMDescriptor.State.Initialising);
		}

		public override void EntityUpdate()
		{
			m_fsm.UpdateFSM();
		}

		private void StartInitialisingState()
		{
			m_sceneService = GlobalDirector.Service<SceneService>() as GothSceneService;			
			m_tutorialService = GlobalDirector.Service<TutorialService>();
			m_encounterService = GlobalDirector.Service<FirstEncounterService>();			
			m_settingsService = GlobalDirector.Service<GothSettingsService>();
			m_psdkService = MonoSingleton<PsdkService>.Instance;
			m_fsm.ExecuteAction(SplashSceneControllerFSMDescriptor.Action.CaptureAge);
			ProgressionService progressionService = GlobalDirector.Service<ProgressionService>();
			// The intro level has no progression entry until it has been played. This flag is read
			// only after Ready has run for over two seconds, so setting it after CaptureAge fires
			// still comes before its use.
			m_firstPlayThrough = !progressionService.ProgressionData.m_levelData.ContainsKey(k_introLevel);
		}

		private void StartAgeRatingState()
		{
			// The handler is added on entry and removed in EndAgeRatingState, so an age selected
			// after leaving this state reaches no handler here.
			m_view.AgeGateUIView.OnAgeSelected += OnAgeSelected;			
			bool showAgeGate = !m_encounterService.IsEncountered("AgeGate");
			if (true == showAgeGate)
			{
				m_view.ShowAgeGate(true);
			}
			else
			{
				m_fsm.ExecuteAction(SplashSceneControllerFSMDescriptor.Action.Ready);
			}
		}
		
		private void EndAgeRatingState()
		{
			Debug.LogWarning("SplashSceneController : EndAgeRatingState");
			m_view.AgeGateUIView.OnAgeSelected -= OnAgeSelected;
		}
	

		private void StartReadyState()
		{
			Debug.LogWarning("SplashSceneController : StartReadyState");
			m_view.ShowAgeGate(false);
			// Real time since startup is not affected by Time.timeScale, so the minimum splash
			// time still holds when the game is paused.
			m_timeEnteredReady = Time.realtimeSinceStartup;
		}

		private void UpdateReadyState()
		{
			float timeSinceEnteredState = Time.realtimeSinceStartup - m_timeEnteredReady;
			if (timeSinceEnteredState > k_minSplashViewTime)
			{
				if (m_psdkService.PsdkReady)
				{
					TransitionToNextScene();
				}
			}
		}

		private void OnAgeSelected(int selectedAge)
		{
			// Marking the gate as encountered makes later launches skip straight to Ready.
			m_encounterService.SetEncountered("AgeGate", false);
			m_settingsService.SetPlayerAge(selectedAge);
			m_fsm.ExecuteAction(SplashSceneControllerFSMDescriptor.Action.Ready);
		}

		private void TransitionToNextScene()
		{
			// UpdateReadyState calls this every frame, so this flag lets only one scene switch or
			// tutorial trigger start.
			if (m_transitioning == false)
			{
				m_transitioning = true;
				if (m_firstPlayThrough)
				{
					GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
					dialogService.CreateDialogObjects();
					// allowSameScene is true, so the switch goes ahead even when a scene named
					// Level is already loaded.
					m_sceneService.SwitchToScene("Level", () =>
					{

						LevelLocalDirector director = UnityEngine.Object.FindObjectOfType<LevelLocalDirector>();
						// GothSceneService runs this callback after calling Initialise() on every
						// LocalDirector in the new scene, so this call comes after the
						// parameterless one.
						director.Initialise(k_introLevel, 1, k_introPlayerType);
					}, true, true);
				}
				else
				{
					CheckTutorialProgress();
				}
			}
		}

		private void CheckTutorialProgress()
		{
			// Tutorials run in order: if only the first hotel tutorial has been seen, the second
			// is triggered; if the second has been seen, the third is triggered. These branches
			// switch no scene here.
			if (m_encounterService.IsEncountered("TutorialHotel1") && !m_encounterService.IsEncountered("TutorialHotel2"))
			{
				m_tutorialService.TriggerTutorial("TutorialHotel2");
			}
			else if (m_encounterService.IsEncountered("TutorialHotel2") && !m_encounterService.IsEncountered("TutorialHotel3"))
			{
				m_tutorialService.TriggerTutorial("TutorialHotel3");
			}
			else
			{
				m_sceneService.SwitchToScene("LevelSelect", null, false, true);
			}
		}

		/// <summary>
		/// Enum referencing data statics for the Splash Scene Controller
		/// </summary>
		private sealed class SplashSceneControllerFSMDescriptor : FSMDescriptor
		{
			public enum State
			{
				Initialising,
				AgeRating,
				Ready,
			}

			public enum Action
			{
				CaptureAge,
				Ready
			}

			public SplashSceneControllerFSMDescriptor()
			{
				// Only two moves are defined: CaptureAge from Initialising, and Ready from
				// AgeRating.
				AddTransitionInfo(Action.CaptureAge, State.Initialising, State.AgeRating);
				AddTransitionInfo(Action.Ready, State.AgeRating, State.Ready);
			}
		}

		private FSM<SplashSceneControllerFSMDescriptor> m_fsm;
		private bool m_transitioning;
		private SplashSceneView m_view;

		private FirstEncounterService m_encounterService;
		private GothSettingsService m_settingsService;
		private TutorialService m_tutorialService;
		private GothSceneService m_sceneService;
		private PsdkService m_psdkService;

		private float m_timeEnteredReady;
		private bool m_firstPlayThrough;
	} // SplashSceneController
} // Goth
