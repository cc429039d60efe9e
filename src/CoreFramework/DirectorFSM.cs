namespace CoreFramework
{
    /// <summary>
    /// The lifecycle of a director. Ready leads to Initialised either straight from AddServices or
    /// after a custom initialisation step.
    /// </summary>
    public sealed class DirectorFSM : FSMDescriptor
    {
        public enum State
        {
            AddServices,
            CustomInitialisation,
            Initialised
        }

        public enum Action
        {
            Ready,
            StartCustomInitialisation
        }

        public DirectorFSM()
        {
            AddTransitionInfo(Action.Ready, State.AddServices, State.Initialised);
            AddTransitionInfo(Action.StartCustomInitialisation, State.AddServices, State.CustomInitialisation);
            AddTransitionInfo(Action.Ready, State.CustomInitialisation, State.Initialised);
        }
    }
}
