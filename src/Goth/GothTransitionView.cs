/*
 * Plays a scene transition. A tinted cutout shrinks and spins in, then a filler and canvas fade
 * cover the screen, and hiding runs those steps in reverse. Showing and Hiding are coroutines that
 * wait the tweens' full length before stopping them, and Hiding can destroy the object afterwards.
 * Reset returns each element to its start state and picks a random background colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using CoreFramework;

namespace Goth
{
    public class GothTransitionView : SceneTransitionView
    {
        private const string k_colourID = "_Color";
        private const float k_transitionDuration = 1.0f;
        /// <summary>
        /// Cutout scale before Showing and after Hiding.
        /// </summary>
        private const float k_initialScale = 50.0f;
        private const float k_endingScale = 1.0f;

        [SerializeField]
        private CanvasGroup m_canvasGroup = null;

        [SerializeField]
        private Transform m_cutout = null;

        [SerializeField]
        private Image m_background = null;

        [SerializeField]
        private Image m_filler = null;

        [SerializeField]
        private List<Color> m_colours = new List<Color>();

        private GothAudioService m_audioService = null;
        /// <summary>
        /// True by default, so a view is destroyed after one hide unless SetDestroyOnHide(false) is
        /// called.
        /// </summary>
        private bool m_destroyOnHide = true;

        public void SetDestroyOnHide(bool destroyOnHide)
        {
            m_destroyOnHide = destroyOnHide;
        }

        public override IEnumerator Showing()
        {
            // Starting from Reset lets a view that was hidden but not destroyed play again from
            // the same state.
            Reset();
            
            Sequence sequence = DOTween.Sequence();
            sequence.Append(m_cutout.transform.DOScale(k_endingScale, k_transitionDuration).SetEase(Ease.InSine).OnStart(() => { m_audioService.Play2DSound("Transition"); }));
            // Adds 270 degrees to Reset's 90, ending at a full turn; Hiding takes the 270 back
            // off.
            sequence.Insert(0.0f, m_cutout.transform.DORotate(Vector3.forward * 270.0f, k_transitionDuration, RotateMode.LocalAxisAdd).SetEase(Ease.InSine));
            sequence.Append(m_filler.DOColor(Color.white, k_transitionDuration).SetEase(Ease.OutSine));
            sequence.Insert(1.0f, m_canvasGroup.DOFade(1.0f, k_transitionDuration));
            // Two seconds covers both 1-second steps; the canvas fade inserted at 1.0 also ends at
            // 2.0.
            yield return new WaitForSeconds(2.0f);
            
            TweenUtils.Stop(sequence);       
        }

        public override IEnumerator Hiding()
        {           
            Sequence sequence = DOTween.Sequence();
            sequence.Append(m_filler.DOColor(Color.clear, k_transitionDuration).SetEase(Ease.InSine));
            sequence.Insert(0.0f, m_canvasGroup.DOFade(0.0f, k_transitionDuration));
            sequence.Append(m_cutout.transform.DOScale(k_initialScale, k_transitionDuration * 0.75f).SetEase(Ease.InSine).OnStart(() => { m_audioService.Play2DSound("Transition"); }));
            sequence.Insert(1.0f, m_cutout.transform.DORotate(Vector3.back * 270.0f, k_transitionDuration * 0.75f, RotateMode.LocalAxisAdd).SetEase(Ease.OutSine));
            // 1.75 seconds is the 1-second fade followed by the 0.75-second scale and rotation.
            yield return new WaitForSeconds(1.75f);

            TweenUtils.Stop(sequence);

            if (m_destroyOnHide)
            {
                Destroy(gameObject);
            }
        }

        private void Awake() 
        {
            // Copies the material so the random colour set in Reset changes only this image, not
            // other users of the shared material.
            m_background.material = new Material(m_background.material);
            Reset();
        }

        private void Reset()
        {
            m_canvasGroup.alpha = 0.0f;
            m_filler.color = Color.clear;
            m_cutout.transform.rotation = Quaternion.identity;
            m_cutout.transform.Rotate(Vector3.forward, 90.0f);
            m_cutout.transform.localScale = Vector3.one * k_initialScale;
            m_background.material.SetColor(k_colourID, m_colours.GetRandom());

            // Fetched here, not in Awake alone, because Reset also runs at each Showing.
            if (m_audioService == null)
            {
                m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            }
        }
    }
}
