/*
 * Shows one currency's balance from a bank account and animates it when the balance changes.
 * Initialise must be called first: it resolves services, subscribes OnCurrencyAmountChanged and
 * records the move slot's start position, and OnDestroy unsubscribes. A change either counts the
 * text to the new value or, when that start position is not zero, slides the slot in, counts,
 * holds and slides it back. A click opens the store for the currency unless clickable is off.
 */
using CoreFramework;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Goth
{
    public class CurrencyUIItem : MonoBehaviour
    {
        private const float k_stayOnScreenTime = 1f;
        private const float k_positionTweenTime = 0.5f;
        private const float k_numericTweenTime = 0.2f;

        #region INSPECTOR_EXPOSED_FIELDS
        [SerializeField]
        private string m_currencyID;

        [SerializeField]
        private TextMeshProUGUI m_currencyAmountText;

        [SerializeField]
        private Transform m_moveSlot;

        [SerializeField]
        private bool m_forceExpand;

        [SerializeField]
        private GameObject m_objectAddButton;
        #endregion

        [SerializeField]
        private string m_accountID = "DefaultPlayerBank";

        private IAPService m_iapService;
        private AnalyticsService m_analyticsService;
        private BankAccount m_bankAccount;
        /// <summary>
        /// Vector3.zero here means no reveal. It stays zero when m_moveSlot is unset or starts at
        /// the origin, and balance changes then only count the number.
        /// </summary>
        private Vector3 m_hiddenPosition = Vector3.zero;
        private Sequence m_positionSequence;
        private Tweener m_numericScrollTween;
        /// <summary>
        /// Last value written to the text, and the start point of the next count tween.
        /// </summary>
        private int m_amount;
        /// <summary>
        /// Above zero, the text reads amount/max; zero or below shows the amount alone.
        /// </summary>
        private int m_maxAmount;
        private bool m_clickable = true;
        private System.Text.StringBuilder m_stringBuilder = new System.Text.StringBuilder();

        #region INITIALISATION
        public void Awake()
        {
            TMP_FontAsset cyrillicFont = GlobalDirector.Service<LanguageService>().GetCyrillicFont();
            if (cyrillicFont != null)
            {
                m_currencyAmountText.font = cyrillicFont;
            }
        }

        public void OnDestroy()
        {
            m_numericScrollTween.Stop(false);
            if (m_bankAccount != null)
            {
                m_bankAccount.RemoveCurrencyListener(m_currencyID, OnCurrencyAmountChanged);
            }
        }

        public void Initialise(int maxAmount = 0)
        {
            m_iapService = GlobalDirector.Service<IAPService>();
            m_bankAccount = GlobalDirector.Service<BankService>().GetAccount(m_accountID);
            m_bankAccount.AddCurrencyListener(m_currencyID, OnCurrencyAmountChanged);
            m_analyticsService = GlobalDirector.Service<AnalyticsService>();

            m_maxAmount = maxAmount;

            int currencyAmount = m_bankAccount.GetBalance(m_currencyID);
            SetAmountText(currencyAmount);

            if (m_moveSlot != null)
            {
                // Captured once here, so the slot must already sit at its hidden place when
                // Initialise runs.
                m_hiddenPosition = m_moveSlot.localPosition;
            }
        }
        #endregion

        public void TriggerClicked()
        {
            // A click is ignored while SetClickable(false) is in force.
            if(m_clickable == false)
                return;

            switch (m_currencyID)
            {
                case "Grind":
                    m_analyticsService.LogParameter("buttonSource", "plusCoins");
                    m_iapService.ShowStore(IAPType.Grind);
                    break;

                case "Premium":
                    m_analyticsService.LogParameter("buttonSource", "plusGems");
                    m_iapService.ShowStore(IAPType.Premium);
                    break;

                // Any other ID is logged and still opens the Premium store, tagged with the source
                // store.
                default:
                    UnityEngine.Debug.LogErrorFormat("Unhandled currency type: {0}", m_currencyID);
                    m_analyticsService.LogParameter("buttonSource", "store");
                    m_iapService.ShowStore(IAPType.Premium);
                    break;
            }
        }
        
        public void SetClickable(bool state)
        {
            if (m_objectAddButton == null)
            {
                Debug.LogWarning("Add button object reference has not been set");
            }
            else
            {
                m_objectAddButton.SetActive(state);
            }

            // The flag is set even when the button reference is missing.
            m_clickable = state;
        }

        public string GetCurrencyID()
        {
            return m_currencyID;
        }

        private void OnCurrencyAmountChanged(string accountID, string currency, BankAccount.BalanceValues balanceValues)
        {
            if (m_hiddenPosition == Vector3.zero)
            {
                TweenToAmount(balanceValues.m_current);
            }
            else
            {
                Reveal(balanceValues.m_current);
            }
        }

        private void TweenToAmount(int amount)
        {
            m_numericScrollTween.Stop(false);

            // The tween drives this local copy, and each update writes it back through
            // SetAmountText. A tween cut off midway therefore leaves m_amount at the value last
            // shown, and the next tween starts there. Example: a count from 100 to 200 stopped at
            // 150 restarts from 150.
            int currentAmount = m_amount;
            m_numericScrollTween = DOTween.To(() => { return currentAmount; }, value => { currentAmount = value; }, amount, k_numericTweenTime);
            m_numericScrollTween.OnUpdate(() =>
            {
                SetAmountText(currentAmount);
            });

            m_numericScrollTween.OnComplete(() =>
            {
                // Writes the exact target once the tween finishes.
                SetAmountText(amount);
            });
        }

        private void SetAmountText(int amount)
        {
            m_stringBuilder.Length = 0;
            m_amount = amount;

            if(m_maxAmount > 0)
            {
                // Example: amount 5 with max 10 gives 5, a slash and 10, each formatted by
                // GetFormattedCurrencyString.
                m_stringBuilder.Append(amount.GetFormattedCurrencyString());
                m_stringBuilder.Append("/");
                m_stringBuilder.Append(m_maxAmount.GetFormattedCurrencyString());
                m_currencyAmountText.text = m_stringBuilder.ToString();
            }
            else
            { 
                m_currencyAmountText.text = amount.GetFormattedCurrencyString();
            }

            if (m_forceExpand)
            {
                // Resizes the text rect to its preferred size so the box follows the text length.
                m_currencyAmountText.rectTransform.sizeDelta = m_currencyAmountText.GetPreferredValues();
            }
        }

        private void Reveal(int currencyAmount)
        {
            if (m_moveSlot != null)
            {
                // A new change during a reveal stops the running sequence and starts over from the
                // slot's current place.
                m_positionSequence.Stop(false);
                m_positionSequence = DOTween.Sequence();
                m_positionSequence.Append(m_moveSlot.DOLocalMove(Vector3.zero, k_positionTweenTime).SetEase(Ease.OutBack));
                // Counting starts only after the slide-in. The 1 second hold then covers the 0.2
                // second count, so a reveal lasts about 2 seconds.
                m_positionSequence.AppendCallback(() => { TweenToAmount(currencyAmount); });
                m_positionSequence.AppendInterval(k_stayOnScreenTime);
                m_positionSequence.Append(m_moveSlot.DOLocalMove(m_hiddenPosition, k_positionTweenTime).SetEase(Ease.InBack));
                m_positionSequence.Play();
            }
        }
    }
}
