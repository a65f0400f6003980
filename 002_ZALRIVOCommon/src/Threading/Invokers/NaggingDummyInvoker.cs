/*
 * Singleton invoker that runs each action at once on the calling thread and reports that no invoke
 * is required; the private constructor leaves Instance as the only object.
 */
using System;

namespace ZALRIVO.Common.Threading.Invokers
{
    public class NaggingDummyInvoker : AbstractInvoker
    {
        public static readonly NaggingDummyInvoker Instance = new NaggingDummyInvoker();

        #region Constructors
        private NaggingDummyInvoker()
        { }
        #endregion

        #region Invokation
        public override void Invoke(Action action)
        {
            action();
        }
        #endregion

        #region Components
        public override bool InvokeRequired => false;
        #endregion
    }
}
