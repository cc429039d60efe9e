/*
 * Holds one tutorial step read from a JSON dictionary: its type, tutorial name, step name and step
 * ID. Deserialize fills the properties, whose setters are private; Serialize only logs an error
 * and returns null.
 */
using System.Collections.Generic;
using CoreFramework.Json;
using UnityEngine;

namespace Goth
{
    public sealed class TutorialStepData : CoreFramework.Json.ISerializable
    {
        private const string k_keyStepType = "StepType";
        private const string k_keyTutorialName = "TutorialName";
        private const string k_keyTutorialStepId = "TutorialStepId";
        /// <summary>
        /// Lookups use this exact key text, so the data must spell it the same way.
        /// </summary>
        private const string k_keyTutorialStepName = "TurorialStepName";

        public string m_stepType { get; private set; }
        public string m_tutorialName { get; private set; }
        public int m_tutorialStepId { get; private set; }
        public string m_tutorialStepName { get; private set; }

        public object Serialize()
        {
            Debug.LogError("TutorialData should not be serialised");
            return null;
        }

        public void Deserialize(object data)
        {
            Dictionary<string, object> dictionary = JsonWrapper.AsDictionary(data);
            // StepType falls back to mandatory when absent; the other three keys go through
            // GetValueOrAssert.
            m_stepType = JsonWrapper.AsString(JsonWrapper.GetValueOrDefault(dictionary, k_keyStepType, "mandatory"));
            m_tutorialName = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, k_keyTutorialName));
            m_tutorialStepName = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(dictionary, k_keyTutorialStepName));
            m_tutorialStepId = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dictionary, k_keyTutorialStepId));
        }
    }
}
