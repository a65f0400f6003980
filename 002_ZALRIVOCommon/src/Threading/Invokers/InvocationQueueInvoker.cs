/*
 * Defers actions to a static queue, shared by every instance, until some thread calls
 * HandleAllInvocations.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Threading.Invokers
{
    public class InvocationQueueInvoker : AbstractInvoker
    {
        private static readonly Queue<Action> queue = new Queue<Action>();

        static public void SetInvoker(InvocationQueueInvoker invoker)
        {
            AbstractInvoker.Instance = invoker;
        }

        static public void HandleAllInvocations()
        {
            var queueCopy = new List<Action>();

            // The queue is drained under the lock, but the actions run after it is released, so an
            // action may call Invoke itself; such actions wait for the next HandleAllInvocations.
            lock (queue)
            {
                while (queue.Count > 0)
                {
                    queueCopy.Add(queue.Dequeue());
                }

                queue.Clear();
            }

            foreach (var a in queueCopy)
            {
                // An exception is logged and the remaining actions still run.
                try
                {
                    a();
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "Exception in invoked function");
                }
            }
        }

        public override void Invoke(Action action)
        {
            lock (queue)
            {
                queue.Enqueue(action);
            }
        }
    }
}
