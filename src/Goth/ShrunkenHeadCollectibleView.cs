/*
 * When the parent pickable reports collection, plays the Spine "Destroyed" animation if the
 * skeleton has one. It then fades the skeleton's alpha from 1 to 0 over k_fadeDuration seconds and
 * deactivates this object.
 */
using CoreFramework;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

namespace Goth
{
    public sealed class ShrunkenHeadCollectibleView : CollectibleView
    {
        [SerializeField]
        private SkeletonAnimation m_skeletonAnimation = default;

        private GothPickable m_pickable;
        private Sequence m_sequence;

        private const float k_fadeDuration = 0.35f;
        private void Awake()
        {

        }

        private void Start()
        {
            // Needs a GothPickable on this object or a parent by the time Start runs, or the
            // subscription throws.
            m_pickable = this.gameObject.GetComponentInParent<GothPickable>();
            m_pickable.OnCollected += OnCollected;
        }

        private void OnCollected()
        {
            // A missing "Destroyed" animation only logs a warning; the fade still runs.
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

            //Fade the skull out using the SkeletonAnimation's alpha value
            var fadeAlpha = 1f;
            // fadeAlpha keeps the last value written, so the getter and setter agree as the tween
            // advances.
            var tween = DOTween.To(() => fadeAlpha, (alpha) =>
            {
                m_skeletonAnimation.skeleton.A = alpha;
                fadeAlpha = alpha;
            }, 0f, k_fadeDuration);

            // The deactivation callback is appended after the fade, so the object hides only once
            // alpha reaches 0.
            m_sequence.Append(tween);

            //Hide the Shrunken Skull when the sequence is complete
            m_sequence.AppendCallback(() => { gameObject.SetActive(false); });

        }
    }
}
