using System;
using System.Linq;
using System.Threading;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Threading.Tasks;

namespace ZALRIVO.Common.Threading
{
    /// <summary>
    /// Base tasks all other tasks are derived from. 
    /// </summary>
    public abstract class AbstractTask : ITask
    {
        public string Name { get; private set; }

        public TaskState State { get; protected set; }

        public IContext Context { get; set; }

        public TaskErrorDelegate OnError { get; set; }

        /// <summary>
        /// Creates a new task.
        /// </summary>
        protected AbstractTask()
        {
            Name = "TaskWithoutName";
        }

        /// <summary>
        /// Creates a new task with the given name.
        /// </summary>
        /// <param name="name"></param>
        protected AbstractTask(string name)
        {
            Name = name ?? "TaskWithoutName";
        }

        /// <summary>
        /// Indicates if the execution of the task was canceled.
        /// </summary>
        protected bool IsCanceled
        {
            get { return State == TaskState.Canceled; }
        }

        /// <summary>
        /// This method must implement the actual task behavior.
        /// The method is responsible to detect if the execution is canceled, in this case the method can safely return.
        /// This method must block until all work is done.
        /// </summary>
        /// <returns><c>true</c> if all operations of the task have finished and no sub-tasks were started, otherwise <c>false</c>.</returns>
        protected abstract bool ExecuteInternal(IWorkerManager workerManager);

        /// <summary>
        /// Implements ITask.Execute. Runs the execution of this task.
        /// In general tasks can be started multiple times.
        /// However some tasks do not support such a reuse due to internal sub-tasks created in <c>Execute()</c>.
        /// If the task was canceled (e.g. a sub task was canceled), the task SHOULD stop working and return as soon as possible.
        /// All sub tasks SHOULD also be canceled. For performance reasons the task MAY ignore further cancellations if the task has finished.
        /// However in this case the task may decide to report the tasks as cancled despite it has finished.
        /// </summary>
        /// <param name="workerManager"></param>
        public void Execute(IWorkerManager workerManager)
        {
            // Indicate that we have started
            if(Started != null)
            {
                Started(this, new WorkerTaskEventArgs(workerManager, this));
            }

            // Execute the internal job
            try
            {
                // If execution was sucesssful emit finished
                if(!ExecuteInternal(workerManager))
                {
                    return;
                }
            }
            catch(ThreadAbortException exc)
            {
                State = TaskState.Canceled;

                // If the task has canceled due to an abort of the thread we wont get any more notifications from the occoured subtasks.
                // Therefore we will emit a finished even now, before we reset the abort caused to the finished event.
                EmitFinished(workerManager, true, exc);

                // Cancels the pending abort, so the worker thread survives and keeps serving other
                // tasks.
                Thread.ResetAbort();
                return;                
            }
            catch (Exception exc)
            {
                // Cancel runs while State is still Running, so OnCancel reaches the sub-tasks.
                // State then becomes Error either way, and Finished reports it as canceled with
                // the exception.
                var retry = false;
                if (OnError != null)
                {
                    switch (OnError(this, exc))
                    {
                        case TaskErrorResponse.Cancel:
                            Cancel();
                            break;
                        case TaskErrorResponse.Continue:
                            // Do nothing and just continue.
                            break;
                        case TaskErrorResponse.Retry:
                            retry = true;
                            break;
                    }
                }

                State = TaskState.Error;

                EmitFinished(workerManager, true, exc);
                if (retry)
                {
                    // Queued again only after Finished, so the worker manager has counted the
                    // failed run as ended.
                    workerManager.AddTask(this);
                }
                return;
            }
            // A task canceled during a successful ExecuteInternal is still reported as canceled.
            var canceled = IsCanceled;
            EmitFinished(workerManager, canceled);
        }
        

        /// <summary>
        /// Cancels the task.
        /// In general tasks can be started multiple times.
        /// However some tasks do not support such a reuse due to internal sub-tasks created in <c>Execute()</c>.
        /// </summary>
        public void Cancel()
        {
            switch (State)
            {
                case TaskState.Canceled:
                case TaskState.Error:
                case TaskState.Finished:
                    break;

                default:
                    State = TaskState.Canceled;
                    OnCancel();
                    break;
            }
        }

        /// <summary>
        /// On cancellation.
        /// </summary>
        protected virtual void OnCancel()
        {
        }

        /// <summary>
        /// Emits the Finished event.
        /// </summary>
        /// <param name="workerManager"></param>
        /// <param name="canceled"></param>
        protected void EmitFinished(IWorkerManager workerManager, bool canceled)
        {
            EmitFinished(workerManager, canceled, null);
        }

        /// <summary>
        /// Emits the Finished event.
        /// </summary>
        /// <param name="workerManager"></param>
        /// <param name="canceled"></param>
        /// <param name="exception"></param>
        protected void EmitFinished(IWorkerManager workerManager, bool canceled, Exception exception)
        {
            if (Finished != null)
            {
                Finished(this, new WorkerTaskFinishedEventArgs(workerManager, this, canceled, exception));
            }
        }

        /// <summary>
        /// Reports the task will be canceled.
        /// This is used if a whole branch of a task tree will be canceled. There is no need to perform some work only to cancel it in most cases.
        /// Instead sub task cancelation will be reported that do not have to be executed at all.
        /// </summary>
        /// <param name="workerManager"></param>
        public void EmitCanceled(IWorkerManager workerManager)
        {
            if (Finished != null)
            {
                Finished(this, new WorkerTaskFinishedEventArgs(workerManager, this, true));
            }
        }

        /// <summary>
        /// The task has finished and we start all given actions.
        /// </summary>
        /// <param name="continuationActions"></param>
        /// <returns></returns>
		public virtual ITask Then(params Action<IWorkerManager>[] continuationActions)
		{
		    if (continuationActions.Length != 0)
		    {
		        if (continuationActions.Length == 1)
		        {
		            return new SerialTaskGroup(this, new ActionTask(continuationActions[0])) {Context = Context};
		        }
		        return new SerialTaskGroup(this, new ParallelTaskGroup(continuationActions.Select(action => new ActionTask(action)))) { Context = Context };
		    }
		    return this;
		}

        /// <summary>
        /// The task has finished and we start all given actions.
        /// </summary>
        /// <param name="continuationActions"></param>
        /// <returns></returns>
        public virtual ITask Then(params Action[] continuationActions)
		{
		    if (continuationActions.Length != 0)
		    {
		        if (continuationActions.Length == 1)
		        {
		            return new SerialTaskGroup(this, new ActionTask(continuationActions[0])) {Context = Context};
		        }
		        return new SerialTaskGroup(this, new ParallelTaskGroup(continuationActions.Select(action => new ActionTask(action)))) { Context = Context };
		    }
		    return this;
		}

        /// <summary>
        /// The task has finished and we start all given tasks.
        /// </summary>
        /// <param name="continuationTasks"></param>
        /// <returns></returns>
        public virtual ITask Then(params ITask[] continuationTasks)
		{
		    if (continuationTasks.Length != 0)
		    {
		        if (continuationTasks.Length == 1)
		        {
		            return new SerialTaskGroup(this, continuationTasks[0]) {Context = Context};
		        }
		        return new SerialTaskGroup(this, new ParallelTaskGroup(continuationTasks)) { Context = Context };
		    }
		    return this;
		}

        /// <summary>
        /// The task has finished and we start all given tasks.
        /// </summary>
        /// <param name="continuationTasks"></param>
        /// <returns></returns>
        public virtual ITask Then(System.Collections.Generic.IEnumerable<ITask> continuationTasks)
        {
            var list = new System.Collections.Generic.List<ITask>(continuationTasks);
            if (list.Count > 0)
            {
                if (list.Count == 1)
                {
                    return new SerialTaskGroup(this, list[0]) {Context = Context};
                }
                return new SerialTaskGroup(this, new ParallelTaskGroup(list)) { Context = Context };
            }
            return this;
        }

        /// <summary>
        /// Emmit a progress event.
        /// </summary>
        /// <param name="progress"></param>
        public void ReportProgress(float progress)
        {
            if (Progress != null)
            {
                Progress(this, new TaskProgressEventArgs(progress));
            }
        }

        /// <summary>
        /// Used when the execution was started by the worker manager using <c>AddTask()</c>
        /// <seealso cref="IWorkerManager"/>
        /// </summary>
        public event EventHandler<WorkerTaskEventArgs> Started;

        /// <summary>
        /// Used when the execution was finished by the worker manager using <c>AddTask()</c>
        /// <seealso cref="IWorkerManager"/>
        /// </summary>
        public event EventHandler<WorkerTaskFinishedEventArgs> Finished;

        /// <summary>
        /// Is triggered if the task is able to give feedback to the current progress of the task.
        /// </summary>
        public event EventHandler<TaskProgressEventArgs> Progress;
    }

    public class TaskProgressEventArgs : EventArgs
    {
        public readonly float Progress;

        public TaskProgressEventArgs(float progress)
        {
            Progress = progress;
        }
    }

}
