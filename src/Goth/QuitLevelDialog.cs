using UnityEngine;

namespace Goth
{
	public sealed class QuitLevelDialog : GothDialogView
	{
		public delegate void QuitDelegate(QuitLevelDialog dialogView);
		
		public event QuitDelegate OnQuitConfirmed;
		public event QuitDelegate OnQuitCancelled;


		/// <summary>
		/// Every dismissal reports a cancel, including the one that follows a confirmed quit.
		/// </summary>
		public override void TriggerDismiss()
		{
			base.TriggerDismiss();

			if ( OnQuitCancelled != null )
			{
				OnQuitCancelled( this );
			}
		}

		public void ConfirmQuit()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive");

			// Analytics
			m_analyticsService.LogParameter("UIAction", "click");
			string nameItem = "quit";
			m_analyticsService.LogParameter("UIName", nameItem);
			// Yields "popupLevelQuit_quit".
			string locationItem = string.Format("{0}_{1}", "popupLevelQuit", nameItem);
			m_analyticsService.LogParameter("UILocation", locationItem);
			m_analyticsService.LogParameter("UIType", "button"); //can be: button, toggle, checkbox, dragdrop, tab, long press, closeButton, joystick, doubleButton)
			m_analyticsService.LogEvent("uiInteraction");

			// Confirm listeners run before dismissal, and TriggerDismiss then also raises
			// OnQuitCancelled, so a quit raises both events.
			if (OnQuitConfirmed != null)
            {
                OnQuitConfirmed(this);
            }
			TriggerDismiss();
		}

		public void CancelQuit()
		{
			m_audioService.Play2DSound("ButtonSelect_Negative");

			// Analytics
			m_analyticsService.LogParameter("UIAction", "click");
			string nameItem = "resume";
			m_analyticsService.LogParameter("UIName", nameItem);
			string locationItem = string.Format("{0}_{1}", "popupLevelQuit", nameItem);
			m_analyticsService.LogParameter("UILocation", locationItem);
			m_analyticsService.LogParameter("UIType", "button"); //can be: button, toggle, checkbox, dragdrop, tab, long press, closeButton, joystick, doubleButton)
			m_analyticsService.LogEvent("uiInteraction");

			// Raises OnQuitCancelled here and dismisses through the base, so it is raised once.
			if (OnQuitCancelled != null)
			{
				OnQuitCancelled(this);
			}
			base.TriggerDismiss();
		}

	}
}
