/*
 * Gives the same collection effect as the shrunken head view, but over one second, with the front
 * and back glow sprites fading alongside the skeleton. The whole sequence eases with InSine and
 * ends by deactivating the object.
 */
using CoreFramework;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

namespace Goth
{
    public sealed class WolfPupCollectibleView : CollectibleView
    {
        [SerializeField]
        private SkeletonAnimation m_skeletonAnimation = default;

        [SerializeField]
        private SpriteRenderer m_spriteGlowFront = default;

        [SerializeField]
        private SpriteRenderer m_spriteGlowBack = default;

        private GothPickable m_pickable;
        private Sequence m_sequence;

        private const float k_fadeDuration = 1f;
        private void Awake()
        {

        }

        private void Start()
        {
            m_pickable = this.gameObject.GetComponentInParent<GothPickable>();
            m_pickable.OnCollected += OnCollected;
        }

        private void OnCollected()
        {
            if(m_skeletonAnimation.AnimationName != "Destroyed")
            {
                if(SpineUtils.HasAnimation(m_skeletonAnimation, "Destroyed"))
                {
                    m_skeletonAnimation.AnimationState.SetAnimation(0, "Destroyed", false);
                }
                else
                {
                    Debug.LogWarningFormat("{0} has no animation: {1}", this.gameObject.name, "Destroyed");
                }
            }

            m_sequence = DOTween.Sequence();

            //Fade the pup out using the SkeletonAnimation's alpha value
            var fadeAlpha = 1f;
            var tween1 = DOTween.To(() => fadeAlpha, (alpha) =>
            {
                m_skeletonAnimation.skeleton.A = alpha;
                fadeAlpha = alpha;
            }, 0f, k_fadeDuration);

            //Fade the glows out
            var tween2 = m_spriteGlowBack.DOFade(0, k_fadeDuration);
            // DOFade tweens each glow sprite's alpha to 0 over the same duration as the skeleton
            // fade.
            var tween3 = m_spriteGlowFront.DOFade(0, k_fadeDuration);

            m_sequence.Append(tween1);

            //Insert the other two tweens so they sync together
            m_sequence.Insert(0, tween2);
            // Inserting at time 0 runs both glow fades alongside tween1 rather than after it, so
            // the sequence stays k_fadeDuration long.
            m_sequence.Insert(0, tween3);

            //Hide the wolf pup when the sequence is complete
            m_sequence.AppendCallback(() => { gameObject.SetActive(false); });

            // The deactivation callback sits at the end of that one-second span, and the ease is
            // set on the whole sequence rather than on each tween.
            m_sequence.SetEase(Ease.InSine);

        }
    }
}
