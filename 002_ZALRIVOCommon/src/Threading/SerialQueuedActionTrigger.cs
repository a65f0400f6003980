using System;

namespace ZALRIVO.Common.Threading
{
    /// <summary>
    /// A thread safe class that queues a call to a given action and ensures that no two actions are running concurrently.
    /// </summary>
    public class SerialQueuedActionTrigger : AbstractSerialQueuedActionTrigger
    {
        private readonly Action action;

        /// <summary>
        /// Protected, so subclasses supply the action.
        /// </summary>
        protected SerialQueuedActionTrigger(Action action)
        {
            this.action = action;
        }

        protected override void ExecuteInternal()
        {
            action();
        }
    }
}
