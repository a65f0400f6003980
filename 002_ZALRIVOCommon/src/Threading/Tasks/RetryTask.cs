/*
 * Repeats a subclass-defined attempt on the executing worker thread, sleeping a fixed delay
 * between attempts, until it reports Done or Cancel, the retry budget runs out, or the task is
 * canceled. An attempt that completes later returns Continue: ExecuteInternal then returns false
 * and skips OnEnd, and the callback passed to Try calls OnEnd and emits Finished when given Done
 * or Cancel.
 */
using System;
using ZALRIVO.Common.Threading;

namespace ZALRIVO.Common.Threading.Tasks
{
    public abstract class RetryTask : AbstractTask
    {
        /// <summary>
        /// Retries allowed after the first attempt, counted down on each Retry; a negative value
        /// never counts down, so retries are unlimited. Example: 2 gives three attempts, and a
        /// third Retry ends the task without success.
        /// </summary>
        private int retryCount;
        private readonly uint delayInMilliseconds;

        protected abstract RetryTaskResult Try(IWorkerManager workerManager, Action<IWorkerManager, RetryTaskResult> taskFinishedCallback);

        protected virtual void OnBegin() { }
        protected virtual void OnEnd(bool success) { }

        protected RetryTask(int retryCount, uint delayInMilliseconds)
        {
            this.retryCount = retryCount;
            this.delayInMilliseconds = delayInMilliseconds;
        }

        protected sealed override bool ExecuteInternal(IWorkerManager workerManager)
        {
            var success = false;
            var endExecution = true;

            try {
                OnBegin();

                while (!IsCanceled)
                {
                    switch (Try(workerManager, OnTaskFinishedCallback))
                    {
                        case RetryTaskResult.Done:
                            success = true;
                            return true;

                        case RetryTaskResult.Cancel:
                            return true;

                        case RetryTaskResult.Retry:
                            if (retryCount >= 0)
                            {
                                if (retryCount == 0)
                                {
                                    return true;
                                }

                                retryCount--;
                            }
                            // The delay blocks the worker thread itself between attempts.
                            System.Threading.Thread.Sleep((int)delayInMilliseconds);
                            break;

                        case RetryTaskResult.Continue:
                            // OnEnd is left to the callback, which must later be called with Done
                            // or Cancel to finish the task.
                            endExecution = false;
                            return false;
                    }
                }
            } finally {
                if (endExecution) {
                    OnEnd(success);
                }
            }

            // Reached when the task is canceled before an attempt; the finally block then reports
            // OnEnd(false).
            return true;
        }

        private void OnTaskFinishedCallback(IWorkerManager workerManager, RetryTaskResult result)
        {
            switch (result)
            {
                case RetryTaskResult.Done:
                    OnEnd(true);
                    EmitFinished(workerManager, false);
                    break;

                case RetryTaskResult.Cancel:
                    OnEnd(false);
                    EmitFinished(workerManager, true);
                    break;

                case RetryTaskResult.Retry:
                case RetryTaskResult.Continue:
                    // do nothing
                    break;
            }
        }
    }
}
