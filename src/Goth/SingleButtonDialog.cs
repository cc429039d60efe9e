/*
 * Shows a message with one confirm button and runs an optional action for each way it closes.
 * Confirm runs only the confirm action and closes through the base, skipping the dismiss action
 * and the negative sound. TriggerDismiss runs only the dismiss action.
 */
using System;
using CoreFramework;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Goth
{
	public sealed class SingleButtonDialog : GothDialogView
	{
		[SerializeField]
		private TextMeshProUGUI		m_textTitle		= null;
		[SerializeField]
		private TextMeshProUGUI		m_textBody		= null;

		private Action				m_confirmAction	= null;
		private Action				m_dismissAction	= null;

		protected override void Awake()
		{
			base.Awake();

			// Set cyrillic font if App uses it
			var fontAsset = GlobalDirector.Service<LanguageService>().GetCyrillicFont();

			if (fontAsset != null)
			{
				m_textTitle.font	= fontAsset;
				m_textBody.font		= fontAsset;
			}
		}

		public void Refresh(string titleMessage, string bodyMessage, Action confirmAction = null, Action dismissAction = null)
		{
			m_textTitle.text	= titleMessage;
			m_textBody.text		= bodyMessage;
			m_confirmAction		= confirmAction;
			m_dismissAction		= dismissAction;
		}

		public void Confirm()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive");

			// Invoke confirm action if not null
			m_confirmAction.SafeInvoke();
			// Cleared after running, so a second Confirm before the dialog is gone does not run it
			// again.
			m_confirmAction = null;

			base.TriggerDismiss();
		}

		public override void TriggerDismiss()
		{
			m_audioService.Play2DSound("ButtonSelect_Negative");

			// Invoke dismiss action if not null
			m_dismissAction.SafeInvoke();
			m_dismissAction = null;

			base.TriggerDismiss();
		}

		protected override void OnBackButtonPressed()
		{
			// A back press dismisses only when IsRevealed returns true; otherwise it is ignored.
			if (IsRevealed())
			{
				TriggerDismiss();
			}
		}
	}
}
