using UnityEngine;
namespace MoreMountains.CorgiEngine
{	
	/// <summary>
	/// Add this script to an object and it'll kill the player when it touches it
	/// </summary>
	[AddComponentMenu("Corgi Engine/Character/Damage/Kill Player on Touch")]
	public class KillOnTouch : MonoBehaviour 
	{
		[SerializeField] private Health.CauseOfDeath m_causeOfDeath;

		/// <summary>
		/// When a collision with the player's hitbox is triggered, we trigger its death
		/// </summary>
		/// <param name="collider">Collider.</param>
		protected virtual void OnTriggerEnter2D(Collider2D collider)
		{
			// This runs only when one of the two colliders is a trigger. A solid contact calls
			// OnCollisionEnter2D instead.
			Character character = collider.GetComponent<Character>();
			
			// if neither the object we're colliding with nor its parent has a Character script, we do nothing, otherwise we kill it
			if (character == null)
			{
				// Only the collider's own object and its direct parent are searched, so a
				// Character higher up is never found.
				if(collider.transform.parent == null)
				{
					return;
				}
				else
				{
					character = collider.transform.parent.GetComponent<Character>();
					if(character == null)
					{
						return;
					}
				}
			}
			character._health.Kill(m_causeOfDeath);
		}
	}
}
