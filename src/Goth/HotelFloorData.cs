/*
 * Save data for one hotel floor: a Locked, Unlocked or None state plus its room list, written to
 * and read from a JSON dictionary.
 */
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;

namespace Goth {
    public sealed class HotelFloorData : IMetaDataSerializable {
        const string k_keyState = "State";
        const string k_keyRooms = "Rooms";

        public string m_id { get; set; }

        public State m_state { get; set; }

        public List<HotelRoomData> m_rooms { get; set; }

        public object Serialize() {
            JsonDictionary json = new JsonDictionary();
            json[k_keyState] = m_state;
            // Rooms are saved only for Unlocked floors; other floors store just their state.
            if (m_state == State.Unlocked)
                json[k_keyRooms] = JsonWrapper.SerializeListOfSerializables(m_rooms);

            return json;
        }

        public void Deserialize(object data) {
            Dictionary<string, object> json = JsonWrapper.AsDictionary(data);
            m_state = JsonWrapper.AsEnum<State>(JsonWrapper.GetValueOrAssert(json, k_keyState));
            // After loading, m_rooms is null for any floor that is not Unlocked, so check the
            // state before reading rooms.
            if (m_state == State.Unlocked)
                m_rooms = JsonWrapper.AsListOfSerializables<HotelRoomData>(JsonWrapper.GetValueOrAssert(json, k_keyRooms));
            else
                m_rooms = null;
        }

        public enum State {
            None,
            Locked,
            Unlocked,
        }
    }
}
