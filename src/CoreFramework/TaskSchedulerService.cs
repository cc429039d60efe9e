/*
 * Runs work either on thread-pool threads or back on the thread that created the service.
 * Main-thread tasks can be queued from any thread under a lock and run in FIFO order when
 * ServiceUpdate calls the handler's Update, so they only run while something keeps calling
 * ServiceUpdate on that thread. The service forwards each call to one ITaskHandler created in its
 * constructor.
 */
using System;
using System.Threading;
using System.Collections.Generic;

namespace CoreFramework 
{
    public sealed class TaskSchedulerService : Service
    {
        private interface ITaskHandler
        {
            Queue<Action> m_queuedTasks {get;set;}
            void Update();
            bool IsMainThread();
            void ScheduleBackgroundTask(Action task);
            void ScheduleMainThreadTask(Action task);
        }

        private class TaskHandlerThreaded : ITaskHandler
        {
            public Queue<Action> m_queuedTasks { get; set; }
            private Thread m_mainThread;
            private object m_lock = new object();
            private Queue<Action> m_taskQueue;

            public TaskHandlerThreaded()
            {
                m_queuedTasks = new Queue<Action>();
                // The main thread is whichever thread constructs the handler, which is the one
                // constructing TaskSchedulerService; IsMainThread compares against it.
                m_mainThread = Thread.CurrentThread;
            }

            public void Update()
            {
                // Tasks are copied out and the shared queue cleared inside the lock, then run
                // outside it, keeping the lock short; a task that schedules another main-thread
                // task adds to the emptied queue, so the new one runs on the next Update, not this
                // one.
                m_taskQueue = null;
                lock (m_lock)
                {
                    if (m_queuedTasks.Count > 0) 
                    {
                        m_taskQueue = new Queue<Action>(m_queuedTasks);
                        m_queuedTasks.Clear();
                    }
                }

                if (m_taskQueue != null) 
                {
                    foreach(Action task in m_taskQueue)
                    {
                        task();
                    }
                }
            }

            public bool IsMainThread()
            {
                return m_mainThread == Thread.CurrentThread;
            }

            public void ScheduleBackgroundTask(Action task)
            {
                // The pool callback's state argument is ignored; the task runs on whichever pool
                // thread picks it up.
                ThreadPool.QueueUserWorkItem(new WaitCallback((object state)=> { task(); }));
            }

            public void ScheduleMainThreadTask(Action task)
            {
                lock (m_lock)
                {
                    m_queuedTasks.Enqueue(task);
                }
            }
        }

        private ITaskHandler m_taskHandler = null;
        
        public TaskSchedulerService()
        {
            m_taskHandler = new TaskHandlerThreaded();
            
        }

        public override void ServiceUpdate()
        {
            m_taskHandler.Update();
        }

        public bool IsMainThread()
        {
            return m_taskHandler.IsMainThread();
        }
        
        public void ScheduleBackgroundTask(Action task)
        {
            m_taskHandler.ScheduleBackgroundTask(task);
        }

        public void ScheduleMainThreadTask(Action task)
        {
            m_taskHandler.ScheduleMainThreadTask(task);
        }

    }
}
