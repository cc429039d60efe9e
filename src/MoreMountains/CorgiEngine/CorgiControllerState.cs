using UnityEngine;

namespace MoreMountains.CorgiEngine
{	
	/// <summary>
	/// Manages the internal and external states of the CorgiController class, used primarily by the Character classes
	/// </summary>
	public class CorgiControllerState 
	{	
		/// whether the CorgiController is colliding right or left
		public bool IsCollidingRight;
		/// whether the CorgiController is colliding right or left
		public bool IsCollidingLeft;
		/// whether the CorgiController is colliding with something above or below it (usually used to test if it's grounded or hit its head)
		public bool IsCollidingAbove;
		/// whether the CorgiController is colliding with something above or below it (usually used to test if it's grounded or hit its head)
		public bool IsCollidingBelow;
		/// the angle of the slope the CorgiController is standing on
		public float BelowSlopeAngle;
		/// whether or not the current slope angle is passable or not
		public bool SlopeAngleOK;
		/// whether the controller is on a moving platform or not
		public bool OnAMovingPlatform;
		/// Whether the controller is falling
		public bool IsFalling;

		/// whether the controller was in a grounded state last frame
		public bool WasGroundedLastFrame;
		/// whether the controller was in contact with the ceiling last frame
		public bool WasTouchingTheCeilingLastFrame;
		
		/// Whether the controller has just got grounded
		public bool JustGotGrounded;

		/// The object currently above the controller
		public GameObject ObjectAbove;
		/// The object currently standing on
		public GameObject ObjectBelow;
			
		/// <summary>
		/// Gets a value indicating whether this <see cref="CorgiController"/> has collisions.
		/// </summary>
		/// <value><c>true</c> if has collisions; otherwise, <c>false</c>.</value>
		public bool HasCollisions
		{
			get
			{ 
				// True if any of the four sides reports contact. Slope, platform and falling flags
				// don't count.
				return IsCollidingRight || IsCollidingLeft || IsCollidingAbove || IsCollidingBelow; 
			}
		}
	
		/// <summary>
		/// Gets a value indicating whether this <see cref="CorgiController"/> is grounded.
		/// </summary>
		/// <value><c>true</c> if is grounded; otherwise, <c>false</c>.</value>
		public bool IsGrounded
		{
			get
			{ 
				// Grounded means only a contact below. BelowSlopeAngle and SlopeAngleOK are not
				// considered here.
				return IsCollidingBelow; 
			}
		}
	
		/// <summary>
		/// Resets the controller's collision, slope and contact states.
		/// </summary>
		public virtual void Reset()
		{	
			// IsCollidingBelow and WasGroundedLastFrame are not cleared here, so IsGrounded keeps
			// its previous value until the next ground check sets it.
			IsCollidingLeft = false;
			IsCollidingRight = false;
			IsCollidingAbove = false;
			
			// used for slopes
			SlopeAngleOK = false;
			JustGotGrounded = false;
			// After a reset the controller counts as falling until something sets this back to
			// false.
			IsFalling = true;
			// we reset the objects above and below
			ObjectAbove = null;
			ObjectBelow = null;
		}

		/// <summary>
		/// Returns a nicely formatted string with all the state's info
		/// </summary>
		/// <returns>The string.</returns>
		public override string ToString()
		{
			return string.Format( "(controller: r:{0} l:{1} a:{2} b:{3}",
				IsCollidingRight, IsCollidingLeft, IsCollidingAbove, IsCollidingBelow );
		}
	}
}
