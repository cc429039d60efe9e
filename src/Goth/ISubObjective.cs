namespace Goth
{
    /// <summary>
    /// An object that provides pause functionality.
    /// </summary>
    public interface IPausable
    {
        /// <summary>
        /// Called when the object is paused.
        /// </summary>
        void OnPaused();

        /// <summary>
        /// Called when the object is resumed.
        /// </summary>
        void OnUnpaused();
    }

    /// <summary>
    /// A sub-objective for a level.
    /// </summary>
    public interface ISubObjective
    {
        /// <summary>
        /// The type of this sub objective.
        /// </summary>
        string m_type { get; set; }

        /// <summary>
        /// Initialise this sub-objective with the given director.
        /// </summary>
        /// <param name="localDirector">The director to initialise with.</param>
        void Initialise(CoreFramework.LocalDirector localDirector);

        /// <summary>
        /// Returns true if this sub-objective is completed.
        /// </summary>
        /// <returns>True if completed, false otherwise.</returns>
        bool IsCompleted();

        /// <summary>
        /// Returns the progress representation of this sub-objective.
        /// </summary>
        /// <returns>The progress representation of this sub-objective.</returns>
        string GetProgress();

        /// <summary>
        /// Returns the target representation of this sub-objective.
        /// </summary>
        /// <returns>The target representation of this sub-objective.</returns>
        string GetTargetString();
    }
}
