/*
 * Switches, adds and unloads Unity scenes by name or build index, each as a coroutine run through
 * GlobalDirector. A switch with a transition view holds the loaded scene back until the view has
 * shown. It then initialises the LocalDirectors, waits until all report ready and hides the view,
 * tracking progress in CurrentState. Other loads wait for the scene and the directors' readiness,
 * then call the callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace CoreFramework
{
    public class SceneService : Service
    {
		public State CurrentState { get { return m_currentState; } }

		public enum State
		{
			None,
			Idle,
			ShowingTransition,
			HidingTransition
		}

		public override void OnCompleteInitialisation()
		{
			m_currentState = State.Idle;
			m_notificationService = GlobalDirector.Service<NotificationService>();
		}

		public void SwitchToScene(string sceneName, System.Action onSceneLoaded = null, bool allowSameScene = false)         
		{
			// Refuses a scene that is already loaded unless allowSameScene is set.
			if (IsSceneLoaded(sceneName) && !allowSameScene)
			{
				Debug.LogError(string.Format("Trying to load a scene that is already loaded '{0}'", sceneName));
				return;
			}

			// Single mode replaces all currently loaded scenes.
			GlobalDirector.ExecuteCoroutine(LoadSceneCoroutine(sceneName, LoadSceneMode.Single, onSceneLoaded));			
		}

		public void SwitchToScene(int sceneBuildIndex, System.Action onSceneLoaded = null, bool allowSameScene = false)
		{
			if (IsSceneLoaded(sceneBuildIndex) && !allowSameScene)
			{
				Debug.LogError(string.Format("Trying to load a scene that is already loaded, build index: '{0}'", sceneBuildIndex));
				return;
			}

			GlobalDirector.ExecuteCoroutine(LoadSceneCoroutine(sceneBuildIndex,LoadSceneMode.Single, onSceneLoaded));
		}

		public void SwitchToScene(string sceneName, SceneTransitionView transitionView, System.Action onSceneLoaded = null, bool allowSameScene = false)
		{
			if (IsSceneLoaded(sceneName) && !allowSameScene)
			{
				Debug.LogError(string.Format("Trying to load a scene that is already loaded '{0}'", sceneName));
				return;
			}
			
            // Loading starts here and continues in the background while the transition view shows;
            // activation is held back in the coroutine.
            var loadOperation = SceneManager.LoadSceneAsync(sceneName);
			GlobalDirector.ExecuteCoroutine(TransitionToSceneCoroutine(loadOperation, transitionView, onSceneLoaded));
		}

		public void SwitchToScene(int sceneBuildIndex, SceneTransitionView transitionView, System.Action onSceneLoaded = null, bool allowSameScene = false)
		{
			if (IsSceneLoaded(sceneBuildIndex) && !allowSameScene)
			{
				Debug.LogError(string.Format("Trying to load a scene that is already loaded, build index: '{0}'", sceneBuildIndex));
				return;
			}
			var loadOperation = SceneManager.LoadSceneAsync(sceneBuildIndex);
			GlobalDirector.ExecuteCoroutine(TransitionToSceneCoroutine(loadOperation, transitionView, onSceneLoaded));			
		}

        /// <summary>
        /// Additive loads keep the current scenes and reject an already loaded scene, with no flag
        /// to override this.
        /// </summary>
        public void LoadSceneAdditively(string sceneName, System.Action onSceneLoaded = null)
        {
            if (IsSceneLoaded(sceneName))
			{
				Debug.LogError(string.Format("Trying to load a scene that is already loaded '{0}'", sceneName));
				return;
			}

			GlobalDirector.ExecuteCoroutine(LoadSceneCoroutine(sceneName, LoadSceneMode.Additive, onSceneLoaded));	    
        }

        public void LoadSceneAdditively(int sceneBuildIndex, System.Action onSceneLoaded = null)
        {
            if (IsSceneLoaded(sceneBuildIndex))
			{
				Debug.LogError(string.Format("Trying to load a scene that is already loaded, build index: '{0}'", sceneBuildIndex));
				return;
			}

			GlobalDirector.ExecuteCoroutine(LoadSceneCoroutine(sceneBuildIndex, LoadSceneMode.Additive, onSceneLoaded));
        }

		public void UnloadScene(string sceneName, System.Action onSceneUnloaded = null)
		{
			if (!IsSceneLoaded(sceneName))
			{
				Debug.LogError(string.Format("Trying to unload scene that is not loaded '{0}'", sceneName));
				return;
			}

			// Both unload overloads require the scene to be loaded; the Scene handle is looked up
			// before the coroutine starts.
			GlobalDirector.ExecuteCoroutine(UnloadSceneCoroutine (SceneManager.GetSceneByName(sceneName), onSceneUnloaded));
		}
        
        public void UnloadScene(int sceneBuildIndex, System.Action onSceneUnloaded = null)
		{
			if (!IsSceneLoaded(sceneBuildIndex))
			{
				Debug.LogError(string.Format("Trying to unload scene that is not loaded, build index: '{0}'", sceneBuildIndex));
				return;
			}
			
			GlobalDirector.ExecuteCoroutine(UnloadSceneCoroutine(SceneManager.GetSceneByBuildIndex(sceneBuildIndex), onSceneUnloaded));
		}

        protected bool IsSceneLoaded(string sceneName)
		{
		 	// GetSceneByName returns an invalid Scene for a scene that is not loaded, and its
		 	// isLoaded is false, so this simply reports false.
		 	return SceneManager.GetSceneByName(sceneName).isLoaded;	
		}

		protected bool IsSceneLoaded(int sceneBuildIndex)
		{
		 	return SceneManager.GetSceneByBuildIndex(sceneBuildIndex).isLoaded;	
		}

		protected virtual IEnumerator TransitionToSceneCoroutine(AsyncOperation sceneLoadOperation, SceneTransitionView transitionView, System.Action onSceneLoaded)
		{
			// While activation is off, Unity stops the load short of finishing and isDone stays
			// false, so the scene cannot appear under the view.
			sceneLoadOperation.allowSceneActivation = false;

			if (transitionView != null)
			{		
				this.m_transitionView = transitionView;
				m_currentState = State.ShowingTransition;
				// Without a view the state never leaves Idle, and activation is re-enabled at
				// once.
				yield return GlobalDirector.ExecuteCoroutine(this.m_transitionView.Show());
			}

			sceneLoadOperation.allowSceneActivation = true;
			yield return new WaitUntil (() => sceneLoadOperation.isDone == true);

			// Finds active LocalDirectors in every loaded scene, not only the new one, so
			// directors of additive or persistent scenes are initialised too.
			var directors = GameObject.FindObjectsOfType<LocalDirector>();
			foreach (var director in directors)
			{
				director.Initialise();
			}

			if (this.m_transitionView != null)
			{	
				m_currentState = State.HidingTransition;
			}
			
			// Here the callback runs before the directors are ready, whereas LoadSceneCoroutine
			// calls it only after they are.
			if (onSceneLoaded != null)
				onSceneLoaded();
		
			yield return GlobalDirector.ExecuteCoroutine(WaitForDirectors(directors));

			if (this.m_transitionView != null)
			{
				yield return GlobalDirector.ExecuteCoroutine(this.m_transitionView.Hide());
			}

			// Idle is restored only after Hide finishes, so CurrentState shows whether a
			// transition is still in progress.
			m_currentState = State.Idle;
		}

		protected IEnumerator WaitForDirectors(LocalDirector[] directors)
		{
			// Waits on each director in turn, so the whole wait ends when the slowest is ready; if
			// any director never becomes ready, the wait never ends.
			if(directors.Length > 0)
			{
				foreach(var director in directors)
				{
					yield return new WaitUntil(() => director.IsReady());
				}	
			}
			else
			{
				// An empty array only warns, letting the load finish.
				Debug.LogWarning("No directors found in scene");
			}
		}

		/// <summary>
		/// Serves plain and additive loads; unlike the transition path it does not call Initialise
		/// and only waits for IsReady.
		/// </summary>
		protected IEnumerator LoadSceneCoroutine(string sceneName, LoadSceneMode loadSceneMode,  System.Action onSceneLoaded)
		{
			var loadOperation = SceneManager.LoadSceneAsync(sceneName, loadSceneMode);
			yield return new WaitUntil (() => loadOperation.isDone == true);
			
			var directors = GameObject.FindObjectsOfType<LocalDirector>();
			yield return GlobalDirector.ExecuteCoroutine(WaitForDirectors(directors));				

			if (onSceneLoaded != null)
				onSceneLoaded();
		}

		protected IEnumerator LoadSceneCoroutine(int sceneBuildIndex, LoadSceneMode loadSceneMode,  System.Action onSceneLoaded)
		{
			var loadOperation = SceneManager.LoadSceneAsync(sceneBuildIndex, loadSceneMode);
			yield return new WaitUntil (() => loadOperation.isDone == true);
			
			var directors = GameObject.FindObjectsOfType<LocalDirector>();
			yield return GlobalDirector.ExecuteCoroutine(WaitForDirectors(directors));				

			if (onSceneLoaded != null)
				onSceneLoaded();
		}
		
		protected IEnumerator UnloadSceneCoroutine(Scene scene, System.Action onSceneUnloaded)
		{
			AsyncOperation loadOperation = SceneManager.UnloadSceneAsync(scene);
			yield return new WaitUntil (() => loadOperation.isDone == true);

			if (onSceneUnloaded != null)
				onSceneUnloaded();
		}

		protected SceneTransitionView	m_transitionView;
		/// <summary>
		/// None is the default until OnCompleteInitialisation sets Idle.
		/// </summary>
		protected State 				m_currentState;
		protected NotificationService	m_notificationService;
    }
}
