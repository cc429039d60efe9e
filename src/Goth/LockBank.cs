/*
 * LockBank is a singleton table of named locks that gate content. Each lock records a cost, an
 * optional IAP, a reward-video flag, and both a permanent and a temporary locked state.
 * GetInstance builds the table on first use: it loads persistent locks, then initial locks, and
 * saves if the persistent load failed. Mutating calls increase Generation, so readers can spot a
 * change by comparing the counter. Permanent changes can also call SavePersistentLocks, while
 * temporary changes never save. A lock counts as locked only while both its permanent and
 * temporary flags are true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Goth
{
    public class LockBank
    {
        private const string k_initialLockFilePath = "Metadata/Locks";
        private const string k_persistentLockFilePath = "Locks";
        private static LockBank s_instance;
        /// <summary>
        /// Keyed by lock name. Entries created through AddLock or AddOrUpdateLock always have Name
        /// equal to their key.
        /// </summary>
        private Dictionary<string, LockInfo> m_locks = new Dictionary<string, LockInfo>();

        /// <summary>
        /// The data fields are public. The temporary lock flag and temporary category are private
        /// and are reached only through the methods below.
        /// </summary>
        public class LockInfo
        {
            public string Name;
            public string ImageAtlas;
            public string ImageKey;
            public bool RewardVideo;
            public bool NewUnlock;
            public int Cost;
            public string IAP;
            public int Version;
            private string m_tempCategory;

            /// <summary>
            /// Entries start permanently locked, including those built with the parameterless
            /// constructor.
            /// </summary>
            public bool Locked = true;

            /// <summary>
            /// This flag is separate from Locked. Clearing it opens the lock until
            /// RelockAllTempLocks sets it back to true.
            /// </summary>
            private bool m_tempLocked = true;

            public LockInfo()
            {
            }

            public LockInfo(string in_name, string in_imageAtlas, string in_imageKey, int in_cost, string in_iap, bool in_rewardVideo, bool in_locked, int in_version)
            {
                Name = in_name;
                ImageAtlas = in_imageAtlas;
                ImageKey = in_imageKey;
                Locked = in_locked;
                Cost = in_cost;
                IAP = in_iap;
                RewardVideo = in_rewardVideo;
                Version = in_version;
            }

            public bool IsTempLocked()
            {
                return m_tempLocked;
            }

            public void SetTempLocked(bool locked)
            {
                m_tempLocked = locked;
            }

            public void SetTempCategory(string in_category)
            {
                m_tempCategory = in_category;
            }

            public string GetTempCategory()
            {
                return m_tempCategory;
            }

            /// <summary>
            /// Cost wins over every other field. Cost 100 with IAP null gives COST, and with IAP
            /// set gives COST_AND_IAP. With Cost at zero or below, RewardVideo is checked before
            /// IAP, so a reward-video lock that also has an IAP reports REWARDVIDEO. With nothing
            /// set, the result is GENERIC.
            /// </summary>
            public LockType lockType
            {
                get
                {
                    if (Cost > 0)
                    {
                        if (IAP == null)
                        {
                            return LockType.COST;
                        }
                        else
                        {
                            return LockType.COST_AND_IAP;
                        }
                    }

                    if (RewardVideo)
                    {
                        return LockType.REWARDVIDEO;
                    }

                    if (IAP != null)
                    {
                        return LockType.IAP;
                    }

                    return LockType.GENERIC;
                }
            }
        }

        /// <summary>
        /// This counter only goes up from the 0 set at creation. Callers compare its value to
        /// detect that the table has changed.
        /// </summary>
        public int Generation { get; private set; }

        public static LockBank GetInstance()
        {
            if (s_instance == null)
            {
                s_instance = new LockBank();
                // This runs before the load calls, so the counter starts at 0 even if a load later
                // adds locks.
                s_instance.Generation = 0;

                // populate the persistent locks first, then go through the initial locks and add new locks
                bool isPersistentLockLoaded = s_instance.LoadPersistentLocks();
                s_instance.LoadInitialLocks();

                // if the max version of locks does not exist on disk, save it off
                if (isPersistentLockLoaded == false)
                {
                    s_instance.SavePersistentLocks();
                }
            }

            return s_instance;
        }

        public enum LockType
        {
            NONE = 0,
            GENERIC = 1,
            COST = 2,
            IAP = 3,
            COST_AND_IAP = 4,
            REWARDVIDEO = 5,
            COUNT = 6
        }

        /// <summary>
        /// Gives the metrics string for a lock type. NONE, COUNT and any unlisted value fall
        /// through the shared default label to "free".
        /// </summary>
        public static string GetLockTypeMetricsFormat(LockType lockType)
        {
            switch (lockType)
            {
                case LockType.NONE: default: return "free";
                case LockType.REWARDVIDEO: return "rv";
                case LockType.IAP: return "iap";
                case LockType.GENERIC: return "event";
                case LockType.COST: return "coins";
                case LockType.COST_AND_IAP: return "coins_iap";
            }
        }

        public bool LoadInitialLocks()
        {
            return false;
        }

        public bool LoadPersistentLocks()
        {
            return false; // failure, no persistent locks loaded
        }

        public bool SavePersistentLocks()
        {
            // Copies the entries into an array in dictionary enumeration order.
            LockInfo[] persistentLocks = new LockInfo[m_locks.Count];

            int i = 0;
            foreach (var lock_info_entry in m_locks)
            {
                persistentLocks[i] = lock_info_entry.Value;
                ++i;
            }

            return true;
        }

        public bool AddLock(string in_name, string in_imageAtlas, string in_imageKey, int in_cost, string in_iap, bool in_rewardVideo, bool in_locked, int in_version)
        {
            // Null or empty names and names already present are rejected, and the existing entry
            // is left untouched. The method returns true only when an entry was added.
            if (String.IsNullOrEmpty(in_name) || m_locks.ContainsKey(in_name))
            {
                return false;
            }

            m_locks.Add(in_name, new LockInfo(in_name, in_imageAtlas, in_imageKey, in_cost, in_iap, in_rewardVideo, in_locked, in_version));
            Generation++;
            return true;
        }

        /// <summary>
        /// For a new name, every value is stored and the update flags are ignored. For an existing
        /// name, only the fields whose flag is true are overwritten. NewUnlock and the temporary
        /// state are never touched. Generation goes up even when no flag is set.
        /// </summary>
        public bool AddOrUpdateLock(string in_name, bool in_updateImageAtlas, string in_imageAtlas, bool in_updateImageKey, string in_imageKey, bool in_updateCost, int in_cost, bool in_updateIAP, string in_iap, bool in_updateRV, bool in_rewardVideo, bool in_updateLocked, bool in_locked, bool in_updateVersion, int in_version)
        {
            if (String.IsNullOrEmpty(in_name))
            {
                return false;
            }

            if (!m_locks.ContainsKey(in_name))
            {
                m_locks.Add(in_name, new LockInfo(in_name, in_imageAtlas, in_imageKey, in_cost, in_iap, in_rewardVideo, in_locked, in_version));
            }
            else
            {
                LockInfo lock_info = m_locks[in_name];
                if (in_updateImageAtlas)
                {
                    lock_info.ImageAtlas = in_imageAtlas;
                }
                if (in_updateImageKey)
                {
                    lock_info.ImageKey = in_imageKey;
                }
                if (in_updateCost)
                {
                    lock_info.Cost = in_cost;
                }
                if (in_updateIAP)
                {
                    lock_info.IAP = in_iap;
                }
                if (in_updateRV)
                {
                    lock_info.RewardVideo = in_rewardVideo;
                }
                if (in_updateLocked)
                {
                    lock_info.Locked = in_locked;
                }
                if (in_updateVersion)
                {
                    lock_info.Version = in_version;
                }
            }

            Generation++;
            return true;
        }

        public bool RemoveLocksBelowVersion(int in_version, bool in_removeNegativeVersionLocks)
        {
            List<string> locksToRemove = new List<string>();
            foreach (var entry in m_locks)
            {
                // Non-negative versions below in_version are removed. Negative versions are
                // removed only when the flag is set and they fall strictly between -in_version and
                // 0. With in_version 5, versions 0–4 are removed and 5 and above stay. With the
                // flag also set, -1 to -4 go and -5 and below stay.
                if (((entry.Value.Version >= 0) && (entry.Value.Version < in_version)) || ((in_removeNegativeVersionLocks) && (entry.Value.Version < 0) && (entry.Value.Version > -in_version)))
                {
                    locksToRemove.Add(entry.Key);
                }
            }

            // Keys are collected first because removing entries from a Dictionary while
            // enumerating it throws. This method does not change Generation and always returns
            // true.
            for (int i = 0; i < locksToRemove.Count; ++i)
            {
                m_locks.Remove(locksToRemove[i]);
            }

            return true;
        }

        // check that the lock exists in the locks table
        public bool DoesLockExist(string in_name)
        {
            return m_locks.ContainsKey(in_name);
        }

        // check if the lock is locked. this check can apply to permanent locks as well as temp locks
        public bool IsLocked(string in_name)
        {
            LockInfo lockInfo;
            if (m_locks.TryGetValue(in_name, out lockInfo))
            {
                return ((lockInfo.Locked) && (lockInfo.IsTempLocked()));
            }

            // An unknown name reports as not locked.
            return false;
        }

        // unlock this lock permanently
        public bool Unlock(string in_name, bool in_save = true)
        {
            // This succeeds only when the lock exists and is permanently locked. Otherwise it
            // returns false and neither saves nor changes Generation.
            if (m_locks.ContainsKey(in_name) && m_locks[in_name].Locked)
            {
                m_locks[in_name].Locked = false;
                if (in_save) 
                {
                    SavePersistentLocks();
                }
                Generation++;
                return true;
            }

            return false;
        }

        // unlock this lock temporarily
        public bool TempUnlock(string in_name, bool in_save = true)
        {
            LockInfo lock_info;
            // Returns false for an unknown name or one already temporarily unlocked. This change
            // is not saved.
            if ((m_locks.TryGetValue(in_name, out lock_info)) && (lock_info.IsTempLocked()))
            {
                lock_info.SetTempLocked(false);
                Generation++;
                return true;
            }

            return false;
        }

        // unlock a category of locks temporarily
        public bool TempUnlockCategory(string in_name, bool in_save = true)
        {
            foreach (KeyValuePair<string, LockInfo> entry in m_locks)
            {
                // Categories are compared with string ==, so passing null matches every entry that
                // never had a category set. Generation rises once for each entry opened, and the
                // method returns true even when nothing matched.
                if ((entry.Value.IsTempLocked()) && (entry.Value.GetTempCategory() == in_name))
                {
                    entry.Value.SetTempLocked(false);
                    Generation++;
                }
            }

            return true;
        }

        // sets the category of category this temp lock belongs to, and only temp put locks can have categories
        public bool SetTempCategory(string in_name, string in_category)
        {
            if (m_locks.ContainsKey(in_name))
            {
                m_locks[in_name].SetTempCategory(in_category);
                return true;
            }

            return false;
        }

        public string GetTempCategory(string in_name)
        {
            if (m_locks.ContainsKey(in_name))
            {
                // A known entry with no category gives null, while an unknown name gives
                // string.Empty.
                return m_locks[in_name].GetTempCategory();
            }

            return string.Empty;
        }

        public void RelockAllTempLocks()
        {
            // Sets every entry's temporary flag back to true without changing Generation.
            foreach (KeyValuePair<string, LockInfo> entry in m_locks)
            {
                entry.Value.SetTempLocked(true);
            }
        }

        // lock this lock permanently (call will re-lock an unlocked lock, so use wisely)
        public bool Lock(string in_name, bool in_save = true)
        {
            // Mirrors Unlock: it acts only on an existing, currently unlocked entry. Here
            // Generation is increased before the save rather than after.
            if (m_locks.ContainsKey(in_name) && !m_locks[in_name].Locked)
            {
                m_locks[in_name].Locked = true;
                Generation++;
                if (in_save)
                {
                    SavePersistentLocks();
                }
                return true;
            }

            return false;
        }

        // check if the lock is newly unlocked and still unseen by the player
        public bool IsNewUnlock(string in_name)
        {
            return (m_locks.ContainsKey(in_name) && (m_locks[in_name].NewUnlock));
        }

        // sets the lock state. the lock state is true if the lock is newly unlocked and the player hasn't seen the lock yet
        public bool SetNewUnlock(string in_name, bool in_new, bool in_saveIfChanged = true)
        {
            if (m_locks.ContainsKey(in_name))
            {
                // The value is written, and saved, only when it differs. Any known name returns
                // true, changed or not.
                if (m_locks[in_name].NewUnlock != in_new)
                {
                    m_locks[in_name].NewUnlock = in_new;
                    Generation++;
                    if (in_saveIfChanged)
                    {
                        SavePersistentLocks();
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        // get the cost of the lock
        public int GetCost(string in_name)
        {
            // An unknown name returns 0, the same result as a lock with no cost.
            return (m_locks.ContainsKey(in_name)) ? m_locks[in_name].Cost : 0;
        }

        public LockType GetLockType(string in_name)
        {
            return (m_locks.ContainsKey(in_name)) ? m_locks[in_name].lockType : LockType.NONE;
        }

        // unlock all locks for debugging, this will call unlock all and reset all the locks to unlocked
        public void UnlockAll()
        {
            // This acts on the singleton rather than on this instance. Clearing Locked is enough
            // to make IsLocked false, whatever the temporary flags hold.
            LockBank lockBank = LockBank.GetInstance();

            foreach (LockInfo lockInfo in lockBank.m_locks.Values)
            {
                lockInfo.Locked = false;
            }

            lockBank.Generation++;
            lockBank.SavePersistentLocks();
        }

        // return a random lock that matches the lock type; can be used to get a random lock for reward videos
        public string GetRandomLockOfType(LockType lockType)
        {
            List<string> lockNames = new List<string>();

            foreach (var entry in m_locks)
            {
                // Only permanently locked entries are candidates, and the temporary flag is
                // ignored.
                if ((entry.Value.lockType == lockType) && (entry.Value.Locked))
                {
                    lockNames.Add(entry.Key);
                }
            }

            if (lockNames.Count == 0)
            {
                return string.Empty;
            }

            // The integer form of Random.Range excludes the upper bound, so every index from 0 to
            // Count-1 can be picked.
            return lockNames[UnityEngine.Random.Range(0, lockNames.Count)];
        }

        public LockInfo GetLockInfo(string name)
        {
            LockInfo lockInfo = null;
            // Returns null for a missing name. Otherwise it returns the stored instance itself, so
            // editing its fields changes the table without raising Generation.
            m_locks.TryGetValue(name, out lockInfo);
            return lockInfo;
        }

        public void IncreaseGeneration()
        {
            Generation++;
        }
    }

}
