/*
 * Base for animated dialogs: presenting fires the Animator's Show trigger and waits until
 * TriggerRevealed is called, and dismissing fires Hide and waits until TriggerDismissed is called.
 * These two flags also gate the back button, which Initialise subscribes to and OnDestroy
 * releases. Subclasses hook in through OnPresenting and OnDismissing, and all instances share the
 * trigger hashes.
 */
using System.Collections;
using CoreFramework;
using UnityEngine;

namespace Goth
{
    [RequireComponent(typeof(Animator))]
    public abstract class GothDialogView : DialogView
    {
        // K keys
        public const string k_keyTriggerShow = "Show";
        public const string k_keyTriggerHide = "Hide";
        /// <summary>
        /// int.MinValue marks the shared hashes as not yet computed; the first Awake fills both.
        /// </summary>
        private static int m_hashTriggerShow = int.MinValue;
        private static int m_hashTriggerHide;

        /// <summary>
        /// Services
        /// </summary>
        protected AnalyticsService m_analyticsService = null;

        /// <summary>
        /// Private member variables
        /// </summary>
        private BackButtonService m_backButtonService = null;
        private Animator m_animator = null;
        private bool m_revealed = false;
        private bool m_dismissed = false;

        public bool IsRevealed()
        {
            return m_revealed;
        }

        protected virtual void Awake()
        {
            m_animator = gameObject.GetComponentOrAssert<Animator>();

            if (m_hashTriggerShow == int.MinValue)
            {
                m_hashTriggerShow = Animator.StringToHash(k_keyTriggerShow);
                m_hashTriggerHide = Animator.StringToHash(k_keyTriggerHide);
            }
        }

        private void OnDestroy()
        {
            if (m_backButtonService != null)
            {
                m_backButtonService.OnBackButtonPressed -= OnBackButtonPressed;
            }
        }

        protected sealed override IEnumerator Presenting()
        {
            OnPresenting();
            m_animator.SetTrigger(m_hashTriggerShow);

            // Presenting does not finish until TriggerRevealed sets the flag; if nothing calls it,
            // the dialog stays presenting.
            yield return new WaitUntil(() => true == m_revealed);

            // Cleared here so the next Dismissing waits for a fresh TriggerDismissed rather than
            // one left from a previous close.
            m_dismissed = false;
        }

        protected sealed override IEnumerator Dismissing()
        {
            OnDismissing();
            m_animator.SetTrigger(m_hashTriggerHide);

            yield return new WaitUntil(() => true == m_dismissed);

            // Cleared after dismissal so the back button stops reaching this dialog and the next
            // Presenting waits for a fresh reveal.
            m_revealed = false;
        }
        
        public override void Initialise(DialogService dialogService)
        {
            base.Initialise(dialogService);

            m_analyticsService = GlobalDirector.Service<AnalyticsService>();

            m_backButtonService = GlobalDirector.Service<BackButtonService>();
            // Every initialised dialog listens, so one back press dismisses each dialog that is
            // currently revealed.
            m_backButtonService.OnBackButtonPressed += OnBackButtonPressed;
        }

        public void TriggerRevealed()
        {
            m_revealed = true;
        }

        public void TriggerDismissed()
        {
            m_dismissed = true;
        }

        protected virtual void OnPresenting() {}
        protected virtual void OnDismissing() {}

        protected virtual void OnBackButtonPressed()
        {
            if (m_revealed)
            {
                TriggerDismiss();
            }
        }
    }
}
