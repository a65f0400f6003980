/*
 * Queues values and hands each to the abstract Process in arrival order, either at once on the
 * thread calling Add or on a task of an IWorkerManager. A lock on the queue guards all queue
 * access and the disposed and task-running flags, and at most one task drains the queue at a time.
 * The manager can be swapped at run time; a retained global instance is released when replaced.
 * Dispose stops intake, empties the queue and waits for a running task to end.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ZALRIVO.Common.Threading.Queues
{
    public abstract class AbstractQueuedValuesProcessor<TValue> : AbstractDisposable
    {
        protected abstract void Process(TValue value);

        #region Private Fields
        private bool disposed;
        private bool processDataTaskRunning;
        private readonly Queue<TValue> queue;
        
        private bool globalWorkerManagerRetained;
        private IWorkerManager workerManager;

        /// <summary>
        /// Replacing the manager first unhooks the old one, releasing the global instance if this
        /// object retained it. It then subscribes to the new manager's WillBeDisposed event when
        /// that manager offers one.
        /// </summary>
        protected IWorkerManager WorkerManager
        {
            get => workerManager;
            private set
            {
                if (value != workerManager)
                {
                    if (workerManager != null)
                    {
                        var extendedDisposable = workerManager as IExtendedDisposable;

                        workerManager = null;

                        if (globalWorkerManagerRetained)
                        {
                            ZALRIVO.Common.Threading.WorkerManager.ReleaseGlobalInstance();
                            globalWorkerManagerRetained = false;
                        }

                        if (extendedDisposable != null)
                            extendedDisposable.WillBeDisposed -= WorkerManagerOnWillBeDisposed;
                    }

                    workerManager = value;

                    if (workerManager != null)
                    {
                        var extendedDisposable = workerManager as IExtendedDisposable;
                        if (extendedDisposable != null)
                            extendedDisposable.WillBeDisposed += WorkerManagerOnWillBeDisposed;
                    }
                }
            }
        }
        #endregion

        protected AbstractQueuedValuesProcessor()
        {
            queue = new Queue<TValue>();
        }

        protected AbstractQueuedValuesProcessor(IWorkerManager workerManager)
            : this()
        {
            EnableThreadedProcessing(workerManager);
        }

        /// <summary>
        /// The disposing manager is forgotten, so later Add calls process on the calling thread;
        /// the check ignores events from a manager that was already replaced.
        /// </summary>
        private void WorkerManagerOnWillBeDisposed(object sender, EventArgs eventArgs)
        {
            var extendedDisposable = (IExtendedDisposable) sender;

            if (ReferenceEquals(workerManager, extendedDisposable))
            {
                workerManager = null;
                globalWorkerManagerRetained = false;
            }
        }

        /// <summary>
        /// Null means use the global worker manager, which is retained here and released again when
        /// replaced or on Dispose.
        /// </summary>
        public void EnableThreadedProcessing(IWorkerManager newWorkerManager)
        {
            if (newWorkerManager != null)
            {
                WorkerManager = newWorkerManager;
            }
            else
            {
                WorkerManager = ZALRIVO.Common.Threading.WorkerManager.RetainGlobalInstance();
                globalWorkerManagerRetained = true;
            }
        }

        public void DisableThreadedProcessing()
        {
            if (WorkerManager != null)
            {
                WorkerManager = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (queue)
                {
                    Clear();
                    disposed = true;
                }

                // With disposed set, the running task's next GetNext returns false and clears the
                // flag, so this wait ends once the value being processed is done.
                while (processDataTaskRunning)
                {
                    Thread.Sleep(10);
                }

                WorkerManager = null;
            }
        }

        public void Add(TValue value)
        {
            lock (queue)
            {
                if (!disposed)
                {
                    queue.Enqueue(value);
                    // Without a manager, Process runs right here while the lock is held, so other
                    // threads calling Add wait until the queue is drained.
                    if (workerManager != null)
                    {
                        if (!processDataTaskRunning)
                        {
                            processDataTaskRunning = true;
                            workerManager.AddTask(ProcessDataTask);
                        }
                    }
                    else
                    {
                        ProcessDataTask();
                    }
                }
            }
        }

        private bool GetNext(out TValue value)
        {
            lock (queue)
            {
                if ((!disposed) && (queue.Count > 0))
                {
                    value = queue.Dequeue();
                    return true;
                }

                // The flag is cleared under the same lock that Add checks, so a value added just
                // after this point starts a new task instead of being stranded.
                processDataTaskRunning = false;
            }

            value = default(TValue);
            return false;
        }

        private void ProcessDataTask()
        {
            if (GetNext(out TValue value))
            {
                do
                {
                    Process(value);
                } while (GetNext(out value));

                // Called after each drain that processed at least one value.
                OnQueueEmpty();
            }
        }

        protected virtual void OnQueueEmpty()
        {}

        protected virtual void Clear()
        {
            lock (queue)
            {
                queue.Clear();
            }
        }
    }
}
