using CoreFramework;
using CoreFramework.Json;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    /// <summary>
    /// A single dialog event
    /// </summary>
    public sealed class DialogData : IMetaDataSerializable
    {
        // k keys
        private const string k_keySource = "Source";
        private const string k_keyLocKey = "LocKey";
        private const string k_keyAnchor = "Anchor";

        public enum DialogCharacter
        {
            None,
            Mavis,
            Lydia,
            UncleGene
        }

        /// <summary>
        /// ID of this dialog.
        /// </summary>
        public string m_id { get; set; }

        /// <summary>
        /// The name which will appear above the dialog.
        /// </summary>
        public DialogCharacter m_source { get; private set; }

        /// <summary>
        /// Localisation key which will be looked up to form the dialog.
        /// </summary>
        public string m_locKey { get; private set; }

        /// <summary>
        /// The position of the anchor (form 0 to 1)
        /// </summary>
        public Vector2 m_anchorPosition { get; private set; }

        /// <summary>
        /// This data is read-only metadata; serialising only logs an error and returns null.
        /// </summary>
        public object Serialize()
        {
            Debug.LogError("DialogData should not be serialised");
            return null;
        }

        public void Deserialize(object data)
        {
            // All three keys are required: a missing one fails through GetValueOrAssert rather
            // than taking a default.
            Dictionary<string, object> data_dict = JsonWrapper.AsDictionary(data);
            // The Source string must match a DialogCharacter name for the enum conversion to
            // succeed.
            m_source = JsonWrapper.AsEnum<DialogCharacter>(JsonWrapper.GetValueOrAssert(data_dict, k_keySource));
            m_locKey = JsonWrapper.AsString(JsonWrapper.GetValueOrAssert(data_dict, k_keyLocKey));
            m_anchorPosition = JsonWrapper.AsVector2(JsonWrapper.GetValueOrAssert(data_dict, k_keyAnchor));
        }
    }
}
