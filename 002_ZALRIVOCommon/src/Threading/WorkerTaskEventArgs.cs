using System;

namespace ZALRIVO.Common.Threading
{
    /// <summary>
    /// Holds information about included worker manager and task belonging to an event.
    /// </summary>
    public class WorkerTaskEventArgs : EventArgs
    {
        public readonly IWorkerManager WorkerManager;
        public readonly ITask Task;

        /// <summary>
        /// Never null: falls back to DummyContext when there is no task or the task has no context.
        /// </summary>
        public IContext Context
        {
            get { return Task != null ? (Task.Context ?? DummyContext.Instance) : DummyContext.Instance; }
        }

        /// <summary>
        /// Creates a new WorkerTaskEvent ARgs object.
        /// </summary>
        /// <param name="workerManager">The worker manager that emitted the event.</param>
        /// <param name="task">The task that during which the event occurred.</param>
        public WorkerTaskEventArgs(IWorkerManager workerManager, ITask task)
        {
            WorkerManager = workerManager;
            Task = task;
        }
    }
}
