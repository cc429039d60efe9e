/*
 * A bank service that creates the LevelAccount account once base initialisation completes.
 */
using CoreFramework;

namespace Goth
{
    public sealed class GothBankService : BankService
    {
        public override void OnCompleteInitialisation()
        {
            base.OnCompleteInitialisation();

            // Register default accounts
            CreateAccount("LevelAccount", false);
        }
    }
}
