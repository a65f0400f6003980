/*
 * Contract for event arguments that record the handler and sender, can chain to further arguments,
 * and report looping.
 */
using System;

namespace SharedLibrary.Tool
{
    public interface ILoopDetectEventArgs
    {
        Delegate EventHandler { get; }

        object Sender { get; }

        /// <summary>
        /// Each instance can point to another, so a chain of arguments can be followed through this
        /// property.
        /// </summary>
        ILoopDetectEventArgs InnerLoopDetectEventArgs { get; }

        bool IsLooping();
    }
}
