/*
 * Relays back-button presses from InputService to its own OnBackButtonPressed subscribers, after
 * first offering each press to the PSDK manager.
 */
using CoreFramework;

namespace Goth
{
	public sealed class BackButtonService : Service
	{
		public event System.Action OnBackButtonPressed;

		private InputService m_inputService;
		
		public override void OnCompleteInitialisation()
		{
			m_inputService = GlobalDirector.Service<InputService>();
			m_inputService.OnBackButtonPressed += OnBackButtonPressedInternal;
		}

		public override void OnUnregister()
		{
			m_inputService.OnBackButtonPressed -= OnBackButtonPressedInternal;
		}

		private void OnBackButtonPressedInternal()
		{
			// A true result from the PSDK manager ends handling here, so subscribers never see
			// that press.
			if (TabTale.Plugins.PSDK.PSDKMgr.Instance.OnBackPressed())
			{
				return;
			}

			OnBackButtonPressed.SafeInvoke();
		}
	}
}
