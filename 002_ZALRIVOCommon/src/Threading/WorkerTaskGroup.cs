/*
 * Tracks a fixed set of tasks and raises LastTaskEnded once each of them has finished or been
 * canceled. The constructor subscribes to every task's Started and Finished events and records it
 * as Pending. Started marks a task Active; Finished marks it Finished or Canceled, unsubscribes
 * both handlers and counts it down under the dictionary lock. The group runs nothing itself;
 * WorkerManager.AddTaskGroup submits the tasks it enumerates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ZALRIVO.Common.Threading
{
    public class WorkerTaskGroupEventArgs : EventArgs
    {
        public readonly IWorkerManager WorkerManager;
        public readonly WorkerTaskGroup TaskGroup;

        public WorkerTaskGroupEventArgs(IWorkerManager workerManager, WorkerTaskGroup taskGroup)
        {
            WorkerManager = workerManager;
            TaskGroup = taskGroup;
        }
    }

    public class WorkerTaskGroup
    {
        /// <summary>
        /// Tasks that have not ended yet; only the decrement that reaches zero raises
        /// LastTaskEnded, so an empty group never raises it.
        /// </summary>
        private uint taskCount = 0;

        private readonly Dictionary<ITask, TaskState> tasks = new Dictionary<ITask, TaskState>();

        public event EventHandler<WorkerTaskGroupEventArgs> LastTaskEnded;

        public WorkerTaskGroup(IEnumerable<AbstractTask> tasks)
        {
            foreach (var item in tasks)
            {
                item.Started += TaskOnStarted;
                item.Finished += TaskOnFinished;
                // Dictionary.Add throws on a task listed twice, after that task's handlers have
                // been subscribed.
                this.tasks.Add(item, TaskState.Pending);
                taskCount++;
            }
        }

        public IEnumerable<ITask> EnumerateTasks()
        {
            lock (tasks)
            {
                foreach (var task in tasks.Keys)
                {
                    // The lock is held across each yield, so it stays taken while the caller's
                    // loop body runs, until enumeration ends or the enumerator is disposed.
                    yield return task;
                }
            }
        }

        private void TaskOnStarted(object sender, WorkerTaskEventArgs e)
        {
            var task = (ITask)sender;

            lock (tasks)
            {
                TaskState value;
                if (tasks.TryGetValue(task, out value))
                {
                    Debug.Assert(value == TaskState.Pending);

                    tasks[task] = TaskState.Active;
                }
            }
        }

        private void TaskOnFinished(object sender, WorkerTaskFinishedEventArgs e)
        {
            var task = (ITask)sender;

            task.Started -= TaskOnStarted;
            task.Finished -= TaskOnFinished;

            // The canceled and normal branches differ only in the recorded state; both count the
            // task down.
            if (e.Canceled)
            {
                lock (tasks)
                {
                    TaskState value;
                    if (tasks.TryGetValue(task, out value))
                    {
                        Debug.Assert(value == TaskState.Active);
                        tasks[task] = TaskState.Canceled;

                        // The event is raised while the tasks lock is still held.
                        if (--taskCount == 0)
                        {
                            EmitLastTaskEnded(e.WorkerManager);
                        }
                    }
                }
            }
            else
            {
                lock (tasks)
                {
                    TaskState value;
                    if (tasks.TryGetValue(task, out value))
                    {
                        Debug.Assert(value == TaskState.Active);
                        tasks[task] = TaskState.Finished;

                        if (--taskCount == 0)
                        {
                            EmitLastTaskEnded(e.WorkerManager);
                        }
                    }
                }
            }
        }

        private void EmitLastTaskEnded(IWorkerManager workerManager)
        {
            var handler = LastTaskEnded;
            if (handler != null)
            {
                // The handler's sender is the worker manager, not the group, which comes in the
                // event args.
                handler(workerManager, new WorkerTaskGroupEventArgs(workerManager, this));
            }
        }
    }
}
