using System;
using CoreFramework;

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

		#region Initialisers
		private DialogManager()
		{
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Shows the message and calls onResult with true when confirmed, false when closed with
		/// the close or back button. While a dialog is open the request is ignored, so a second
		/// back press does not replace the question on screen.
		/// </summary>
		public void ShowSelectDialog(string message, Action<bool> onResult)
		{
			GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
			if (dialogService.AreDialogsOpen())
			{
				return;
			}

			// Creates the shared dialogs if no scene has yet; it does nothing once they exist.
			dialogService.CreateDialogObjects();

			string title = GlobalDirector.Service<LocalisationService>().GetLocalisedText(MasterTextKeys.Categories.k_game, MasterTextKeys.Game.k_buttonQuit);
			dialogService.PushSingleButtonDialog(title, message, () => onResult(true), () => onResult(false));
		}
		#endregion
	}
}
