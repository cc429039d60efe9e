/*
 * Holds one hotel room's saved state (background, three decor slots, completion flag and room
 * number) and converts it to and from a JSON dictionary. Deserialize reads back the keys that
 * Serialize writes. GetDefaultRoomData builds a fresh, incomplete room whose decor comes from a
 * shared rotating index into the starting decor table.
 */
namespace Goth
{
	using CoreFramework;
    using CoreFramework.Json;
	using System.Collections.Generic;

    public sealed class HotelRoomData : IMetaDataSerializable
    {
        const string k_keyBackground = "Background";
        const string k_keyDecorLeft = "DecorLeft";
        const string k_keyDecorMiddle = "DecorMiddle";
        const string k_keyDecorRight = "DecorRight";
        const string k_keyCompleted = "Completed";
        const string k_keyRoomId = "RoomId";
        
        /// <summary>
        /// Shared across all calls, this index cycles through the rows of
        /// DecorData.startingRoomsDecor. It is not serialized, so the rotation starts again at row
        /// 0 each run.
        /// </summary>
        static int lastUsedDecor = 0;

        public string m_id { get; set; }
        public int m_backgroundID { get; set; }
        public int m_decorLeft { get; set; }
        public int m_decorMiddle { get; set; }
        public int m_decorRight { get; set; }
        public bool m_completed { get; set; }
        public int m_roomNumber { get; private set; }

        public HotelRoomData()
        {

        }

        public object Serialize()
        {
            return new JsonDictionary()
            {
                { k_keyBackground, m_backgroundID },
                { k_keyDecorLeft, m_decorLeft },
                { k_keyDecorMiddle, m_decorMiddle },
                { k_keyDecorRight, m_decorRight },
                { k_keyCompleted, m_completed },
                { k_keyRoomId, m_roomNumber }
            };
        }

        public void Deserialize(object data)
        {
            Dictionary<string, object> dict = JsonWrapper.AsDictionary(data);
            // Each key is read through GetValueOrAssert, so all six keys written by Serialize are
            // expected to be present.
            m_roomNumber = dict.GetValueOrAssert(k_keyRoomId).AsInt();
            m_backgroundID = dict.GetValueOrAssert(k_keyBackground).AsInt();
            m_decorLeft = dict.GetValueOrAssert(k_keyDecorLeft).AsInt();
            m_decorMiddle = dict.GetValueOrAssert(k_keyDecorMiddle).AsInt();
            m_decorRight = dict.GetValueOrAssert(k_keyDecorRight).AsInt();
            m_completed = dict.GetValueOrAssert(k_keyCompleted).AsBool();
        }

        public static HotelRoomData GetDefaultRoomData(int roomNumber)
		{
            var data = new HotelRoomData();
            // Uses the current row while the index is within the table, then advances it; once
            // past the end, the index wraps to 0. E.g. with 3 rows, successive calls give rows 0,
            // 1, 2, 0, 1.
            if (lastUsedDecor <= DecorData.startingRoomsDecor.Length - 1)
            {
                // Each table row gives the left, middle and right decor IDs at indices 0, 1 and 2.
                // Every default room starts with background 0 and is not completed.
                data = new HotelRoomData()
                {
                    m_roomNumber = roomNumber,
                    m_completed = false,
                    m_decorLeft = (DecorData.startingRoomsDecor[lastUsedDecor][0]),
                    m_decorMiddle = (DecorData.startingRoomsDecor[lastUsedDecor][1]),
                    m_decorRight = (DecorData.startingRoomsDecor[lastUsedDecor][2]),
                    m_backgroundID = 0
                };
                lastUsedDecor++;
                return data;
            }
            else
            {
                lastUsedDecor = 0;
                data = new HotelRoomData()
                {
                    m_roomNumber = roomNumber,
                    m_completed = false,
                    m_decorLeft = (DecorData.startingRoomsDecor[lastUsedDecor][0]),
                    m_decorMiddle = (DecorData.startingRoomsDecor[lastUsedDecor][1]),
                    m_decorRight = (DecorData.startingRoomsDecor[lastUsedDecor][2]),
                    m_backgroundID = 0
                };
                lastUsedDecor++;
                return data;
            }
            
        }
	}
}
