/*
 * Base for scene transition overlays: Show activates the GameObject before its Showing animation,
 * since coroutines cannot start on inactive objects, and Hide deactivates it afterwards.
 */
using System.Collections;

namespace CoreFramework
{
	public abstract class SceneTransitionView : UnityEngine.MonoBehaviour 
	{
		public IEnumerator Hide()
		{
			yield return StartCoroutine(Hiding());
			gameObject.SetActive(false);
		}

		public IEnumerator Show()
		{
			gameObject.SetActive(true);
			yield return StartCoroutine(Showing());
		}

		abstract public IEnumerator Hiding();
		abstract public IEnumerator Showing();
	}
}
