/*
 * Affordability checks for a transition, asking the TransactionService obtained through
 * GlobalDirector whether its costs or its bypass costs can currently be paid.
 */
namespace CoreFramework
{
    public static class TransitionExtension
    {
        public static bool CanAfford(this TransitionData transitionData)
        {
            bool canAfford = false;
            // Extension methods can be called on a null reference; that case yields false without
            // touching the service.
            if (transitionData != null)
            {
                canAfford = GlobalDirector.Service<TransactionService>().CanAfford(transitionData.m_costs);
            }
            return canAfford;
        }
        
        public static bool CanAffordToBypass(this TransitionData transitionData) 
        {
            bool canAfford = false;
            if (transitionData != null)
            {
                canAfford = GlobalDirector.Service<TransactionService>().CanAfford(transitionData.m_bypassCosts);
            }
            return canAfford;
        }
    }
}
