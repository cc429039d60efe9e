using CoreFramework;

namespace Goth
{
/// <summary>
	/// View for the GothDialog_ForgetMe.
	/// </summary>
	public sealed class ForgetMeDialog : GothDialogView
    {
        /// <summary>
		/// Triggered when the player presses OK
		/// </summary>
		public void TriggerConfirm()
        {
			m_audioService.Play2DSound("ButtonSelect_Positive");
            // Dismissing before the request lets the confirmation dialog be pushed once this one
            // starts closing.
            TriggerDismiss();
            // The data-deletion request is sent before the follow-up dialog is shown.
            MonoSingleton<PsdkService>.Instance.ForgetUser();
            GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            dialogService.PushForgetMeRequestSentDialog();
        }

		/// <summary>
		/// Triggered when the player back selects this dialog
		/// </summary>
		public void TriggerCancel()
        {
			m_audioService.Play2DSound("ButtonSelect_Negative");
            TriggerDismiss();
        }
    }
}
