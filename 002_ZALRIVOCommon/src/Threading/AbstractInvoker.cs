/*
 * Runs actions on a thread recorded as the UI thread, through one process-wide invoker that can be
 * replaced. Assigning Instance records the calling thread as UiThread, while Set takes both the
 * invoker and the thread explicitly. InvokeRequired compares the current thread with that stored
 * thread, so InvokeIfRequired runs the action inline on the UI thread and hands it to the abstract
 * Invoke anywhere else.
 */
using System;
using System.Threading;
using ZALRIVO.Common.Threading.Invokers;

namespace ZALRIVO.Common.Threading
{
    public abstract class AbstractInvoker
    {
        static AbstractInvoker()
        {
            // Because this goes through the property setter, the thread that triggers type
            // initialization becomes UiThread until Set or a later assignment replaces it.
            Instance = NaggingDummyInvoker.Instance;
        }

        /// <summary>
        /// New invoker has to invoke the given action on the UI thread.
        /// </summary>
        /// <param name="action"></param>
        public abstract void Invoke(Action action);

        public static Thread UiThread { get; private set; }

        private static AbstractInvoker instance;

        public static AbstractInvoker Instance
        {
            get { return instance; }
            set
            {
                instance = value;
                // The setter must therefore run on the UI thread; use Set when assigning from
                // another thread.
                UiThread = Thread.CurrentThread;
            }
        }

        public static void Set(AbstractInvoker invoker, Thread uiThread)
        {
            instance = invoker;
            UiThread = uiThread;
        }

		/// <summary>
		/// Unless overridden, this is exactly Invoke.
		/// </summary>
		public virtual void InvokeLater(Action action) 
		{
			Invoke(action);
		}

        public void InvokeIfRequired(Action action)
        {
            if (InvokeRequired)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        public void Invoke(bool invoke, Action action)
        {
            if (invoke)
            {
                Invoke(action);
            }
            else
            {
                action();
            }
        }

        public virtual void Invoke(Action<string> action, string comment)
        {
            // The closure captures comment, so the action later receives the value passed here.
            Invoke(() => action(comment));
        }

        public virtual bool InvokeRequired
        {
            get { return Thread.CurrentThread != UiThread; }
        }
    }
}
