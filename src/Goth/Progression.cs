/*
 * Tracks a player's saved progress through levels and zones: best results and stars for each
 * level, running totals, character selection and per-character usage flags. ProgressionLevelData
 * holds one level's record, and ProgressionData holds the whole save state, including a dictionary
 * of level records keyed by level number. Both convert to and from JSON dictionaries.
 * ProgressionService owns one ProgressionData, writes it through the save service, and combines it
 * with a LevelContentsTable loaded from resources to decide which levels and zones are unlocked,
 * complete or next. The service's analytics and encounter dependencies are fetched only in
 * OnCompleteInitialisation, so calls that use them rely on that having run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;
using CoreFramework;
using CoreFramework.Json;

namespace Goth
{
  /// <summary>
  /// Whole progression save state. Serialize and Deserialize round-trip it through a JSON
  /// dictionary, and the First Usage methods read and set flags in two flat bool arrays indexed by
  /// zone and PlayerType value.
  /// </summary>
  public sealed class ProgressionData : IMetaDataSerializable, ISerializable
  {
    // Data
    public int m_userLevel;
    /// <summary>
    /// Running sum of the stars in all level records. UpdateLevelProgression adds only the
    /// per-level gain, and DebugUpdateTotalStars recomputes it from scratch.
    /// </summary>
    public int m_totalStars;
    public int m_lastPlayedLevel;
    public int m_lastEnteredLevel;
    /// <summary>
    /// Keyed by level number. The presence of a key is what the service treats as a completed
    /// level, so adding an entry marks that level as finished.
    /// </summary>
    public Dictionary<int, ProgressionLevelData> m_levelData { get; private set; }
    public string m_id { get; set; }
    /// <summary>
    /// The character used for the next run. It differs from m_switchBackPlayerType only after a
    /// single-run selection, which is what IsFreeRun tests.
    /// </summary>
    public PlayerType m_selectedPlayerType;
    public PlayerType m_switchBackPlayerType;
    public List<BoostType> m_lastSelectedBoosts;
    /// <summary>
    /// Number of declared PlayerType values, used as the stride of the zone-by-character flag
    /// array.
    /// </summary>
    private static readonly int CHARACTER_COUNT = Enum.GetValues(typeof(PlayerType)).Length;
    /// <summary>
    /// One flag per zone and character pair, laid out zone by zone, with room for zones 0 to 4. For
    /// example, if CHARACTER_COUNT were 4, zone 2 with a PlayerType value of 1 would use index
    /// 2*4+1 = 9.
    /// </summary>
    bool[] m_hasCharacterUsedFreeRun = new bool[5 * CHARACTER_COUNT];
    /// <summary>
    /// One flag per PlayerType value, indexed directly by the enum's integer value.
    /// </summary>
    bool[] m_characterUsedMoreThanOnce = new bool[CHARACTER_COUNT];

    // Constants
    public const int k_invalidLevelNumber = -1;
    public const int k_invalidZoneNumber = -1;

    // Serialization
    private const string k_keyTotalStars = "TotalStars";
    private const string k_keyLastPlayedLevel = "LastPlayedLevel";
    private const string k_keyLastEnteredLevel = "LastEnteredLevel";
    private const string k_keyCurrentPlayerType = "CurrentPlayerType";
    private const string k_keySwitchBackPlayerType = "SwitchBackPlayerType";
    private const string k_keyLevels = "Levels";
    private const string k_keyLastBoost = "LastBoosts";
    private const string k_keyUserLevel = "UserLevel";
    private const string k_keyHasCharacterUsedFreeRun = "HasCharacterUsedFreeRun";
    private const string k_keyCharacterUsedForFirstTime = "CharacterUsedForFirstTime";

    /// <summary>
    /// Builds a JsonDictionary with every scalar field and the serialized flag arrays and boost
    /// list. The level records are written only when there is at least one, so an empty dictionary
    /// produces no Levels key.
    /// </summary>
    public object Serialize()
    {
      JsonDictionary l_json = new JsonDictionary();
      l_json[k_keyTotalStars] = m_totalStars;
      l_json[k_keyUserLevel] = m_userLevel;
      l_json[k_keyLastPlayedLevel] = m_lastPlayedLevel;
      l_json[k_keyLastEnteredLevel] = m_lastEnteredLevel;
      l_json[k_keyCurrentPlayerType] = m_selectedPlayerType;
      l_json[k_keySwitchBackPlayerType] = m_switchBackPlayerType;
      l_json[k_keyLastBoost] = JsonWrapper.SerializeListOfTypes(m_lastSelectedBoosts);
      l_json[k_keyHasCharacterUsedFreeRun] = JsonWrapper.SerializeArrayOfTypes(m_hasCharacterUsedFreeRun);
      l_json[k_keyCharacterUsedForFirstTime] = JsonWrapper.SerializeArrayOfTypes(m_characterUsedMoreThanOnce);
      
      // Deserialize treats a missing Levels key as an empty dictionary, so skipping it here
      // round-trips correctly.
      if (m_levelData != null && m_levelData.Count > 0)
      {
        // Only the values are written; each record carries its own m_levelNumber, which
        // Deserialize uses to rebuild the keys.
        List<ProgressionLevelData> l_levelData = new List<ProgressionLevelData>(m_levelData.Values);
        l_json[k_keyLevels] = JsonWrapper.SerializeListOfSerializables(l_levelData);
      }

      return l_json;
    }

    /// <summary>
    /// Overwrites every field from the parsed dictionary. Total stars and user level are read
    /// through GetValueOrAssert. The other keys fall back to defaults, so older saves that lack
    /// them still load.
    /// </summary>
    public void Deserialize(object p_data)
    {
      var l_dictionary = JsonWrapper.AsDictionary(p_data);
      m_totalStars = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(l_dictionary, k_keyTotalStars));
      m_userLevel = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(l_dictionary, k_keyUserLevel));
      // A missing last-played or last-entered level becomes k_invalidLevelNumber (-1), and a
      // missing player type becomes Mavis.
      m_lastPlayedLevel = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(l_dictionary, k_keyLastPlayedLevel, k_invalidLevelNumber));
      m_lastEnteredLevel = JsonWrapper.AsInt(JsonWrapper.GetValueOrDefault(l_dictionary, k_keyLastEnteredLevel, k_invalidLevelNumber));
      m_selectedPlayerType = JsonWrapper.AsEnum<PlayerType>(JsonWrapper.GetValueOrDefault(l_dictionary, k_keyCurrentPlayerType, PlayerType.Mavis));
      m_switchBackPlayerType = JsonWrapper.AsEnum<PlayerType>(JsonWrapper.GetValueOrDefault(l_dictionary, k_keySwitchBackPlayerType, PlayerType.Mavis));

      // A missing flag array is replaced by a fresh all-false array of the standard size. A stored
      // array is taken as it is, whatever its length.
      if (l_dictionary.ContainsKey(k_keyHasCharacterUsedFreeRun))
      {
        m_hasCharacterUsedFreeRun = JsonWrapper.AsArray<bool>(JsonWrapper.GetValue(l_dictionary, k_keyHasCharacterUsedFreeRun));
      }
      else
      {
        m_hasCharacterUsedFreeRun = new bool[5 * CHARACTER_COUNT];
      }
      if (l_dictionary.ContainsKey(k_keyCharacterUsedForFirstTime))
      {
        m_characterUsedMoreThanOnce = JsonWrapper.AsArray<bool>(JsonWrapper.GetValue(l_dictionary, k_keyCharacterUsedForFirstTime));
      }
      else
      {
        m_characterUsedMoreThanOnce = new bool[CHARACTER_COUNT];
      }

      if (l_dictionary.ContainsKey(k_keyLastBoost))
      {
        m_lastSelectedBoosts = JsonWrapper.AsEnumList<BoostType>(JsonWrapper.GetValue(l_dictionary, k_keyLastBoost));
      }
      else
      {
        m_lastSelectedBoosts = new List<BoostType>();
      }

      // The existing dictionary is reused and cleared rather than replaced, so after a reload the
      // keys come only from the saved data.
      if ( m_levelData == null )
        m_levelData = new Dictionary<int, ProgressionLevelData>();
      else
        m_levelData.Clear();

      if (l_dictionary.ContainsKey(k_keyLevels))
      {
        var l_levelData = JsonWrapper.AsListOfSerializables<ProgressionLevelData>(JsonWrapper.GetValue(l_dictionary, k_keyLevels));
        foreach(ProgressionLevelData l_data in l_levelData)
        {
          // When two saved records share a level number, the first one is kept and each later
          // duplicate is logged as an error and dropped.
          if (m_levelData.ContainsKey(l_data.m_levelNumber))
          {
            UnityEngine.Debug.LogErrorFormat("Level data already contains data for level number {0}", l_data.m_levelNumber);
          }
          else
          {
            m_levelData.Add(l_data.m_levelNumber, l_data);
          }
        }
      }
    }

    #region First Usage
    /// <summary>
    /// Reads the zone-by-character flag at zoneNumber*CHARACTER_COUNT + playerType. There is no
    /// range check, so the zone and type must map inside the array's 5*CHARACTER_COUNT slots.
    /// </summary>
    public bool HasCharacterUsedFreeRun(int zoneNumber, PlayerType playerType)
    {
      return m_hasCharacterUsedFreeRun[(zoneNumber * CHARACTER_COUNT) + (int)playerType];
    }

    public void MarkCharacterUsedFreeRun(int zoneNumber, PlayerType playerType)
    {
      m_hasCharacterUsedFreeRun[(zoneNumber * CHARACTER_COUNT) + (int)playerType] = true;
    }

    /// <summary>
    /// Looks up the per-character flag by the enum's integer value.
    /// </summary>
    public bool IsCharacterBeingUsedMoreThanOnce(PlayerType playerType)
    {
      return m_characterUsedMoreThanOnce[(int)playerType];
    }

    public void MarkCharacterBeingUsedMoreThanOnce(PlayerType playerType)
    {
      m_characterUsedMoreThanOnce[(int)playerType] = true;
    }
    #endregion
  }

  // Represents the player's progress through an individual level
  // Level data holds data that concerns a specific Level
  // This data is then used in conjunction with ProgressionData to display information
  public sealed class ProgressionLevelData : IMetaDataSerializable, ISerializable
  {
    // Data
    public int m_levelNumber;
    public int m_stars;
    public int m_score;
    /// <summary>
    /// Starts at float.MaxValue so that the first recorded run time is always smaller and replaces
    /// it in UpdateLevelProgression.
    /// </summary>
    public float m_fastestTime = float.MaxValue;
    public int m_shrunkenHeads;
    public bool m_wolfPup;
    public string m_id { get; set; }

    /// <summary>
    /// The parameterless constructor is used when records are rebuilt from JSON, where Deserialize
    /// then sets every field.
    /// </summary>
    public ProgressionLevelData()
    {
    }

    public ProgressionLevelData(int levelNumber)
    {
      m_levelNumber = levelNumber;
    }

    // Serialization
    private const string k_keyLevelNumber = "LevelNumber";
    private const string k_keyStars = "Stars";
    private const string k_keyScore = "Score";
    private const string k_keyFastestTime = "FastestTime";
    private const string k_keyShrunkenHeads = "ShrunkenHeads";
    private const string k_keyWolfPups = "WolfPups";

    /// <summary>
    /// Writes each field under its key. The wolf pup flag is written only when true, which is safe
    /// because Deserialize defaults a missing flag to false.
    /// </summary>
    public object Serialize()
    {
      JsonDictionary l_json = new JsonDictionary();

      l_json[k_keyLevelNumber] = m_levelNumber;
      l_json[k_keyStars] = m_stars;
      l_json[k_keyScore] = m_score;
      l_json[k_keyFastestTime] = m_fastestTime;
      l_json[k_keyShrunkenHeads] = m_shrunkenHeads;
      if (m_wolfPup)
      {
        l_json[k_keyWolfPups] = m_wolfPup;
      }

      return l_json;
    }

    /// <summary>
    /// Every key except the wolf pup flag is read through GetValueOrAssert, so a record needs the
    /// level number, stars, score, fastest time and shrunken heads present.
    /// </summary>
    public void Deserialize(object p_data)
    {
      var l_dictionary = JsonWrapper.AsDictionary(p_data);
      m_levelNumber = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(l_dictionary, k_keyLevelNumber));
      m_stars = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(l_dictionary, k_keyStars));
      m_score = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(l_dictionary, k_keyScore));
      m_fastestTime = JsonWrapper.AsFloat(JsonWrapper.GetValueOrAssert(l_dictionary, k_keyFastestTime));
      m_shrunkenHeads = JsonWrapper.AsInt(JsonWrapper.GetValueOrAssert(l_dictionary, k_keyShrunkenHeads));
      m_wolfPup = JsonWrapper.AsBool(JsonWrapper.GetValueOrDefault(l_dictionary, k_keyWolfPups, false));
    }
  }

  // The Progression Service is instrumental in keeping track of the Player's overall progression
  // This service holds data that concerns the player generally
  // This, along with ProgressionLevelData can be used to work out which objectives/badges etc have been obtained for a specific level
  public sealed class ProgressionService : Service, ISavable, ISerializable
  {
    // Constants
    public const int k_numZones = 4;
    /// <summary>
    /// Treated as the end of the game by both next-level methods: from this level there is no
    /// plus-one step.
    /// </summary>
    private const int k_finalProgressionLevel = 76;

    // Save FilePath
    private const string k_filePath = "ProgressionData.json";
    private const string k_defaultResourcePath = "Metadata/StartupSaveData/DefaultProgressionData";
    /// <summary>
    /// Passed both when parsing the save file in Load and when writing through SaveDataService, so
    /// reading and writing use the same setting.
    /// </summary>
    private const bool k_encrypted = true;

    // Level Table Resource File
    private const string k_levelTableDataPath = "Metadata/Levels";

    // Number of collection
    private const int k_totalStarsPerZone = 60;
    /// <summary>
    /// IsZoneComplete requires this many wolf pups collected in the zone.
    /// </summary>
    private const int k_totalWolfPupsPerZone = 5;

    // Dependencies
    private LevelContentsTable m_levelContentsData;
    private FirstEncounterService m_encounterService;
    AnalyticsService m_analyticsService;

    // Data
    ProgressionData m_data = new ProgressionData();
    public ProgressionData ProgressionData { get { return m_data; } }
    public LevelContentsTable LevelContentsTable { get { return m_levelContentsData; } }
    public bool WasCharacterSelectionShown { get; set; }

    // Delegates
    public event Action OnCharacterSwitched;

    /// <summary>
    /// Registers with the save service and loads the level table from resources at construction.
    /// The analytics and encounter services are not set until OnCompleteInitialisation.
    /// </summary>
    public ProgressionService()
    {
      RegisterSavable();

      TextAsset l_levelTableAsset = Resources.Load<TextAsset>(k_levelTableDataPath);
      m_levelContentsData = new LevelContentsTable(l_levelTableAsset);
    }

    // Level Progression
    public void UpdateLevelProgression(LocalDirector localDirector, int levelNumber, List<ISubObjective> subobjectives)
    {
      // Set up progression level data
      m_data.m_lastPlayedLevel = levelNumber;
      // Finds or creates this level's record. A new record counts as a first completion, so the
      // user level goes up by one; character levels do not send the level-up analytics.
      ProgressionLevelData l_levelData = null;
      if (m_data.m_levelData.ContainsKey(levelNumber))
      {
        l_levelData = m_data.m_levelData[levelNumber];
      }
      else
      {
        l_levelData = new ProgressionLevelData(levelNumber);
        m_data.m_levelData.Add(levelNumber, l_levelData);
        m_data.m_userLevel++;

        if( !IsCharacterLevel(levelNumber) )
        {
          m_analyticsService.LogParameter("userLevel", m_data.m_userLevel);
          m_analyticsService.LogEvent("levelUp", null, false);
        }
      }

      // Check data against subobjectives
      BankAccount l_levelAccount = GlobalDirector.Service<BankService>().GetAccount("LevelAccount");

      // Score, time and shrunken heads keep only the best value ever seen: score and heads keep
      // the maximum, time keeps the minimum. The balances come from the global LevelAccount, and
      // the time comes from the level's LevelTimeService.
      int l_currentScore = l_levelAccount.GetBalance("Score");
      if (l_currentScore > l_levelData.m_score)
      {
        l_levelData.m_score = l_currentScore;
      }

      float l_currentTime = localDirector.GetService<LevelTimeService>().GetCurrentTime();
      if (l_currentTime < l_levelData.m_fastestTime)
      {
        l_levelData.m_fastestTime = l_currentTime;
      }

      int l_currentShrunkenHeads = l_levelAccount.GetBalance("ShrunkenHead");
      if (l_currentShrunkenHeads > l_levelData.m_shrunkenHeads)
      {
        l_levelData.m_shrunkenHeads = l_currentShrunkenHeads;
      }

      // Wolf Pup
      if (l_levelData.m_wolfPup == false)
      {
        // Once a wolf pup has been recorded it is never cleared. Otherwise it is recorded only
        // when the WolfPup balance is exactly 1.
        int l_currentWolfPups = l_levelAccount.GetBalance("WolfPup");
        bool l_collectedWolfPup = l_currentWolfPups == 1;
        l_levelData.m_wolfPup = l_collectedWolfPup;
      }

      // Work out number of stars scored from this run
      int l_starsScored = 0;
      // Stars are counted against the stored bests, not this run alone. A time objective needs the
      // best time strictly below its target, score and collect objectives need the best to reach
      // the target, and an end-level objective always counts.
      foreach(ISubObjective l_subobjective in subobjectives)
      {
        if (l_subobjective is SubObjectiveTime)
        {
          if (l_levelData.m_fastestTime < ((SubObjectiveTime)l_subobjective).GetTarget() )
          {
            l_starsScored++;
          }
        }
        else if (l_subobjective is SubObjectiveScore)
        {
          if (l_levelData.m_score >= ((SubObjectiveScore)l_subobjective).GetTarget() )
          {
            l_starsScored++;
          }
        }
        else if (l_subobjective is SubObjectiveCollect)
        {
          if (l_levelData.m_shrunkenHeads >= ((SubObjectiveCollect)l_subobjective).GetTarget() )
          {
            l_starsScored++;
          }
        }
        else if (l_subobjective is SubObjectiveEndLevel)
        {
          l_starsScored++;
        }
      }

      // Store any new stars acquired for this level
      if (l_starsScored > l_levelData.m_stars)
      {
        // Only the gain is added to the total. For example, a level that held 1 star and now earns
        // 3 adds 2 to m_totalStars and stores 3. A lower count changes nothing.
        m_data.m_totalStars += l_starsScored - l_levelData.m_stars;
        l_levelData.m_stars = l_starsScored;
      }

      // Saves with the default non-immediate flag, unlike the character selection methods, which
      // request an immediate save.
      Save();
    }

    public List<int> DebugGetAllLevelNumbers()
    {
      return m_levelContentsData.GetAllLevelNumbers();
    }

    /// <summary>
    /// Returns an empty string for a level missing from the table. Otherwise it formats the tiled
    /// id, zone and number, with a leading asterisk for unique-collectible levels; for example,
    /// tiled id X in zone 2, level 14 gives "*X (Zn2-Lv14)".
    /// </summary>
    public string GetDebugLevelName(int levelNumber)
    {
      string l_output = string.Empty;

      LevelContentData l_levelData = m_levelContentsData.GetData(levelNumber);
      if (l_levelData != null)
      {
        if (l_levelData.m_uniqueCollectible)
        {
          l_output = string.Format("*{0} (Zn{1}-Lv{2})", l_levelData.m_tiledID, l_levelData.m_zoneNumber, levelNumber);
        }
        else
        {
          l_output = string.Format("{0} (Zn{1}-Lv{2})", l_levelData.m_tiledID, l_levelData.m_zoneNumber, levelNumber);
        }
      }

      return l_output;
    }

    /// <summary>
    /// Returns the level's tiled id, or an empty string when the table has no entry for the level.
    /// </summary>
    public string GetLevelPrefabName(int levelNumber)
    {
      string l_output = string.Empty;

      LevelContentData l_levelData = m_levelContentsData.GetData(levelNumber);
      if (l_levelData != null)
      {
        l_output = l_levelData.m_tiledID;
      }

      return l_output;
    }

    public int GetUserLevel()
    {
      return m_data.m_userLevel;
    }

    public int GetTotalStars()
    {
      return m_data.m_totalStars;
    }

    public int GetLastPlayedLevel()
    {
      return m_data.m_lastPlayedLevel;
    }

    public void DebugModifyTotalStars(int amount)
    {
      m_data.m_totalStars = amount;
    }

    /// <summary>
    /// Scans the whole level table and returns the zone's level numbers in table order. An unknown
    /// zone gives an empty list.
    /// </summary>
    public List<int> GetZoneLevels(int zone)
    {
      List<int> l_levelNumbers = new List<int>();
      List<LevelContentData> l_allLevels = m_levelContentsData.GetAllLevels();
      foreach (LevelContentData l_levelData in l_allLevels)
      {
        if (l_levelData.m_zoneNumber == zone)
        {
          l_levelNumbers.Add(l_levelData.m_levelNumber);
        }
      }
      return l_levelNumbers;
    }

    // Generates the numbers of stars and wolf pups collected for a specific zone
    public void GetNumCollectionsForZone(int zoneNumber, out int numStars, out int numWolfPups)
    {
      numStars = 0;
      numWolfPups = 0;
      List<int> l_zoneLevels = GetZoneLevels(zoneNumber);
      foreach (int l_levelNumber in l_zoneLevels)
      {
        if (m_data.m_levelData.ContainsKey(l_levelNumber))
        {
          numStars += m_data.m_levelData[l_levelNumber].m_stars;
          if (m_data.m_levelData[l_levelNumber].m_wolfPup)
          {
            numWolfPups++;
          }
        }
      }
    }

    /// <summary>
    /// Zones 1 and below are always open. Zone n opens once zone n-1 passes IsZoneFullyProgressed,
    /// so zone 3 depends on zone 2 and not on zone 1 directly.
    /// </summary>
    public bool IsZoneUnlocked(int zoneNumber)
    {
      bool isUnlocked = false;
      if (zoneNumber <= 1)
      {
        isUnlocked = true;
      }
      else
      {
        isUnlocked = IsZoneFullyProgressed(zoneNumber - 1);
      }
      return isUnlocked;
    }

    /// <summary>
    /// A level counts as a character level when its table entry names a specific player type rather
    /// than PlayerType.All. The lookup dereferences the match directly, so the level number must
    /// exist in the table.
    /// </summary>
    public bool IsCharacterLevel(int levelNumber)
    {
      LevelContentData l_levelData = m_levelContentsData.GetAllLevels().Find( item => item.m_levelNumber == levelNumber);

      return (l_levelData.m_playerType != PlayerType.All);
    }

    /// <summary>
    /// A zone passes when the record for its last non-character level exists and enough wolf pups
    /// are collected. Stars and the other levels' records are not checked here.
    /// </summary>
    public bool IsZoneFullyProgressed(int zoneNumber)
    {
      bool l_progressComplete = false;

      // Test 1: Has the player finished all non character levels?
      int l_zoneFinalLevel = GetZoneLastNonCharacterLevel(zoneNumber);
      // When the zone has no non-character level, the level number tested is 0.
      bool l_zoneLevelComplete = m_data.m_levelData.ContainsKey(l_zoneFinalLevel);

      if (l_zoneLevelComplete)
      {
        // Test 2: Has the player obtained 60% of wolf pups for this zone?
        int l_numCollected, l_numTotal;
        GetZoneWolfPupCollection(zoneNumber, out l_numCollected, out l_numTotal);

        // This compares collected wolf pups with 60% of the zone's total, rounded up. With 5 pups,
        // 3 are needed.
        if (l_numCollected >= Math.Ceiling(l_numTotal * 0.6))
        {
          l_progressComplete = true;
        }
      }
      

      return l_progressComplete;
    }

    /// <summary>
    /// Returns the smallest level number in the zone. An empty zone logs an error and returns
    /// int.MaxValue, which callers receive as a level number.
    /// </summary>
    public int GetFirstLevelOfZone(int zoneNumber)
    {
      // Find first tiled id of the zone
      int l_smallestLevelNumber = int.MaxValue;
      List<int> l_zoneLevels = GetZoneLevels(zoneNumber);
      foreach (int l_levelNumber in l_zoneLevels)
      {
        if (l_levelNumber < l_smallestLevelNumber)
        {
          l_smallestLevelNumber = l_levelNumber;
        }
      }

      if (l_smallestLevelNumber == int.MaxValue)
      {
        UnityEngine.Debug.LogErrorFormat("Failed to find first level of zone: {0}", zoneNumber);
      }

      return l_smallestLevelNumber;
    }

    /// <summary>
    /// Mirror of GetFirstLevelOfZone. An empty zone logs an error and returns int.MinValue.
    /// </summary>
    public int GetLastLevelOfZone(int zoneNumber)
    {
      // Find last tiled id of the zone
      int l_biggestLevelNumber = int.MinValue;
      List<int> l_zoneLevels = GetZoneLevels(zoneNumber);
      foreach (int l_levelNumber in l_zoneLevels)
      {
        if (l_levelNumber > l_biggestLevelNumber)
        {
          l_biggestLevelNumber = l_levelNumber;
        }
      }

      if (l_biggestLevelNumber == int.MinValue)
      {
        UnityEngine.Debug.LogErrorFormat("Failed to find last level of zone: {0}", zoneNumber);
      }

      return l_biggestLevelNumber;
    }

    /// <summary>
    /// Chooses where normal play should continue. It returns the first level of zone 1 when nothing
    /// has been played, otherwise the step after the highest completed non-character level, and -1
    /// when there is nothing left.
    /// </summary>
    public int GetNextLevelInGlobalProgression()
    {
      int l_nextLevelNumber = -1;

      // Find last level that was played by playable character
      int l_lastPlayedLevelNumber = int.MinValue;
      List<int> l_allLevelNumbers = m_levelContentsData.GetAllLevelNumbers();

      var l_totalLevels = l_allLevelNumbers.Count;
      // The scan keeps the largest level number that is a PlayerType.All level and has a record.
      // The comparison against the running best means the scan order does not change the result.
      for (var idx = l_totalLevels - 1; idx >= 0; idx--)
      {
        if (l_allLevelNumbers[idx] > l_lastPlayedLevelNumber)
        {
          var l_levelContentData = m_levelContentsData.GetData(l_allLevelNumbers[idx]);
          if (l_levelContentData.m_playerType == PlayerType.All && m_data.m_levelData.ContainsKey(l_allLevelNumbers[idx]))
          {
            l_lastPlayedLevelNumber = l_allLevelNumbers[idx];
          }
        }
      }

      if (l_lastPlayedLevelNumber == int.MinValue)
      {
        l_nextLevelNumber = GetFirstLevelOfZone(1); // Start game from first zone if they haven't played anything yet
      }
      else
      {
        if (l_lastPlayedLevelNumber != k_finalProgressionLevel) // Are we at the end of the game yet?
        {
          // At a zone boundary the next level is a character level. Play then moves to the next
          // zone's first level if that zone is unlocked, or back to the first level of this zone
          // still missing a wolf pup.
          if (m_levelContentsData.GetData(l_lastPlayedLevelNumber + 1).m_playerType == PlayerType.All) // Is the next level not a character level?
          {
            l_nextLevelNumber = l_lastPlayedLevelNumber + 1;
          }
          else
          {
            int l_lastLevelZone = m_levelContentsData.GetData(l_lastPlayedLevelNumber).m_zoneNumber;

            // Move on to the next zone if it is unlocked, otherwise go back for a missing wolf pup
            bool l_nextZoneUnlocked = IsZoneUnlocked(l_lastLevelZone + 1);
            if (l_nextZoneUnlocked)
            {
              l_nextLevelNumber = GetFirstLevelOfZone(l_lastLevelZone + 1);
            }
            else
            {
              l_nextLevelNumber = GetFirstMissingWolfPupLevel(l_lastLevelZone);
            }
          }
        }
        else // Are we on the final tiled ID?
        {
          // At the final level, that level is offered again until its zone is fully progressed,
          // after which the method returns -1.
          int l_lastLevelZone = m_levelContentsData.GetData(l_lastPlayedLevelNumber).m_zoneNumber;
          if (IsZoneFullyProgressed(l_lastLevelZone) == false)
          {
            l_nextLevelNumber = l_lastPlayedLevelNumber;
          }
        }
      }
      
      return l_nextLevelNumber;
    }

    /// <summary>
    /// Like the global version but starting from a given level and without the wolf pup fallback.
    /// It returns -1 at the final level or when the next zone number would exceed k_numZones.
    /// </summary>
    public int GetNextLevelInProgressionFromLevel(int currentLevel)
    {
      int l_nextLevel = -1;

      if (currentLevel != k_finalProgressionLevel) // Are we at the end of the game yet?
      {
        if (m_levelContentsData.GetData(currentLevel + 1).m_playerType == PlayerType.All) // Is the next level not a character level?
        {
          l_nextLevel = currentLevel + 1;
        }
        else
        {
          int l_nextZone = m_levelContentsData.GetData(currentLevel).m_zoneNumber + 1;
          if (l_nextZone <= k_numZones)
          {
            l_nextLevel = GetFirstLevelOfZone(l_nextZone);
          }
        }
      }

      return l_nextLevel;
    }

    /// <summary>
    /// Returns the highest PlayerType.All level number in the zone, or 0 if the zone has none.
    /// </summary>
    public int GetZoneLastNonCharacterLevel(int zoneNumber)
    {
      int l_lastNonCharacter = 0;
      List<LevelContentData> l_allLevels = m_levelContentsData.GetAllLevels();
      foreach (LevelContentData l_level in l_allLevels)
      {
        bool l_zoneMatches = (l_level.m_zoneNumber == zoneNumber);
        bool l_nonCharacter = (l_level.m_playerType == PlayerType.All);
        if (l_zoneMatches && l_nonCharacter && (l_level.m_levelNumber > l_lastNonCharacter))
        {
          l_lastNonCharacter = l_level.m_levelNumber;
        }
      }

      return l_lastNonCharacter;
    }

    /// <summary>
    /// Same search as GetZoneLastNonCharacterLevel, limited to completed levels and to the zone of
    /// the last played level. That level must be in the table, so a last played value of -1 needs a
    /// table entry for -1.
    /// </summary>
    public int GetZoneLastNonCharacterCompletedLevel()
    {
      int l_zoneNumber = m_levelContentsData.GetData(GetLastPlayedLevel()).m_zoneNumber;
      int l_lastNonCharacter = 0;
      List<LevelContentData> l_allLevels = m_levelContentsData.GetAllLevels();
      foreach(LevelContentData l_level in l_allLevels)
      {
        bool l_zoneMatches = (l_level.m_zoneNumber == l_zoneNumber);
        bool l_nonCharacter = (l_level.m_playerType == PlayerType.All);
        if (l_zoneMatches && l_nonCharacter && (l_level.m_levelNumber > l_lastNonCharacter) && IsLevelCompleted(l_level.m_levelNumber))
        {
          l_lastNonCharacter = l_level.m_levelNumber;
        }
      }

      return l_lastNonCharacter;
    }

    /// <summary>
    /// The early returns reject the zone as soon as any level lacks a record or has fewer than 3
    /// stars. After that, the zone still needs 60 stars and 5 wolf pups in total; for example, 20
    /// levels at 3 stars each reach exactly 60.
    /// </summary>
    public bool IsZoneComplete(int zoneNumber)
    {
      if (zoneNumber == 0) // Zone Zero Levels are all counted as progress
      {
        return true;
      }

      int l_totalStars = 0;
      int l_totalWolfPups = 0;
      List<int> l_zoneLevels = GetZoneLevels(zoneNumber);
      foreach(int l_levelNumber in l_zoneLevels)
      {
        if (!m_data.m_levelData.ContainsKey(l_levelNumber))
        {
          return false; // Has not completed the zone
        }
        else
        {
          ProgressionLevelData l_progressionData = m_data.m_levelData[l_levelNumber];
          if (l_progressionData.m_stars < 3)
          {
            return false; // Has not achieved 3 stars for every level yet
          }
          else
          {
            l_totalStars += l_progressionData.m_stars;
            if (l_progressionData.m_wolfPup)
            {
              l_totalWolfPups++;
            }
          }
        }
      }

      return (l_totalStars >= k_totalStarsPerZone) && !(l_totalWolfPups < k_totalWolfPupsPerZone); // Has achieved 3 stars for every level in this zone and has collected all wolf pups
    }

    /// <summary>
    /// Sets both the current and the switch-back character, so the choice persists beyond a single
    /// run. It saves immediately and then notifies listeners.
    /// </summary>
    public void SetSelectedPlayerType(PlayerType character)
    {
      m_data.m_switchBackPlayerType = character;
      m_data.m_selectedPlayerType = character;
      Save(true);
      OnCharacterSwitched.SafeInvoke();
    }

    /// <summary>
    /// Changes only the current character and leaves the switch-back value alone, which makes
    /// IsFreeRun true until SwitchBackPlayerType restores it. The zoneNumber argument is not read.
    /// </summary>
    public void SetSelectedPlayerTypeForSingleRun(int zoneNumber, PlayerType character)
    {
      m_data.m_selectedPlayerType = character;
      Save(true);
      OnCharacterSwitched.SafeInvoke();
    }

    /// <summary>
    /// Restores the remembered character through SetSelectedPlayerType, unless the stored value is
    /// None or All. A restore also saves and raises OnCharacterSwitched.
    /// </summary>
    public void SwitchBackPlayerType()
    {
      if (m_data.m_switchBackPlayerType != PlayerType.None && m_data.m_switchBackPlayerType != PlayerType.All)
      {
        SetSelectedPlayerType(m_data.m_switchBackPlayerType);
      }
    }

    /// <summary>
    /// Completion means only that a record exists; the record's stars and bests are not examined.
    /// </summary>
    public bool IsLevelCompleted( int levelNumber )
    {
      return (m_data.m_levelData.ContainsKey(levelNumber));
    }

    /// <summary>
    /// Character levels (types other than All and None) are always open. A zone 0 level, or one not
    /// found in the list, stays at zone 0 and is open. A zone's first level follows the zone's
    /// unlock state, and any other level needs a record for levelNumber - 1.
    /// </summary>
    public bool IsLevelUnlocked(int levelNumber)
    {
      bool l_isUnlocked = false;

      // Character Level? We can always progress to those.
      PlayerType l_type = m_levelContentsData.GetData(levelNumber).m_playerType;
      if (l_type != PlayerType.All && l_type != PlayerType.None)
      {
        l_isUnlocked = true;
      }
      else
      {
        List<LevelContentData> l_levelContentList = m_levelContentsData.GetAllLevels();

        // Find current levels information
        int l_zoneNumber = 0;
        foreach (LevelContentData l_levelContent in l_levelContentList)
        {
          if (l_levelContent.m_levelNumber == levelNumber)
          {
            l_zoneNumber = l_levelContent.m_zoneNumber;
            break;
          }
        }

        if (l_zoneNumber == 0)
        {
          // Special level, always unlocked
          l_isUnlocked = true;
        }
        else
        {
          // Find first tiled id of the zone
          int l_smallestLevelNumber = int.MaxValue;
          List<int> l_zoneLevels = GetZoneLevels(l_zoneNumber);
          foreach (int l_theLevelNumber in l_zoneLevels)
          {
            if (l_smallestLevelNumber > l_theLevelNumber)
            {
              l_smallestLevelNumber = l_theLevelNumber;
            }
          }

          // First level of the zone? Check if zone has been unlocked
          if (levelNumber == l_smallestLevelNumber)
          {
            l_isUnlocked = IsZoneUnlocked(l_zoneNumber);
          }
          else
          {
            // Check if previous level has been completed
            l_isUnlocked = m_data.m_levelData.ContainsKey(levelNumber - 1) == true;
          }
        }
      }
      
      return l_isUnlocked;
    }

    /// <summary>
    /// Fills in 1-star records for the zone's unplayed levels, or for every level when zoneNumber
    /// is 0, skipping zone 0 levels. Existing records are left untouched. It then recomputes the
    /// star total and saves.
    /// </summary>
    public void DebugUnlockZone(int zoneNumber, bool collectWolfPups)
    {
      List<int> l_zoneLevelIds = null;
      if (zoneNumber == 0)
      {
        l_zoneLevelIds = DebugGetAllLevelNumbers();
      }
      else
      {
        l_zoneLevelIds = GetZoneLevels(zoneNumber);
      }

      foreach (int l_levelNumber in l_zoneLevelIds)
      {
        if (m_data.m_levelData.ContainsKey(l_levelNumber) == false)
        {
          LevelContentData l_levelContentData = m_levelContentsData.GetData(l_levelNumber);

          if (l_levelContentData.m_zoneNumber != 0)
          {
            ProgressionLevelData l_progressionLevelData = new ProgressionLevelData(l_levelNumber)
            {
              m_fastestTime = 71 * 60 + 11,
              m_stars = 1,
              m_wolfPup = (l_levelContentData.m_uniqueCollectible && collectWolfPups)
            };

            m_data.m_levelData.Add(l_levelNumber, l_progressionLevelData);
          }
        }
      }

      DebugUpdateTotalStars();

      // Trigger FirstUseDialog
      if (collectWolfPups)
      {
        if (zoneNumber == 0)
        {
          for (int i = 1; i <= k_numZones; i++)
          {
            var l_encounterId = "CompleteZone_" + i;
            // Each CompleteZone encounter flag is cleared and then set again.
            m_encounterService.SetEncountered(l_encounterId, false);
            m_encounterService.SetEncountered(l_encounterId, true);
          }
        }
        else
        {
          var l_encounterId = "CompleteZone_" + zoneNumber;
          m_encounterService.SetEncountered(l_encounterId, false);           
          m_encounterService.SetEncountered(l_encounterId, true);
        }
      }

      Save();
    }

    /// <summary>
    /// Unlike DebugUnlockZone, this overwrites any existing record with a 3-star record for every
    /// non-zone-0 level. It then recomputes the total and sets the zone's CompleteZone encounter.
    /// </summary>
    public void DebugCompleteZone(int zoneNumber)
    {
      // Retrieve list of level ids for the specified zone
      List<int> l_zoneLevelIds = null;
      if (zoneNumber == 0)
      {
        l_zoneLevelIds = DebugGetAllLevelNumbers();
      }
      else
      {
        l_zoneLevelIds = GetZoneLevels(zoneNumber);
      }

      // Create fake progression data for each level
      foreach (int l_levelNumber in l_zoneLevelIds)
      {
        LevelContentData l_levelContentData = m_levelContentsData.GetData(l_levelNumber);
        if (l_levelContentData.m_zoneNumber != 0)
        {
          // The record gets a wolf pup only if the level's table entry marks it as a unique
          // collectible.
          ProgressionLevelData l_progressionLevelData = new ProgressionLevelData(l_levelNumber)
          {
            m_score = int.MaxValue,
            m_stars = 3,
            m_wolfPup = l_levelContentData.m_uniqueCollectible,
            m_fastestTime = 5f,
            m_shrunkenHeads = 10,
          };
          if (m_data.m_levelData.ContainsKey(l_levelNumber) == false)
          {
            m_data.m_levelData.Add(l_levelNumber, l_progressionLevelData);
          }
          else
          {
            m_data.m_levelData[l_levelNumber] = l_progressionLevelData;
          }
        }
      }

      DebugUpdateTotalStars();

      // Complete zone
      var l_encounterId = "CompleteZone_" + zoneNumber;
      m_encounterService.SetEncountered(l_encounterId, false);           
      m_encounterService.SetEncountered(l_encounterId, true);

      Save();
    }

    /// <summary>
    /// Replaces the state with the default resource data and saves. If the resource is missing, the
    /// state is left as it was and is saved unchanged.
    /// </summary>
    public void DebugResetProgression()
    {
      LoadDefaultData();
      Save();
    }

    /// <summary>
    /// Adds 1-star records for the zone's unplayed levels below its last non-character level, so
    /// only that final level is left to play. The star total is not recomputed here, and zone 0
    /// returns early.
    /// </summary>
    public void DebugUnlockZoneUntilFinalLevel(int zoneNumber)
    {
      if (zoneNumber == 0)
      {
        return;
      }

      // Retrieve list of level ids for the specified zone
      List<int> l_zoneLevelIds = null;
      if (zoneNumber == 0)
      {
        l_zoneLevelIds = DebugGetAllLevelNumbers();
      }
      else
      {
        l_zoneLevelIds = GetZoneLevels(zoneNumber);
      }

      int l_zoneFinish = GetZoneLastNonCharacterLevel(zoneNumber);
      foreach (int l_levelNumber in l_zoneLevelIds)
      {
        if (l_levelNumber < l_zoneFinish && !m_data.m_levelData.ContainsKey(l_levelNumber))
        {
          ProgressionLevelData l_progressionLevelData = new ProgressionLevelData(l_levelNumber)
          {
            m_fastestTime = 71 * 60 + 11,
            m_stars = 1
          };

          m_data.m_levelData.Add(l_levelNumber, l_progressionLevelData);
        }
      }

      Save();
    }

    // Generates the numbers of wolf pups collected for a specific zone
    public void GetZoneWolfPupCollection(int zoneNumber, out int numCollected, out int numTotal)
    {
      numCollected = 0;
      numTotal = 0;
      List<int> l_zoneLevels = GetZoneLevels(zoneNumber);
      foreach (int l_levelNumber in l_zoneLevels)
      {
        LevelContentData l_levelContent = this.LevelContentsTable.GetData(l_levelNumber);
        if (l_levelContent.m_uniqueCollectible)
        {
          numTotal++;
          if (this.ProgressionData.m_levelData.ContainsKey(l_levelNumber))
          {
            ProgressionLevelData l_levelProgressData = this.ProgressionData.m_levelData[l_levelNumber];
            if (l_levelProgressData.m_wolfPup)
            {
              numCollected++;
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns the first unique-collectible level, in table order, that is unplayed or lacks its
    /// wolf pup. If none is found it logs an error and returns 0.
    /// </summary>
    public int GetFirstMissingWolfPupLevel(int zoneNumber)
    {
      int l_missingLevelNumber = 0;
      bool l_levelMissing = false;
      List<int> l_zoneLevels = GetZoneLevels(zoneNumber);
      foreach (int l_levelNumber in l_zoneLevels)
      {
        LevelContentData l_levelContent = this.LevelContentsTable.GetData(l_levelNumber);
        if (l_levelContent.m_uniqueCollectible)
        {
          if (this.ProgressionData.m_levelData.ContainsKey(l_levelNumber))
          {
            ProgressionLevelData l_levelProgressData = this.ProgressionData.m_levelData[l_levelNumber];
            if (!l_levelProgressData.m_wolfPup)
            {
              l_missingLevelNumber = l_levelNumber;
              l_levelMissing = true;
              break;
            }
          }
          else
          {
            l_missingLevelNumber = l_levelNumber;
            l_levelMissing = true;
            break;
          }
        }
      }

      if (!l_levelMissing)
      {
        UnityEngine.Debug.LogErrorFormat("Failed to find level with uncollected wolf pup in zone: {0}", zoneNumber);
      }

      return l_missingLevelNumber;
    }

    #region Lifecycle

    /// <summary>
    /// Fetches the encounter and analytics services here, so the methods that use them must not run
    /// before initialisation completes.
    /// </summary>
    public override void OnCompleteInitialisation()
    {
      base.OnCompleteInitialisation();

      m_encounterService = GlobalDirector.Service<FirstEncounterService>();
      m_analyticsService = GlobalDirector.Service<AnalyticsService>();
    }

    public override void OnUnregister()
    {
      UnregisterSavable();
    }
    #endregion

    #region ISerializable
    public object Serialize()
    {
      return m_data.Serialize();
    }

    /// <summary>
    /// Used by LoadDefaultData. Besides restoring the data, it reports the loaded user level to
    /// analytics.
    /// </summary>
    public void Deserialize(object data)
    {
      m_data.Deserialize(data);

      // Update analytics data
      m_analyticsService.LogParameter("userLevel", m_data.m_userLevel);
    }
    #endregion

    #region ISavable
    /// <summary>
    /// Returns false and leaves the current state untouched when no save file exists in persistent
    /// storage. Otherwise it parses the file with the encryption flag and restores from it.
    /// </summary>
    public bool Load()
    {
      var l_successfulLoad = false;
      if (FileSystem.DoesFileExist(k_filePath, FileSystem.Location.Persistent))
      {
        var l_data = JsonWrapper.ParseJsonFile(k_filePath, k_encrypted);
        m_data.Deserialize(l_data);

        // Update analytics data
        m_analyticsService.LogParameter("userLevel", m_data.m_userLevel);

        l_successfulLoad = true;
      }

      return l_successfulLoad;
    }

    /// <summary>
    /// Serializes the current state, casts it to a string-keyed dictionary, and hands it to the
    /// save service with the immediate and encryption flags.
    /// </summary>
    public void Save(bool immediate = false)
    {
      var l_serializedData = (Dictionary<string, object>)Serialize();
      GlobalDirector.Service<SaveDataService>().Save(k_filePath, l_serializedData, immediate, k_encrypted);
    }

    public void RegisterSavable()
    {
      GlobalDirector.Service<SaveDataService>().RegisterSavable(this);
    }

    /// <summary>
    /// Reads the bundled default save from Resources and applies it through Deserialize, which
    /// replaces every field. A missing asset only logs a warning.
    /// </summary>
    public void LoadDefaultData()
    {
      var l_levelJSON = Resources.Load<TextAsset>(k_defaultResourcePath);
      if (l_levelJSON != null)
      {
        var l_data = JsonWrapper.ParseJsonFromTextAsset(l_levelJSON);
        Deserialize(l_data);
      }
      else
      {
        UnityEngine.Debug.LogWarningFormat("Failed to load default data from: {0}", k_defaultResourcePath);
      }
    }

    public string GetRelativeFilePath()
    {
      return k_filePath;
    }

    private void UnregisterSavable()
    {
      GlobalDirector.Service<SaveDataService>().UnregisterSavable(this);
    }
    #endregion ISavable

    /// <summary>
    /// Rebuilds the total as the sum of the stars in all records. Debug edits use this instead of
    /// tracking per-level gains.
    /// </summary>
    private void DebugUpdateTotalStars()
    {
      int l_STars = 0;
      foreach (KeyValuePair<int, ProgressionLevelData> l_data in m_data.m_levelData)
      {
        l_STars += l_data.Value.m_stars;
      }

      m_data.m_totalStars = l_STars;
    }

    #region First Usage
    public bool HasCharacterUsedFreeRun(int zoneNumber, PlayerType playerType)
    {
      // Returns false rather than throwing when there is no data object.
      return m_data == null ? false : m_data.HasCharacterUsedFreeRun(zoneNumber, playerType);
    }

    /// <summary>
    /// Saves immediately after setting the flag, as the other marking method does.
    /// </summary>
    public void MarkCharacterUsedFreeRun(int zoneNumber, PlayerType playerType)
    {
      m_data.MarkCharacterUsedFreeRun(zoneNumber, playerType);
      Save(true);
    }

    public bool IsCharacterBeingUsedMoreThanOnce(PlayerType playerType)
    {
      if (m_data == null)
      {
        UnityEngine.Debug.LogError("m_data == null");
        return false;
      }
      return m_data.IsCharacterBeingUsedMoreThanOnce(playerType);
    }

    public void MarkCharacterBeingUsedMoreThanOnce(PlayerType playerType)
    {
      m_data.MarkCharacterBeingUsedMoreThanOnce(playerType);
      Save(true);
    }

    #endregion

    /// <summary>
    /// True when the current character differs from the switch-back character, which happens after
    /// SetSelectedPlayerTypeForSingleRun picks a different one.
    /// </summary>
    public bool IsFreeRun()
    {
      return !(m_data.m_selectedPlayerType == m_data.m_switchBackPlayerType);
    }
  }
}
