/*
 * Builds the splash scene controller from the scene's SplashSceneView once the director is
 * initialised.
 */
namespace Goth
{
	using CoreFramework;

	public sealed class SplashLocalDirector : LocalDirector
	{
		private SplashSceneController m_controller;

		protected override void StartInitialisedState()
		{
			var view = FindObjectOfType<SplashSceneView>();
			m_controller = new SplashSceneController(this, view);
		}
	}
}
