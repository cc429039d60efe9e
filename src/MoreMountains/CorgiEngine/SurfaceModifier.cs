using UnityEngine;


namespace MoreMountains.CorgiEngine
{
    /// <summary>
    /// Add this component to a surface that adds a force to controllers staying in it
    /// </summary>
    [AddComponentMenu("Corgi Engine/Environment/Surface Modifier")]
    public class SurfaceModifier : MonoBehaviour
    {
        /// the friction modifier
        public float Friction;
        /// <summary>
        /// Called on every physics step while the collider stays inside, so the force is added
        /// repeatedly rather than once on entry.
        /// </summary>
        public Vector2 AddedForce = Vector2.zero;

        /// <summary>
        /// On trigger stay, we add our force to our target
        /// </summary>
        public virtual void OnTriggerStay2D(Collider2D collider)
        {
            CorgiController controller = collider.GetComponent<CorgiController>();
            if (controller == null)
            {
                // Falls back to a parent controller, so the force still reaches a character when
                // it touches through a child collider.
                controller = collider.GetComponentInParent<CorgiController>();
                if (controller == null)
                {
                    return;
                }
            };
            controller.AddForce(AddedForce);
        }
    }
}
