/*
 * Loads and saves registered savable objects and writes their data to JSON files, either on a
 * background thread or on the calling thread. LoadData falls back to default data for any savable
 * that fails to load, then raises OnAllDataLoaded. Non-immediate saves go to a queue drained by a
 * worker thread. Pause and quit stop that thread before writing the rest synchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Timer = CoreFramework.Timer;

namespace CoreFramework
{
    public class SaveDataService : Service
    {
        const string    k_saveThreadName = "SaveDataSystemThread";
        
        /// <summary>
        /// Keyed by the savable's full runtime type name, so each concrete type can hold only one
        /// entry.
        /// </summary>
        Dictionary<string, ISavable>    m_savables = new Dictionary<string, ISavable>();
        ISaveHandler	m_saveHandler;
		
        public event Action OnAllDataLoaded;
        
        #region Service Overrides
        public override void OnCompleteInitialisation()
        {
			// Non-immediate Save calls made before this point find no handler and throw a
			// NullReferenceException.
			m_saveHandler = new SaveHandlerThreaded();
		}
        
        public override void ServiceUpdate()
        {
			m_saveHandler.Update();
		}

        /// <summary>
        /// The save thread ends with the service, as it does with the process: queued writes are dropped.
        /// </summary>
        public override void OnUnregister()
        {
			if (m_saveHandler != null)
			{
				m_saveHandler.Stop();
			}
		}
        
        /// <summary>
        /// Pause and quit first stop the save thread and write what it still holds queued, then
        /// save every savable with immediate set, so the writes finish before the call returns and
        /// no older queued write lands after them. Resume starts a new save thread.
        /// </summary>
        public override void OnApplicationPause()
        {
			if (m_saveHandler != null)
			{
				m_saveHandler.OnApplicationPause();
			}
			SaveDataImmediate();
		}

        public override void OnApplicationResume()
        {
			if (m_saveHandler != null)
			{
				m_saveHandler = new SaveHandlerThreaded();
			}
		}
        
		public override void OnApplicationQuit()
        {
            // Quit reuses the pause path, so quitting drains the queue and saves each savable with
            // immediate set.
            OnApplicationPause();
        }
        #endregion

        public void LoadData()
        {
            foreach (KeyValuePair<string, ISavable> kv in m_savables)
            {
                ISavable savable = kv.Value;
                // A failed Load falls back to the savable's defaults, which are then saved with
                // immediate off.
                if (!savable.Load())
                {
                    savable.LoadDefaultData();
                    savable.Save(false);
                }
            }
            
            // Raised once, on the calling thread, after every registered savable has loaded or
            // received defaults.
            if (OnAllDataLoaded != null)
                OnAllDataLoaded();
        }        
        
        public void SaveDataImmediate()
        {
            foreach (KeyValuePair<string, ISavable> kv in m_savables)
            {
                ISavable savable = kv.Value;
                savable.Save(true);
            }
        }
        
        #region Public Static Functions
        public void RegisterSavable(ISavable savable)
        {
            string keyName = savable.GetType().ToString();
            // Dictionary.Add throws ArgumentException when a savable of the same type is already
            // registered.
            m_savables.Add(keyName, savable);
        }
        
        public void UnregisterSavable(ISavable savable)
        {
            // Removes whichever savable holds this type's entry, even when it is a different
            // instance from the one passed.
            string keyName = savable.GetType().ToString();
            m_savables.Remove(keyName);
        }
        
        public bool HasSavable(Type savable)
        {
            // Must be the concrete type, e.g. typeof(PlayerData); a base or interface type does
            // not match.
            string keyName = savable.ToString();
            return m_savables.ContainsKey(keyName);
        }
        #endregion
        
        #region Job Handling
        public void Save(string fileName, object data, bool immediate, bool encrypt = false)
        {
            if (!immediate)
            {
				// The job keeps a reference to data, not a copy, so changes made before the worker
				// reaches it end up in the file.
				m_saveHandler.AddSaveJob(fileName, data, encrypt);
            }
            else
            {
                // Immediate saves run on the caller's thread and bypass the queue, so they can
                // land before older queued writes.
                SaveJob saveJob = new SaveJob(fileName, data, encrypt);
                saveJob.ExecuteSave();
            }
        }

        private interface ISaveHandler
        {
			Queue<SaveJob>	m_saveJobs { get; set; }

			void OnApplicationPause();
			void Stop();
			void Update();
			void AddSaveJob(string fileName, object data, bool encrypt = false);
		}

		private sealed class SaveHandlerThreaded : ISaveHandler
		{
			public SaveHandlerThreaded()
			{
				m_saveJobs = new Queue<SaveJob>();
				// Background, so it never keeps the process alive; it polls the queue until
				// m_saveThreadActive is cleared.
				m_saveThread = new Thread(new ThreadStart(DoSaveJobThreaded))
				{
					Name = k_saveThreadName,
					IsBackground = true
				};
				m_saveThread.Start();
				
				FileSystem.GetAbsolutePath(string.Empty, FileSystem.Location.Persistent);
			}

			public Queue<SaveJob> m_saveJobs { get; set; }
			public void OnApplicationPause()
			{
				if (m_saveThread != null)
				{
					m_saveThreadActive = false;
					// Join waits for the loop to notice the flag, which can take up to the 2000 ms
					// idle sleep or one running job.
					m_saveThread.Join();
					// With the worker gone, the rest of the queue is written here without the
					// mutex, in FIFO order.
					while (m_saveJobs.Count > 0)
					{
						SaveJob saveJob = m_saveJobs.Dequeue();
						saveJob.ExecuteSave();
					}
				}
			}

			public void Stop()
			{
				// Does not wait: the thread exits only after its current job or sleep finishes.
				m_saveThreadActive = false;
			}

			public void AddSaveJob(string fileName, object data, bool encrypt = false)
			{
				SaveJob saveJob = new SaveJob(fileName, data, encrypt);
				// The mutex guards the queue, since Queue is not thread-safe and the worker
				// dequeues from it concurrently.
				m_jobQueueMutex.WaitOne();
				m_saveJobs.Enqueue(saveJob);
				m_jobQueueMutex.ReleaseMutex();
			}

			public void Update()
			{}

			#region Save Job
			private bool AreSaveJobsWaiting()
			{
				return m_saveJobs.Count > 0;
			}

			void DoSaveJobThreaded()
			{
				while (m_saveThreadActive)
				{
					SaveJob saveJob = null;
					
					m_jobQueueMutex.WaitOne();
					if (AreSaveJobsWaiting())
					{
						saveJob = m_saveJobs.Dequeue();
					}

					// Released before the write, so callers can keep enqueuing while a slow job
					// runs.
					m_jobQueueMutex.ReleaseMutex();

					if (saveJob != null)
					{
						try
						{
							saveJob.ExecuteSave();
						}
						catch (Exception exception)
						{
							// Logged rather than rethrown, so one failing job does not end the
							// thread.
							UnityEngine.Debug.LogErrorFormat("Exception in save thread - {0}", exception);
						}
					}
					else
					{
						Thread.Sleep(k_noJobSleepTimeMS);
					}
				}
			}
			#endregion

			const int k_noJobSleepTimeMS = 2000;

			Thread			m_saveThread;
			volatile bool	m_saveThreadActive = true;
			Mutex			m_jobQueueMutex = new Mutex();
		}

		private sealed class SaveHandlerImmediate : ISaveHandler
		{
			public SaveHandlerImmediate()
			{
				m_saveJobs = new Queue<SaveJob>();
			}

			public Queue<SaveJob> m_saveJobs { get; set; }
			public void OnApplicationPause()
			{ }

			public void Stop()
			{ }

			public void AddSaveJob(string fileName, object data, bool encrypt = false)
			{
				SaveJob saveJob = new SaveJob(fileName, data, encrypt);

				m_saveJobs.Enqueue(saveJob);
			}

			public void Update()
			{
				if (m_saveJobs.Count > 0)
				{
					DoSaveJob();
				}
			}

			#region Save Job
			private bool AreSaveJobsWaiting()
			{
				return m_saveJobs.Count > 0;
			}

			void DoSaveJob()
			{
				SaveJob saveJob = null;
				
				if (m_saveJobs.Count > 0)
				{
					saveJob = m_saveJobs.Dequeue();
				}

				if (saveJob != null)
				{
					saveJob.ExecuteSave();
				}
			}
			#endregion
		}
        #endregion
    }
}
