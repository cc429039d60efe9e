using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Interface to calculate the end result of a force to be applied to an object.
    /// </summary>
    public interface IForceApplicator
    {
        /// <summary>
        /// Implementations return the final force vector only; applying it to a body is left to the
        /// caller.
        /// </summary>
        Vector2 GetForceToApply();
    }
}
