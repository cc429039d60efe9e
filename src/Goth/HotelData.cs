/*
 * Save data for a whole hotel: its floors, a count of unique renovations, the previous star count
 * and an optional renovation in progress, converted to and from a JSON dictionary. Floors and the
 * renovation serialize themselves and are nested under their own keys.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;

namespace Goth {
    public sealed class HotelData : IMetaDataSerializable {
        const string k_keyFloors = "Floors";
        const string k_keyRenovating = "Renovating";
        const string k_keyNumUniqueRenovations = "NumUniqueRenovations";
        const string k_keyPreviousNumStars = "PreviousNumStars";

        public string m_id { get; set; }
        public List<HotelFloorData> m_floors { get; private set; }

        public int m_numUniqueRenovations;
        public HotelRenovationData m_renovationData;
        public int m_previousNumStars;

        public object Serialize() {
            var json = new JsonDictionary();
            json[k_keyNumUniqueRenovations] = m_numUniqueRenovations;
            json[k_keyPreviousNumStars] = m_previousNumStars;
            // Renovating is written only when a renovation exists, and Deserialize reads it only
            // when the key is present.
            if (m_renovationData != null)
                json[k_keyRenovating] = m_renovationData.Serialize();

            json[k_keyFloors] = JsonWrapper.SerializeListOfSerializables(m_floors);
            return json;
        }

        public void Deserialize(object data) {
            Dictionary<string, object> json = JsonWrapper.AsDictionary(data);
            m_numUniqueRenovations = JsonWrapper.AsInt(JsonWrapper.GetValue(json, k_keyNumUniqueRenovations));
            // A missing PreviousNumStars loads as 0.
            m_previousNumStars = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(json, k_keyPreviousNumStars, 0));
            m_floors = JsonWrapper.AsListOfSerializables<HotelFloorData>(JsonWrapper.GetValue(json, k_keyFloors));
            if (json.ContainsKey(k_keyRenovating))
                m_renovationData = JsonWrapper.AsSerializable<HotelRenovationData>(JsonWrapper.GetValue(json, k_keyRenovating));
        }

        /// <summary>
        /// Returns the index of the first Locked floor. Example: Unlocked, Unlocked, Locked gives
        /// 2. With no Locked floor, or no floors at all, the result is 0, the same as when floor 0
        /// is Locked.
        /// </summary>
        public int GetUnlockableFloorIndex() {
            int floorIndex = 0;
            for (int i = m_floors.Count, j = 0; j < i; j++) {
                if (m_floors[j].m_state != HotelFloorData.State.Locked)
                    continue;

                floorIndex = j;
                break;
            }

            return floorIndex;
        }
    }
}
