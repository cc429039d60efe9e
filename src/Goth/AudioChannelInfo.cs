namespace Goth
{
    /// <summary>
    /// The settings a channel is registered with: how many sounds it may play at once, and its
    /// volume.
    /// </summary>
    public struct AudioChannelInfo
    {
        private readonly int m_limit;
        private readonly float m_volume;

        public AudioChannelInfo(int limit, float volume)
        {
            m_limit = limit;
            m_volume = volume;
        }

        public int GetLimit()
        {
            return m_limit;
        }

        public float GetVolume()
        {
            return m_volume;
        }
    }
}
