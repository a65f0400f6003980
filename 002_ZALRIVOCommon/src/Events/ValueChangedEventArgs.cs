/*
 * Event arguments carrying the old and new value of a change as read-only fields that are set once
 * in the constructor.
 */
using System;

namespace ZALRIVO.Common.Events
{
    public class ValueChangedEventArgs<TItem> : EventArgs
    {
        public readonly TItem OldValue;
        public readonly TItem NewValue;

        public ValueChangedEventArgs(TItem oldValue, TItem newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }
}
