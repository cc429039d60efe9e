/*
 * Applies costs and rewards to the player's holdings: currencies go through BankService on the
 * "DefaultPlayerBank" account, and items through the "DefaultPlayerInventory" storage.
 * OnCompleteInitialisation must run first, because it fetches both and the fields are null before
 * that. CanAfford checks every currency and then every item, and Spend withdraws only after that
 * check passes. Reward deposits the currencies and then each item. Subclasses can hook Initialise
 * and override how currencies and single items are granted.
 */
using System.Collections.Generic;

namespace CoreFramework
{
   public class TransactionService : Service
   {
      private BankService                     m_bankSystem;
      private InventoryStorage                m_inventoryStorage;

      public TransactionService()
      {
      }

      override public void OnCompleteInitialisation()
      {
         m_bankSystem = GlobalDirector.Service<BankService>();
         m_inventoryStorage = GlobalDirector.Service<InventoryService>().GetStorage("DefaultPlayerInventory");

         // Initialise runs after both fields are set, so overrides can use them.
         Initialise();
      }

      public void Reward(RewardsContainer rewardsData)
      {
         RewardCurrencies(rewardsData.m_currencies);
         RewardItems(rewardsData.m_items);
      }

      public bool Spend(CostsContainer costsData)
      {
         bool success = false;
         // If any cost is unaffordable, nothing is withdrawn and false is returned.
         if (CanAfford(costsData))
         {
            foreach (var transactionCurrencyPair in costsData.m_currencies)
            {
               m_bankSystem.Withdraw(transactionCurrencyPair.Key, transactionCurrencyPair.Value, "DefaultPlayerBank");
            }

            foreach (var transactionItemPair in costsData.m_items)
            {
               m_inventoryStorage.Withdraw(transactionItemPair.Key, transactionItemPair.Value);
            }

            success = true;
         }

         return success;
      }

      public bool CanAfford(CostsContainer costsData)
      {
         // Empty costs are affordable; the check stops at the first shortfall.
         bool canAfford = true;

         BankAccount playerBank = m_bankSystem.GetAccount("DefaultPlayerBank");

         foreach (var transactionCurrencyPair in costsData.m_currencies)
         {
            canAfford = playerBank.CanAfford(transactionCurrencyPair.Key, transactionCurrencyPair.Value);
            if (!canAfford)
            {
               break;
            }
         }

         if (canAfford)
         { 
            foreach (var transactionItemPair in costsData.m_items)
            {
               canAfford = m_inventoryStorage.CanAfford(transactionItemPair.Key, transactionItemPair.Value);
               if (!canAfford)
               {
                  break;
               }
            }
         }

         return canAfford;
      }

      protected virtual void Initialise()
      {
      }

      protected virtual void RewardCurrencies(Dictionary<string, int> currencies)
      {
         // An empty currency set skips the bank call.
         if (currencies.Count > 0)
         {
            m_bankSystem.DepositMultiple(currencies, "DefaultPlayerBank");
         }
      }

      protected virtual void RewardItem(RewardItem rewardItem)
      {
         InventoryItem item = new InventoryItem(rewardItem.m_type, rewardItem.m_amount, int.MaxValue, null);
         m_inventoryStorage.Deposit(item);
      }

      private void RewardItems(List<RewardItem> rewardItems)
      {
         foreach (var reward in rewardItems)
         {
            RewardItem(reward);
         }
      }
   }
}
