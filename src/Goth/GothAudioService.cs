/*
 * A game audio service. On initialisation it sets each channel's limit and volume from a table,
 * maps each mute mode to the channels it silences, and hooks the plugin event system's pause-music
 * event, which it unhooks on unregister. When that event asks to mute, it records which channels
 * were already muted and mutes everything; on unmute it restores only the others. App pause and
 * resume are forwarded as events after the base handling.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using TabTale.Plugins.Ads;
using TabTale.Plugins.PSDK;

namespace Goth
{
    public sealed class GothAudioService : AudioService
    {
        public event Action OnAudioPaused;
        public event Action OnAudioResume;

        public const float k_target3DAudioZ = 0f;
        public const float k_defaultMinDistance = 5f;
        public const float k_defaultMaxDistance = 500f;

        /// <summary>
        /// How a sound is placed; Positional sounds play in 3D at the position given.
        /// </summary>
        public enum AudioGroup
        {
            Positional
        }

        /// <summary>
        /// For each channel the first value is passed as the limit and the second as the volume;
        /// for example, Sfx gets 50 and Music plays at 0.6.
        /// </summary>
        private readonly Dictionary<AudioChannels, AudioChannelInfo> k_channelInfo = new Dictionary<AudioChannels, AudioChannelInfo>
        {
            { AudioChannels.UI, new AudioChannelInfo(10,1f) },
            { AudioChannels.Music, new AudioChannelInfo(2,.6f) },
            { AudioChannels.Sfx, new AudioChannelInfo(50,1f) },
            { AudioChannels.SfxLooped, new AudioChannelInfo(5,1f) },
            { AudioChannels.Ambient, new AudioChannelInfo(5,1f) }
        };

        /// <summary>
        /// Unmuted silences no channel, NoMusic silences only Music, and Muted silences every
        /// channel.
        /// </summary>
        private readonly Dictionary<AudioMuteMode, AudioChannels> k_muteMap = new Dictionary<AudioMuteMode, AudioChannels>
        {
            { AudioMuteMode.Unmuted, AudioChannels.None },
            { AudioMuteMode.NoMusic, AudioChannels.Music },
            { AudioMuteMode.Muted, AudioChannels.All },
        };

        /// <summary>
        /// Holds the IDs of channels that were muted before an external mute request, so that
        /// unmuting leaves them muted.
        /// </summary>
        private HashSet<int> m_cachedMutedChannels = new HashSet<int>();

        public AudioAdapter Play3DSound(string soundId, UnityEngine.Vector3 position, AudioGroup audioGroup)
        {
            return Play3DSound(soundId, position);
        }

        public override void OnCompleteInitialisation()
        {
            PsdkSingleton<PsdkEventSystem>.Instance.pauseGameMusicEvent += OnPauseGameMusicEvent;

            foreach (var kvp in k_channelInfo)
            {
                SetChannelProperties((int)kvp.Key, kvp.Key.ToString(), kvp.Value.GetLimit(), kvp.Value.GetVolume());
            }

            foreach (var kvp in k_muteMap)
            {
                AddMuteModeChannels((int)kvp.Key, (int)kvp.Value);
            }

            base.OnCompleteInitialisation();
        }

        public override void OnUnregister()
        {
            PsdkSingleton<PsdkEventSystem>.Instance.pauseGameMusicEvent -= OnPauseGameMusicEvent;

            base.OnUnregister();
        }

        public override void OnApplicationPause()
        {
            base.OnApplicationPause();

            OnAudioPaused.SafeInvoke();
        }

        public override void OnApplicationResume()
        {
            base.OnApplicationResume();

            OnAudioResume.SafeInvoke();
        }

        private void OnPauseGameMusicEvent(bool mute)
        {
            if (mute)
            {
                // The snapshot is taken before MuteAll, which would otherwise make every channel
                // look muted.
                foreach (var kvp in m_channelsById)
                {
                    if (kvp.Value.m_isMuted)
                    {
                        m_cachedMutedChannels.Add(kvp.Key);
                    }
                }

                MuteAll();
            }
            else
            {
                // Example: if Music was muted before the mute request, it is in the cache and
                // stays muted while every other channel unmutes.
                foreach (var kvp in m_channelsById)
                {
                    if (!m_cachedMutedChannels.Contains(kvp.Key))
                    {
                        kvp.Value.Unmute();
                    }
                }

                // The cache is cleared so the next mute request takes a fresh snapshot.
                m_cachedMutedChannels.Clear();
            }
        }
    }
}
