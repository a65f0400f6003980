/*
 * Keeps an ordered list of PropertyBag entries, optionally bounded by a minimum and maximum count
 * where a maximum of zero means no upper limit, and raises Added, Removed or Modified with the
 * affected index. Entries passed in from outside are copied into new bags built from the list's
 * Descriptor, taking only their local values. SetMinMaxCount trims or grows the list to fit new
 * bounds, growing through CreateEntry.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.PropertyBags
{
    public class PropertyBagList
    {
        public delegate void ModifiedHandler(uint index);
        public event EventHandler<PropertyBagListModifiedEventArgs> Added;
        public event EventHandler<PropertyBagListModifiedEventArgs> Removed;
        public event EventHandler<PropertyBagListModifiedEventArgs> Modified;

        public PropertyBagDescriptor Descriptor { get; private set; }
        public uint MinCount { get; private set; }
        public uint MaxCount { get; private set; }
        public uint Count { get { return (uint)propertyBags.Count; } }
        private readonly List<PropertyBag> propertyBags;

        public PropertyBagList()
        {
            propertyBags = new List<PropertyBag>();
            MinCount = MaxCount = 0;
        }

        public PropertyBagList(PropertyBagDescriptor descriptor)
        {
            Descriptor = descriptor;
            propertyBags = new List<PropertyBag>();
            MinCount = MaxCount = 0;
        }

        void EmitAdded(uint index)
        {
            // The handler is copied to a local so an unsubscribe between the null check and the
            // call cannot leave a null delegate to invoke.
            var handler = Added;
            if (handler != null) handler(this, new PropertyBagListModifiedEventArgs(index));
        }

        void EmitRemoved(uint index)
        {
            var handler = Removed;
            if (handler != null) handler(this, new PropertyBagListModifiedEventArgs(index));
        }

        void EmitModified(uint index)
        {
            var handler = Modified;
            if (handler != null) handler(this, new PropertyBagListModifiedEventArgs(index));
        }

        public void SetMinMaxCount(uint newMinCount, uint newMaxCount)
        {
            // A zero maximum means unbounded, so SetMinMaxCount(5, 0) is accepted while
            // SetMinMaxCount(5, 3) throws.
            if (newMinCount > newMaxCount && newMaxCount > 0)
                throw new ArgumentException("Minimum entry count can't be greater than maximum entry count");

            if (newMaxCount != MaxCount)
            {
                // Trims from the end without raising Removed; with 5 entries and a new maximum of
                // 3, indices 3 and 4 are dropped.
                if (newMaxCount > 0 && newMaxCount < propertyBags.Count)
                    propertyBags.RemoveRange((int)newMaxCount, (int)(propertyBags.Count - newMaxCount));
                MaxCount = newMaxCount;
            }

            // Lowering the minimum removes nothing; raising it appends entries until the minimum
            // or the maximum is reached.
            if (newMinCount != MinCount)
            {
                // Growth runs under the new MaxCount, which is updated just above, and stops
                // early once CreateEntry refuses.
                while (propertyBags.Count < newMinCount)
                {
                    // CreateEntry raises Added only when a Descriptor is set.
                    if (!CreateEntry())
                        break;
                }
                MinCount = newMinCount;
            }
        }

        public bool RemoveValue(uint index, string propertyPath)
        {
            // The bounds check runs first, so an out-of-range index returns false rather than
            // throwing.
            if (propertyBags.Count > index && propertyBags[(int)index].RemoveValue(propertyPath))
            {
                EmitModified(index);
                return true;
            }
            return false;
        }

        public bool SetValue(uint index, string propertyPath, object value)
        {
            // The bag's SetValue signals success by returning null; any non-null result makes this
            // return false with no event.
            if (propertyBags.Count > index && propertyBags[(int)index].SetValue(propertyPath, value) == null)
            {
                EmitModified(index);
                return true;
            }
            return false;
        }

        public bool GetValue(uint index, string propertyPath, out object value)
        {
            if (propertyBags.Count > index)
            {
                return propertyBags[(int)index].GetValue(propertyPath, out value);
            }

            value = null;
            return false;
        }

        public PropertyBag this[uint index]
        {
            // No bounds check here; an out-of-range index throws from the underlying List.
            get { return propertyBags[(int)index]; }
        }

        public bool CanCreateEntry
        {
            get { return MaxCount == 0 || propertyBags.Count < MaxCount; }
        }

        public bool CanRemoveEntry
        {
            // RemoveAt does not consult this; callers check it themselves.
            get { return propertyBags.Count > MinCount; }
        }

        public bool CreateEntry()
        {
            if (MaxCount == 0 || propertyBags.Count < MaxCount)
            {
                // Without a Descriptor the entry is added as an empty bag and no Added event is
                // raised.
                if (Descriptor != null)
                {
                    uint index = (uint)propertyBags.Count;
                    propertyBags.Add(new PropertyBag(Descriptor));
                    EmitAdded(index);
                }
                else
                    propertyBags.Add(new PropertyBag());
                return true;
            }
            return false;
        }

        public IEnumerable<PropertyBag> EnumerateEntries()
        {
            // Yields straight from the live list, so adding or removing entries while enumerating
            // makes the List enumerator throw.
            foreach (var propertyBag in propertyBags)
                yield return propertyBag;
        }

        /// <summary>
        /// Unlike CreateEntry, this does not check MaxCount.
        /// </summary>
        public void AddEntry(PropertyBag propertyBag)
        {
            var localBag = new PropertyBag(Descriptor);
            foreach (var propertyName in propertyBag.EnumeratePropertyNames())
            {
                object value;
                if (propertyBag.TryGetLocalValue(propertyName, out value))
                    localBag.SetLocalValue(propertyName, value);
            }
            uint index = (uint)propertyBags.Count;
            propertyBags.Add(localBag);
            EmitAdded(index);
        }

        public void InsertEntry(uint insertIndex, PropertyBag propertyBag)
        {
            var localBag = new PropertyBag(Descriptor);
            foreach (var propertyName in propertyBag.EnumeratePropertyNames())
            {
                object value;
                if (propertyBag.TryGetLocalValue(propertyName, out value))
                    localBag.SetLocalValue(propertyName, value);
            }
            // An insertIndex equal to Count appends; a larger one makes List.Insert throw before
            // any event is raised.
            propertyBags.Insert((int)insertIndex, localBag);
            EmitAdded(insertIndex);
        }

        public bool RemoveAt(uint nodeIndex)
        {
            // List.RemoveAt throws on an out-of-range index, so true is returned only after an
            // actual removal.
            propertyBags.RemoveAt((int)nodeIndex);
            EmitRemoved(nodeIndex);
            return true;
        }
    }
}
