namespace Goth
{
    /// <summary>
    /// Mute modes registered with the audio service: nothing muted, music muted, or every channel
    /// muted.
    /// </summary>
    public enum AudioMuteMode
    {
        Unmuted,
        NoMusic,
        Muted
    }
}
