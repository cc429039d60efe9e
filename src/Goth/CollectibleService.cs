using System.Collections.Generic;
using CoreFramework;

namespace Goth
{
    public sealed class CollectibleService : Service
    {
        /// <summary>
        /// Only these currencies are moved from the level account to the player's bank; any other
        /// balance is ignored.
        /// </summary>
        readonly static string[] k_collectiblesRewarded = new string[] { "Grind", "Premium", "WolfPup", "LootBoxKey" };


        public override void OnCompleteInitialisation()
        {
            // Get the first encounter service to see which collectibles have been collected
            m_firstEncounterService = GlobalDirector.Service<FirstEncounterService>();

            // Get the bank service to be able to give rewards
            m_bankService = GlobalDirector.Service<BankService>();

            // Clear any old data
            ClearLevelAccount();
        }

        // List of all unique collectibles collected in the level - will be awarded if the player
        // successfully clears the level.
        private List<string> m_uniqueCollectibles = new List<string>();

        // Currency amounts from already encountered collectibles that will not be awarded
        private Dictionary<string, int> m_ignoreCurrencies = new Dictionary<string, int>();

        /// <summary>
        /// Records a unique collectible as collected and, if it was already encountered,
        /// adds its currency value to the amounts that will not be awarded.
        /// </summary>
        /// 
        /// <param name="collectibleData"> Data for the collectible </param>
        /// <param name="collectedID"> ID of the collectible that has been collected </param>
        /// 
        public void SetUniqueCollected(CollectibleData collectibleData, string collectedID)
        {
            // Duplicates are kept in the list; ApplyRewards only marks each ID as encountered, so
            // repeats have no extra effect.
            m_uniqueCollectibles.Add(collectedID);

            // If the collectible is already encountered, add its value to the ignore list
            if(m_firstEncounterService.IsEncountered(collectedID) == true && collectibleData.m_currencyItem.m_value > 0)
            {
                // Add it to the ignored currencies
                if(m_ignoreCurrencies.ContainsKey(collectibleData.m_currencyItem.m_currencyID) == true)
                {
                    // Values accumulate per currency, e.g. two already-seen items worth 5 Grind
                    // each give 10 to withhold.
                    m_ignoreCurrencies[collectibleData.m_currencyItem.m_currencyID] += 
                        collectibleData.m_currencyItem.m_value;
                }
                else
                {
                    m_ignoreCurrencies.Add(collectibleData.m_currencyItem.m_currencyID, 
                        collectibleData.m_currencyItem.m_value);
                }
            }
        }

        /// <summary>
        /// Clears cache data on collectibles.
        /// </summary>
        /// 
        public void Clear()
        {
            // Clear cached data on collectibles
            m_uniqueCollectibles.Clear();
            // This resets the level account balance; m_ignoreCurrencies is not cleared here.
            ClearLevelAccount();
        }

        /// <summary>
        /// Applies rewards to the player if they have unique collectibles
        /// </summary>
        /// 
        public void ApplyRewards()
        {
            // Marks the collected collectibles as encountered in the first encounter service
            foreach(var collectedID in m_uniqueCollectibles)
            {
                // IDs are marked first, so anything first collected this level counts as
                // encountered from now on.
                if(m_firstEncounterService.IsEncountered(collectedID) == false)
                {
                    m_firstEncounterService.SetEncountered(collectedID);
                }
            }
            
            // Get the bank accounts
            var levelAccount = m_bankService.GetAccount("LevelAccount");
            var playerAccount = m_bankService.GetAccount("DefaultPlayerBank");

            foreach(var currencyType in k_collectiblesRewarded)
            {
                // The balance counts everything earned this level; the withheld amount is
                // subtracted before the deposit, e.g. 30 minus 10 deposits 20.
                var amount = levelAccount.GetBalance(currencyType);

                amount -= m_ignoreCurrencies.GetValueOrDefault(currencyType, 0);

                // The amount can be negative if the withheld total exceeds the balance.
                playerAccount.Deposit(currencyType, amount);
            }

            // Clears any cached data
            Clear();

            // Saving the bank and encounter data so it's not lost
            m_firstEncounterService.Save();
            // Both services are saved after Clear, so the saved bank already has the level account
            // reset.
            m_bankService.Save();
        }

        /// <summary>
        /// Method used to clear the level account.
        /// </summary>
        /// 
        public void ClearLevelAccount()
        {
            var levelAccount = m_bankService.GetAccount("LevelAccount");
            levelAccount.ResetData();
        }

        private BankService m_bankService = null;
        private FirstEncounterService m_firstEncounterService = null;
    }
}
