using System;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Threading
{
    /// <summary>
    /// Holds information about the included worker manager, task and additional information of a finished event.
    /// </summary>
    public class WorkerTaskFinishedEventArgs : WorkerTaskEventArgs
    {
        /// <summary>
        /// The task was canceled.
        /// If this flag is not set the task was successfully finished.
        /// Check the Exception property for failures.
        /// </summary>
        public readonly bool Canceled;

        /// <summary>
        /// Contains an exception if the task has finished without success.
        /// <c>Null</c> otherwise.
        /// <seealso cref="Canceled"/>
        /// </summary>
        public Exception Exception { get; private set; }

        /// <summary>
        /// Creates a new Worker Task Finished Event Args object.
        /// </summary>
        /// <param name="workerManager">The worker manager that emitted the event.</param>
        /// <param name="task">The task that during which the event occurred.</param>
        /// <param name="canceled">Flag if the task was aborted.</param>
        public WorkerTaskFinishedEventArgs(IWorkerManager workerManager, ITask task, bool canceled) : base(workerManager, task)
        {
            Canceled = canceled;
        }

        /// <summary>
        /// Creates a new Worker Task Finished Event Args object.
        /// </summary>
        /// <param name="workerManager">The worker manager that emitted the event.</param>
        /// <param name="task">The task that during which the event occurred.</param>
        /// <param name="canceled">Flag if the task was aborted.</param>
        /// <param name="exception">An exception if the task has finished without success.</param>
        public WorkerTaskFinishedEventArgs(IWorkerManager workerManager, ITask task, bool canceled,
            Exception exception) : base(workerManager, task)
        {
            Canceled = canceled;
            Exception = exception;
        }
    }
}
