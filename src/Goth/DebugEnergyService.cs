/*
 * Debug hooks that add or spend one unit of "Energy" in the default player bank, using the bank
 * service fetched in Start, so they only work after Start has run.
 */
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public sealed class DebugEnergyService : MonoBehaviour
    {
        private BankService m_bankService;

        private void Start()
        {
            m_bankService = GlobalDirector.Service<BankService>();
        }

        public void AddEnergy()
        {
            m_bankService.Deposit("Energy", 1, "DefaultPlayerBank");
        }

        public void SpendEnergy()
        {
            m_bankService.Withdraw("Energy", 1, "DefaultPlayerBank");
        }
    }
}
