/*
 * Groups the requisites that gate a state and raises OnRequisitesComplete once all of them are
 * complete. SetStartTime subscribes to each requisite's completion event and then starts them.
 * Each completion re-checks the whole list, and when all pass the container unsubscribes before
 * firing its own event. The list is stored under "Requisites", and reading it back goes through
 * RequisiteFactory, which builds the concrete requisite types.
 */
using System;
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
    public sealed class RequisiteContainer : ISerializable
    {
        public delegate void RequisitesComplete();

        public List<Requisite> m_requisites        { get; private set; }

        public event RequisitesComplete OnRequisitesComplete;

        private const string k_keyRequisites = "Requisites";

        public RequisiteContainer()
        {
            m_requisites = new List<Requisite>();
        }

        public RequisiteContainer(List<Requisite> requisites)
        {
            // Keeps the caller's list object itself, so later changes to that list show up here.
            m_requisites = requisites;
        }

        public void SetStartTime(DateTime startTime)
        {
            // Listeners must be attached first: RequisiteTime.SetStartTime fires its completion
            // event at once when its time has already passed, and that event would otherwise go
            // unheard.
            RegisterListeners();

            foreach (Requisite r in m_requisites)
            {
                r.SetStartTime(startTime);
            }
        }

        public bool AreRequisitesComplete()
        {
            // An empty list counts as complete.
            bool allRequisitesComplete = true;

            foreach (Requisite r in m_requisites)
            {
                if (!r.IsComplete())
                {
                    allRequisitesComplete = false;
                    break;
                }
            }

            return allRequisitesComplete;
        }

        #region ISerializable implementation

        public object Serialize()
        {
            JsonDictionary data = new JsonDictionary();

            // An empty list writes no key, and Deserialize then leaves the list as it was.
            if (m_requisites.Count > 0)
            {
                object[] requisites = JsonWrapper.CreateJsonArray(m_requisites.Count);
                for (int i = 0; i < m_requisites.Count; ++i)
                {
                    requisites[i] = m_requisites[i].Serialize();
                }
                data[k_keyRequisites] = requisites;
            }

            return data;
        }

        public void Deserialize(object data)
        {
            Dictionary<string, object> jsonData = JsonWrapper.AsDictionary(data);

            if (jsonData.ContainsKey(k_keyRequisites))
            {
                RequisiteFactory factory = GlobalDirector.Factory<RequisiteFactory>();
                object[] requisitesJsonArray = JsonWrapper.AsArray<object>(JsonWrapper.GetValue(jsonData, k_keyRequisites));

                // The factory logs and drops requisite types it doesn't know, so the list can be
                // shorter than the JSON array.
                m_requisites = factory.CreateRequisites(requisitesJsonArray);
            }
        }

        #endregion

        private void RegisterListeners()
        {
            if (m_requisites != null)
            {
                foreach (Requisite r in m_requisites)
                {
                    if (r != null)
                    {
                        r.OnRequisiteComplete += OnRequisiteComplete;
                    }
                }
            }
        }

        private void UnRegisterListeners()
        {
            if (m_requisites != null)
            {
                foreach (Requisite r in m_requisites)
                {
                    if (r != null)
                    {
                        r.OnRequisiteComplete -= OnRequisiteComplete;
                    }
                }
            }
        }

        private void OnRequisiteComplete()
        {
            // A single completion fires the container event only once every requisite reports
            // complete. Unsubscribing first stops later completions from reaching this handler
            // again.
            if (AreRequisitesComplete())
            {
                UnRegisterListeners();

                if (OnRequisitesComplete != null)
                {
                    OnRequisitesComplete();
                }
            }
        }
    }
}
