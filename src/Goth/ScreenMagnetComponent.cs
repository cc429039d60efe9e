/*
 * A pickup attractor sized to a share of the camera view, plus a vignette that fades in and out.
 * Initialise sets the attractor's follow target to the camera, sizes the box collider from the
 * camera's orthographic size and aspect, and makes a separate follow component track the player's
 * view. ShowVignette and HideVignette reuse a single sequence for fading.
 */
using CoreFramework;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Goth
{
    public sealed class ScreenMagnetComponent : PickableAttractorComponent
    {
        /// <summary>
        /// Fraction of the camera width and height that the trigger box covers.
        /// </summary>
        private const float k_screenRatio = 0.6f;
        private const float k_fadeDuration = 1.0f;
        private const float k_quickFadeDuration = 0.001f;
        private const float k_flashPeriod = 0.1f;

        [SerializeField] private FollowComponent m_viewFollowComponent;
        [SerializeField] private Transform m_orbVfxTransform;

        [SerializeField] private Image m_vignetteImage;

        private Sequence m_vignetteTweenSequence;

        public Transform RingsTransform
        {
            get { return m_orbVfxTransform; }
        }

        public Image VignetteImage
        {
            get { return m_vignetteImage; }
        }

        protected override void Awake()
        {
            base.Awake();
            // A near-instant fade to zero makes the vignette start out invisible.
            m_vignetteImage.DOFade(0.0f, k_quickFadeDuration);
            m_vignetteTweenSequence = DOTween.Sequence();
        }

        public void Initialise(LevelController levelController)
        {
            SetTarget(levelController.GetCamera().transform);
            SetActive(true);

            var boxCollider2D = gameObject.GetComponentOrAssert<BoxCollider2D>();
            var unityCamera = levelController.GetCamera().Camera;
            var cameraHeight = (unityCamera.orthographicSize * 2f);
            var cameraWidth = unityCamera.aspect * cameraHeight;

            // For example, orthographic size 5 and aspect 16:9 give a view of 17.78 by 10, so the
            // box is about 10.67 by 6.
            boxCollider2D.size = new Vector2(cameraWidth * k_screenRatio, cameraHeight * k_screenRatio);

            var playerTransform = levelController.GetPlayer().m_view.transform;
            m_viewFollowComponent.SetTarget(playerTransform);
            m_viewFollowComponent.SetActive(true);
        }

        public void SetFollowTarget(Transform targetTransform)
        {
            m_viewFollowComponent.SetTarget(targetTransform);
        }

        public void ShowVignette()
        {
            TweenUtils.Stop(m_vignetteTweenSequence, false);

            var fadeInTween = m_vignetteImage.DOFade(1f, k_fadeDuration);

            m_vignetteTweenSequence.Append(fadeInTween);
            m_vignetteTweenSequence.Play();
        }

        public void HideVignette()
        {
            TweenUtils.Stop(m_vignetteTweenSequence, false);

            // Hiding uses the 0.001 s duration, so the vignette drops to zero almost at once,
            // whereas showing it takes one second.
            var fadeOutTween = m_vignetteImage.DOFade(0f, k_quickFadeDuration).SetEase(Ease.InCirc);
            m_vignetteTweenSequence.Append(fadeOutTween);

            m_vignetteTweenSequence.Play();
        }
    }
}
