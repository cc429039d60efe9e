/*
 * Shows the rate-us prompt with a do-not-show toggle. The toggle's value is held in m_doNotShow
 * and handed to RateService when the dialog is closed through TriggerDismiss. Initialise must run
 * first, because TriggerDismiss uses the rate service it fetches.
 */
using UnityEngine;
using DG.Tweening;
using CoreFramework;

namespace Goth
{
	public sealed class RateUsDialog : GothDialogView
	{
		[SerializeField]
		private ToggleButtonUIView	m_doNotShowToggle			= null;

		private bool				m_doNotShow					= false;
		private RateService			m_rateService				= null;

		private BackButtonService	m_backButtonService			= null;

		protected override void Awake()
		{
			base.Awake();

			// Add back button service
			m_backButtonService = GlobalDirector.Service<BackButtonService>();
			m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;
		}

		protected override void OnDismissing()
		{
			// Toggle callback
			m_doNotShowToggle.OnToggled -= ToggleDoNotShow;
		}
		/// <summary>
		/// Subscribing here and unsubscribing in OnDismissing keeps one toggle handler per
		/// presentation, so repeated pushes don't stack click sounds.
		/// </summary>
		protected override void OnPresenting()
		{
			// False by default
			m_doNotShow = false;
			m_doNotShowToggle.SetState(false);

			// Toggle callback
			m_doNotShowToggle.OnToggled += ToggleDoNotShow;
		}

		public override void TriggerDismiss()
		{
			m_rateService.SetDoNotShow(m_doNotShow);

			base.TriggerDismiss();
		}

		public void Initialise()
		{
			m_rateService  = GlobalDirector.Service<RateService>();
			m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
		}

		public void OnLaterPressed()
		{
			m_audioService.Play2DSound( "ButtonSelect_Negative" );
			TriggerDismiss();
		}

		public void OnConfirmPressed()
		{
			m_rateService.Rate();
			m_audioService.Play2DSound( "ButtonSelect_Positive" );
			TriggerDismiss();
		}

		private void ToggleDoNotShow(bool state)
		{
			m_doNotShow = state;
			m_audioService.Play2DSound( "SwitchClick" );
		}

		/// <summary>
		/// Calls the base dismiss directly, so a back press closes the prompt without passing the
		/// toggle value to SetDoNotShow.
		/// </summary>
		protected override void OnBackButtonPressed()
		{
			base.TriggerDismiss();
		}

		private void OnDestroy()
		{
			m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
		}
	}
}
