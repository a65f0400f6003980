/*
 * Maps each key to a single value plus a reference count, so repeated adds of the same key with an
 * equal value stack up, and the entry disappears only after the same number of removals. Values
 * are compared with a value comparer, which falls back to the default when null is passed; adding
 * a different value under an existing key throws ArgumentException. Added fires only when a key
 * first enters. Removed fires only when a key's count drops to zero or Clear runs, so subscribers
 * see each key's lifetime once rather than every add or remove. Enumeration, Values, CopyTo and
 * Count expose distinct keys only, never counts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.Common.Collections
{
    public class CountedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly IEqualityComparer<TValue> valueEqualityComparer;
        /// <summary>
        /// Each entry stores the value with its count. Tuple is immutable, so every count change
        /// writes a new tuple back under the key. A count of zero is never stored, because the
        /// entry is removed instead.
        /// </summary>
        private readonly Dictionary<TKey, Tuple<TValue, uint>> dictionary;

        public event EventHandler<ItemEventArgs<TKey, TValue>> Added;
        public event EventHandler<ItemEventArgs<TKey, TValue>> Removed;

        /// <summary>
        /// The delegate is copied to a local before the null check, so the invocation uses the same
        /// handler list that was tested.
        /// </summary>
        private void EmitAdded(TKey key, TValue value)
        {
            var handler = Added;
            if(handler != null)
            {
                handler(this, new ItemEventArgs<TKey, TValue>(key, value));
            }
        }

        private void EmitRemoved(TKey key, TValue value)
        {
            var handler = Removed;
            if(handler != null)
            {
                handler(this, new ItemEventArgs<TKey, TValue>(key, value));
            }
        }

        public CountedDictionary()
        {
            valueEqualityComparer = EqualityComparer<TValue>.Default;
            dictionary = new Dictionary<TKey, Tuple<TValue, uint>>();
        }

        public CountedDictionary(IEqualityComparer<TValue> valueEqualityComparer)
        {
            this.valueEqualityComparer = valueEqualityComparer ?? EqualityComparer<TValue>.Default;
            dictionary = new Dictionary<TKey, Tuple<TValue, uint>>();
        }

        /// <summary>
        /// Null for either comparer falls back to that type's default comparer.
        /// </summary>
        public CountedDictionary(IEqualityComparer<TKey> keyEqualityComparer,
                                 IEqualityComparer<TValue> valueEqualityComparer)
        {
            this.valueEqualityComparer = valueEqualityComparer ?? EqualityComparer<TValue>.Default;
            dictionary = new Dictionary<TKey, Tuple<TValue, uint>>(keyEqualityComparer ?? EqualityComparer<TKey>.Default);
        }

        /// <summary>
        /// For a key already present with an equal value, only the count grows and no event fires.
        /// For example, Add(k, v) three times leaves one entry with count 3 and raises Added once.
        /// A different value under the same key throws ArgumentException and leaves the entry
        /// unchanged.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            Tuple<TValue, uint> existing;
            if(dictionary.TryGetValue(key, out existing))
            {
                if(!valueEqualityComparer.Equals(existing.Item1, value))
                {
                    throw new ArgumentException("Another value has already been added for the same key");
                }
                dictionary[key] = new Tuple<TValue, uint>(existing.Item1, existing.Item2 + 1);
                return;
            }
            dictionary.Add(key, new Tuple<TValue, uint>(value, 1));
            EmitAdded(key, value);
        }

        /// <summary>
        /// Drops one reference rather than the whole entry. It returns true whenever the key
        /// exists, but the entry and the Removed event go only when the count was 1. With count 3,
        /// Remove returns true and leaves count 2.
        /// </summary>
        public bool Remove(TKey key)
        {
            Tuple<TValue, uint> existing;
            if(dictionary.TryGetValue(key, out existing))
            {
                if(existing.Item2 == 1u)
                {
                    dictionary.Remove(key);
                    EmitRemoved(key, existing.Item1);
                    return true;
                }
                dictionary[key] = new Tuple<TValue, uint>(existing.Item1, existing.Item2 - 1);
                return true;
            }
            return false;
        }

        public bool ContainsKey(TKey key)
        {
            return dictionary.ContainsKey(key);
        }

        public ICollection<TKey> Keys { get { return dictionary.Keys; } }

        public bool TryGetValue(TKey key, out TValue value)
        {
            Tuple<TValue, uint> existing;
            if(dictionary.TryGetValue(key, out existing))
            {
                value = existing.Item1;
                return true;
            }
            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Builds a fresh list on each call, so the result is a snapshot that later changes to the
        /// dictionary do not reach.
        /// </summary>
        public ICollection<TValue> Values
        {
            get { return new List<TValue>(dictionary.Select(keyValuePair => keyValuePair.Value.Item1)); }
        }

        public TValue this[TKey key]
        {
            get { return dictionary[key].Item1; }
            // Setting behaves like Add rather than replacing. A new key is added with count 1 and
            // raises Added, an equal value bumps the count, and a different value throws
            // ArgumentException.
            set
            {
                Tuple<TValue, uint> existing;
                if(!dictionary.TryGetValue(key, out existing))
                {
                    dictionary.Add(key, new Tuple<TValue, uint>(value, 1));
                    EmitAdded(key, value);
                    return;
                }
                if(!valueEqualityComparer.Equals(existing.Item1, value))
                {
                    throw new ArgumentException("Another value has already been added for the same key");
                }
                dictionary[key] = new Tuple<TValue, uint>(existing.Item1, existing.Item2 + 1);
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// Takes a snapshot of the key/value pairs before clearing, so Removed can be raised once
        /// for each former entry after the dictionary is already empty. Counts are discarded, so a
        /// key with count 3 still gives only one Removed.
        /// </summary>
        public void Clear()
        {
            var existing =
                new List<KeyValuePair<TKey, TValue>>(
                    dictionary.Select(
                        keyValuePair => new KeyValuePair<TKey, TValue>(keyValuePair.Key, keyValuePair.Value.Item1)));
            dictionary.Clear();
            foreach(var keyValuePair in existing)
            {
                EmitRemoved(keyValuePair.Key, keyValuePair.Value);
            }
        }

        /// <summary>
        /// True only when the key is present and its stored value equals the given one under the
        /// value comparer.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            Tuple<TValue, uint> value;
            if(dictionary.TryGetValue(item.Key, out value) && valueEqualityComparer.Equals(value.Item1, item.Value))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one pair per distinct key, starting at arrayIndex, without counts.
        /// </summary>
        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            foreach(var keyValuePair in dictionary)
            {
                array[arrayIndex] = new KeyValuePair<TKey, TValue>(keyValuePair.Key, keyValuePair.Value.Item1);
                arrayIndex++;
            }
        }

        public int Count { get { return dictionary.Count; } }

        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Works like Remove(key), but only acts when the stored value matches. Otherwise it
        /// returns false and leaves the count alone.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            Tuple<TValue, uint> existing;
            if(dictionary.TryGetValue(item.Key, out existing) && valueEqualityComparer.Equals(existing.Item1, item.Value))
            {
                if(existing.Item2 == 1u)
                {
                    dictionary.Remove(item.Key);
                    EmitRemoved(item.Key, existing.Item1);
                    return true;
                }
                dictionary[item.Key] = new Tuple<TValue, uint>(existing.Item1, existing.Item2 - 1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Yields each key once with its value, hiding the count.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            foreach(var keyValuePair in dictionary)
            {
                yield return new KeyValuePair<TKey, TValue>(keyValuePair.Key, keyValuePair.Value.Item1);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach(var keyValuePair in dictionary)
            {
                yield return new KeyValuePair<TKey, TValue>(keyValuePair.Key, keyValuePair.Value.Item1);
            }
        }
    }
}
