/*
 * Runs each action immediately and synchronously on the calling thread.
 */
using System;

namespace ZALRIVO.Common.Threading.Invokers
{
    public class PassThroughInvoker : AbstractInvoker
    {
        public override void Invoke(Action action)
        {
            action();
        }
    }
}
