using UnityEngine;
using UnityEngine.SceneManagement;


namespace MoreMountains.CorgiEngine
{	
	/// <summary>
	/// Add this script on a button (trigger zone) to finish the level when the button gets activated
	/// </summary>
	[AddComponentMenu("Corgi Engine/Spawn/Finish Level")]
	public class FinishLevel : ButtonActivated 
	{		
		/// the level's name to move the player to if this button is activated
		public string LevelName;

		/// <summary>
		/// When the button gets activated, we trigger the button action and mark the zone as activated
		/// </summary>
		public override void TriggerButtonAction () 
		{
            // Prevent repeated triggering before level zone is destroyed
            if (!CheckNumberOfUses())
	        {
	            return;
	        }
	        
	        // The base action runs before the zone is marked activated; once the allowed uses are
	        // spent, later activations return before either.
	        base.TriggerButtonAction ();
			ZoneActivated();
		}
	}
}
