/*
 * Keeps the hotel's saved state (floors, rooms, the current renovation and the count of unique
 * renovations), along with the metadata tables and tuning numbers used to price and time
 * renovations. The constructor registers the service with SaveDataService, and OnUnregister
 * removes it again. OnCompleteInitialisation resolves TimeService and builds the decor, paint and
 * renovation-duration tables from Resources text assets. Load reads the encrypted save file if it
 * exists and then always reads the tuning values; when it returns false, HotelFactory falls back
 * to LoadDefaultData. Remaining renovation time and rush cost both come from the UTC start time
 * stored by SetRenovating plus a duration looked up from the unique renovation count.
 */
using System;
using System.Collections.Generic;
using CoreFramework;
using CoreFramework.Json;
using UnityEngine;
using Color = UnityEngine.Color;

namespace Goth
{
    public sealed class HotelDataService : Service, ISavable, ISerializable
    {
        #region Members

        /// <summary>
        /// The same flag is passed when parsing in Load and when writing in Save, so the read and
        /// write sides agree on encryption.
        /// </summary>
        private const bool k_encrypted = true;
        /// <summary>
        /// This relative path is checked with FileSystem in Load, handed to SaveDataService in
        /// Save, and returned by GetRelativeFilePath.
        /// </summary>
        private const string k_filePath = "HotelData.json";
        /// <summary>
        /// A Resources path without extension; LoadDefaultData parses it when there is no save file
        /// and during DebugResetHotel.
        /// </summary>
        private const string k_hotelDefaultResourcePath = "Metadata/StartupSaveData/DefaultHotelData";
        /// <summary>
        /// A Resources text asset holding a JSON object with every key listed below;
        /// LoadServiceData reads it.
        /// </summary>
        private const string k_filePathServiceData = "Metadata/HotelServiceData";

        private const string k_decorDataPath = "Metadata/Decor";
        private const string k_paintDataPath = "Metadata/Paint";
        private const string k_renovationDurationsDataPath = "Metadata/HotelRenovationDurations";

        /// <summary>
        /// Floor price is base plus scalar for each floor above the first; see GetFloorCost.
        /// </summary>
        private const string k_keyNewFloorCostBase = "NewFloorCostBase";
        private const string k_keyNewFloorCostScalar = "NewFloorCostScalar";
        /// <summary>
        /// These are the rush cost anchors: Second is a flat price up to 60 s, and Minute, Hour,
        /// Day and Week are the prices at 60 s, 1 h, 1 day and 7 days, with linear interpolation
        /// between them.
        /// </summary>
        private const string k_keyRushCostCoeffSecond = "RushCostCoefficientSecond";
        private const string k_keyRushCostCoeffMinute = "RushCostCoefficientMinute";
        private const string k_keyRushCostCoeffHour = "RushCostCoefficientHour";
        private const string k_keyRushCostCoeffDay = "RushCostCoefficientDay";
        private const string k_keyRushCostCoeffWeek = "RushCostCoefficientWeek";

        /// <summary>
        /// Created up front so Deserialize fills this object in place; the HotelData property hands
        /// out this same instance, and HotelFactory edits its floor list directly.
        /// </summary>
        private HotelData m_hotelData = new HotelData();

        /// <summary>
        /// Null until OnCompleteInitialisation; SetRenovating and GetRenovationTimeRemaining read
        /// the clock through it.
        /// </summary>
        private TimeService m_timeService;

        /// <summary>
        /// Null until OnCompleteInitialisation builds them; GetDecorPrefabName, GetRoomColours and
        /// HotelFactory.PreloadData depend on them.
        /// </summary>
        private DecorDataTable m_decorDataTable;
        private PaintDataTable m_paintDataTable;
        private HotelRenovationDurationsTable m_renovationDurationsDataTable;

        /// <summary>
        /// These stay zero until LoadServiceData has run, so prices read before Load are zero.
        /// </summary>
        private int m_costNewFloorBase;
        private int m_costNewFloorScalar;
        private int m_rushCostCoeffSecond;
        private int m_rushCostCoeffMinute;
        private int m_rushCostCoeffHour;
        private int m_rushCostCoeffDay;
        private int m_rushCostCoeffWeek;

        #endregion

        public HotelDataService()
        {
            // Registration happens at construction, so SaveDataService has to be reachable through
            // GlobalDirector at that point.
            RegisterSavable();
        }

        #region Properties

        public HotelData HotelData
        {
            get { return m_hotelData; }
        }

        public DecorDataTable DecorDataTable
        {
            get { return m_decorDataTable; }
        }

        public PaintDataTable PaintDataTable
        {
            get { return m_paintDataTable; }
        }

        #endregion

        public string GetDecorPrefabName(int decorIndex)
        {
            return m_decorDataTable.GetData(decorIndex).m_prefabName;
        }

        public int GetNumFloors()
        {
            return m_hotelData.m_floors.Count;
        }

        /// <summary>
        /// HotelFactory.PurchaseFloor calls this right after unlocking a floor to decide whether to
        /// append a new locked floor.
        /// </summary>
        public int GetNumLockedFloors()
        {
            int numLockedFloors = 0;
            foreach (HotelFloorData floorData in m_hotelData.m_floors)
            {
                if (floorData.m_state == HotelFloorData.State.Locked)
                {
                    ++numLockedFloors;
                }
            }
            return numLockedFloors;
        }

        /// <summary>
        /// A linear price. For example, with base 100 and scalar 50, floor 1 costs 100 and floor 3
        /// costs 100 + 2 × 50 = 200.
        /// </summary>
        public int GetFloorCost(int floorIndex)
        {
            int cost = m_costNewFloorBase + (floorIndex - 1) * m_costNewFloorScalar;
            return cost;
        }

        /// <summary>
        /// Locked floors start without rooms; HotelFactory.CreateFloor gives them two default rooms
        /// when it builds their view.
        /// </summary>
        public static HotelFloorData GetDefaultLockedFloorData()
        {
            HotelFloorData lockedFloorData = new HotelFloorData {m_state = HotelFloorData.State.Locked, m_rooms = null};
            return lockedFloorData;
        }

        public void IncrementUniqueRenovations()
        {
            ++m_hotelData.m_numUniqueRenovations;
        }

        /// <summary>
        /// A room counts only when all three decor slots and the paint have moved off their
        /// starting indices; a single starting item makes this false.
        /// </summary>
        public static bool IsRoomFullyRenovated(HotelRoomData roomData)
        {
            bool fullyRenovated = !DecorData.IsStartingDecorIndex(roomData.m_decorLeft) &&
                                  !DecorData.IsStartingDecorIndex(roomData.m_decorMiddle) &&
                                  !DecorData.IsStartingDecorIndex(roomData.m_decorRight) &&
                                  !PaintData.IsStartingPaintIndex(roomData.m_backgroundID);
            return fullyRenovated;
        }

        /// <summary>
        /// The paint row for backgroundID is looked up twice, once for each colour.
        /// </summary>
        public void GetRoomColours(int backgroundID, out Color primaryPaintColour, out Color secondaryPaintColour)
        {
            primaryPaintColour = m_paintDataTable.GetData(backgroundID).m_primaryColour;
            secondaryPaintColour = m_paintDataTable.GetData(backgroundID).m_secondaryColour;
        }

        /// <summary>
        /// Replaces the in-memory hotel with the default data and writes it out; the tables and
        /// tuning values are left untouched.
        /// </summary>
        public void DebugResetHotel()
        {
            LoadDefaultData();
            Save();
        }

        #region Serialization

        /// <summary>
        /// Returns true only when a save file existed. The tuning values are loaded in either case,
        /// so a fresh game still gets its prices.
        /// </summary>
        public bool Load()
        {
            bool loadSuccess = false;
            if (FileSystem.DoesFileExist(k_filePath))
            {
                Dictionary<string, object> savedData = JsonWrapper.ParseJsonFile(k_filePath, k_encrypted);
                m_hotelData.Deserialize(savedData);
                loadSuccess = true;
            }
            LoadServiceData();
            return loadSuccess;
        }

        /// <summary>
        /// immediate is forwarded to SaveDataService. The cast requires HotelData.Serialize to
        /// return a Dictionary&lt;string, object&gt;.
        /// </summary>
        public void Save(bool immediate = false)
        {
            Dictionary<string, object> savedData = (Dictionary<string, object>) Serialize();
            GlobalDirector.Service<SaveDataService>().Save(k_filePath, savedData, immediate, encrypt: k_encrypted);
        }

        public void RegisterSavable()
        {
            GlobalDirector.Service<SaveDataService>().RegisterSavable(this);
        }

        /// <summary>
        /// If the asset is missing, this only logs a warning and leaves m_hotelData as it was.
        /// </summary>
        public void LoadDefaultData()
        {
            TextAsset defaultHotelData = Resources.Load<TextAsset>(k_hotelDefaultResourcePath);

            if (defaultHotelData != null)
            {
                object parsedData = JsonWrapper.ParseJsonFromTextAsset(defaultHotelData);
                Deserialize(parsedData);
            }
            else
            {
                Debug.LogWarningFormat("Failed to load default data from: {0}", k_hotelDefaultResourcePath);
            }
        }

        public string GetRelativeFilePath()
        {
            return k_filePath;
        }

        #endregion

        #region Renovation

        /// <summary>
        /// Only one renovation is tracked; starting another replaces m_renovationData. Saving at
        /// once keeps the start time across restarts. The floor and room numbers come from the
        /// view, and HotelFactory.CreateRoom later matches them to leave the renovated decor slot
        /// empty.
        /// </summary>
        public void SetRenovating(HotelRoomView targetRoom, HotelSceneController.RenovationTarget renovationTarget, int targetID)
        {
            m_hotelData.m_renovationData = new HotelRenovationData
            {
                m_floor = targetRoom.m_floorView.m_floorNumber,
                m_room = targetRoom.m_roomNumber,
                m_renovationTarget = renovationTarget,
                m_timeStarted = m_timeService.GetUTCNow(),
                m_targetID = targetID,
            };

            Save();
        }

        /// <summary>
        /// A null m_renovationData means no renovation is running.
        /// </summary>
        public bool RenovationInProgress()
        {
            return !(m_hotelData.m_renovationData == null);
        }

        /// <summary>
        /// The duration depends only on how many unique renovations have been done, not on the slot
        /// or item being renovated.
        /// </summary>
        public TimeSpan GetRenovationDuration()
        {
            return m_renovationDurationsDataTable.GetRenovationDuration(m_hotelData.m_numUniqueRenovations);
        }

        /// <summary>
        /// Piecewise linear in the seconds left. For example, with Minute 5 and Hour 20, 2100 s
        /// gives 15 / 3540 × 2040 + 5 ≈ 13.64, which rounds to 14. Beyond seven days the last
        /// segment keeps extrapolating past the Week value.
        /// </summary>
        public int GetRenovationRushCost(int secondsRemaining)
        {
            int rushCost = 0;

            if (secondsRemaining == 0)
            {
                rushCost = 0;
            }
            // Any value at or below 60, including zero and negatives, ends here with the flat
            // Second coefficient.
            if (secondsRemaining <= 60)
            {
                rushCost = m_rushCostCoeffSecond;
            }
            else if (secondsRemaining <= 3600)
            {
                // 3540 is the span in seconds from 60 s to one hour, so the cost moves from Minute
                // to Hour across it.
                rushCost = Mathf.RoundToInt(((m_rushCostCoeffHour - m_rushCostCoeffMinute)) / 3540.0f *
                                            (secondsRemaining - 60) + m_rushCostCoeffMinute);
            }
            else if (secondsRemaining <= 86400)
            {
                // 82800 is the span from one hour to one day (86400 − 3600).
                rushCost = Mathf.RoundToInt(((m_rushCostCoeffDay - m_rushCostCoeffHour)) / 82800.0f *
                                            (secondsRemaining - 3600) + m_rushCostCoeffHour);
            }
            else
            {
                // 518400 is the span from one day to seven days (604800 − 86400), so the cost
                // reaches Week at exactly one week.
                rushCost = Mathf.RoundToInt(((m_rushCostCoeffWeek - m_rushCostCoeffDay)) / 518400.0f *
                                                 (secondsRemaining - 86400) + m_rushCostCoeffDay);
            }

            return rushCost;
        }

        /// <summary>
        /// Requires an active renovation, since m_renovationData is dereferenced without a check.
        /// The result turns negative once start plus duration has passed.
        /// </summary>
        public float GetRenovationTimeRemaining()
        {
            return (float) (m_hotelData.m_renovationData.m_timeStarted + GetRenovationDuration() -
                            m_timeService.GetUTCNow()).TotalSeconds;
        }

        #endregion

        /// <summary>
        /// Moving the start back by one full duration brings the remaining time to zero or below.
        /// The change is not saved here and stays in memory until the next Save.
        /// </summary>
        public void DebugFastForwardRenovation()
        {
            HotelRenovationData renovationData = m_hotelData.m_renovationData;
            if (renovationData == null)
            {
                Debug.LogWarning("No active renovation to fast forward");
                return;
            }

            // Just move the start time back to when it should be complete
            renovationData.m_timeStarted -= GetRenovationDuration();
        }

        #region ISerializable

        public object Serialize()
        {
            return m_hotelData.Serialize();
        }

        public void Deserialize(object data)
        {
            m_hotelData.Deserialize(data);
        }

        #endregion

        /// <summary>
        /// This must run before HotelFactory.PreloadData, which reads DecorDataTable to collect
        /// decor prefab paths, and before any renovation call that uses m_timeService.
        /// </summary>
        public override void OnCompleteInitialisation()
        {
            base.OnCompleteInitialisation();

            m_timeService = GlobalDirector.Service<TimeService>();

            TextAsset decorDataAsset = Resources.Load<TextAsset>(k_decorDataPath);
            m_decorDataTable = new DecorDataTable(decorDataAsset);

            TextAsset paintDataAsset = Resources.Load<TextAsset>(k_paintDataPath);
            m_paintDataTable = new PaintDataTable(paintDataAsset);

            TextAsset renovationDurationsAsset = Resources.Load<TextAsset>(k_renovationDurationsDataPath);
            m_renovationDurationsDataTable = new HotelRenovationDurationsTable(renovationDurationsAsset);
        }

        private void LoadServiceData()
        {
            // If the asset is missing, this logs an error and returns, leaving every tuning value
            // at its previous value (zero on first load).
            TextAsset data = Resources.Load(k_filePathServiceData) as TextAsset;
            if (data == null)
            {
                Debug.LogErrorFormat("Failed to load HotelDataService data from '{0}'", k_filePathServiceData);
                return;
            }

            // Parse dictionary
            object jsonData = JsonWrapper.ParseJsonFromTextAsset(data);
            Dictionary<string, object> dataDictionary = JsonWrapper.AsDictionary(jsonData);
            // Each key is fetched with GetValueOrAssert and converted with AsInt, in the same
            // order as the fields are declared.
            m_costNewFloorBase = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dataDictionary, k_keyNewFloorCostBase));
            m_costNewFloorScalar = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dataDictionary, k_keyNewFloorCostScalar));
            m_rushCostCoeffSecond = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dataDictionary, k_keyRushCostCoeffSecond));
            m_rushCostCoeffMinute = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dataDictionary, k_keyRushCostCoeffMinute));
            m_rushCostCoeffHour = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dataDictionary, k_keyRushCostCoeffHour));
            m_rushCostCoeffDay = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dataDictionary, k_keyRushCostCoeffDay));
            m_rushCostCoeffWeek = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(dataDictionary, k_keyRushCostCoeffWeek));
        }

        #region IServiceCleanup

        /// <summary>
        /// Undoes the registration made in the constructor.
        /// </summary>
        public override void OnUnregister()
        {
            UnregisterSavable();
        }

        private void UnregisterSavable()
        {
            GlobalDirector.Service<SaveDataService>().UnregisterSavable(this);
        }

        #endregion
    }
}
