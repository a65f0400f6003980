/*
 * Runs queued tasks on a fixed pool of background threads. AddTask and AddTasks enqueue under the
 * waitingTasks lock, raise the idle count and set a manual-reset event. A worker woken by it
 * dequeues one task, moves it from idle to active, subscribes to Finished and executes it; the
 * Finished handler removes it and raises LastTaskFinished when both counts reach zero. Shutdown
 * and Dispose set a flag, cancel queued and running tasks, and wake threads blocked on the event
 * before it is disposed. DummyWorkerManager instead runs everything at once on the calling thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Threading.Tasks;
using Action = System.Action;

namespace ZALRIVO.Common.Threading
{
    /// <summary>
    /// Idle tasks are queued and not yet taken by a worker, active ones have been taken and not
    /// finished; a total of zero means the manager has drained.
    /// </summary>
    public class WorkerManagerState
    {
        public uint IdleTaskCount { get; set; }
        public uint ActiveTaskCount { get; set; }

        public uint TotalTaskCount { get { return IdleTaskCount + ActiveTaskCount; } }
    }

    public class DummyWorkerManager : IWorkerManager
    {
        public static readonly DummyWorkerManager Instance = new DummyWorkerManager();

        /// <summary>
        /// Runs the task synchronously on the caller's thread, so no queue exists and Wait,
        /// CancelAll, Shutdown and TryWork below have nothing to do.
        /// </summary>
        public void AddTask(ITask task)
        {
            if (task != null)
            {
                task.Execute(this);
            }
        }

        public void AddTasks(IEnumerable<ITask> tasks)
        {
            if (tasks != null)
            {
                foreach (var task in tasks)
                {
                    task.Execute(this);
                }
            }
        }

        public void AddTask(Action action)
        {
            if (action != null)
            {
                action.Invoke();
            }
        }

        public void AddTask(Action<IWorkerManager> action)
        {
            if (action != null)
            {
                action(this);
            }
        }

        public void AddTaskGroup(WorkerTaskGroup taskGroup)
        {
            if (taskGroup != null)
            {
                foreach (var task in taskGroup.EnumerateTasks())
                {
                    task.Execute(this);
                }
            }
        }

        public void Wait() { }

        public void CancelAll() { }

        public void Shutdown(bool force = false, bool join = false) { }

        public void TryWork(int timeoutInMilliseconds) { }
    }

    public class WorkerManager : AbstractExtendedFinalizable, IWorkerManager
    {
        #region Globals

        /// <summary>
        /// The first retain creates the instance and the matching last release shuts it down and
        /// disposes it. Example: two retains and one release keep it alive; the second release
        /// tears it down, and a third throws.
        /// </summary>
        private static uint globalInstanceRetainCount = 0;

        private static WorkerManager globalInstance;
        public static WorkerManager RetainGlobalInstance()
        {
            globalInstanceRetainCount += 1;

            if (globalInstanceRetainCount == 1)
            {
                // First retain of instance
                globalInstance = new WorkerManager();
            }

            return globalInstance;
        }

        public static void ReleaseGlobalInstance()
        {
            if (globalInstanceRetainCount > 0)
            {
                globalInstanceRetainCount -= 1;

                if (globalInstanceRetainCount == 0)
                {
                    // Last release of instance
                    globalInstance.Shutdown(false, true);
                    globalInstance.Dispose();
                    globalInstance = null;
                }
            }
            else
            {
                throw new InvalidOperationException("Global worker manager instance released too many times");
            }
        }

        #endregion

        #region State

        /// <summary>
        /// Set by Shutdown or Dispose; worker loops stop after their current ProcessNextTask
        /// returns.
        /// </summary>
        private bool shutdown;

        private readonly HashSet<Thread> workers;

        private readonly Queue<ITask> waitingTasks;
        private readonly HashSet<ITask> activeTasks;

        /// <summary>
        /// Manual-reset event that stays set while tasks are queued and wakes every waiting worker;
        /// it becomes null once disposed, so each reader copies it to a local before use.
        /// </summary>
        private ManualResetEventSlim syncEvent;

        #endregion

        #region WaitingCount

        /// <summary>
        /// Locked on itself and always taken inside the waitingTasks or activeTasks lock, never the
        /// other way round.
        /// </summary>
        private readonly WorkerManagerState state = new WorkerManagerState();
        private readonly object waitingCountLock = new object();
        /// <summary>
        /// Threads currently in ProcessNextTask's wait section, from before the event is read until
        /// after Wait returns; code that disposes the event spins until this reaches zero.
        /// </summary>
        private uint waitingCount;

        #endregion

        #region Constructor + Destructor

        public WorkerManager() : this("Worker Thread", 0) { }
        public WorkerManager(string workerName) : this(workerName, 0) { }
        public WorkerManager(string workerName, uint threadCount)
        {
            if (threadCount == 0)
            {
                // Zero means one thread per logical processor; with 8 processors and the default
                // name, threads are named Worker Thread 0 through Worker Thread 7.
                threadCount = (uint)Environment.ProcessorCount;
            }

            if (workerName == null)
            {
                workerName = "Worker Thread";
            }

            syncEvent = new ManualResetEventSlim();

            workers = new HashSet<Thread>();

            waitingTasks = new Queue<ITask>();
            activeTasks = new HashSet<ITask>();

            for (var thread = 0; thread < threadCount; thread++)
            {
                var workerThread = new Thread(WorkerThread)
                {
                    Name = string.Format("{0} {1}", workerName, thread),
                    IsBackground = true
                };

                workers.Add(workerThread);
                workerThread.Start();
            }

            // A process-wide thread shutdown broadcast forces a shutdown without joining; Shutdown
            // and Dispose remove this handler.
            ApplicationBroadcast.ThreadShutdownRequest += ApplicationBroadcastOnThreadShutdownRequest;
        }

        private void ApplicationBroadcastOnThreadShutdownRequest(object sender, EventArgs e)
        {
            Shutdown(true, false);
        }

        private void WorkerThread()
        {
            var errorShutdown = false;

            try
            {
                Logger.Info("Worker thread '{0}' started", Thread.CurrentThread.Name);

                while (!shutdown)
                {
                    // Timeout 0 makes each worker wait on the event without limit; shutdown is
                    // seen only after the wait ends and the task, if any, has run.
                    ProcessNextTask(0);
                }
            }
            catch (ObjectDisposedException)
            {
                // This exception is thrown when called syncEvent.Wait() operation but syncEvent has been disposed
                return;
            }
            catch (ThreadAbortException)
            {
                Logger.Error("Worker thread '{0}' aborted", Thread.CurrentThread.Name);
                errorShutdown = true;
            }
            finally
            {
                // Also runs after the ObjectDisposedException return, so only an abort skips the
                // ended message.
                if (!errorShutdown)
                {
                    Logger.Info("Worker thread '{0}' ended", Thread.CurrentThread.Name);
                }
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Runs on whatever thread the task emits Finished from; the count is updated under the
        /// locks but LastTaskFinished is raised outside them.
        /// </summary>
        private void TaskOnFinished(object sender, WorkerTaskFinishedEventArgs e)
        {
            var task = (ITask)sender;
            task.Finished -= TaskOnFinished;

            uint totalTaskCount;
            lock (activeTasks)
            {
                activeTasks.Remove(task);

                lock (state)
                {
                    state.ActiveTaskCount--;
                    totalTaskCount = state.TotalTaskCount;
                }
            }

            // A zero total needs the idle count to be zero too, so a task still queued keeps the
            // event from firing.
            if (totalTaskCount == 0)
            {
                if (LastTaskFinished != null)
                {
                    LastTaskFinished(this, EventArgs.Empty);
                }

                // Dispose may clear syncEvent meanwhile, so the handle is read once, as Dispose does.
                var handle = syncEvent;
                // Only during shutdown does the last finishing task wake the sleepers and dispose
                // the event; clearing the field afterward makes later ProcessNextTask calls return
                // at once.
                if (shutdown && handle != null)
                {
                    handle.Set();

                    // The while loop wait for the sleeping worker threads, so that the dispose don't happen while they are in a waitable
                    while (waitingCount > 0)
                    {
                        Thread.Sleep(10);
                    }

                    handle.Dispose();
                    syncEvent = null;
                }
            }
        }

        #endregion

        #region Shutdown

        public void CancelAll()
        {
            lock (waitingTasks)
            {
                // Queued tasks never ran, so they are ended with EmitCanceled instead of Cancel;
                // the idle count drops for every dequeued entry, null ones included, matching
                // AddTasks, which counts them.
                while (waitingTasks.Count > 0)
                {
                    var task = waitingTasks.Dequeue();
                    lock (state)
                    {
                        state.IdleTaskCount--;
                    }

                    if (task != null)
                    {
                        task.EmitCanceled(this);
                    }
                }
            }

            lock (activeTasks)
            {
                // Running tasks are only asked to cancel; each leaves activeTasks later through
                // TaskOnFinished.
                foreach (var task in activeTasks)
                {
                    task.Cancel();
                }
            }
        }

        public void Shutdown(bool force, bool join)
        {
            // The handler is removed only on the first call, but repeated calls still cancel tasks
            // and, when forced, stop threads.
            if (!shutdown)
            {
                ApplicationBroadcast.ThreadShutdownRequest -= ApplicationBroadcastOnThreadShutdownRequest;

                shutdown = true;
            }

            CancelAll();

            // Without force, threads are left to leave their loops on their own when they next see
            // the flag.
            if (force)
            {
                var threads = new HashSet<Thread>(workers);
                // Join(0) returns true for a thread that has already ended; the loop below polls
                // up to 10 times at 25 ms, about 250 ms, before the remaining threads are aborted.
                threads.RemoveWhere(thread => thread.Join(0));

                for (var i = 10; (threads.Count > 0) && (i > 0); i--)
                {
                    Thread.Sleep(25);
                    threads.RemoveWhere(thread => thread.Join(0));
                }

                foreach (var thread in threads)
                {
                    if (!thread.Join(0))
                    {
                        thread.Abort();

                        // With join, the caller blocks until each aborted thread has ended.
                        if (join)
                        {
                            thread.Join();
                        }
                    }
                }
            }
        }

        #endregion

        #region Task Manipulation

        private void ProcessNextTask(int timeoutInMilliseconds)
        {
            ITask task;
            ManualResetEventSlim handle;

            try
            {
                // Await signaling event
                // This include a sleep until awaken
                lock (waitingCountLock)
                {
                    waitingCount += 1;
                }

                // Shutdown or Dispose may clear syncEvent meanwhile, so the handle is read once;
                // once it is gone there is nothing to wait for.
                handle = syncEvent;
                if (handle == null)
                {
                    return;
                }

                // A positive timeout bounds the wait; zero or a negative value waits until the
                // event is set.
                if (timeoutInMilliseconds > 0)
                {
                    handle.Wait(timeoutInMilliseconds);
                }
                else
                {
                    handle.Wait();
                }
            }
            finally
            {
                lock (waitingCountLock)
                {
                    waitingCount -= 1;
                }
            }

            task = null;

            // See if there is a task waiting
            lock (waitingTasks)
            {
                if (waitingTasks.Count > 0)
                {
                    task = waitingTasks.Dequeue();
                    // Taking the last queued task resets the event inside the queue lock, so it
                    // cannot undo a Set from AddTask, which sets it under the same lock.
                    if (waitingTasks.Count == 0)
                    {
                        handle.Reset();
                    }

                    lock (state)
                    {
                        // The task moves from idle to active under one lock, so TotalTaskCount
                        // never reads lower than the real number while it is set up below.
                        state.IdleTaskCount--;
                        if (task != null)
                        {
                            state.ActiveTaskCount++;
                        }
                    }
                }
            }

            if (task != null)
            {
                // Setup event(s) on task
                task.Finished += TaskOnFinished;

                // Insert task in active tasks
                lock (activeTasks)
                {
                    activeTasks.Add(task);
                }

                if (task.Context == null)
                {
                    // Tasks without a context get the manager's Context, or
                    // DefaultContext.Instance when that is null.
                    task.Context = Context ?? DefaultContext.Instance;
                }

                // Execute task
                task.Execute(this);
            }
        }

        /// <summary>
        /// Lets a calling thread take and run one queued task itself, waiting at most the given
        /// time; it counts in waitingCount like a worker.
        /// </summary>
        public void TryWork(int timeoutInMilliseconds)
        {
            ProcessNextTask(timeoutInMilliseconds);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Order matters: mark shutdown, cancel tasks, set the event and spin until no thread is
        /// inside the wait section, clear the field, force-stop and join the threads, and only then
        /// dispose the event, so no thread still uses it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!shutdown)
            {
                ApplicationBroadcast.ThreadShutdownRequest -= ApplicationBroadcastOnThreadShutdownRequest;
                shutdown = true;
            }
            CancelAll();

            var handle = syncEvent;
            if (handle != null)
            {
                try
                {
                    handle.Set();

                    while (waitingCount > 0)
                    {
                        Thread.Sleep(10);
                    }
                }
                catch (Exception)
                {
                    // Ignore
                }

                syncEvent = null;
            }

            Shutdown(true, true);

            if (handle != null)
            {
                handle.Dispose();
            }
        }

        #endregion

        #region Tasks

        public void AddTask(ITask task)
        {
            // Enqueueing, counting and setting the event share the queue lock; once Dispose has
            // cleared the event the task is queued but no worker is woken.
            if (task != null)
            {
                lock (waitingTasks)
                {
                    waitingTasks.Enqueue(task);

                    lock (state)
                    {
                        state.IdleTaskCount++;
                    }

                    var handle = syncEvent;
                    if (handle != null)
                    {
                        handle.Set();
                    }
                }
            }
        }

        public void AddTasks(IEnumerable<ITask> tasks)
        {
            if (tasks != null)
            {
                lock (waitingTasks)
                {
                    // Every item is counted and the event is set once for the batch; three tasks
                    // raise IdleTaskCount by 3.
                    uint addedCount = 0;
                    foreach (var task in tasks)
                    {
                        waitingTasks.Enqueue(task);
                        addedCount += 1;
                    }

                    lock (state)
                    {
                        state.IdleTaskCount += addedCount;
                    }

                    var handle = syncEvent;
                    if (handle != null)
                    {
                        handle.Set();
                    }
                }
            }
        }

        public void AddTask(Action action)
        {
            if (action != null)
            {
                AddTask(new ActionTask(action));
            }
        }

        public void AddTask(Action<IWorkerManager> action)
        {
            if (action != null)
            {
                AddTask(new ActionTask(action));
            }
        }

        public void AddTaskGroup(WorkerTaskGroup taskGroup)
        {
            if (taskGroup != null)
            {
                AddTasks(taskGroup.EnumerateTasks());
            }
        }

        /// <summary>
        /// Blocks until LastTaskFinished fires, if anything is queued or running. The handler is
        /// removed once the wait ends, so a later drain does not signal it again.
        /// </summary>
        public void Wait()
        {
            // The delegate captures waitHandle, and a count of 1 means the first LastTaskFinished
            // after subscribing releases the wait.
            CountdownEvent waitHandle = null;
            EventHandler signalWaitHandle = delegate
            {
                waitHandle.Signal();
            };

            lock (waitingTasks)
            {
                // Active tasks are checked only when nothing is queued; when neither exists, the
                // method returns at once.
                if (waitingTasks.Count > 0)
                {
                    waitHandle = new CountdownEvent(1);

                    LastTaskFinished += signalWaitHandle;
                }
            }

            // If there are no pending tasks, check active ones
            if (waitHandle == null)
            {
                lock (activeTasks)
                {
                    // The count includes a task that a worker has dequeued but not yet added.
                    if (state.ActiveTaskCount > 0)
                    {
                        waitHandle = new CountdownEvent(1);

                        LastTaskFinished += signalWaitHandle;
                    }
                }
            }

            if (waitHandle != null)
            {
                waitHandle.Wait();
                LastTaskFinished -= signalWaitHandle;
            }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Raised each time both the idle and active counts fall to zero, on the thread whose task
        /// finished last.
        /// </summary>
        public event EventHandler LastTaskFinished;

        #endregion

        #region IContextProvider

        public IContext Context { get; set; }

        #endregion
    }
}
