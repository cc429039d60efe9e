/*
 * Plays the assigned burst particle system whenever TriggerStarBurstParticle is called.
 */
namespace Goth
{
	using UnityEngine;

	public sealed class SuccessAnimationStarCallbacks : MonoBehaviour
	{
		[SerializeField] private ParticleSystem m_particleBurst;

		private void Awake()
		{
		}

		public void TriggerStarBurstParticle()
		{
			m_particleBurst.Play();
		}
	}
}
