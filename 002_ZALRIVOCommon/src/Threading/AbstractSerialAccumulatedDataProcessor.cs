using System.Collections.Generic;

namespace ZALRIVO.Common.Threading
{
    /// <summary>
    /// Base class for objects that need to process accumulated data serially.
    /// Accumulated data is raw data that should go through some kind of slow integration.
    /// It is important that this kind of data is not raced with the processed data to avoid looosing processed results.
    /// This class is thread-safe.
    /// </summary>
    public abstract class AbstractSerialAccumulatedDataProcessor<TValue>
    {
        private bool running;
        private List<TValue> pending;
        private readonly object lockObject = new object();

        /// <summary>
        /// Creates a new Processor.
        /// </summary>
        protected AbstractSerialAccumulatedDataProcessor()
        {
            pending = new List<TValue>();
        }

        /// <summary>
        /// To be overriden by the real implementation.
        /// Processes all the accumlated data.
        /// </summary>
        /// <param name="values"></param>
        public abstract void Process(IEnumerable<TValue> values);

        /// <summary>
        /// Adds a value to the accumulated data.
        /// If processing is already running, the value is picked up by the running processing loop.
        /// </summary>
        /// <param name="value"></param>
        public void Add(TValue value)
        {
            lock (lockObject)
            {
                // If a run is already active, its loop picks up the value. Otherwise this caller's
                // thread does the processing and blocks until the queue is empty.
                pending.Add(value);
                if (running)
                {
                    // Add the data to the pending collection and trigger the run-loop
                    return;
                }
            }

            // This method can only run on max 1 thread at any given time
            Process();
        }

        /// <summary>
        /// Same as Add for a single value, but adds the whole batch under one lock, so the run sees
        /// these values together.
        /// </summary>
        public void Add(IEnumerable<TValue> values)
        {
            lock (lockObject)
            {
                pending.AddRange(values);
                if (running)
                {
                    // Add the data to the pending collection and trigger the run-loop
                    return;
                }
            }

            // This method can only run on max 1 thread at any given time
            Process();
        }

        /// <summary>
        /// Triggered when the work is started.
        /// </summary>
        protected virtual void OnUpdateStarted()
        {
        }

        /// <summary>
        /// Triggered when the work is finished.
        /// </summary>
        protected virtual void OnUpdateFinished()
        {
        }

        /// <summary>
        /// As long as there is accumulated data left to process this method will process it.
        /// 
        /// Important: This method can only run serialized, it will block any reentrance!
        /// </summary>
        protected virtual void Process()
        {
            List<TValue> workingValues;

            lock (lockObject)
            {
                if (running || pending.Count == 0)
                {
                    return;
                }
                // The list is swapped rather than copied, so Add can keep filling a fresh list
                // while this batch is processed outside the lock.
                workingValues = pending;
                pending = new List<TValue>();
                running = true;
            }

            try
            {
                OnUpdateStarted();
                while (true)
                {
                    Process(workingValues);
                    lock (lockObject)
                    {
                        // The running flag is cleared under the same lock that checks for
                        // emptiness, so a value added concurrently is either seen here or starts a
                        // new run.
                        if (pending.Count == 0)
                        {
                            running = false;
                            return;
                        }
                        workingValues = pending;
                        pending = new List<TValue>();
                    }
                }
            }
            catch
            {
                // If Process throws, the running flag is reset so later Adds can start again.
                // Values that arrived during the failed batch stay pending until the next Add.
                lock (lockObject)
                {
                    running = false;
                }
                throw;
            }
            finally 
            {
                // OnUpdateFinished runs whether the run ends normally or by an exception.
                OnUpdateFinished();
            }
        }
    }
}
