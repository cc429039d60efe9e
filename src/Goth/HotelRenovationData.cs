/*
 * Save data for a renovation in progress: the floor and room, the RenovationTarget, an integer
 * target ID and the start time, converted to and from a JSON dictionary. HotelData holds at most
 * one of these in its m_renovationData field.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using static Goth.HotelSceneController;

namespace Goth {
    public sealed class HotelRenovationData : IMetaDataSerializable {
        const string k_keyFloor = "Floor";
        const string k_keyRoom = "Room";
        const string k_keyRenovationTarget = "RenovationTarget";
        const string k_keyTimeStarted = "TimeStarted";
        const string k_keyTargetID = "TargetID";

        public string m_id { get; set; }

        public int m_floor;
        public int m_room;
        public RenovationTarget m_renovationTarget;
        public DateTime m_timeStarted;
        public int m_targetID;

        /// <summary>
        /// The start time is stored via DateTime.ToBinary, a long that also keeps the DateTime's
        /// Kind. Deserialize therefore reads it as a long and rebuilds it with FromBinary.
        /// </summary>
        public object Serialize() {
            return new JsonDictionary {
                [k_keyFloor] = m_floor,
                [k_keyRoom] = m_room,
                [k_keyRenovationTarget] = m_renovationTarget,
                [k_keyTimeStarted] = m_timeStarted.ToBinary(),
                [k_keyTargetID] = m_targetID,
            };
        }

        public void Deserialize(object data) {
            Dictionary<string, object> json = JsonWrapper.AsDictionary(data);
            // Every field is read with GetValueOrAssert, and none has a default.
            m_floor = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(json, k_keyFloor));
            m_room = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(json, k_keyRoom));
            m_renovationTarget = JsonWrapper.AsEnum<RenovationTarget>(JsonWrapper.GetValueOrAssert(json, k_keyRenovationTarget));
            m_timeStarted = DateTime.FromBinary(JsonWrapper.AsLong(JsonWrapper.GetValueOrAssert(json, k_keyTimeStarted)));
            m_targetID = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(json, k_keyTargetID));
        }
    }
}
