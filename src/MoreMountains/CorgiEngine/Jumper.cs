using UnityEngine;
using System;

namespace MoreMountains.CorgiEngine
{
	/// <summary>
	/// Add this script to a collider 2D with "Is trigger" on and it will apply a bounce force to a Corgi Controller when 
	/// the character touches it. 
	/// </summary>
	[AddComponentMenu("Corgi Engine/Environment/Jumper")]
	public class Jumper : MonoBehaviour
	{
		/// Use this event to bind to bounce events
		public event Action<CorgiController> OnBounced;

	    public float JumpPlatformBoost = 40f;
			
		/// <summary>
		/// When we go through the jumper area, we apply a vertical bounce force boost
		/// </summary>
		/// <param name="collider">Collider.</param>
		public virtual void OnTriggerEnter2D(Collider2D collider)
		{
			// Only the entering collider's own object is checked, so a controller on a parent
			// object is not bounced.
			CorgiController controller = collider.GetComponent<CorgiController>();
			if (controller != null)
			{
				// we apply the specified bounce force
				controller.SetBounceForce(JumpPlatformBoost);
				// With no subscribers the event is null, and invoking it would throw.
				if (OnBounced != null)
				{
					OnBounced(controller);
				}				
			}
		}
	}
}
