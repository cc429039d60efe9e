using System;
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
    /// <summary>
    /// A state machine whose states are also described by data: each state lists, by target state
    /// name, the transitions out of it with their costs, rewards and requisites (see
    /// FSMTransactionExtension). State names are the names of descriptor T's State members.
    ///
    /// Each time a state is entered, the requisites of every transition out of it are built and
    /// started at the current local time; they are kept in m_requisitesByState under the target
    /// state's name, and a transition is allowed only once they are complete.
    /// </summary>
    public class FSMTransaction<T> : FSM<T> where T : FSMDescriptor, new()
    {
        #region Public
        public StatesDescriptionData m_statesDescriptionData { get; private set; }
        public Dictionary<string, RequisiteContainer> m_requisitesByState { get; private set; }
        #endregion

        #region Private
        private readonly RequisiteFactory m_requisiteFactory = new RequisiteFactory();
        #endregion

        #region Constructors
        /// <summary>
        /// Null data gives a machine with no described states, where no transition is possible.
        /// </summary>
        public FSMTransaction(StatesDescriptionData statesDescriptionData)
        {
            if (statesDescriptionData == null)
            {
                statesDescriptionData = new StatesDescriptionData();
                statesDescriptionData.Deserialize(new JsonDictionary());
            }
            m_statesDescriptionData = statesDescriptionData;
            m_requisitesByState = new Dictionary<string, RequisiteContainer>();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// True when the requisites for entering the named state are all complete, or when it has
        /// none from the current state.
        /// </summary>
        public bool AreRequisitesCompleteForState(string state)
        {
            RequisiteContainer requisiteContainer;
            if (m_requisitesByState.TryGetValue(state, out requisiteContainer) && requisiteContainer != null)
            {
                return requisiteContainer.AreRequisitesComplete();
            }
            return true;
        }
        #endregion

        #region FSM
        protected override void OnStateChanged(int previousState, int currentState)
        {
            base.OnStateChanged(previousState, currentState);

            m_requisitesByState = new Dictionary<string, RequisiteContainer>();

            StateData stateData;
            string stateName = GetStateName(currentState);
            if (m_statesDescriptionData.m_states.TryGetValue(stateName, out stateData) && stateData != null)
            {
                DateTime now = DateTime.Now;
                foreach (KeyValuePair<string, TransitionData> transition in stateData.m_transitions)
                {
                    List<Requisite> requisites = m_requisiteFactory.CreateRequisites(transition.Value.m_requisitesData);
                    RequisiteContainer requisiteContainer = new RequisiteContainer(requisites);
                    requisiteContainer.SetStartTime(now);
                    m_requisitesByState[transition.Key] = requisiteContainer;
                }
            }
        }
        #endregion
    }
}
