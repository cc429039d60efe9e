// Stand-in for the Unity engine (UnityEngine): Animator, with no animation controller behind it.
namespace UnityEngine
{
    /// <summary>No animation runs and no state machine reads the parameters, so setting a
    /// parameter or a trigger has no effect. Name hashes are the engine's.</summary>
    public class Animator : Behaviour
    {
        /// <summary>The engine's name hash: the CRC-32 of the UTF-8 bytes of the name.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }
            return unchecked((int)~crc);
        }

        public void SetTrigger(string name)
        {
        }

        public void SetTrigger(int id)
        {
        }

        public void ResetTrigger(string name)
        {
        }

        public void SetBool(string name, bool value)
        {
        }

        public void SetInteger(int id, int value)
        {
        }
    }
}
