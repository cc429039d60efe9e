using UnityEngine;
using CoreFramework;

namespace Goth
{
	public sealed class SplashSceneView : MonoBehaviour
	{
		[SerializeField]
		private AgeGateUIView m_ageGateView;
		public AgeGateUIView AgeGateUIView { get { return m_ageGateView; } }

		private void Awake()
		{
			// Hidden by default; the controller shows the gate only when it has not been passed.
			ShowAgeGate(false);
		}

		/// <summary>
		/// Turn the age gate on or off
		/// </summary>
		/// <param name="show"></param>
		public void ShowAgeGate(bool show)
		{
			m_ageGateView.gameObject.SetActive(show);
		}

	}
}
