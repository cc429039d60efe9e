/*
 * Holds a requisite's raw description, a type name plus an optional free-form data dictionary, as
 * read from the state description JSON. Serialize produces the same "Type"/"Data" shape that
 * Requisite.Deserialize reads, which is how RequisiteFactory turns this data into live requisites.
 */
using System;
using System.Collections.Generic;
using CoreFramework.Json;

namespace CoreFramework
{
    public sealed class RequisiteData : ISerializable
    {
        public string m_type                                { get; private set; }
        public Dictionary<string, object> m_data            { get; private set; }

        public RequisiteData()
        {
            m_data = new Dictionary<string, object>();
        }

        public RequisiteData(string type, Dictionary<string, object> data) : this()
        {
            m_type = type;

            // A null data argument keeps the empty dictionary from the parameterless constructor,
            // so m_data is never null after construction.
            if (data != null)
            {
                m_data = data;
            }
        }

        #region ISerializable implementation

        public object Serialize()
        {
            JsonDictionary data = new JsonDictionary();

            data["Type"] = m_type;

            // Empty data is left out of the output.
            if (m_data.Count > 0)
            {
                data["Data"] = m_data;
            }

            return data;
        }

        public void Deserialize(object data)
        {
            Dictionary<string, object> jsonData = JsonWrapper.AsDictionary(data);

            m_type = JsonWrapper.AsString(jsonData.GetValueOrAssert("Type"));

            if (jsonData.ContainsKey("Data"))
            {
                m_data = JsonWrapper.AsDictionary(JsonWrapper.GetValue(jsonData, "Data"));
            }
        }

        #endregion
    }
}
