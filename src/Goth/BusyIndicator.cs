/*
 * Shows a busy overlay while an ad plays, turning it on at AdsService.OnAdWillStart and off at
 * OnAdCompleted.
 */
using UnityEngine;

namespace Goth
{
    public class BusyIndicator : MonoBehaviour
    {

        [SerializeField]
        private GameObject m_BusyOverlay;



        private void Awake()
        {
            AdsService.OnAdWillStart += OnAdWillStart;
            AdsService.OnAdCompleted += OnAdCompleted;
        }

        /// <summary>
        /// Unsubscribes from the static events so a destroyed object is not called.
        /// </summary>
        void OnDestroy()
        {
            AdsService.OnAdWillStart -= OnAdWillStart;
            AdsService.OnAdCompleted -= OnAdCompleted;
        }

        private void OnAdWillStart()
        {
            m_BusyOverlay.SetActive(true);
        }

        private void OnAdCompleted()
        {
            m_BusyOverlay.SetActive(false);
        }
    }
}
