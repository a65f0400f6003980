/*
 * Adapts a delegate to a task: each constructor sets one of two fields, and execution calls the
 * action that takes the worker manager when it was set, otherwise the parameterless one, then
 * reports the task finished.
 */
using System;

namespace ZALRIVO.Common.Threading.Tasks
{
    public class ActionTask : AbstractTask
    {
        private readonly Action<IWorkerManager> actionWithWorkerManager;
        private readonly Action actionWithoutParameters;

        public ActionTask(Action<IWorkerManager> action)
        {
            actionWithWorkerManager = action;
        }

        public ActionTask(Action action)
        {
            actionWithoutParameters = action;
        }

        protected override bool ExecuteInternal(IWorkerManager workerManager)
        {
            if (actionWithWorkerManager != null)
            {
                actionWithWorkerManager(workerManager);
            }
            else
            {
                actionWithoutParameters();
            }
            return true;
        }
    }
}
