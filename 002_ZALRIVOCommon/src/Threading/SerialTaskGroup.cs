/*
 * Runs its sub-tasks one at a time on a worker manager. Each sub-task is dequeued, subscribed to
 * and handed to the manager, and its Finished handler submits the next one, so the group emits
 * Finished only after the queue runs dry. When a sub-task ends canceled, OnSubTaskCanceled may
 * cancel the whole group, which cancels the running sub-task and every queued one. Then either
 * appends one continuation to this group's queue or nests this group and a parallel group in a new
 * serial group.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.Common.Threading
{
    public class SerialTaskGroup : AbstractTaskGroup
    {
        /// <summary>
        /// Sub-tasks not yet submitted, in run order; this queue is also the lock for itself and
        /// for activeSubTask.
        /// </summary>
        private readonly Queue<ITask> pendingSubTasks;
        private readonly HashSet<ITask> endedSubTasks;
        private ITask activeSubTask;

        /// <summary>
        /// Asked only when a sub-task ends canceled; returning TaskErrorResponse.Cancel cancels the
        /// whole group, while any other response lets the next sub-task run.
        /// </summary>
        public TaskCanceledDelegate OnSubTaskCanceled { get; set; }

        public SerialTaskGroup(IEnumerable<ITask> subTasks)
        {
            pendingSubTasks = new Queue<ITask>(subTasks);
            endedSubTasks = new HashSet<ITask>();
        }

        public SerialTaskGroup(params ITask[] subTasks)
        {
            pendingSubTasks = new Queue<ITask>(subTasks);
            endedSubTasks = new HashSet<ITask>();
        }

        public SerialTaskGroup(IEnumerable<Action<ITask>> subTaskActions)
        {
            pendingSubTasks = new Queue<ITask>(subTaskActions.Select(subTaskAction => new WorkerTask(subTaskAction)));
            endedSubTasks = new HashSet<ITask>();
        }

        public SerialTaskGroup(params Action<ITask>[] subTaskActions)
        {
            pendingSubTasks = new Queue<ITask>(subTaskActions.Select(subTaskAction => new WorkerTask(subTaskAction)));
            endedSubTasks = new HashSet<ITask>();
        }

        protected override bool ExecuteInternal(IWorkerManager workerManager)
        {
            // If no sub-task could be submitted the group is done; otherwise returning false keeps
            // it running until the last sub-task's handler emits Finished.
            if (!EnqueueNextTask(workerManager))
            {
                // Execute emits Finished when this returns true.
                return true;
            }

            return false;
        }

        private bool EnqueueNextTask(IWorkerManager workerManager)
        {
            lock (pendingSubTasks)
            {
                if (pendingSubTasks.Count > 0)
                {
                    activeSubTask = pendingSubTasks.Dequeue();
                    // A null entry ends the chain here just like an empty queue, so the group
                    // finishes and any entries behind it stay queued.
                    if (activeSubTask != null)
                    {
                        activeSubTask.Finished += SubTaskOnFinished;
                        workerManager.AddTask(activeSubTask);

                        return true;
                    }
                }
            }

            return false;
        }

        private void SubTaskOnFinished(object sender, WorkerTaskFinishedEventArgs e)
        {
            var subTask = (ITask)sender;
            // Removed first so this handler does not run again for this sub-task.
            subTask.Finished -= SubTaskOnFinished;

            lock (endedSubTasks)
            {
                endedSubTasks.Add(subTask);
            }

            var onSubTaskCanceled = OnSubTaskCanceled;
            if (e.Canceled && (onSubTaskCanceled != null))
            {
                switch (onSubTaskCanceled(subTask))
                {
                    case TaskErrorResponse.Cancel:
                        if (State != TaskState.Canceled)
                        {
                            // Once OnCancel has emptied the pending queue, the EnqueueNextTask
                            // call below finds nothing and the group finishes.
                            Cancel();
                        }
                        break;
                }
            }

            if (!EnqueueNextTask(e.WorkerManager))
            {
                // The group's canceled flag follows the last sub-task only: if A was canceled but
                // B, the final one, finished normally, the group reports not canceled.
                EmitFinished(e.WorkerManager, e.Canceled);
            }
        }

        protected override void OnCancel()
        {
            // Holding the queue lock keeps the finished handler from submitting a sub-task while
            // the queue is drained; drained sub-tasks are canceled without running.
            lock (pendingSubTasks)
            {
                if (activeSubTask != null)
                {
                    activeSubTask.Cancel();
                }

                while (pendingSubTasks.Count > 0)
                {
                    var subTask = pendingSubTasks.Dequeue();
                    subTask.Cancel();
                    endedSubTasks.Add(subTask);
                }
            }
        }

        public override ITask Then(params Action<IWorkerManager>[] continuationActions)
        {
            // Zero continuations return this group unchanged; one is appended to this group's own
            // queue, so it runs after every sub-task already queued; several run together as a
            // ParallelTaskGroup inside a new serial group that runs this one first and copies its
            // Context.
            if (continuationActions.Length == 0)
            {
                return this;
            }

            if (continuationActions.Length == 1)
            {
                lock (pendingSubTasks)
                {
                    pendingSubTasks.Enqueue(new Tasks.ActionTask(continuationActions[0]));
                }

                return this;
            }

            return new SerialTaskGroup(
                this,
                new ParallelTaskGroup(continuationActions.Select(action => new Tasks.ActionTask(action)))
            )
            {
                Context = Context
            };
        }

        public override ITask Then(params Action[] continuationActions)
        {
            if (continuationActions.Length == 0)
            {
                return this;
            }

            // Unlike the other overloads, a single parameterless action is not appended but
            // wrapped with this group in a new two-step serial group.
            if (continuationActions.Length == 1)
            {
                return new SerialTaskGroup(
                    this,
                    new Tasks.ActionTask(continuationActions[0])
                )
                {
                    Context = Context
                };
            }

            return new SerialTaskGroup(
                this,
                new ParallelTaskGroup(continuationActions.Select(action => new Tasks.ActionTask(action)))
            )
            {
                Context = Context
            };
        }

        public override ITask Then(params ITask[] continuationTasks)
        {
            if (continuationTasks.Length == 0)
            {
                return this;
            }

            if (continuationTasks.Length == 1)
            {
                lock (pendingSubTasks)
                {
                    pendingSubTasks.Enqueue(continuationTasks[0]);
                }

                return this;
            }

            return new SerialTaskGroup(
                this,
                new ParallelTaskGroup(continuationTasks)
            )
            {
                Context = Context
            };
        }

        public override ITask Then(IEnumerable<ITask> continuationTasks)
        {
            // Copied once so the sequence is enumerated a single time and its count is known
            // before choosing a case.
            var continuationTaskList = new List<ITask>(continuationTasks);

            if (continuationTaskList.Count == 0)
            {
                return this;
            }

            if (continuationTaskList.Count == 1)
            {
                lock (pendingSubTasks)
                {
                    pendingSubTasks.Enqueue(continuationTaskList[0]);
                }

                return this;
            }

            return new SerialTaskGroup(
                this,
                new ParallelTaskGroup(continuationTaskList)
            )
            {
                Context = Context
            };
        }
    }
}
