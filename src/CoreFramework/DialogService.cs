using System.Collections.Generic;
using UnityEngine;

namespace CoreFramework
{
    /// <summary>
    /// Shows dialogs on a canvas that survives scene loads. Pushed dialogs wait in two queues, and
    /// the priority queue is served first. One dialog is shown at a time, except that a dialog
    /// pushed as layerable or as priority is shown at once on top of whatever is showing. A dialog
    /// stays in its queue from its push until its Dismiss coroutine removes it, so the queue counts
    /// include the dialogs on screen. Each view is initialised with this service once, when the
    /// dialog factory creates it or on its first push.
    /// </summary>
    public abstract class DialogService : Service
    {
        #region Types
        /// <summary>
        /// One push of a dialog. The same view may be pushed again while it is still being
        /// dismissed (a dialog sequence reuses one view per line), so entries, not views, are
        /// queued.
        /// </summary>
        private sealed class DialogEntry
        {
            public DialogEntry(DialogView dialogView, bool layerable)
            {
                m_dialogView = dialogView;
                m_layerable = layerable;
            }

            public DialogView m_dialogView;
            public bool m_layerable;
            public bool m_displayed;
            public bool m_dismissing;
        }
        #endregion

        #region Constants
        private const string k_dialogCanvasName = "DialogCanvas";
        private const int k_dialogCanvasSortOrder = 100;
        #endregion

        #region Events
        /// <summary>
        /// Raised for every push, after OnDialogPushed.
        /// </summary>
        public event DialogView.DialogDelegate DialogPushedEvent;
        #endregion

        #region Fields
        protected GameObject m_dialogCanvasObject = null;

        private List<DialogEntry> m_priorityQueue = new List<DialogEntry>();
        private List<DialogEntry> m_queue = new List<DialogEntry>();
        /// <summary>
        /// The views already given this service.
        /// </summary>
        private HashSet<DialogView> m_initialisedDialogs = new HashSet<DialogView>();
        #endregion

        #region Properties
        /// <summary>
        /// The transform dialogs are parented under. The canvas is created on first use.
        /// </summary>
        public Transform DialogContainer
        {
            get
            {
                EnsureCanvas();
                return m_dialogCanvasObject != null ? m_dialogCanvasObject.transform : null;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Queues the dialog. A layerable dialog shows at once, on top of any dialog showing; any
        /// other waits until no dialog is showing.
        /// </summary>
        public void PushDialog(DialogView dialogView, bool layerable = false)
        {
            Push(dialogView, layerable, false);
        }

        /// <summary>
        /// Queues the dialog ahead of every dialog in the normal queue and shows it at once, over
        /// any dialog showing.
        /// </summary>
        public void PushPriorityDialog(DialogView dialogView)
        {
            Push(dialogView, false, true);
        }

        /// <summary>
        /// Gives the view this service, once.
        /// </summary>
        public void InitialiseDialog(DialogView dialogView)
        {
            if (m_initialisedDialogs.Add(dialogView))
            {
                dialogView.Initialise(this);
            }
        }

        /// <summary>
        /// True while the view waits or shows for a push that is not being dismissed.
        /// </summary>
        public bool IsPushed(DialogView dialogView)
        {
            return FindEntry(dialogView, e => !e.m_dismissing) != null;
        }

        /// <summary>
        /// Starts the dialog's Dismiss coroutine, which removes it when its hide has finished. A
        /// dialog still waiting in a queue is removed at once. A dialog not queued is ignored.
        /// </summary>
        public void DismissDialog(DialogView dialogView)
        {
            DialogEntry entry = FindEntry(dialogView, e => e.m_displayed && !e.m_dismissing);
            if (entry != null)
            {
                entry.m_dismissing = true;
                GlobalDirector.ExecuteCoroutine(dialogView.Dismiss());
            }
            else
            {
                entry = FindEntry(dialogView, e => !e.m_displayed);
                if (entry != null)
                {
                    RemoveEntry(entry);
                    OnDialogDismissed(dialogView);
                }
            }
        }

        /// <summary>
        /// Dismisses every dialog on screen. Dialogs waiting in the queues show afterwards.
        /// </summary>
        public void DismissDisplayedDialogs()
        {
            List<DialogView> displayed = new List<DialogView>();
            foreach (DialogEntry entry in GetAllEntries())
            {
                if (entry.m_displayed && !entry.m_dismissing)
                {
                    displayed.Add(entry.m_dialogView);
                }
            }

            for (int i = 0; i < displayed.Count; ++i)
            {
                DismissDialog(displayed[i]);
            }
        }

        /// <summary>
        /// Called by DialogView.Dismiss when its hide has finished (or it was already hidden): the
        /// entry leaves its queue and the next waiting dialog is shown.
        /// </summary>
        public void RemoveDialog(DialogView dialogView)
        {
            DialogEntry entry = FindEntry(dialogView, e => e.m_dismissing);
            if (entry == null)
            {
                entry = FindEntry(dialogView, e => e.m_displayed);
            }
            if (entry == null)
            {
                entry = FindEntry(dialogView, e => true);
            }

            if (entry != null)
            {
                RemoveEntry(entry);
                OnDialogDismissed(dialogView);
            }

            ShowWaitingDialogs();
        }

        /// <summary>
        /// True while any pushed dialog is showing or waiting to show.
        /// </summary>
        public bool AreDialogsOpen()
        {
            return GetNumberDialogsInQueue() + GetNumberDialogsInPriorityQueue() > 0;
        }

        /// <summary>
        /// The number of dialogs on screen, including those still presenting or dismissing.
        /// </summary>
        public int GetNumberOfOpenDialogs()
        {
            RemoveDestroyedDialogs();
            int count = 0;
            foreach (DialogEntry entry in GetAllEntries())
            {
                if (entry.m_displayed)
                {
                    ++count;
                }
            }
            return count;
        }

        public int GetNumberDialogsInQueue()
        {
            RemoveDestroyedDialogs();
            return m_queue.Count;
        }

        public int GetNumberDialogsInPriorityQueue()
        {
            RemoveDestroyedDialogs();
            return m_priorityQueue.Count;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Creates the persistent canvas dialogs sit on. Overrides set m_dialogCanvasObject, for
        /// example from a prefab.
        /// </summary>
        protected virtual void CreateCanvas()
        {
            m_dialogCanvasObject = new GameObject(k_dialogCanvasName);
            Object.DontDestroyOnLoad(m_dialogCanvasObject);

            Canvas canvas = m_dialogCanvasObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = k_dialogCanvasSortOrder;
            m_dialogCanvasObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        }

        /// <summary>
        /// Runs after the dialog has been queued, before DialogPushedEvent.
        /// </summary>
        protected virtual void OnDialogPushed(DialogView dialogView)
        {
        }

        /// <summary>
        /// Runs after the dialog has left its queue.
        /// </summary>
        protected virtual void OnDialogDismissed(DialogView dialogView)
        {
        }
        #endregion

        #region Private Methods
        private void Push(DialogView dialogView, bool layerable, bool priority)
        {
            if (dialogView == null)
            {
                Debug.LogError("Trying to push a null dialog");
                return;
            }

            RemoveDestroyedDialogs();

            // Pushing a dialog that is already queued or showing would show it twice; a dialog
            // being dismissed may be pushed again and shows once its dismissal ends.
            if (FindEntry(dialogView, e => !e.m_dismissing) != null)
            {
                Debug.LogWarningFormat("Dialog {0} is already pushed", dialogView.name);
                return;
            }

            Transform container = DialogContainer;
            if (container != null && dialogView.transform.parent == null)
            {
                dialogView.transform.SetParent(container, false);
            }

            InitialiseDialog(dialogView);

            dialogView.SetLayerable(layerable);
            dialogView.SetPriority(priority);

            DialogEntry entry = new DialogEntry(dialogView, layerable);
            if (priority)
            {
                m_priorityQueue.Add(entry);
            }
            else
            {
                m_queue.Add(entry);
            }

            OnDialogPushed(dialogView);
            if (DialogPushedEvent != null)
            {
                DialogPushedEvent(dialogView);
            }

            ShowWaitingDialogs();
        }

        /// <summary>
        /// Walks the priority queue and then the normal queue in push order. A waiting dialog is
        /// shown if nothing is showing, or if it is layerable or priority.
        /// </summary>
        private void ShowWaitingDialogs()
        {
            int displayedCount = GetNumberOfOpenDialogs();
            List<DialogEntry> entries = GetAllEntries();
            for (int i = 0; i < entries.Count; ++i)
            {
                DialogEntry entry = entries[i];
                if (!entry.m_displayed && (displayedCount == 0 || entry.m_layerable || m_priorityQueue.Contains(entry)))
                {
                    // A view already on screen through an earlier entry waits for that entry to go.
                    if (FindEntry(entry.m_dialogView, e => e.m_displayed) != null)
                    {
                        continue;
                    }

                    entry.m_displayed = true;
                    ++displayedCount;

                    // Drawn over the dialogs already on the canvas.
                    entry.m_dialogView.transform.SetAsLastSibling();
                    GlobalDirector.ExecuteCoroutine(entry.m_dialogView.Present());
                }
            }
        }

        private void EnsureCanvas()
        {
            if (m_dialogCanvasObject == null)
            {
                CreateCanvas();
                if (m_dialogCanvasObject == null)
                {
                    Debug.LogError("DialogService failed to create its dialog canvas");
                }
            }
        }

        private List<DialogEntry> GetAllEntries()
        {
            List<DialogEntry> entries = new List<DialogEntry>(m_priorityQueue.Count + m_queue.Count);
            entries.AddRange(m_priorityQueue);
            entries.AddRange(m_queue);
            return entries;
        }

        /// <summary>
        /// The first entry of the view, priority queue first, that matches the condition.
        /// </summary>
        private DialogEntry FindEntry(DialogView dialogView, System.Predicate<DialogEntry> condition)
        {
            DialogEntry found = null;
            foreach (DialogEntry entry in GetAllEntries())
            {
                if (entry.m_dialogView == dialogView && condition(entry))
                {
                    found = entry;
                    break;
                }
            }
            return found;
        }

        private void RemoveEntry(DialogEntry entry)
        {
            if (!m_priorityQueue.Remove(entry))
            {
                m_queue.Remove(entry);
            }
        }

        /// <summary>
        /// Dialogs destroyed while queued (for example with a scene that owned them) are dropped.
        /// </summary>
        private void RemoveDestroyedDialogs()
        {
            m_priorityQueue.RemoveAll(e => e.m_dialogView == null);
            m_queue.RemoveAll(e => e.m_dialogView == null);
            m_initialisedDialogs.RemoveWhere(v => v == null);
        }
        #endregion
    }
}
