namespace ZALRIVO.Common.Threading
{
    /// <summary>
    /// A thread safe class that queues a call to a given action and ensures that no two actions are running concurrently.
    /// </summary>
    public abstract class AbstractSerialQueuedActionTrigger
    {
        private bool running;
        private bool pending;

        protected readonly object LockObject = new object();

        protected abstract void ExecuteInternal();

        /// <summary>
        /// Triggers the execution of the action.
        /// </summary>
        public void Trigger()
        {
            lock (LockObject)
            {
                // Pending is set before the running check, so a run that is ending will see this
                // trigger and loop once more.
                pending = true;
                if (running)
                {
                    return;
                }
            }

            Execute();
        }

        /// <summary>
        /// Triggered when the execution is started.
        /// </summary>
        protected virtual void OnStarted()
        {
        }

        /// <summary>
        /// Triggered when the execution is completely finished.
        /// </summary>
        protected virtual void OnFinished()
        {
        }

        protected virtual void Execute()
        {
            lock (LockObject)
            {
                if (running || !pending)
                {
                    return;
                }
                pending = false;
                running = true;
            }
            try
            {
                OnStarted();
                while (true)
                {
                    ExecuteInternal();
                    lock (LockObject)
                    {
                        // Pending is checked and running cleared under one lock, so a concurrent
                        // trigger cannot be lost.
                        if (!pending)
                        {
                            running = false;
                            // Will exit here!
                            return;
                        }
                        pending = false;
                    }
                }
            }
            catch
            {
                // If ExecuteInternal throws, running is reset so that later triggers can execute
                // again.
                lock (LockObject)
                {
                    running = false;
                }
                throw;
            }
            finally
            {
                OnFinished();
            }
        }
    }
}
