/*
 * Queued processor that handles each value with a delegate supplied at construction.
 */
using System;

namespace ZALRIVO.Common.Threading.Queues
{
    public class QueuedValuesProcessor<TValue> : AbstractQueuedValuesProcessor<TValue>
    {
        #region Private Fields
        private Action<TValue> processAction;
        #endregion

        public QueuedValuesProcessor(Action<TValue> processAction)
        {
            this.processAction = processAction;
        }

        public QueuedValuesProcessor(IWorkerManager workerManager, Action<TValue> processAction)
            : base(workerManager)
        {
            this.processAction = processAction;
        }

        protected override void Dispose(bool disposing)
        {
            // The action is dropped before the base waits for a running task, so Process ignores
            // any value dequeued after this point.
            processAction = null;
            base.Dispose(disposing);
        }

        protected override void Process(TValue value)
        {
            processAction?.Invoke(value);
        }
    }
}
