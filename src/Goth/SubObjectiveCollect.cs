/*
 * Tracks a collect objective by comparing the ShrunkenHead balance of the LevelAccount bank
 * account with a target count, and counts it complete once that ratio reaches 1. The two-argument
 * Initialise stores the target and then calls the one-argument form, which sets the type string
 * and caches the bank account and the localisation service.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class SubObjectiveCollect : ISubObjective
    {
        #region Variables
        // Collectibles Settings
        private int m_numCollectibles = 0;

        // Cached
        private BankAccount m_bankAccount;

        private LocalisationService m_localisationService;
        #endregion

        #region Properties
        public string m_type { get; set; }

        public int Target
        {
            get
            {
                return m_numCollectibles;
            }
        }
        #endregion

        #region Functions
        public void Initialise(LocalDirector localDirector)
        {
            m_type = "Collect";
            m_bankAccount = GlobalDirector.Service<BankService>().GetAccount("LevelAccount");
            m_localisationService = GlobalDirector.Service<LocalisationService>();
        }

        public bool IsCompleted()
        {
            return GetPercentageProgress() >= 1f;
        }

        public float GetPercentageProgress()
        {
            // Float division: 3 of 5 gives 0.6. A target of 0 gives infinity for a positive
            // balance, which completes the objective, and NaN for a zero balance, which does not.
            return (float)(m_bankAccount.GetBalance("ShrunkenHead")) / (float)m_numCollectibles;
        }

        public string GetProgress()
        {
            return m_bankAccount.GetBalance("ShrunkenHead").ToString();
        }

        public string GetTargetString()
        {
            // Placeholder 0 receives the target count and placeholder 1 the literal text
            // ShrunkenHead.
            var actualText = m_localisationService.GetLocalisedText("Game", "SubObjectiveCollect").Inject("0", m_numCollectibles).Inject("1", "ShrunkenHead");
            return actualText;
        }
        #endregion

        #region Overloads
        public void Initialise(LocalDirector localDirector, int numCollectibles)
        {
            m_numCollectibles = numCollectibles;
            Initialise(localDirector);
        }
        #endregion

        #region GetSet
        public int GetTarget() { return m_numCollectibles; }
        #endregion
    }
}
