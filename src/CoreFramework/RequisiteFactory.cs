/*
 * Turns JSON-shaped requisite descriptions into concrete Requisite objects. The "Type" entry picks
 * the class: "Time" builds a RequisiteTime, and any other name goes to the overridable
 * CreateCustomRequisite. A built requisite is then deserialized from the same dictionary. Unknown
 * types are logged and left out of the returned lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreFramework.Json;
using UnityEngine;

namespace CoreFramework
{
    public class RequisiteFactory : Factory
    {
        public List<Requisite> CreateRequisites(List<RequisiteData> requisitesData)
        {
            List<Requisite> requisites = new List<Requisite>();

            foreach (RequisiteData requisiteData in requisitesData)
            {
                // Each RequisiteData is written back into its Type/Data dictionary, so it takes
                // the same path as raw JSON.
                Requisite requisite = CreateRequisite(JsonWrapper.AsDictionary(requisiteData.Serialize()));

                if (requisite != null)
                {
                    requisites.Add(requisite);
                }
            }

            return requisites;
        }

        public List<Requisite> CreateRequisites(object obj)
        {
            List<Requisite> requisites = new List<Requisite>();
            // obj must be a non-null enumerable of JSON dictionaries; anything else leaves list
            // null, and the foreach then throws NullReferenceException.
            IEnumerable list = obj as IEnumerable;

            foreach (var item in list)
            {
                Requisite requisite = CreateRequisite(JsonWrapper.AsDictionary(item));

                if (requisite != null)
                {
                    requisites.Add(requisite);
                }
            }

            return requisites;
        }

        public Requisite CreateRequisite(Dictionary<string, object> jsonData)
        {
            Requisite requisite = null;

            string type = JsonWrapper.AsString(jsonData.GetValueOrAssert("Type"));

            switch (type)
            {
                case "Time":
                    requisite = new RequisiteTime();
                    break;
                default:
                    // Subclasses return their own requisite for type names they know and null
                    // otherwise; the base version knows none.
                    requisite = CreateCustomRequisite(type, jsonData);
                    if (requisite == null)
                    {
                        Debug.LogError("Unknown requisite type - " + type);
                    }
                    break;
            }

            if (requisite != null)
            {
                // The whole dictionary is passed, so the requisite reads both its Type and its
                // Data entry.
                requisite.Deserialize(jsonData);
            }

            return requisite;
        }

        protected virtual Requisite CreateCustomRequisite(string type, Dictionary<string, object> jsonData)
        {
            return null;
        }
    }
}
