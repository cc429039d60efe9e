/*
 * Drives one bat. It starts hidden and idle. Trigger shows it and fires one of three randomly
 * chosen animator triggers, and TriggerAnimationComplete hides it and marks it idle again. The
 * trigger hashes are built once in a static list that all instances share.
 */
namespace Goth
{
	using CoreFramework;
	using System.Collections.Generic;
	using UnityEngine;

    public sealed class HotelBatView : MonoBehaviour
    {
		const string k_keyAnimTrigger1 = "Trigger1";
        const string k_keyAnimTrigger2 = "Trigger2";
        const string k_keyAnimTrigger3 = "Trigger3";

        static List<int> s_idAnimTriggers = null;

		[SerializeField]
        Animator m_animator;
        static bool s_initialisedIDs = false;

        public bool m_idle { get; private set; }

        void Awake()
		{
            // Only the first instance to wake fills the shared hash list; later instances reuse
            // it.
            if (!s_initialisedIDs)
			{
                s_initialisedIDs = true;
                s_idAnimTriggers = new List<int>()
                {
                    Animator.StringToHash(k_keyAnimTrigger1),
                    Animator.StringToHash(k_keyAnimTrigger2),
                    Animator.StringToHash(k_keyAnimTrigger3)
                };
            }
            m_idle = true;
            gameObject.SetActive(false); // enabled by parent/sub view
		}

        public void Trigger()
		{
            m_idle = false;
            gameObject.SetActive(true);
            m_animator.SetTrigger(s_idAnimTriggers.GetRandom());
        }

        public void TriggerAnimationComplete()
		{
            m_idle = true;
            gameObject.SetActive(false);
        }
    }
}
