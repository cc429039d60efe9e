using System;

namespace Goth
{
    /// <summary>
    /// The game's audio channels. Each value is one bit, because it is registered as the channel id
    /// and channel ids are combined into bitfields for muting and stopping; the names are also the
    /// channel names the audio data refers to. All covers every channel.
    /// </summary>
    [Flags]
    public enum AudioChannels
    {
        None = 0,
        UI = 1 << 0,
        Music = 1 << 1,
        Sfx = 1 << 2,
        SfxLooped = 1 << 3,
        Ambient = 1 << 4,
        All = UI | Music | Sfx | SfxLooped | Ambient
    }
}
