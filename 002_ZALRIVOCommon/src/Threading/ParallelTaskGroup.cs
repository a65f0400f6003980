using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Threading
{
    /// <summary>
    /// Allows the execution of multiple sub tasks in parallel.
    /// </summary>
    public class ParallelTaskGroup : AbstractTaskGroup
    {
        private HashSet<ITask> pendingSubTasks;
        private HashSet<ITask> activeSubTasks;
        private HashSet<ITask> endedSubTasks;

        /// <summary>
        /// Counts sub-tasks that have not ended yet. The group raises Finished when it reaches
        /// zero.
        /// </summary>
        private uint activeSubTaskCount;

        /// <summary>
        /// Duplicate tasks are collapsed by the HashSet before they are counted.
        /// </summary>
        private void Initialize(IEnumerable<ITask> subTasks)
        {
            pendingSubTasks = new HashSet<ITask>(subTasks);
            activeSubTasks = new HashSet<ITask>();
            endedSubTasks = new HashSet<ITask>();
            activeSubTaskCount = (uint) pendingSubTasks.Count;
        }

        /// <summary>
        /// Creates a new Task Group.
        /// </summary>
        /// <param name="subTasks"></param>
        public ParallelTaskGroup(IEnumerable<ITask> subTasks)
        {
            Initialize(subTasks);
        }

        /// <summary>
        /// Creates a new Task Group.
        /// </summary>
        /// <param name="subTasks"></param>
        public ParallelTaskGroup(params ITask[] subTasks)
        {
            Initialize(subTasks);
        }

        /// <summary>
        /// Creates a new Task Group.
        /// </summary>
        /// <param name="subTasks"></param>
        public ParallelTaskGroup(IEnumerable<Action<ITask>> subTasks)
        {
            Initialize(subTasks.Select(subTask => new WorkerTask(subTask)));
        }

        /// <summary>
        /// Creates a new Task Group.
        /// </summary>
        /// <param name="subTasks"></param>
        public ParallelTaskGroup(params Action<ITask>[] subTasks)
        {
            Initialize(subTasks.Select(subTask => new WorkerTask(subTask)));
        }

        /// <summary>
        /// Actually performs the task by executing all the subtasks in parallel.
        /// </summary>
        /// <param name="workerManager"></param>
        /// <returns><c>true</c> if execution succeeded and no subtasks were started, otherwise <c>false</c>.</returns>
        protected override bool ExecuteInternal(IWorkerManager workerManager)
        {
            var noSubTaskSpawned = true;
            List<ITask> tempPendingSubTasks;
            lock (pendingSubTasks)
            {
                tempPendingSubTasks = new List<ITask>(pendingSubTasks);
                // The pending set is emptied, so a second Execute starts nothing and returns true;
                // the group cannot be rerun.
                pendingSubTasks.Clear();                
            }
            lock (activeSubTasks)
            {
                foreach (var task in tempPendingSubTasks)
                {
                    // The handler is subscribed before AddTask, so a sub-task that finishes
                    // immediately is still counted.
                    task.Finished += SubTaskOnFinished;
                    activeSubTasks.Add(task);
                    workerManager.AddTask(task);
                    noSubTaskSpawned = false;
                }
            }
            return noSubTaskSpawned;
        }

        /// <summary>
        /// Also cancels tasks that have already ended. Cancel ignores tasks that are Finished,
        /// Error or already Canceled.
        /// </summary>
        protected override void OnCancel()
        {
            lock(pendingSubTasks)
            {
                foreach (var task in pendingSubTasks)
                {
                    task.Cancel();
                }
            }
            lock (activeSubTasks)
            {
                foreach (var task in activeSubTasks)
                {
                    task.Cancel();
                }
            }
            lock (endedSubTasks)
            {
                foreach (var task in endedSubTasks)
                {
                    task.Cancel();
                }
            }
            base.OnCancel();
        }

        /// <summary>
        /// Handle subtask finished events.
        /// </summary>
        /// <param name="sender">The subtask that emitted the event.</param>
        /// <param name="e">Information about the event.</param>
        private void SubTaskOnFinished(object sender, WorkerTaskFinishedEventArgs e)
        {
            var task = (ITask) sender;
            // Unsubscribes so a reused sub-task does not report to this group again.
            task.Finished -= SubTaskOnFinished;

            bool emitEvent = false;

            lock (activeSubTasks)
            {
                activeSubTasks.Remove(task);
            }

            lock (endedSubTasks)
            {
                endedSubTasks.Add(task);
                // The decrement and the zero check happen under one lock, so exactly one sub-task
                // triggers the group's Finished event.
                if (--activeSubTaskCount == 0)
                {
                    emitEvent = true;
                }
            }

            if (e.Canceled && e.Exception != null)
            {
                (task.Context ?? DummyContext.Instance).Log.Error(e.Exception, "Task canceled");
            }

            if (emitEvent)
            {
                // The group's canceled flag comes only from the last sub-task to finish. Earlier
                // cancellations or errors are not carried over.
                EmitFinished(e.WorkerManager, e.Canceled);
            }
        }
    }
}
