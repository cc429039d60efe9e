/*
 * Compares the Score balance of the LevelAccount bank account, the same balance ScoreService
 * deposits into, with a minimum score, and counts as complete once the ratio reaches 1. The
 * two-argument Initialise stores the minimum and then calls the one-argument form, which sets the
 * type string and caches the account and the localisation service.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class SubObjectiveScore : ISubObjective
    {
        #region Variables
        // Score Settings
        private int m_minScore = 0;
        
        // Cached

        private BankAccount m_bankAccount;
        private LocalisationService m_localisationService;
        #endregion

        #region Properties
        public string m_type { get; set; }

        public int TargetScore
        {
            get
            {
                return m_minScore;
            }
        }
        #endregion

        #region Functions

        public void Initialise(LocalDirector localDirector)
        {
            m_type = "Score";
            m_bankAccount = GlobalDirector.Service<BankService>().GetAccount("LevelAccount");
            m_localisationService = GlobalDirector.Service<LocalisationService>();
        }

        public bool IsCompleted()
        {
            return GetPercentageProgress() >= 1f;
        }

        public float GetPercentageProgress()
        {
            // E.g. a score of 750 against a minimum of 1000 gives 0.75, and 1000 or more completes
            // the objective. A minimum of 0 gives infinity for a positive score and NaN for a zero
            // score, so the objective is complete only once the score is above zero.
            return (float)(m_bankAccount.GetBalance("Score")) / (float)m_minScore;
        }

        public string GetProgress()
        {
            return m_bankAccount.GetBalance("Score").ToString();
        }

        public string GetTargetString()
        {
            // Placeholder 0 receives the minimum score as a plain number.
            var actualText = m_localisationService.GetLocalisedText("Game", "SubObjectiveScore").Inject("0", m_minScore);
            return actualText;
        }
        #endregion

        #region Overloads
        public void Initialise(LocalDirector localDirector, int minScore)
        {
            m_minScore = minScore;
            Initialise(localDirector);
        }
        #endregion

        #region GetSet
        public int GetTarget() { return m_minScore; }
        #endregion
    }
}
