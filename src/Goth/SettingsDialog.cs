/*
 * Runs the settings screen. Initialise fetches services and wires the four toggles, Refresh loads
 * their states from GothSettingsService, and each toggle handler applies its change to audio or
 * input and stores it. Restoring purchases is a timed flow: a loading dialog is shown, and
 * OnRestoreComplete runs either from the IAP callback or from Update after the timeout, then shows
 * the result. The loading dialog is removed when that result dialog closes or when settings are
 * dismissed.
 */
using UnityEngine;
using DG.Tweening;
using CoreFramework;
using MoreMountains.CorgiEngine;

namespace Goth
{
	public sealed class SettingsDialog : GothDialogView
	{
		[SerializeField]
		private ToggleButtonUIView	m_toggleMusic			= null;
		[SerializeField]
		private ToggleButtonUIView	m_toggleSound			= null;
		[SerializeField]
		private ToggleButtonUIView	m_toggleControlsArrows	= null;
		[SerializeField]
		private ToggleButtonUIView	m_toggleControlsJoystick= null;

		private GothDialogService		m_dialogService			= null;
		private GothSettingsService		m_settingsService		= null;
		private IAPService				m_iapService			= null;
		private LocalisationService		m_localisationService	= null;
		private LocationService			m_locationService		= null;

		private LoadingDialog			m_loadingDialog			= null;

		/// <summary>
		/// Position reached in k_debugUnlockCode. It resets to zero on a wrong tap or a completed
		/// code.
		/// </summary>
		private int						m_debugCheckCurrentIndex		= 0;
		private readonly int[]			k_debugUnlockCode				= new int[] {0, 2, 3, 3, 0, 1, 2, 3};

		/// <summary>
		/// Blocks a second restore while one is pending. It is cleared only in OnRestoreComplete.
		/// </summary>
		private bool					m_restoring				= false;
		private const float				k_restorationWaitTime	= 15f;
		/// <summary>
		/// This deadline uses Time.realtimeSinceStartup, which keeps counting when Time.timeScale
		/// is zero, so the timeout still fires then.
		/// </summary>
		private float					m_restorationWaitEndTime= 0;

		[SerializeField]
		private GameObject				m_bottomButtonsPannel				= null;
		[SerializeField]
		private GameObject				m_buttonPrivacySettings				= null;
		[SerializeField]
		private GameObject				m_buttonRestorePurchasesBottom				= null;

		protected override void Awake()
		{
			base.Awake();
			m_buttonRestorePurchasesBottom.SetActive(false);
		}

		
		private void Update()
		{
			if ( m_restoring )
			{
				// For example, a restore started at 100 s reaches its deadline at 115 s, and the
				// first frame after that reports failure. The unsubscribe in OnRestoreComplete
				// keeps a late IAP result from running it again.
				if ( Time.realtimeSinceStartup > m_restorationWaitEndTime )
				{
					OnRestoreComplete( false );	// Timed out
				}
			}
		}

		protected override void OnDismissing()
		{
			DismissLoadingDialog();
		}

		public override void TriggerDismiss()
		{
			m_audioService.Play2DSound("ButtonSelect_Negative");
			base.TriggerDismiss();
		}

		public void Initialise()
		{
			m_settingsService		= GlobalDirector.Service<GothSettingsService>();
			m_iapService			= GlobalDirector.Service<IAPService>();
			m_dialogService			= GlobalDirector.Service<DialogService>() as GothDialogService;
			m_localisationService	= GlobalDirector.Service<LocalisationService>();
            m_locationService       = GlobalDirector.Service<LocationService>();

			m_toggleMusic.OnToggled					+= OnMusicToggled;
			m_toggleSound.OnToggled					+= OnSoundToggled;
			m_toggleControlsArrows.OnToggled		+= OnControlsArrowsToggled;
			m_toggleControlsJoystick.OnToggled		+= OnControlsJoystickToggled;
		}

		public void Refresh()
		{
			// Setting true without a callback first gives SetState a fixed starting point before
			// the stored value is applied.
			m_toggleMusic.SetStateNoCallback(true);
			m_toggleMusic.SetState(m_settingsService.m_musicEnabled);

			m_toggleSound.SetStateNoCallback(true);
			m_toggleSound.SetState(m_settingsService.m_sfxEnabled);

			// Only one controls toggle is on at a time. A value other than Arrows or Joystick logs
			// an error and leaves both toggles as they were.
			if (m_settingsService.m_movementControls == InputManager.MovementControls.Arrows )
			{
				m_toggleControlsArrows.SetStateNoCallback(true);
				m_toggleControlsJoystick.SetStateNoCallback(false);
			}
			else if (m_settingsService.m_movementControls == InputManager.MovementControls.Joystick )
			{
				m_toggleControlsArrows.SetStateNoCallback(false);
				m_toggleControlsJoystick.SetStateNoCallback(true);
			}
			else
			{
				Debug.LogErrorFormat("Unhandled MovementControls format: {0}", m_settingsService.m_movementControls.ToString());
			}
			
			if ( MonoSingleton<PsdkService>.Instance.ShouldShowPrivacySettings() )
			{
				m_buttonPrivacySettings.SetActive( true );
			}
			else
			{
				m_buttonPrivacySettings.SetActive( false );
			}
		}

		public void TriggerTermsOfUse()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive");
			Application.OpenURL( "https://publisher.example/terms_of_use_none_multiview.html" );
		}

		public void TriggerPrivacyPolicy()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive");
			Application.OpenURL( "https://publisher.example/privacy_policy_none_multiview.html" );
		}

		public void TriggerRateUs()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive");
			RateService rateService = GlobalDirector.Service<RateService>();
			rateService.TryShowRateUs();
			TriggerDismiss();
		}

		public void TriggerMoreApps()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive");
            m_locationService.TryShowLocation("moreApps");
		}

		public void TriggerPrivacySettings()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive");

			// Dismiss and launch privacy settings dialog
			TriggerDismiss();
			m_dialogService.PushPrivacySettingsDialog();
		}

		public void TriggerCredits()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive");
			Debug.LogWarning("TODO: Show credits");
		}

		public void TriggerRestorePurchases()
		{
			m_audioService.Play2DSound("ButtonSelect_Positive");

			// A tap while a restore is pending only plays the sound. The timer and loading dialog
			// from the first tap stay in place.
			if ( !m_restoring )
			{
				m_restoring = true;
				m_restorationWaitEndTime = Time.realtimeSinceStartup + k_restorationWaitTime;
				m_loadingDialog = m_dialogService.PushLoadingDialog();
				// Subscribing before RestorePurchases is called means a result reported during
				// that call is still caught.
				m_iapService.OnRestorePurchasesComplete += OnRestoreComplete;
				m_iapService.RestorePurchases();
			}
		}

		public void TriggerDebugSectorClicked(int sectorID)
		{
			// For example, taps 0 and 2 move the index to 2. A tap of 0 then fails the check
			// against 3 and resets the index to 0 without counting as a new start, so the full
			// code has to be entered again.
			if ( k_debugUnlockCode[m_debugCheckCurrentIndex] == sectorID ) // The code is being entered in order
			{
				m_debugCheckCurrentIndex++;

				// After the eighth correct tap the tools state flips and the index returns to 0,
				// so entering the code again flips it back.
				if ( m_debugCheckCurrentIndex == k_debugUnlockCode.Length ) // Code is right
				{
					m_settingsService.ToggleDebugToolsState();
					m_debugCheckCurrentIndex = 0;
				}
			}
			else // Sector is out of order, reset current index
			{
				m_debugCheckCurrentIndex = 0;
			}
		}

		private void OnMusicToggled(bool state)
		{
			const int k_channelMusic = (int)AudioChannels.Music;

			if (state)
			{
				m_audioService.UnmuteChannel(k_channelMusic);
			}
			else
            {
				m_audioService.MuteChannel(k_channelMusic);
            }
			m_audioService.Play2DSound("SwitchClick");
			m_settingsService.EnableMusic(state);
		}

		private void OnSoundToggled(bool state)
		{
			const int k_channel2D = 29;

			if (state)
			{
				m_audioService.UnmuteChannel(k_channel2D);
				// The click is played only when turning sound on, after the channel is unmuted.
				m_audioService.Play2DSound("SwitchClick");
			}
			else
			{
				m_audioService.MuteChannel(k_channel2D);
			}

			m_settingsService.EnableSfx(state);
		}

		private void OnControlsArrowsToggled(bool state)
		{
			if ( state )
			{
				m_settingsService.SetMovementControls( InputManager.MovementControls.Arrows );
			}
			else
			{
				m_settingsService.SetMovementControls( InputManager.MovementControls.Joystick );
			}
			// The other toggle is set without its callback, so OnControlsJoystickToggled does not
			// run and set the controls back in turn. The two toggles end opposite.
			m_toggleControlsJoystick.SetStateNoCallback( !state );
			m_audioService.Play2DSound("SwitchClick");
		}

		private void OnControlsJoystickToggled(bool state)
		{
			if ( state )
			{
				m_settingsService.SetMovementControls( InputManager.MovementControls.Joystick );
			}
			else
			{
				m_settingsService.SetMovementControls( InputManager.MovementControls.Arrows );
			}
			m_toggleControlsArrows.SetStateNoCallback( !state );
			m_audioService.Play2DSound("SwitchClick");
		}

		private void OnRestoreComplete( bool result )
		{
			m_restoring = false;
			m_iapService.OnRestorePurchasesComplete -= OnRestoreComplete;

			// Both the confirm and the dismiss action of the result dialog remove the loading
			// dialog, so it stays up under the result until the user closes it.
			string titleMessage = string.Empty;
			string bodyMessage = string.Empty;

			if ( result )
			{
				titleMessage = m_localisationService.GetLocalisedText("Store", "RestorePurchaseSuccessTitle");
				bodyMessage = m_localisationService.GetLocalisedText("Store", "RestorePurchaseSuccessBody");
			}
			else
			{
				titleMessage = m_localisationService.GetLocalisedText("Store", "RestorePurchaseFailedTitle");
				bodyMessage = m_localisationService.GetLocalisedText("Store", "RestorePurchaseFailedBody");
			}

			// Open dialog and let the user know the result of the action
			m_dialogService.PushSingleButtonDialog( titleMessage, 
													bodyMessage, 
													() => DismissLoadingDialog(), 
													() => DismissLoadingDialog() );
		}

		private void DismissLoadingDialog()
		{
			// The null check and reset make repeat calls, from the result dialog and from
			// OnDismissing, do nothing after the first.
			if ( m_loadingDialog != null )
			{
				m_dialogService.DismissDialog( m_loadingDialog );
				MonoBehaviour.Destroy( m_loadingDialog.gameObject );
				m_loadingDialog = null;
			}
		}

	}
}
