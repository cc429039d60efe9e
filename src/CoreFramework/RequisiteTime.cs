/*
 * Requisite that completes a fixed number of seconds after its start time. SetStartTime computes
 * the end time and either completes at once or schedules a DOTween sequence. That sequence calls
 * ForceCompletion once the remaining time has passed, and completion stops it. Only the duration
 * is serialized, under "Duration".
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using CoreFramework.Json;

namespace CoreFramework
{
    public sealed class RequisiteTime : Requisite
    {
        private const string k_keyDuration = "Duration";

        private int m_duration;
        private DateTime m_endTime;
        private Sequence m_sequence;

        public RequisiteTime() : base("Time")
        {
        }

        public int GetDuration()
        {
            return m_duration;
        }

        public int GetTimeLeft()
        {
            // Before SetStartTime runs, m_endTime is DateTime's default, so this returns 0 and the
            // requisite reads as complete.
            int timeLeft = 0;

            if (m_endTime > DateTime.Now)
            {
                // Rounded up to whole seconds: 2.3 s left gives 3, and any end time at or before
                // now gives 0.
                timeLeft = (int)Math.Ceiling((m_endTime - DateTime.Now).TotalSeconds);
            }

            return timeLeft;
        }

        public override void SetStartTime(DateTime startTime)
        {
            m_startTime = startTime;
            m_endTime = m_startTime + TimeSpan.FromSeconds(m_duration);

            // A zero duration, or a start time far enough in the past, completes immediately and
            // fires the event synchronously.
            if (IsComplete())
            {
                TriggerCompletionEvent();
            }
            else
            {
                // Fire an event when requisites are complete
                m_sequence = DOTween.Sequence();
                // The interval is the rounded-up time left, so the callback runs at or just after
                // the end time.
                m_sequence.AppendInterval(GetTimeLeft()).AppendCallback(ForceCompletion);
                m_sequence.Play();
            }
        }

        protected override bool IsCompleteInternal()
        {
            return GetTimeLeft() <= 0;
        }

        protected override void OnComplete()
        {
            TweenUtils.Stop(m_sequence, false);
        }

        #region ISerializable implementation

        protected override object SerializeInternal()
        {
            return new JsonDictionary()
            {
                { k_keyDuration, m_duration }
            };
        }

        protected override void DeserializeInternal(Dictionary<string, object> jsonData)
        {
            if (jsonData.ContainsKey(k_keyDuration))
            {
                // Without a Duration entry the duration stays 0, which completes as soon as the
                // start time is set.
                m_duration = JsonWrapper.AsInt(JsonWrapper.GetValue(jsonData, k_keyDuration));
            }
        }

        #endregion
    }
}
