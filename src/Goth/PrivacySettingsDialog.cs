/*
 * Shows privacy settings with a personalised-ads toggle and texts that hold links. The toggle is
 * loaded from PsdkService when the dialog is presented and written back when it is dismissed.
 * Clicks go through OnPointerClick, which finds the link under the pointer across the text list
 * and acts on its ID.
 */
using UnityEngine;
using DG.Tweening;
using CoreFramework;
using TMPro;
using UnityEngine.UI;

namespace Goth
{
	public sealed class PrivacySettingsDialog : GothDialogView
	{
		[SerializeField]
		private ToggleButtonUIView	m_personalizedAdsToggle		= null;
		[SerializeField]
		private TMP_Text[]			m_texts						= null;
		
		public override void TriggerDismiss()
		{
			m_audioService.Play2DSound("ButtonSelect_Negative");
			base.TriggerDismiss();
		}

		public void OnPointerClick()
		{
			string id = GetHyperlinkId();

			// A null ID, meaning no link is under the pointer, matches no case, so the click does
			// nothing.
			switch (id)
			{
				case "privacy_policy":
					m_audioService.Play2DSound("ButtonSelect_Positive");
					Application.OpenURL( "https://publisher.example/privacy_policy_none_multiview.html" );
					break;

				case "terms_of_use":
					m_audioService.Play2DSound("ButtonSelect_Positive");
					Application.OpenURL( "https://publisher.example/terms_of_use_none_multiview.html" );
					break;

				case "forget_me":
					// The base dismiss is called rather than the override, so only the positive
					// sound plays before the forget-me dialog is pushed.
					m_audioService.Play2DSound("ButtonSelect_Positive");
					// Dismiss and launch forget me dialog
					base.TriggerDismiss();
					GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
					dialogService.PushForgetMeDialog();
					break;
			}
		}

		protected override void OnPresenting()
		{
			bool arePersonalizedAdsAccepted = MonoSingleton<PsdkService>.Instance.ArePersonalizedAdsAccepted();
			m_personalizedAdsToggle.SetState( arePersonalizedAdsAccepted );
		}

		/// <summary>
		/// This also runs on the forget-me path, so the toggle's state is passed to PsdkService
		/// even when it was not changed.
		/// </summary>
		protected override void OnDismissing()
		{
			if ( m_personalizedAdsToggle.GetToggleState() )
			{
				MonoSingleton<PsdkService>.Instance.AcceptPersonalizedAds();
			}
			else
			{
				MonoSingleton<PsdkService>.Instance.RejectPersonalizedAds();
			}
		}

		private string GetHyperlinkId()
		{
			for ( int i = 0; i < m_texts.Length; ++i )
			{
				var textComponent = m_texts[i];

				// Texts are tested in array order, and the first one with a link under the mouse
				// position wins.
				int linkIndex = TMP_TextUtilities.FindIntersectingLink( textComponent, Input.mousePosition, null );
				if ( linkIndex != -1 ) // Test was successful.
				{
					TMP_LinkInfo linkInfo = textComponent.textInfo.linkInfo[linkIndex];
					return linkInfo.GetLinkID();
				}
			}

			return null;
		}

		protected override void Awake()
		{
			base.Awake();

			// Allow clickables ('privacy_policy', etc) in texts
			for ( int i = 0; i < m_texts.Length; ++i )
			{
				var textComponent = m_texts[i];
				textComponent.raycastTarget = false;
			}
		}

	}
}
