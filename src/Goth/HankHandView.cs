/*
 * Spins the hand's rotation transform about the z axis at a configured rate, every frame.
 */
using CoreFramework;
using DG.Tweening;
using MoreMountains.CorgiEngine;
using UnityEngine;

namespace Goth
{
    public sealed class HankHandView : ProjectileView
    {
        [SerializeField]
        private Transform m_rotationTransform = null;

        [SerializeField]
        private float m_rotationSpeed = 0.0f;

        private void Awake()
        {
        }

        private void Update()
        {
            // The rate is in degrees per second; zero or a negative value turns the spin off.
            if (m_rotationSpeed > 0.0f)
            {
                var rotationIncrement = Time.deltaTime * m_rotationSpeed;
                m_rotationTransform.Rotate(Vector3.forward, rotationIncrement);
            }
        }
    }
}
