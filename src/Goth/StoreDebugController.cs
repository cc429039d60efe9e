/*
 * Runs a store debug panel: a button whose visibility follows the settings service's debug-tools
 * flag, and a panel showing the IAP service state and the most recent logged store messages.
 * Initialise must run before the button, the panel or the debug-menu notification is used, because
 * it fetches the services that Refresh and OnDebugMenuToggled read. LogMsg is static and writes to
 * a shared list, so messages logged before any controller exists still appear on the next Refresh.
 */
namespace Goth
{
	using UnityEngine;
	using UnityEngine.Purchasing;
	using TMPro;
	using CoreFramework;
	using System.Text;
	using System.Collections.Generic;

	public sealed class StoreDebugController : MonoBehaviour
	{
		private const string k_formatState = "State: {0}";
		private const string k_formatError = "Error: {0}";
		/// <summary>
		/// Cap on retained messages: with 10 already stored, logging another removes the oldest
		/// first, so the list stays at 10.
		/// </summary>
		private const int k_maxMsgs = 10;

		[SerializeField]
		private GameObject m_debugButton = null;

		[SerializeField]
		private GameObject m_debugPanel = null;

		[SerializeField]
		private TMP_Text m_stateText = null;

		[SerializeField]
		private TMP_Text m_errorText = null;

		private IAPService m_iapService = null;
		private NotificationService m_notificationService = null;
		private GothSettingsService m_settingsService = null;
		/// <summary>
		/// Static, so every instance and the static LogMsg share the same message history.
		/// </summary>
		private static List<string> s_msgs = new List<string>();

		void Awake()
		{
			m_debugButton.SetActive(false);
			m_debugPanel.SetActive(false);
		}

		public void OnDestroy()
		{			
			// Guards the case where the object is destroyed without Initialise having registered
			// the observer.
			if (m_notificationService != null)
			{
				m_notificationService.RemoveObserver(OnDebugMenuToggled);
				m_notificationService = null;
			}
		}

		public void Initialise()
		{
			var notificationService = GlobalDirector.Service<NotificationService>();
			notificationService.AddObserver(GothNotifications.k_debugMenuToggled, OnDebugMenuToggled);
			m_notificationService = notificationService;

			m_iapService = GlobalDirector.Service<IAPService>();
			m_settingsService = GlobalDirector.Service<GothSettingsService>();
			m_debugButton.SetActive(m_settingsService.m_debugToolsEnabled);

			Refresh();
		}

		public void OnDebugButtonPressed()
		{
			TogglePanel();
		}

		public static void LogMsg( string error )
		{
			error = string.Format(k_formatError, error);
			Debug.LogWarning( error );

			// Drops from the front, so the list keeps the newest messages in arrival order.
			while( s_msgs.Count >= k_maxMsgs )
			{
				s_msgs.RemoveAt( 0 );
			}

			s_msgs.Add(error);
		}

		private void TogglePanel()
		{
			var shouldOpen = (m_debugPanel.activeSelf == false);

			m_debugPanel.SetActive( shouldOpen );

			// The panel is only filled when it opens, so messages logged while it is open appear
			// after it is closed and reopened.
			if( shouldOpen )
			{
				Refresh();
			}
		}

		private void Refresh()
		{
			m_stateText.text = string.Format( k_formatState, m_iapService.GetState().ToString() );

			var sb = new StringBuilder();
			foreach( var msg in s_msgs )
			{
				sb.Append( msg );
				sb.Append( "\n" );
			}

			m_errorText.text = sb.ToString();
		}

		private void OnDebugMenuToggled(Notification notification)
		{
			// Re-reads the setting rather than the notification's contents, so the button matches
			// whatever the flag is now.
			m_debugButton.SetActive(m_settingsService.m_debugToolsEnabled);
		}		
	}
}
