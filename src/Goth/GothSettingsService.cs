/*
 * Holds the player's persisted settings and converts them to a JSON dictionary and back. Each
 * setter changes one value and calls Save(false). Deserialize also passes the music and
 * sound-effect flags to the audio service as mute or unmute calls. OnCompleteInitialisation must
 * run first, because SetPlayerAge reads the cached year and Deserialize uses the cached audio
 * service.
 */
using System.Collections.Generic;
using UnityEngine;
using CoreFramework.Json;
using MoreMountains.CorgiEngine;
using System;
using TabTale.Plugins.PSDK;

using CoreFramework;

namespace Goth
{
	/// <summary>
	/// Service to manage data to persist for players settings
	/// </summary>
	public sealed class GothSettingsService : SettingsService
	{
		/// <summary>
		/// Serialize writes each setting under one of these keys and Deserialize reads it back by
		/// the same key; renaming a key makes stored values fall back to their defaults.
		/// </summary>
		private const string k_keyMovementControls = "MovementControls";
		private const string k_keyMusicEnabled = "MusicEnabled";
		private const string k_keySfxEnabled = "SfxEnabled";
		private const string k_keyYearOfBirth = "YearOfBirth";
		private const string k_keyDebugToolsEnabled = "DebugToolsEnabled";

		/// <summary>
		/// Audio channel numbers must match those used by the audio setup.
		/// </summary>
		private const int k_musicChannel = (int)AudioChannels.Music;
		/// <summary>
		/// The single channel index that is muted or unmuted for sound effects, alongside the music
		/// channel.
		/// </summary>
		private const int k_sfxChannels = 29;


		/// <summary>
		/// SetMovementControls raises this with the new scheme before the settings are saved.
		/// </summary>
		public event ControlSchemeDelegate OnControlSchemeChanged;
		public delegate void ControlSchemeDelegate(InputManager.MovementControls controlScheme);

		// Player movement preference
		public InputManager.MovementControls m_movementControls { get; private set; }
		public int m_yearOfBirth { get; private set; }
		public bool m_musicEnabled { get; private set; }
		public bool m_sfxEnabled { get; private set; }
		public bool m_debugToolsEnabled { get; private set; }

		public override void OnCompleteInitialisation()
		{
			base.OnCompleteInitialisation();
			// Cached once here; SetPlayerAge derives the birth year from it.
			m_currentYear = System.DateTime.UtcNow.Year;
			// This direct cast throws InvalidCastException if the registered AudioService is not a
			// GothAudioService.
			m_audioService = (GothAudioService)GlobalDirector.Service<AudioService>();
			m_notificationService = GlobalDirector.Service<NotificationService>();
		}


		// ------------------------------
		// Updating player settings
		/// <summary>
		/// Set the new movement controls type
		/// </summary>
		/// <param name="movementControls"></param>
		public void SetMovementControls(InputManager.MovementControls movementControls)
		{
			m_movementControls = movementControls;
			if (OnControlSchemeChanged != null)
			{
				OnControlSchemeChanged.Invoke(m_movementControls);
			}
			Save(false);
		}

		public void SetPlayerAge(int playerAge)
		{
			// Negative ages count as positive, so an age of -8 and an age of 8 both give the
			// current year minus 8. The result also goes to the PSDK audience when one exists; the
			// local value is saved either way.
			m_yearOfBirth = m_currentYear - Mathf.Abs(playerAge);			
			IPsdkAudience audiance = PSDKMgr.Instance.GetAudience();
			if (audiance != null)
			{
				audiance.SetBirthYear(m_yearOfBirth);
			}
			Save(false);
		}

		public void EnableMusic(bool enabled)
		{
			m_musicEnabled = enabled;
			Save(false);
		}

		public void EnableSfx(bool enabled)
		{
			m_sfxEnabled = enabled;
			Save(false);
		}

		public void ToggleDebugToolsState()
		{
			m_debugToolsEnabled = !m_debugToolsEnabled;
			AudioService audioService = GlobalDirector.Service<AudioService>();
			audioService.Play2DSound("PremiumCurrency");
			m_notificationService.PostNotification(GothNotifications.k_debugMenuToggled);
			Save(false);
		}

		public override void ClearData()
		{
			// Only the movement scheme is reset, to Arrows; the other settings keep their values.
			m_movementControls = InputManager.MovementControls.Arrows;
		}



		public override object Serialize()
		{
			var data = new JsonDictionary();
			data[k_keyMovementControls] = m_movementControls;
			data[k_keyYearOfBirth] = m_yearOfBirth;
			data[k_keyMusicEnabled] = m_musicEnabled;
			data[k_keySfxEnabled] = m_sfxEnabled;
			data[k_keyDebugToolsEnabled] = m_debugToolsEnabled;
			return data;
		}

		public override void Deserialize(object data)
		{
			Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);
			m_movementControls = JsonWrapper.AsEnum<InputManager.MovementControls>(JsonWrapper.GetValueOrDefault(dictionary, k_keyMovementControls, InputManager.MovementControls.Arrows));
			// A missing entry defaults to the current UTC year, the same value SetPlayerAge gives
			// for an age of 0. Music and sound effects default to on, and debug tools default to
			// off.
			m_yearOfBirth = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(dictionary, k_keyYearOfBirth, System.DateTime.UtcNow.Year));
			m_musicEnabled = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(dictionary, k_keyMusicEnabled, true));
			m_sfxEnabled = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(dictionary, k_keySfxEnabled, true));
			m_debugToolsEnabled = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(dictionary, k_keyDebugToolsEnabled, false));
			// Update audio channel settings
			if (m_musicEnabled)
			{
				m_audioService.UnmuteChannel(k_musicChannel);
			}
			else
			{
				m_audioService.MuteChannel(k_musicChannel);
			}
			if (m_sfxEnabled)
			{
				m_audioService.UnmuteChannel(k_sfxChannels);
			}
			else
			{
				m_audioService.MuteChannel(k_sfxChannels);
			}

		}
		private int m_currentYear;
		private GothAudioService m_audioService;
		private NotificationService m_notificationService;
	} // GothSettingsService
} // Goth
