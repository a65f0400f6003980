/*
 * Event arguments holding the value before and after a change, both fixed when the arguments are
 * created.
 */
using System;

namespace ZALRIVO.Common.Events
{
    public class ChangedEventArgs<TItem> : EventArgs
    {
        public readonly TItem OldItem;
        public readonly TItem NewItem;

        public ChangedEventArgs(TItem oldItem, TItem newItem)
        {
            OldItem = oldItem;
            NewItem = newItem;
        }
    }
}
