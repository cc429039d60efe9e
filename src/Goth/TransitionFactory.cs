using CoreFramework;
using UnityEngine;

namespace Goth
{
	/// <summary>
	/// Creates the full-screen scene transition view from its prefab. The view is kept across
	/// scene loads, since a transition starts in one scene and ends in the next; it starts hidden
	/// and shows itself when its Show coroutine runs.
	/// </summary>
	public sealed class TransitionFactory : Factory
	{
		#region Constants
		private const string k_prefabPathTransitionView = "Prefabs/UI/TransitionView";
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns a new transition view (a GothTransitionView in this game). Each call makes its
		/// own instance, owned by the caller. A missing prefab, or one with no
		/// SceneTransitionView, is logged and gives null.
		/// </summary>
		public SceneTransitionView CreateTransitionView()
		{
			GameObject prefab = ResourceUtils.Load<GameObject>(k_prefabPathTransitionView);
			if (prefab == null)
			{
				Debug.LogErrorFormat("TransitionFactory: no transition view prefab at '{0}'", k_prefabPathTransitionView);
				return null;
			}

			GameObject viewObject = ResourceUtils.InstantiateGameObject(prefab);
			Object.DontDestroyOnLoad(viewObject);

			SceneTransitionView transitionView = viewObject.GetComponent<SceneTransitionView>();
			if (transitionView == null)
			{
				Debug.LogErrorFormat("TransitionFactory: the prefab at '{0}' has no SceneTransitionView", k_prefabPathTransitionView);
				Object.Destroy(viewObject);
				return null;
			}

			// Hidden until shown: GothSceneService.IsTransitioning reads the object's active state.
			viewObject.SetActive(false);
			return transitionView;
		}
		#endregion
	}
}
