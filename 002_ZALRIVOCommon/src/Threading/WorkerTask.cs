/*
 * Runs an action that receives the task itself, optionally naming the task through the base
 * constructor, and reports the task finished as soon as the action returns.
 */
using System;
using ZALRIVO.Common.Threading.Tasks;

namespace ZALRIVO.Common.Threading
{
    public class WorkerTask : AbstractTask
    {
        private readonly Action<WorkerTask> action;

        public WorkerTask(Action<WorkerTask> action)
        {
            this.action = action;
        }

        public WorkerTask(Action<WorkerTask> action, string name)
            : base(name)
        {
            this.action = action;
        }

        protected override bool ExecuteInternal(IWorkerManager workerManager)
        {
            action(this);
            return true;
        }
    }
}
