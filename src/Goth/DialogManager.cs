using System;
using CoreFramework;
using UnityEngine;

namespace Goth
{
	/// <summary>
	/// Asks the player a yes-or-no question, such as the quit confirmation on the landing screen,
	/// through the game's dialogs: the message shows in GothDialogService's single-button dialog,
	/// whose confirm button answers yes and whose close or back button answers no.
	/// </summary>
	public sealed class DialogManager
	{
		#region Static
		private static DialogManager s_instance;

		public static DialogManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new DialogManager();
				}
				return s_instance;
			}
		}
		#endregion

		#region Fields
		/// <summary>
		/// The answer still owed for the question on screen; null when none is open.
		/// </summary>
		private Action<bool> m_pendingResult = null;
		private SingleButtonDialog m_dialog = null;
		#endregion

		#region Initialisers
		private DialogManager()
		{
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Shows the message and calls onResult once: true when confirmed, false when closed any
		/// other way (the close or back button, or the dialog being dismissed from outside). While
		/// a question is open, another request is ignored, so a second back press does not replace
		/// the first question.
		/// </summary>
		public void ShowSelectDialog(string message, Action<bool> onResult)
		{
			if (m_pendingResult != null && m_dialog != null)
			{
				Debug.LogWarning("DialogManager: a select dialog is already open");
				return;
			}

			GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
			if (dialogService == null)
			{
				Debug.LogError("DialogManager: no GothDialogService to show the select dialog");
				return;
			}

			// Creates the shared dialogs if no scene has yet; it does nothing once they exist.
			dialogService.CreateDialogObjects();

			string title = GlobalDirector.Service<LocalisationService>().GetLocalisedText(MasterTextKeys.Categories.k_game, MasterTextKeys.Game.k_buttonQuit);

			// Set before the push, since the dialog answers through these callbacks.
			m_pendingResult = onResult ?? (result => { });
			m_dialog = dialogService.PushSingleButtonDialog(title, message, OnConfirmed, OnCancelled);
			if (m_dialog == null)
			{
				m_pendingResult = null;
				Debug.LogError("DialogManager: the single button dialog could not be shown");
				return;
			}

			m_dialog.m_onDialogDismissedEvent -= OnDialogDismissed;
			m_dialog.m_onDialogDismissedEvent += OnDialogDismissed;
		}
		#endregion

		#region Private Methods
		private void OnConfirmed()
		{
			Answer(true);
		}

		private void OnCancelled()
		{
			Answer(false);
		}

		/// <summary>
		/// A dismissal that passed neither button (the dialog service closing all dialogs) still
		/// owes an answer: no.
		/// </summary>
		private void OnDialogDismissed(DialogView dialogView)
		{
			dialogView.m_onDialogDismissedEvent -= OnDialogDismissed;
			Answer(false);
		}

		private void Answer(bool result)
		{
			if (m_pendingResult == null)
			{
				return;
			}

			// Cleared first, so the answer can ask a new question.
			Action<bool> onResult = m_pendingResult;
			m_pendingResult = null;
			if (m_dialog != null)
			{
				m_dialog.m_onDialogDismissedEvent -= OnDialogDismissed;
				m_dialog = null;
			}

			onResult(result);
		}
		#endregion
	}
}
