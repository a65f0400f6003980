/*
 * Records, per key, the net effect of a sequence of edits compared with the state before they
 * began, filing each key under added, updated or removed. OnAdded, OnUpdated and OnRemoved move a
 * key between the three dictionaries so it sits in at most one of them: an add after a remove
 * becomes an update, an update after an add stays an add with the new value, and a remove after an
 * add cancels it. The query, enumerate and Remove methods then read or adjust the result, and
 * Clear starts a new sequence.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Editing.Accumulators
{
    public class AddedUpdatedRemovedAccumulator<TKey, TValue>
    {
        #region Fields

        private readonly Dictionary<TKey, TValue> addedValues;
        private readonly Dictionary<TKey, TValue> updatedValues;
        private readonly Dictionary<TKey, TValue> removedValues;
        #endregion

        #region Initialization

        public AddedUpdatedRemovedAccumulator()
            : this(EqualityComparer<TKey>.Default)
        {
        }

        /// <summary>
        /// A null comparer falls back to the default; all three dictionaries share one comparer, so
        /// a key matches the same way in each.
        /// </summary>
        public AddedUpdatedRemovedAccumulator(IEqualityComparer<TKey> equalityComparer)
        {
            var comparer = equalityComparer ?? EqualityComparer<TKey>.Default;
            addedValues = new Dictionary<TKey, TValue>(comparer);
            updatedValues = new Dictionary<TKey, TValue>(comparer);
            removedValues = new Dictionary<TKey, TValue>(comparer);
        }

        #endregion

        #region Public Methods

        public void OnAdded(TKey key, TValue value)
        {
            if (addedValues.ContainsKey(key))
            {
                throw new ArgumentException("OnAdded(): an item with the specified key was already added");
            }

            // Adding a key already recorded as added or updated is rejected, since either means
            // the key already exists.
            if (updatedValues.ContainsKey(key))
            {
                throw new ArgumentException("OnAdded(): an item with the specified key was previously updated");
            }

            // The key existed before the edits and was removed, so adding it back is a net update
            // carrying the new value. Example: OnRemoved(5, a) then OnAdded(5, b) leaves 5 in
            // updated with b.
            if (removedValues.ContainsKey(key))
            {
                removedValues.Remove(key);
                updatedValues.Add(key, value);
                return;
            }

            addedValues.Add(key, value);
        }

        public void OnUpdated(TKey key, TValue value)
        {
            if (addedValues.ContainsKey(key))
            {
                // An item added during these edits stays an add; only its value is replaced.
                addedValues[key] = value;
            }
            else
            {
                if (removedValues.ContainsKey(key))
                {
                    throw new ArgumentException("OnUpdated(): an item with the specified key was previously removed");
                }

                if (updatedValues.ContainsKey(key))
                {
                    updatedValues[key] = value;
                }
                else
                {
                    updatedValues.Add(key, value);
                }
            }
        }

        public void OnRemoved(TKey key, TValue value)
        {
            if (removedValues.ContainsKey(key))
            {
                throw new ArgumentException("OnRemoved(): an item with the specified key was already removed");
            }

            // Removing an item added during these edits drops it from all three sets, because it
            // did not exist before the edits began.
            if (addedValues.ContainsKey(key))
            {
                addedValues.Remove(key);
                return;
            }

            // An update followed by a remove is a net remove; the removed entry keeps the value
            // passed here, not the updated one.
            if (updatedValues.ContainsKey(key))
            {
                updatedValues.Remove(key);
                removedValues.Add(key, value);
                return;
            }

            removedValues.Add(key, value);
        }

        public bool IsAdded(TKey key)
        {
            return addedValues.ContainsKey(key);
        }

        public bool IsUpdated(TKey key)
        {
            return updatedValues.ContainsKey(key);
        }

        public bool IsRemoved(TKey key)
        {
            return removedValues.ContainsKey(key);
        }

        /// <summary>
        /// The Remove methods drop a key from one set directly, without the transitions that the On
        /// methods apply.
        /// </summary>
        public bool RemoveAdded(TKey key)
        {
            return addedValues.Remove(key);
        }

        public bool RemoveUpdated(TKey key)
        {
            return updatedValues.Remove(key);
        }

        public bool RemoveRemoved(TKey key)
        {
            return removedValues.Remove(key);
        }

        /// <summary>
        /// Yields entries lazily from the live dictionary, so callers cannot cast the result back
        /// to it; changing the accumulator while enumerating makes the dictionary enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerable<KeyValuePair<TKey, TValue>> EnumerateAdded()
        {
            foreach (var kp in addedValues)
            {
                yield return kp;
            }
        }

        public IEnumerable<KeyValuePair<TKey, TValue>> EnumerateUpdated()
        {
            foreach (var kp in updatedValues)
            {
                yield return kp;
            }
        }

        public IEnumerable<KeyValuePair<TKey, TValue>> EnumerateRemoved()
        {
            foreach (var kp in removedValues)
            {
                yield return kp;
            }
        }

        public void Clear()
        {
            addedValues.Clear();
            updatedValues.Clear();
            removedValues.Clear();
        }

        #endregion
    }
}
