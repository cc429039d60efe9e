/*
 * A circular pickup attractor whose reach and displayed size are set together, and whose view can
 * be shrunk away. Initialise sets the CircleCollider2D radius and scales the view uniformly by the
 * same number, and Hide tweens that scale down to zero.
 */
using CoreFramework;
using DG.Tweening;
using UnityEngine;

namespace Goth
{
    public sealed class FollowingMagnetComponent : PickableAttractorComponent
    {
        private Sequence m_exitSequence;

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Also kills the exit shrink so it does not write to a destroyed view.
            TweenUtils.Stop(m_exitSequence, false);
        }

        public void Initialise(float radius)
        {
            // m_collider must be a CircleCollider2D here; for example, radius 3 gives a collider
            // radius of 3 and a view scale of (3, 3, 3).
            var circleCollider2D = m_collider as CircleCollider2D;
            circleCollider2D.radius = radius;

            m_view.transform.localScale = Vector3.one * radius;
        }

        public void Hide(float duration = 1.0f, float delay = 0.0f)
        {
            TweenUtils.Stop(m_exitSequence, false);
            m_exitSequence = DOTween.Sequence();

            // After delay seconds the view shrinks to zero over duration, with an ease that starts
            // slow and ends fast. On completion the scale is reset to the collider radius, which
            // brings the view back to the size Initialise set.
            var scaleTween = DOTween.To(() => m_view.transform.localScale, scale => m_view.transform.localScale = scale, Vector3.zero, duration)
                .SetDelay(delay)
                .SetEase(Ease.InCirc)
                .OnComplete(() =>
                {
                    var circleCollider2D = m_collider as CircleCollider2D;
                    m_view.transform.localScale = Vector3.one * circleCollider2D.radius;
                });

            m_exitSequence.Append(scaleTween);
        }
    }
}
