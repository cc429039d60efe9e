using System.Collections;
using UnityEngine;

namespace CoreFramework
{
    public abstract class DialogView : MonoBehaviour
    {
        public delegate void DialogDelegate(DialogView dialogView);
        public DialogDelegate m_onDialogPresentedEvent;
        public DialogDelegate m_onDialogDismissedEvent;

        public bool m_layerable { get; private set; }
        public bool m_priority { get; private set; }

        protected AudioService m_audioService;
        protected DialogService gm;

        public virtual void Initialise(DialogService dialogService)
        {
            m_audioService = GlobalDirector.Service<AudioService>();
            gm = dialogService;
        }

        /// <summary>
        /// Shows the dialog. A dialog pushed again while it was being dismissed is still active
        /// (it was not hidden in between) and is presented again.
        /// </summary>
        public IEnumerator Present()
        {
            // Activate first, because Unity cannot start a coroutine on an inactive object.
            gameObject.SetActive(true);

            yield return StartCoroutine(Presenting());

            if (m_onDialogPresentedEvent != null)
            {
                m_onDialogPresentedEvent(this);
            }
        }

        public IEnumerator Dismiss()
        {
            if (gameObject.activeInHierarchy == true)
            {
                yield return StartCoroutine(Dismissing());

                // Listeners run before HideDialog, while the object is still active.
                if (m_onDialogDismissedEvent != null)
                {
                    m_onDialogDismissedEvent(this);
                }
                // A dialog pushed again meanwhile stays active, so what its new push set up (a
                // tool tip's auto-dismiss) keeps running.
                if (!GlobalDirector.Service<DialogService>().IsPushed(this))
                {
                    HideDialog();
                }
            }

            // Runs even when the dialog was already inactive, so it always leaves the manager's
            // list.
            GlobalDirector.Service<DialogService>().RemoveDialog(this);
        }

        public void HideDialog()
        {
            gameObject.SetActive(false);
        }

        public void SetLayerable(bool layerable)
        {
            m_layerable = layerable;
        }

        public void SetPriority(bool priority)
        {
            m_priority = priority;
        }

        /// <summary>
        /// Initialise must have run first, since gm is only set there.
        /// </summary>
        public virtual void TriggerDismiss()
        {
            gm.DismissDialog(this);
        }

        protected abstract IEnumerator Presenting();
        protected abstract IEnumerator Dismissing();
    }
}
