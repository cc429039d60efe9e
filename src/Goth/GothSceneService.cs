using CoreFramework;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using TabTale.Plugins.PSDK;

namespace Goth
{
	/// <summary>
	/// Service to handle scene loading and transition viewing too
	/// </summary>
	public sealed class GothSceneService : SceneService
	{
		public GothSceneService()
		{
			m_adsShowing = false;
		}

		/// <summary>
		/// Set the ad location to show during the next scene transition
		/// Should only be called before a scene change
		/// </summary>
		/// <param name="location"></param>
		public void SetLocationString(string location)
		{
			m_locationString = location;
		}


		public bool IsTransitioning()
		{
			// Relies on the view never being destroyed on hide, set in OnCompleteInitialisation.
			return m_transitionView.gameObject.activeSelf;
		}

		public void SwitchToScene(string sceneName, System.Action onSceneLoaded = null, bool allowSameScene = false, bool useTransitionView = true)
		{
			// Reloading the current scene is refused unless allowSameScene is set.
			if (IsSceneLoaded(sceneName) && !allowSameScene)
			{
				Debug.LogError(string.Format("Trying to load a scene that is already loaded '{0}'", sceneName));
				return;
			}
			addPSDKBreadcrum(string.Format("Switching to scene {0}", sceneName));
			// Loading starts at once, but activation is held back in the coroutine until the
			// transition screen and any ad have finished.
			AsyncOperation loadOperation = SceneManager.LoadSceneAsync(sceneName);
			GlobalDirector.ExecuteCoroutine(TransitionToSceneCoroutine(loadOperation, onSceneLoaded, useTransitionView));
		}

		public override void OnCompleteInitialisation()
		{
			base.OnCompleteInitialisation();
			TransitionFactory transitionFactory = CoreFramework.GlobalDirector.Factory<TransitionFactory>();
			m_transitionView = transitionFactory.CreateTransitionView() as GothTransitionView;
			// The view is reused for every transition instead of being recreated.
			m_transitionView.SetDestroyOnHide(false);
			m_locationService = CoreFramework.GlobalDirector.Service<LocationService>();
		}

		private IEnumerator TransitionToSceneCoroutine(AsyncOperation sceneLoadOperation, System.Action onSceneLoaded, bool useTransitionView)
		{
			// Setup loading and show transition view
			sceneLoadOperation.allowSceneActivation = false;
			if (useTransitionView)
			{
				m_currentState = State.ShowingTransition;
				
				yield return GlobalDirector.ExecuteCoroutine(m_transitionView.Show());
				// Blocks until the ad callback clears the flag; if TryShowLocation never calls
				// back, the load never resumes.
				m_adsShowing = true;
				if (!string.IsNullOrEmpty(m_locationString))
				{
					m_locationService.TryShowLocation(m_locationString, () =>
					{
						m_adsShowing = false;
					});
				}
				else
				{
					m_adsShowing = false;
				}
				yield return new WaitUntil(() => !m_adsShowing);
			}
			// Load new room and wait until load is done
			sceneLoadOperation.allowSceneActivation = true;
			yield return new WaitUntil(() => sceneLoadOperation.isDone == true);

			// Find local directors in scene and initialise them
			LocalDirector[] directors = UnityEngine.Object.FindObjectsOfType<LocalDirector>();
			foreach (LocalDirector director in directors)
			{
				director.Initialise();
			}

			// Invoke on scene loaded
			onSceneLoaded.SafeInvoke();
			// Wait for local directors
			yield return GlobalDirector.ExecuteCoroutine(WaitForDirectors(directors));
			
			// Hide transition view if required
			if (useTransitionView)
			{
				m_currentState = State.HidingTransition;
				yield return GlobalDirector.ExecuteCoroutine(m_transitionView.Hide());
			}
			m_currentState = State.Idle;
			m_adsShowing = false;
			// The ad location applies to one transition only and is cleared here.
			m_locationString = string.Empty;

		}

		private void addPSDKBreadcrum(string breadcrumMessage)
		{
			IPsdkCrashTool crashMonitoringService = TabTale.Plugins.PSDK.PSDKMgr.Instance.GetCrashMonitoringToolService();
			if (crashMonitoringService != null)
			{
				crashMonitoringService.AddBreadCrumb(breadcrumMessage);
			}
			else
			{
				Debug.LogError("CrashMonitoringToolService not enabled");
			}
		}
		private bool m_adsShowing;
		private string m_locationString = string.Empty;
		private LocationService m_locationService;
		private GothTransitionView m_transitionView;
	} // GothSceneService
} // Goth
