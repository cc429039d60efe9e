/*
 * Adds state-machine queries and actions to FSMTransaction<T>. Every transition lookup starts from
 * the current state's name in m_statesDescriptionData.m_states and then takes the entry for the
 * target state. That entry's TransitionData holds the costs, bypass costs, rewards and requisite
 * data. The Can* methods decide whether a move is allowed, the Try* methods call them and then the
 * matching Apply* method, and the Apply* methods spend and reward through the global
 * TransactionService. The cost, reward and requisite getters expect a transition from the current
 * state to the target to exist.
 */
using System.Collections.Generic;

namespace CoreFramework
{
    public static class FSMTransactionExtension
    {
        public static bool HasTransitionTo<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            return GetTransitionToState(fsmTransaction, state) != null;
        }

        /// <summary>
        /// Checks only the regular costs against the player's bank and inventory; requisites are
        /// not considered here, unlike in CanTransitionTo.
        /// </summary>
        public static bool CanAffordTransition<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            // Needs a transition from the current state to state, because GetCostsForTransition
            // reads its costs without a null check.
            CostsContainer transactionCost = GetCostsForTransition(fsmTransaction, state);

            return GlobalDirector.Service<TransactionService>().CanAfford(transactionCost);
        }

        public static bool CanTransitionTo<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            bool result = false;
            StateData stateData = GetStateData(fsmTransaction, state);

            if (stateData != null)
            {
                // From the undefined state no transition entry is consulted: the move is allowed
                // exactly when the target is marked as an entrance state, with no cost or
                // requisite check.
                if (fsmTransaction.GetCurrentState() == FSMDescriptor.k_undefinedState)
                {
                    result = stateData.m_isEntranceState;
                }
                else
                {
                    // Otherwise the requisites of the target state and the transition's costs must
                    // both pass; a missing transition leaves result false.
                    TransitionData transitionData = GetTransitionToState(fsmTransaction, state);
                    if (transitionData != null)
                    {
                        result = fsmTransaction.CanTransitionTo(transitionData, state);
                    }
                }
            }

            return result;
        }

        public static bool CanBypassTo<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            bool result = false;
            StateData stateData = GetStateData(fsmTransaction, state);

            if (stateData != null)
            {
                // Bypassing skips the requisite check and only tests the bypass costs; there is no
                // special entrance-state case, and an unknown target or missing transition gives
                // false.
                TransitionData transitionData = GetTransitionToState(fsmTransaction, state);

                if (transitionData != null)
                {
                    result = fsmTransaction.CanBypassTo(transitionData);
                }
            }

            return result;
        }

        public static bool TryTransitionTo<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            bool result = false;
            // This resolves to the public string overload, so every check above runs before
            // anything is spent.
            if (fsmTransaction.CanTransitionTo(state))
            {
                // ApplyTransitionToState only spends and rewards; it does not change the current
                // state, which is left to the caller.
                fsmTransaction.ApplyTransitionToState(state);
                result = true;
            }

            return result;
        }

        public static bool TryBypassTo<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            bool result = false;
            if (fsmTransaction.CanBypassTo(state))
            {
                fsmTransaction.ApplyBypassToState(state);
                result = true;
            }

            return result;
        }

        public static int GetCurrencyCostForTransition<T>(this FSMTransaction<T> fsmTransaction, string state, string currencyID) where T : FSMDescriptor, new()
        {
            CostsContainer costsData = fsmTransaction.GetCostsForTransition(state);
            // A currency the costs don't list gives 0: costs of {gold: 50} return 50 for gold and
            // 0 for gems.
            return DictionaryUtils.GetValueOrDefault(costsData.m_currencies, currencyID, 0);
        }

        public static CostsContainer GetCostsForTransition<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            // Throws NullReferenceException when the current state has no transition to state, as
            // transitionData is then null; call HasTransitionTo first.
            TransitionData transitionData = GetTransitionToState(fsmTransaction, state);
            return transitionData.m_costs;
        }

        public static CostsContainer GetBypassCostsForTransition<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            // Same precondition as GetCostsForTransition: a transition from the current state must
            // exist.
            TransitionData transitionData = GetTransitionToState(fsmTransaction, state);
            return transitionData.m_bypassCosts;
        }

        public static RewardsContainer GetRewardsForTransition<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            // Same precondition: a missing transition makes transitionData null.
            TransitionData transitionData = GetTransitionToState(fsmTransaction, state);
            return transitionData.m_rewards;
        }

        public static List<RequisiteData> GetRequisitesDataForTransition<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            // Same precondition: a missing transition makes transitionData null.
            TransitionData transitionData = GetTransitionToState(fsmTransaction, state);
            return transitionData.m_requisitesData;
        }

        public static void AddRewardsToTransition<T>(this FSMTransaction<T> fsmTransaction, string stateTo, RewardsContainer rewardsContainer) where T : FSMDescriptor, new()
        {
            // Uses the current state's name as the source, so the rewards go to the transition the
            // machine would take from where it is now.
            fsmTransaction.AddRewardsToTransition(fsmTransaction.GetCurrentStateName(), stateTo, rewardsContainer);
        }

        public static void AddRewardsToTransition<T>(this FSMTransaction<T> fsmTransaction, string stateFrom, string stateTo, RewardsContainer rewardsContainer) where T : FSMDescriptor, new()
        {
            Dictionary<string, StateData> states = fsmTransaction.m_statesDescriptionData.m_states;
            // The indexer throws KeyNotFoundException for an unknown stateFrom; the null check
            // covers states described as null in the JSON.
            StateData stateData = states[stateFrom];

            if (stateData != null)
            {
                // Also throws when stateTo is not a transition of stateFrom. AddRewards works on
                // the stored TransitionData object, which later lookups of this transition read,
                // so later Apply* calls grant the added rewards too.
                TransitionData transitionData = stateData.m_transitions[stateTo];
                transitionData.AddRewards(rewardsContainer);
            }
        }

        public static void SetBypassCostsForTransition<T>(this FSMTransaction<T> fsmTransaction, string stateFrom, string stateTo, CostsContainer costsContainer) where T : FSMDescriptor, new()
        {
            Dictionary<string, StateData> states = fsmTransaction.m_statesDescriptionData.m_states;
            StateData stateData = states[stateFrom];

            if (stateData != null)
            {
                TransitionData transitionData = stateData.m_transitions[stateTo];
                // Replaces the container on the stored transition, so later CanBypassTo and
                // ApplyBypassToState calls for this transition use the new costs.
                transitionData.m_bypassCosts = costsContainer;
            }
        }

        public static StateData GetStateData<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            StateData stateData = null;

            Dictionary<string, StateData> statesDict = fsmTransaction.m_statesDescriptionData.m_states;
            // Unknown states and states described as null both give null.
            if (statesDict.ContainsKey(state))
            {
                stateData = statesDict[state];
            }

            return stateData;
        }

        public static void ApplyTransitionToState<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            StateData stateData = fsmTransaction.GetStateData(state);
            // The first entry from the undefined state into an entrance state is free: nothing is
            // spent or rewarded.
            bool isUndefinedState = fsmTransaction.GetCurrentState() == FSMDescriptor.k_undefinedState && stateData.m_isEntranceState;
            if (!isUndefinedState)
            {
                TransitionData transitionData = fsmTransaction.GetTransitionToState(state);

                // Costs are spent before rewards are granted, both through the shared
                // TransactionService.
                GlobalDirector.Service<TransactionService>().Spend(transitionData.m_costs);
                GlobalDirector.Service<TransactionService>().Reward(transitionData.m_rewards);
            }
        }

        public static void ApplyBypassToState<T>(this FSMTransaction<T> fsmTransaction, string state) where T : FSMDescriptor, new()
        {
            TransitionData transitionData = fsmTransaction.GetTransitionToState(state);

            // Same as a regular transition, except that the bypass costs are spent instead of the
            // regular ones; the same m_rewards are granted.
            GlobalDirector.Service<TransactionService>().Spend(transitionData.m_bypassCosts);
            GlobalDirector.Service<TransactionService>().Reward(transitionData.m_rewards);
        }

        public static RequisiteType GetRequisiteForState<RequisiteType, T>(this FSMTransaction<T> statefulModel, string state) where RequisiteType : Requisite where T : FSMDescriptor, new()
        {
            RequisiteType requisite = null;

            // Searches the live requisites kept per state and returns the first whose runtime type
            // is RequisiteType or derives from it. Returns null if the state has no entry or
            // nothing matches.
            if (statefulModel.m_requisitesByState.ContainsKey(state))
            {
                RequisiteContainer requisiteContainer = statefulModel.m_requisitesByState[state];

                foreach (Requisite r in requisiteContainer.m_requisites)
                {
                    if (r is RequisiteType)
                    {
                        requisite = r as RequisiteType;
                        break;
                    }
                }
            }

            return requisite;
        }

        public static RequisiteType GetRequisiteForTransition<RequisiteType, T>(this FSMTransaction<T> statefulModel, string stateFrom, string stateTo) where RequisiteType : Requisite where T : FSMDescriptor, new()
        {
            RequisiteType requisite = null;

            RequisiteFactory factory = GlobalDirector.Factory<RequisiteFactory>();

            if (statefulModel.m_statesDescriptionData.m_states.ContainsKey(stateFrom))
            {
                StateData stateData = statefulModel.m_statesDescriptionData.m_states[stateFrom];

                if (stateData.m_transitions.ContainsKey(stateTo))
                {
                    TransitionData transitionData = stateData.m_transitions[stateTo];

                    // Builds new Requisite objects from the transition's stored data on every
                    // call. The result is therefore a fresh instance with no start time set, not
                    // one of the live requisites in m_requisitesByState. Types the factory doesn't
                    // know are dropped.
                    List<Requisite> requisiteContainer = factory.CreateRequisites(transitionData.m_requisitesData);

                    foreach (Requisite r in requisiteContainer)
                    {
                        if (r is RequisiteType)
                        {
                            requisite = r as RequisiteType;
                            break;
                        }
                    }
                }
            }

            return requisite;
        }

        /// <summary>
        /// Returns null when the current state is unknown, stored as null, or has no transition to
        /// the target.
        /// </summary>
        private static TransitionData GetTransitionToState<T>(this FSMTransaction<T> fsmTransaction, string targetState) where T : FSMDescriptor, new()
        {
            TransitionData transitionData = null;

            // The lookup uses the current state's name, so the result changes whenever the machine
            // moves.
            string state = fsmTransaction.GetCurrentStateName();
            if (fsmTransaction.m_statesDescriptionData.m_states.ContainsKey(state))
            {
                StateData stateData = fsmTransaction.m_statesDescriptionData.m_states[state];
                if (stateData != null)
                {
                    if (stateData.m_transitions.ContainsKey(targetState))
                    {
                        transitionData = stateData.m_transitions[targetState];
                    }
                }
            }

            return transitionData;
        }

        private static bool CanTransitionTo<T>(this FSMTransaction<T> fsmTransaction, TransitionData transitionData, string state) where T : FSMDescriptor, new()
        {
            bool result = false;

            if (transitionData != null)
            {
                // Requisites are checked for the target state through
                // AreRequisitesCompleteForState, and costs through the TransitionData; both must
                // hold.
                result = fsmTransaction.AreRequisitesCompleteForState(state) && transitionData.CanAfford();
            }

            return result;
        }

        private static bool CanBypassTo<T>(this FSMTransaction<T> fsmTransaction, TransitionData transitionData) where T : FSMDescriptor, new()
        {
            bool result = false;

            if (transitionData != null)
            {
                result = transitionData.CanAffordToBypass();
            }

            return result;
        }
    }
}
