/*
 * Keeps the level score as the Score balance of the shared LevelAccount bank account and reports
 * it to analytics as userScore. The userScore parameter is reset to 0 both when the service
 * initialises and when it unregisters.
 */
using CoreFramework;
using UnityEngine;

namespace Goth
{
    public sealed class ScoreService : Service
    {
        #region Variables
        //Cached
        private BankAccount m_bankAccount;
        private AnalyticsService m_analyticsService;

        #endregion

        #region Services
        public override void OnCompleteInitialisation()
        {
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            m_analyticsService.LogParameter("userScore", 0);

            m_bankAccount = GlobalDirector.Service<BankService>().GetAccount("LevelAccount");
        }

        public override void OnUnregister()
        {
            if(m_analyticsService != null)
            { 
                m_analyticsService.LogParameter("userScore", 0);
                m_analyticsService = null;
            }

            base.OnUnregister();
        }
        #endregion

        #region Functions

        public void AddScore(int score)
        {
            // The new total is logged after the deposit: e.g. a balance of 120 plus 30 logs 150.
            // Both cached references are set in OnCompleteInitialisation, so that has to run
            // before AddScore.
            m_bankAccount.Deposit("Score", score);
            m_analyticsService.LogParameter("userScore", GetScore());
        }

        public int GetScore()
        {
            return m_bankAccount.GetBalance("Score");
        }
        #endregion

    }
}
