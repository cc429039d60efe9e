/*
 * SpecialOfferService picks and shows a special-offer purchase dialog. It listens to
 * level-completion and free-run events and records them as flags that pack availability checks can
 * read. ShowPendingSpecialOffer picks a random available pack, clears those flags, starts the
 * pack's cooldown, loads its IAP data and pushes the dialog. Confirming the dialog starts the
 * purchase. Cooldowns are stored as timestamps in PlayerPrefs, so they persist between sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CoreFramework;

namespace Goth
{
    public class SpecialOfferService : Service
    {
        private delegate bool AvailabilityCheck();

        private delegate void CooldownFunc();

        /// <summary>
        /// Each pack links an IAP data filename with its availability check and cooldown action.
        /// Both delegates are called without null checks, so every entry needs both.
        /// </summary>
        private struct SpecialOfferPack
        {
            public string contentsFilename;

            public AvailabilityCheck availabilityCheck;
            public CooldownFunc applyCooldown;
        }

        private const string HEROES_COOLDOWN_NAME = "heroes";

        private IAPService m_iapService;
        private GothDialogService m_dialogService;

        private readonly SpecialOfferPack[] PACKS;

        private IAPData m_currentIapData;

        private int? m_UnlockedLevelNumber;
        private bool m_HasUsedFreeRun;

        public SpecialOfferService()
        {
            // These are static events, so the subscriptions outlive the instance until
            // OnUnregister removes them.
            LevelSelectController.OnLevelCompleted += OnLevelCompleted;
            LevelController.OnFreeRunUse += OnFreeRunUse;

            PACKS = new SpecialOfferPack[]
            {
            };
        }

        public bool ShowPendingSpecialOffer()
        {
            SpecialOfferPack? offer = GetPendingPack();
            // The flags are reset even when no pack is found, so events seen before this call
            // never count toward a later offer.
            ResetEvents();

            if (offer == null)
            {
                return false;
            }

            offer.Value.applyCooldown();

            IAPData iapData = GetPackData(offer.Value.contentsFilename);
            // OnDialogResult reads this field later. Showing another offer before the first is
            // answered overwrites it.
            m_currentIapData = iapData;

            SpecialOfferDialog dialog = m_dialogService.PushSpecialOfferDialog();
            dialog.SetTitle(iapData.m_titleID, "specialOffer");
            dialog.SetPicture(SpecialOfferPicture.HeroesPack);
            dialog.SetItems(iapData.m_contents);
            dialog.SetCost(SpecialOfferCostType.Iap, m_iapService.GetFormattedCost(iapData.m_id));
            dialog.OnDialogResult += OnDialogResult;

            return true;
        }

        public override void OnCompleteInitialisation()
        {
            m_iapService = GlobalDirector.Service<IAPService>();
            m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
        }

        public override void OnUnregister()
        {
            LevelSelectController.OnLevelCompleted -= OnLevelCompleted;
            LevelController.OnFreeRunUse -= OnFreeRunUse;
        }

        private SpecialOfferPack? GetPendingPack()
        {
            // Runs every pack's availability check on every call, not only until the first one
            // passes.
            List<SpecialOfferPack> availablePacks = PACKS.Where(item => item.availabilityCheck()).ToList();

            if (availablePacks.Count() == 0)
            {
                return null;
            }

            // The integer Random.Range excludes the maximum, so each available pack has an equal
            // chance of being picked.
            return availablePacks[UnityEngine.Random.Range(0, availablePacks.Count())];
        }

        private void OnLevelCompleted(int completedLevelNumber)
        {
            // Completing level 3 records 4, which HasJustUnlockedLevelNumber(4) matches until the
            // next ResetEvents.
            m_UnlockedLevelNumber = completedLevelNumber + 1;
        }

        private void OnFreeRunUse()
        {
            m_HasUsedFreeRun = true;
        }

        private IAPData GetPackData(string packFilename)
        {
            var iapLoader = GlobalDirector.Service<MetadataService>().GetLoader<IAPData>() as IAPDataLoader;
            return iapLoader.GetItem(packFilename);
        }

        private void ResetEvents()
        {
            m_UnlockedLevelNumber = null;
            m_HasUsedFreeRun = false;
        }

        private bool HasJustUnlockedLevelNumber(int levelNumber)
        {
            return m_UnlockedLevelNumber.HasValue && m_UnlockedLevelNumber.Value == levelNumber;
        }

        private bool HasCooldownExpired(string cooldownKey, TimeSpan cooldownPeriod)
        {
            DateTime cooldownStartTime;

            // HasCooldownExpired takes the full key, while SetCooldown builds the key from a name
            // through MakeCooldownKey. A missing key returns the null default, TryParse then
            // fails, and the cooldown counts as expired.
            if (!DateTime.TryParse(PlayerPrefs.GetString(cooldownKey, null), out cooldownStartTime))
            {
                return true;
            }

            // The stored time is written with DateTime.Now.ToString and read back with TryParse,
            // both under the current culture.
            return (DateTime.Now - cooldownStartTime) >= cooldownPeriod;
        }

        private void SetCooldown(string cooldownName)
        {
            PlayerPrefs.SetString(MakeCooldownKey(cooldownName), DateTime.Now.ToString());
        }

        private static string MakeCooldownKey(string cooldownName)
        {
            return string.Format("cooldown_{0}", cooldownName);
        }

        private void OnDialogResult(SpecialOfferDialog dialog, bool isSuccess)
        {
            // Unsubscribing first means each dialog triggers this handler, and so at most one
            // purchase, only once.
            dialog.OnDialogResult -= OnDialogResult;
            if (isSuccess)
            {
                m_iapService.PurchaseItem(m_currentIapData);
            }
        }

        private bool HeroesAvailabilityCheck()
        {
            return true;
        }

        private void ApplyHeroesCooldown()
        {
            SetCooldown(HEROES_COOLDOWN_NAME);
        }
    }

}
