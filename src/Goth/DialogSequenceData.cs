using CoreFramework;
using CoreFramework.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// Sequence of dialogs.
    /// </summary>
    public sealed class DialogSequenceData : IMetaDataSerializable
    {
        // k keys
        private const string k_keyDialogs = "Dialogs";

        /// <summary>
        /// ID of this sequence.
        /// </summary>
        public string m_id { get; set; }

        /// <summary>
        /// The list of dialogs in this sequence.
        /// </summary>
        public List<DialogData> m_data { get; private set; }

        public object Serialize()
        {
            Debug.LogError("DialogSequenceData should not be serialised");
            return null;
        }

        /// <summary>
        /// Unlike DialogData, the Dialogs key is optional; when it is absent m_data stays null.
        /// </summary>
        public void Deserialize(object data)
        {
            Dictionary<string, object> data_dict = JsonWrapper.AsDictionary(data);
            if (data_dict.ContainsKey(k_keyDialogs))
            {
                // Entries keep their file order, which is the order they are shown in.
                m_data = JsonWrapper.AsListOfSerializables<DialogData>(data_dict[k_keyDialogs]);
            }
        }
    }
}
