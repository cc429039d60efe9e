/*
 * Base requisite: a condition that counts as complete once it is forced, or once a subclass's
 * IsCompleteInternal says so, and that notifies listeners through OnRequisiteComplete. Subclasses
 * supply the completion test, the OnComplete cleanup and the contents of the optional "Data"
 * entry. The base class writes and reads the "Type" entry itself.
 */
using System;
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
    public class Requisite : ISerializable
    {
        public delegate void RequisiteComplete();

        public event RequisiteComplete OnRequisiteComplete;

        public string m_type { get; private set; }
        public DateTime m_startTime { get; protected set; }

        private bool m_forcedComplete;

        public Requisite()
        {
        }

        public Requisite(string type)
        {
            m_type = type;
        }

        public bool IsComplete()
        {
            // A forced completion wins even while the subclass test would still return false.
            return m_forcedComplete || IsCompleteInternal();
        }

        public void ForceCompletion()
        {
            // The flag is set before the event, so handlers that call IsComplete already see true;
            // the flag is not part of the serialized data.
            m_forcedComplete = true;
            TriggerCompletionEvent();
        }

        public virtual void SetStartTime(DateTime startTime)
        {
            m_startTime = startTime;
        }

        protected virtual bool IsCompleteInternal()
        {
            return false;
        }

        protected virtual void OnComplete()
        {

        }

        #region ISerializable implementation

        protected virtual object SerializeInternal()
        {
            return null;
        }

        protected virtual void DeserializeInternal(Dictionary<string, object> jsonData)
        {
        }

        #endregion

        protected void TriggerCompletionEvent()
        {
            // The subclass hook runs before external subscribers are told.
            OnComplete();

            if (OnRequisiteComplete != null)
            {
                OnRequisiteComplete();
            }
        }

        public object Serialize()
        {
            JsonDictionary data = new JsonDictionary();

            data["Type"] = m_type;

            object internalData = SerializeInternal();
            if (internalData != null)
            {
                data["Data"] = internalData;
            }

            return data;
        }

        public void Deserialize(object data)
        {
            Dictionary<string, object> jsonData = JsonWrapper.AsDictionary(data);

            m_type = JsonWrapper.AsString(jsonData.GetValueOrAssert("Type"));

            // Type is mandatory; a missing Data entry leaves the subclass's current values
            // unchanged.
            if (jsonData.ContainsKey("Data"))
            {
                DeserializeInternal(JsonWrapper.AsDictionary(JsonWrapper.GetValue(jsonData, "Data")));
            }
        }
    }
}
