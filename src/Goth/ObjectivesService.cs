/*
 * Collects the level's sub-objectives. Each Add method creates one kind, initialises it with the
 * owning director cast to LocalDirector and, where it has one, a target, then appends it to the
 * list. The list keeps the order of the calls and can hold the same kind more than once.
 */
using System.Collections.Generic;
using CoreFramework;
using Goth;
using UnityEngine;

namespace Goth
{
    public sealed class ObjectivesService : Service
    {
        #region Variables
        private List<ISubObjective> m_objectives = new List<ISubObjective>();
        #endregion

        #region Functions
        public void AddObjectiveEndLevel()
        {
            var objective = new SubObjectiveEndLevel();
            // The cast throws if the service's owner is not a LocalDirector.
            objective.Initialise((LocalDirector)m_ownerDirector);
            m_objectives.Add(objective);
        }

        public void AddObjectiveCollect(int numCollectibles)
        {
            var objective = new SubObjectiveCollect();
            objective.Initialise((LocalDirector)m_ownerDirector, numCollectibles);
            m_objectives.Add(objective);
        }

        public void AddObjectiveScore(int minScore)
        {
            var objective = new SubObjectiveScore();
            objective.Initialise((LocalDirector)m_ownerDirector, minScore);
            m_objectives.Add(objective);
        }

        public void AddObjectiveTime(int maxTime)
        {
            var objective = new SubObjectiveTime();
            objective.Initialise((LocalDirector)m_ownerDirector, maxTime);
            m_objectives.Add(objective);
        }

        public List<ISubObjective> GetObjectives()
        {
            // Returns the live list rather than a copy, so a caller that changes it changes the
            // service's objectives.
            return m_objectives;
        }
        #endregion
    }

}
