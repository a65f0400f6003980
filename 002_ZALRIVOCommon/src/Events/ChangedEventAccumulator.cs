/*
 * Reports a change from an old to a new value. When Depth is zero, each OnChanged call raises
 * Changed at once. While accumulating, calls are folded so the first old value and the last new
 * value are kept, and EmitEvents raises a single event only if the comparer finds them different.
 * ClearEvents drops the folded state.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Events
{
    public class ChangedEventAccumulator<TItem> : AbstractEventAccumulator
    {
        private bool changed;
        private TItem oldItem;
        private TItem newItem;
        private readonly IEqualityComparer<TItem> itemEqualityComparer;

        public event EventHandler<ChangedEventArgs<TItem>> Changed;

        public ChangedEventAccumulator(object sender, IEqualityComparer<TItem> itemEqualityComparer = null)
            : base(sender)
        {
            this.itemEqualityComparer = itemEqualityComparer ?? EqualityComparer<TItem>.Default;
        }

        public void OnChanged(TItem oldItem, TItem newItem)
        {
            if (Depth > 0)
            {
                // Keep the first old item
                if (!changed)
                {
                    this.oldItem = oldItem;
                    changed = true;
                }

                // Overwrite whatever new item
                this.newItem = newItem;
            }
            else if (Changed != null) // Direct emit
            {
                // Direct emits make no equality check, so passing the same old and new value still
                // raises an event.
                Changed(Sender, new ChangedEventArgs<TItem>(oldItem, newItem));
            }
        }

        protected override void EmitEvents()
        {
            if (changed && Changed != null)
            {
                // Changed -> different items
                if (!itemEqualityComparer.Equals(oldItem, newItem))
                {
                    Changed(Sender, new ChangedEventArgs<TItem>(oldItem, newItem));
                }
            }
        }

        public override void ClearEvents()
        {
            changed = false;
            newItem = oldItem = default(TItem);
        }
    }
}
