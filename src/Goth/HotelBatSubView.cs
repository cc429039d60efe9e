/*
 * Forwards an animation-complete call to the serialized HotelBatView, so that bat goes back to
 * idle and hides.
 */
namespace Goth
{
	using UnityEngine;

    public sealed class HotelBatSubView : MonoBehaviour
    {
        [SerializeField]
        HotelBatView m_baseView;

        void Awake()
		{
            
		}

        public void TriggerAnimationComplete()
		{
            m_baseView.TriggerAnimationComplete();
        }
    }
}
