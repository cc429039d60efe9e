/*
 * Shows the player's energy balance with its regeneration or infinite-energy countdown, and turns
 * taps on the energy widget into dialogs, store visits, rewarded ads or gem purchases. Initialise
 * connects it to the bank account and services and must run first; until then Update does nothing.
 * Balance changes reach SetAmountText through a currency listener, while Update polls the energy
 * service each frame for timers and for the switch into or out of infinite energy. An animator
 * ceremony can be played for energy use; it freezes the countdown display and calls back from an
 * animation event.
 */
using CoreFramework;
using CoreFramework.Json;
using DG.Tweening;
using System.Text;
using TMPro;
using UnityEngine;

namespace Goth
{
    public sealed class EnergyUIItem : MonoBehaviour
    {
        private const float k_numericTweenTime = 1.0f;

        /// <summary>
        /// Animator trigger parameter fired by TriggerEnergyUseCeremony; the controller must define
        /// a trigger with exactly this name.
        /// </summary>
        private const string k_keyTriggerCeremony = "TriggerCeremony";

        private BankAccount         m_bankAccount;
        private EnergyService       m_energyService; 
        private IAPService          m_iapService; 
        private GothDialogService   m_dialogService;
        private AdsService          m_adsService;
        private GothAudioService    m_audioService;
        private GothDataService     m_gothDataService;
        private AnalyticsService    m_analyticsService;
        private bool                m_initialised               = false;
        /// <summary>
        /// Infinite state seen on the previous Update, so the amount text is redrawn only on the
        /// frame that state flips.
        /// </summary>
        private bool                m_previouslyInfinite        = false;
        /// <summary>
        /// When true, UpdateRefreshTime returns at once and the countdown keeps whatever it last
        /// showed; set by Initialise or by a ceremony.
        /// </summary>
        private bool                m_forceDisableRefresh       = false;
        /// <summary>
        /// Stored by TriggerEnergyUseCeremony and invoked by TriggerCeremonyCompleted; it is not
        /// cleared after use, so a repeated animation event calls it again.
        /// </summary>
        private System.Action       m_ceremonyCallback          = null;

        [SerializeField]
        private int m_lettersSize = 28;

        [SerializeField]
        private TextMeshProUGUI m_currencyAmountText;

        [SerializeField]
        private GameObject m_energyRefreshObject;

        [SerializeField]
        private TextMeshProUGUI m_energyRefreshText;

        [SerializeField]
        private Animator m_animator;

        /// <summary>
        /// Optional; when present it is shown only while energy is below its maximum.
        /// </summary>
        [SerializeField]
        private GameObject m_energyButton;

        /// <summary>
        /// Reused for the "amount/max" text so no new builder is made on each balance change.
        /// </summary>
        private StringBuilder m_stringBuilder = new StringBuilder();

        private void Awake() 
        {
            // Hidden until UpdateRefreshTime finds energy regenerating or infinite.
            m_energyRefreshObject.SetActive(false);

             // Update font if the language is cyrillic
            TMP_FontAsset cyrillianFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if(cyrillianFont != null)
            {
                m_energyRefreshText.font = cyrillianFont;
            }
        }

        private void OnDestroy()
        {
            // Null when Initialise never ran, in which case no listener was added.
            if (m_bankAccount != null)
            {
                m_bankAccount.RemoveCurrencyListener("Energy", OnCurrencyAmountChanged);
            }
        }
        
        private void Update()
        {
            // Before Initialise the energy service and bank account are unset, so the countdown
            // cannot be queried.
            if (m_initialised)
            {
                UpdateRefreshTime();
            }
        }

        /// <summary>
        /// Fetches every service the handlers use, subscribes to Energy balance changes and draws
        /// the current balance; pass true to keep the countdown hidden.
        /// </summary>
        public void Initialise(bool forceDisableRefresh = false) 
        {
            m_initialised = true;
            m_bankAccount = GlobalDirector.Service<BankService>().GetAccount("DefaultPlayerBank");
            m_bankAccount.AddCurrencyListener("Energy", OnCurrencyAmountChanged);
            m_energyService = GlobalDirector.Service<EnergyService>();
            m_iapService = GlobalDirector.Service<IAPService>();
            m_dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
            m_adsService = GlobalDirector.Service<AdsService>();
            m_audioService = GlobalDirector.Service<AudioService>() as GothAudioService;
            m_gothDataService = GlobalDirector.Service<GothDataService>();
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();
            
            m_forceDisableRefresh = forceDisableRefresh;

            // Draws at once instead of waiting for the first balance change.
            SetAmountText(m_bankAccount.GetBalance("Energy"));
        }

        private void UpdateBuyEnergyButtonVisibility() 
        {
            if (m_energyButton == null) 
            {
                // Some layouts have no buy energy button
                return;
            }
            
            CurrencyItem energyCurrencyItem = null;
            bool foundItem = m_bankAccount.GetCurrencyItem("Energy", out energyCurrencyItem);
            // Hidden at or above the cap and shown below it, e.g. hidden at 5 of 5, shown at 4 of
            // 5.
            if (energyCurrencyItem.m_value >= energyCurrencyItem.m_maxValue)
            {
                m_energyButton.SetActive(false);
            }
            else
            {
                m_energyButton.SetActive(true);
            }
        }

        /// <summary>
        /// Handler for a tap on the energy widget. It logs a uiInteraction event located at
        /// "popupRefillStamina_staminaContainer"; then at 0 energy it opens the out-of-energy
        /// dialog, below the cap it opens the energy store, and at or above the cap it does nothing
        /// further.
        /// </summary>
        public void TriggerClicked() 
        {
            CurrencyItem energyCurrencyItem = null;
            bool foundItem = m_bankAccount.GetCurrencyItem("Energy", out energyCurrencyItem);
            if (foundItem == false)
            {
                Debug.LogError("Failed to get energy currency item");
            }
            else
            {
                m_analyticsService.LogParameter("UIAction", "click");
                string name = "staminaContainer";
                m_analyticsService.LogParameter("UIName", name);
                string location = string.Format("{0}_{1}", "popupRefillStamina", name);
                m_analyticsService.LogParameter("UILocation", location);
                m_analyticsService.LogParameter("UIType", "button");
                m_analyticsService.LogEvent("uiInteraction");
                
                if (energyCurrencyItem.m_value == 0)
                {
                    OutOfEnergyDialog dialog = m_dialogService.PushOutOfEnergyDialog();
                    // Each push starts the dialog with no handlers, so only this pair runs.
                    dialog.OnWatchAdConfirmed += OnWatchAdForEnergyConfirmed;
                    dialog.OnPurchaseConfirmed += OnPurchaseEnergyConfirmed;
                }
                else if (energyCurrencyItem.m_value < energyCurrencyItem.m_maxValue)
                {
                    m_analyticsService.LogParameter("buttonSource", "plusStamina");
                    m_iapService.ShowStore(IAPType.Energy);
                }
            }
        }
        
        /// <summary>
        /// Performs a ceremony to represent using energy - this is used for the 
        /// really short timer when we need to check if energy is infinite.
        /// </summary>
        /// <param name="callback">Called when the ceremony is finished.</param>
        public void TriggerEnergyUseCeremony(System.Action callback) 
        {
            if (m_animator == null) 
            {
                Debug.LogError("Energy animator is null");
                return;
            }
            
            // Keeps Update from redrawing the countdown while the animation plays; nothing in this
            // class sets the flag back to false.
            m_forceDisableRefresh = true;
            m_energyRefreshObject.SetActive(false);
            
            m_ceremonyCallback = callback;

            m_animator.SetTrigger(k_keyTriggerCeremony);
            m_audioService.Play2DSound("RefillStamina");
        }

        ///<summary>
        /// Event referenced by the ceremony animation - see animator in the inspector. 
        ///</summary>
        public void TriggerCeremonyCompleted() 
        {
            // Null if no ceremony has been started.
            if (m_ceremonyCallback != null)
            {
                m_ceremonyCallback();
            }  
        }

        /// <summary>
        /// Logs a uiInteraction with an rvImpression count of 1, starts the rewarded ad, then
        /// detaches both handlers so this item stops reacting to that dialog.
        /// </summary>
        private void OnWatchAdForEnergyConfirmed(OutOfEnergyDialog dialog)
        {
            m_analyticsService.LogParameter("rvOrigin", "outOfEnergy");
            m_analyticsService.LogParameter("rvType", "rvStamina");

            JsonDictionary parameterDictionary = new JsonDictionary();
            parameterDictionary.Add("rvImpression", 1);

            m_analyticsService.LogParameter("UIAction", "click");
            string name = "watchAd";
            m_analyticsService.LogParameter("UIName", name);
            string location = string.Format("{0}_{1}", "popupRefillStamina", name);
            m_analyticsService.LogParameter("UILocation", location);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction", parameterDictionary);
            
            // Energy is granted only in OnAdForEnergyClosed, once the ad reports its result.
            m_adsService.ShowRewardedAd(AdsService.AdType.RefillStamina, OnAdForEnergyClosed);
            
            dialog.OnWatchAdConfirmed -= OnWatchAdForEnergyConfirmed;
            dialog.OnPurchaseConfirmed -= OnPurchaseEnergyConfirmed;
        }

        /// <summary>
        /// Buys one energy for the gem price given by GothDataService.
        /// </summary>
        private void OnPurchaseEnergyConfirmed(OutOfEnergyDialog dialog) 
        {
            m_analyticsService.LogParameter("UIAction", "click");
            string name = "buy";
            m_analyticsService.LogParameter("UIName", name);
            string location = string.Format("{0}_{1}", "popupRefillStamina", name);
            m_analyticsService.LogParameter("UILocation", location);
            m_analyticsService.LogParameter("UIType", "button");
            m_analyticsService.LogEvent("uiInteraction");
            
            int gemCost = m_gothDataService.GetEnergyCost();
            // Without enough gems the dialog has already closed and the premium store opens.
            if (m_bankAccount.CanAfford("Premium", gemCost) == false)
            {
                m_analyticsService.LogParameter("buttonSource", "outOfGems");
                m_iapService.ShowStore(IAPType.Premium);
                // Returns with both handlers still attached and nothing bought.
                return;
            }

            // Detached only once the purchase is certain to go ahead.
            dialog.OnPurchaseConfirmed -= OnPurchaseEnergyConfirmed;
            dialog.OnWatchAdConfirmed -= OnWatchAdForEnergyConfirmed;

            // Example: with 10 gems and a cost of 6, Premium falls to 4 and Energy rises by one.
            m_bankAccount.Withdraw("Premium", gemCost);
            m_audioService.Play2DSound("PremiumCurrency");

            m_bankAccount.Deposit("Energy", 1);
            m_dialogService.DismissDisplayedDialogs();
        }

        /// <summary>
        /// Result of the rewarded ad: success grants one energy and closes the dialogs, while
        /// failure leaves the balance alone and shows a localised connection-unavailable message.
        /// </summary>
        private void OnAdForEnergyClosed(bool success) 
        {
            if (success)
            {
                m_audioService.Play2DSound("RefillStamina");
                m_bankAccount.Deposit("Energy", 1);
                m_dialogService.DismissDisplayedDialogs();
            }
            else
            {
                LocalisationService localisationService = GlobalDirector.Service<LocalisationService>();
                
                string title = localisationService.GetLocalisedText("Game", "ConnectionUnavailableTitle");
                string body = localisationService.GetLocalisedText("Game", "ConnectionUnavailableBody");
                GothDialogService dialogService = GlobalDirector.Service<DialogService>() as GothDialogService;
                dialogService.PushSingleButtonDialog(title, body);
            }
        }
        
        /// <summary>
        /// Listener registered in Initialise; it ignores the account and currency and redraws from
        /// the new current balance.
        /// </summary>
        private void OnCurrencyAmountChanged(string accountID, string currency, BankAccount.BalanceValues balanceValues) 
        {
            SetAmountText(balanceValues.m_current);
        }
        
        /// <summary>
        /// Update our text to the current ammount - useful for refreshing infinite itiem count
        /// </summary>
        public void RefreshEnergyAmmount() 
        {
            SetAmountText(m_bankAccount.GetBalance("Energy"));
        }

        /// <summary>
        /// Writes ∞ while energy is infinite, "amount/max" when the bank caps Energy, or the bare
        /// amount otherwise, then updates the buy button even when no amount text is assigned.
        /// </summary>
        private void SetAmountText(int amount)
        {
            if (m_currencyAmountText != null)
            {
                if (m_energyService.IsInfinite())
                {
                    // Skips the assignment when ∞ is already shown.
                    if (!m_currencyAmountText.text.Equals("∞"))
                    {
                        m_currencyAmountText.text = "∞";
                    }
                }
                else if (m_bankAccount.HasBalanceLimit("Energy"))
                {
                    int max = m_bankAccount.GetMaximumBalance("Energy");
                    m_stringBuilder.Length = 0;
                    m_stringBuilder.Append(TextUtils.GetFormattedCurrencyString(amount));
                    m_stringBuilder.Append("/");
                    m_stringBuilder.Append(TextUtils.GetFormattedCurrencyString(max));
                    // e.g. amount 3 and max 5 give "3/5", each number passed through TextUtils
                    // currency formatting.
                    m_currencyAmountText.text = m_stringBuilder.ToString();
                }
                else
                {
                    m_currencyAmountText.text = TextUtils.GetFormattedCurrencyString(amount);

                    // Update font if the language is cyrillic
                    TMP_FontAsset cyrillianFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
                    if(cyrillianFont != null)
                    {
                        m_currencyAmountText.font = cyrillianFont;
                    }
                }
            }

            UpdateBuyEnergyButtonVisibility();
        }

        /// <summary>
        /// Runs every frame after Initialise.
        /// </summary>
        private void UpdateRefreshTime() 
        {
            if (m_forceDisableRefresh)
            {
                return;
            }

            bool isRegenerating = m_energyService.Regenerating;
            bool isInfinite = m_energyService.IsInfinite();

            m_energyRefreshObject.SetActive(isRegenerating || isInfinite);

            // Infinite wins: the remaining infinite time is shown even if regeneration is also
            // running.
            if (isInfinite)
            {
                System.TimeSpan timeSpan = m_energyService.GetInfiniteEnergyTimeRemaining();
                m_energyRefreshText.text = TimeUtils.GetFormattedTime((float) timeSpan.TotalSeconds, m_lettersSize);
            }
            else if (isRegenerating)
            {
                System.TimeSpan timeSpan = m_energyService.GetNextRefreshTime();
                m_energyRefreshText.text = TimeUtils.GetFormattedTime((float) timeSpan.TotalSeconds, m_lettersSize);
            }

            // Only on the frame infinite starts or ends; e.g. when it expires, the ∞ is replaced
            // by the normal count.
            if (m_previouslyInfinite != isInfinite)
            {
                SetAmountText(m_bankAccount.GetBalance("Energy"));
            }

            m_previouslyInfinite = isInfinite;
        }
    }
}
