using CoreFramework;
using UnityEngine;

namespace Goth
{
	/// <summary>
	/// Creates dialogs from their prefabs, "Prefabs/Dialogs/&lt;name&gt;", each holding the DialogView
	/// of the same name. A dialog is created hidden and placed on the dialog service's persistent
	/// canvas, so it survives scene loads until its owner destroys it, and initialised with the
	/// dialog service; pushing it on the dialog service shows it.
	/// </summary>
	public sealed class DialogFactory : Factory
	{
		#region Constants
		private const string k_prefabPathDialogs = "Prefabs/Dialogs/";
		#endregion

		#region Public Methods
		/// <summary>
		/// Returns the new dialog's view; callers cast it to the dialog's own type. A missing
		/// prefab, or one with no DialogView, is logged and gives null.
		/// </summary>
		public DialogView CreateDialog(string dialogName)
		{
			string path = k_prefabPathDialogs + dialogName;
			GameObject prefab = ResourceUtils.Load<GameObject>(path);
			if (prefab == null)
			{
				Debug.LogErrorFormat("DialogFactory: no dialog prefab at '{0}'", path);
				return null;
			}

			GameObject dialogObject = InstantiateOnDialogCanvas(prefab);
			dialogObject.name = dialogName;

			DialogView dialogView = dialogObject.GetComponent<DialogView>();
			if (dialogView == null)
			{
				Debug.LogErrorFormat("DialogFactory: the prefab at '{0}' has no DialogView", path);
				Object.Destroy(dialogObject);
				return null;
			}

			// Ready before its first push (its back-button and refresh handlers use the service),
			// and hidden until pushed.
			GlobalDirector.Service<DialogService>().InitialiseDialog(dialogView);
			dialogView.HideDialog();
			return dialogView;
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Parents the dialog under the dialog canvas, or keeps it across scene loads on its own
		/// when there is no canvas (the dialog service parents it when it is pushed).
		/// </summary>
		private GameObject InstantiateOnDialogCanvas(GameObject prefab)
		{
			DialogService dialogService = GlobalDirector.Service<DialogService>();
			Transform container = (dialogService != null) ? dialogService.DialogContainer : null;

			GameObject dialogObject;
			if (container != null)
			{
				dialogObject = ResourceUtils.InstantiateGameObject(prefab, container);
			}
			else
			{
				dialogObject = ResourceUtils.InstantiateGameObject(prefab);
				Object.DontDestroyOnLoad(dialogObject);
			}
			return dialogObject;
		}
		#endregion
	}
}
