/*
 * Keeps at most one entry for a null key in two fields beside an inner Dictionary, which holds
 * every non-null key. Each keyed member tests the key with TypeHelpers.IsNull and either handles
 * the null slot itself or forwards the call to the inner dictionary. Keys, Values, Count, CopyTo
 * and enumeration join the two stores, and always put the null-key entry first when it exists.
 * KeyEqualityComparer wraps the inner dictionary's comparer so that null keys equal each other and
 * hash to zero, and GetComparer hands that wrapper out. CreateInstance chooses this type only when
 * default(TKey) counts as null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Collections
{
    /// <summary>
    /// A dictionary that allows an explicit null value (unlike <see cref="Dictionary{TKey, TValue}"/>).
    /// If the generic TKey is not nullable, this will act exactly like a <see cref="Dictionary{TKey, TValue}"/>.
    /// The implementation was written in a way such that:
    /// 1) All of the instance members gets delegated to the inner Dictionary, with the few exceptions of:
    ///     * Properties that needs to handle the "nulled key" value, such as: Keys/Values/Count
    ///     * Constructors that receives a comparer use it to create the inner dictionary
    ///     * This dictionary is not supported with non-generic interface IDictionary
    ///     
    /// To make usage of that easier, a static factory method is available, and also the EqualityComparer is Exposed.
    /// </summary>
    public class DictionaryWithNullableKey<TKey, TValue> : IDictionary<TKey, TValue>
    {
        /// <summary>
        /// This flag tells "no null-key entry" apart from "null key mapped to default(TValue)",
        /// which valueForNullKey alone cannot do. Count, Keys, Values, CopyTo and enumeration all
        /// branch on it.
        /// </summary>
        private bool nullKeyHasValue;
        private TValue valueForNullKey;
        private readonly IDictionary<TKey, TValue> innerDictionary;

        /// <summary>
        /// This is read only by GetComparer. The inner dictionary keeps its own comparer and never
        /// receives a null key.
        /// </summary>
        private readonly KeyEqualityComparer equalityComparer;

        #region KeyEqualityComparer class

        private class KeyEqualityComparer : IEqualityComparer<TKey>
        {
            private readonly IEqualityComparer<TKey> innerComparer;

            public KeyEqualityComparer(IEqualityComparer<TKey> innerComparer)
            {
                this.innerComparer = innerComparer;
            }

            /// <summary>
            /// For reference types, ReferenceEquals covers both-null and same-instance. Value-type
            /// arguments are boxed separately, so they fall through to the checks below. A null on
            /// only one side returns false before the inner comparer is called, so that comparer
            /// never sees null.
            /// </summary>
            public bool Equals(TKey x, TKey y)
            {
                // both null or equals reference
                if (ReferenceEquals(x, y))
                {
                    return true;
                }
                if (TypeHelpers.IsNull(x))
                {
                    return TypeHelpers.IsNull(y);
                }
                if (TypeHelpers.IsNull(y))
                {
                    return false;
                }
                return innerComparer.Equals(x, y);
            }

            public int GetHashCode(TKey obj)
            {
                // Every null hashes to 0, which keeps GetHashCode consistent with Equals treating
                // all nulls as equal.
                return TypeHelpers.IsNull(obj) ? 0 : innerComparer.GetHashCode(obj);
            }
        }

        #endregion

        public DictionaryWithNullableKey()
        {
            var inner = new Dictionary<TKey, TValue>();
            innerDictionary = inner;
            equalityComparer = new KeyEqualityComparer(inner.Comparer);
        }

        public DictionaryWithNullableKey(IEqualityComparer<TKey> keyEqualityComparer)
        {
            var inner = new Dictionary<TKey, TValue>(keyEqualityComparer);
            innerDictionary = inner;
            // Wrapping inner.Comparer rather than the argument means a null argument yields the
            // default comparer that Dictionary substitutes for it.
            equalityComparer = new KeyEqualityComparer(inner.Comparer);
        }

        #region Static Methods

        /// <summary>
        /// A null argument fails both casts and gets EqualityComparer&lt;TKey&gt;.Default, as does
        /// any other IDictionary implementation.
        /// </summary>
        public static IEqualityComparer<TKey> GetComparer(IDictionary<TKey, TValue> dictionary)
        {
            var dict = dictionary as Dictionary<TKey, TValue>;
            if (dict != null)
            {
                return dict.Comparer;
            }

            var dwnk = dictionary as DictionaryWithNullableKey<TKey, TValue>;
            if (dwnk != null)
            {
                return dwnk.equalityComparer;
            }

            return EqualityComparer<TKey>.Default;
        }

        /// <summary>
        /// Creates a <see cref="DictionaryWithNullableKey{TKey, TValue}"/> if needed
        /// 
        /// <para>
        /// if <typeparamref name="TKey"/> is nullable, an instance of <see cref="DictionaryWithNullableKey{TKey,TValue}"/> will be created,
        /// otherwise, a plain dictionary (<see cref="Dictionary{TKey,TValue}"/>) will be created.
        /// </para>
        /// </summary>
        public static IDictionary<TKey, TValue> CreateInstance()
        {
            // default(TKey) is null for reference types and Nullable<T>. For a key type such as
            // int, no key can be null, so a plain Dictionary is returned.
            if (TypeHelpers.IsNull(default(TKey)))
            {
                return new DictionaryWithNullableKey<TKey, TValue>();
            }
            return new Dictionary<TKey, TValue>();
        }

        #endregion

        #region Instance Methods

        public void Add(TKey key, TValue value)
        {
            if (TypeHelpers.IsNull(key))
            {
                // This matches Dictionary.Add, so a second Add with a null key throws. The indexer
                // setter instead overwrites the value without checking.
                if (nullKeyHasValue)
                {
                    throw new ArgumentException("An item with the same key already exists");
                }
                valueForNullKey = value;
                nullKeyHasValue = true;
            }
            else
            {
                innerDictionary.Add(key, value);
            }
        }

        public bool ContainsKey(TKey key)
        {
            if (TypeHelpers.IsNull(key))
            {
                return nullKeyHasValue;
            }
            return innerDictionary.ContainsKey(key);
        }

        public ICollection<TKey> Keys
        {
            get
            {
                if (nullKeyHasValue)
                {
                    // When a null key is present, each call builds a new List as a snapshot rather
                    // than a live view. For keys null, "a" and "b", the result is [null, "a",
                    // "b"]. When there is no null entry, the inner live collection is returned
                    // instead.
                    var list = new List<TKey> {default(TKey)};
                    list.AddRange(innerDictionary.Keys);
                    return list;
                }
                return innerDictionary.Keys;
            }
        }

        public bool Remove(TKey key)
        {
            if (TypeHelpers.IsNull(key))
            {
                if (nullKeyHasValue)
                {
                    nullKeyHasValue = false;
                    // Resetting the value means the slot no longer holds the removed value after
                    // it is cleared.
                    valueForNullKey = default(TValue);
                    return true;
                }
                return false;
            }
            return innerDictionary.Remove(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            if (TypeHelpers.IsNull(key))
            {
                if (nullKeyHasValue)
                {
                    value = valueForNullKey;
                    return true;
                }
                value = default(TValue);
                return false;
            }
            return innerDictionary.TryGetValue(key, out value);
        }

        public ICollection<TValue> Values
        {
            get
            {
                if (nullKeyHasValue)
                {
                    var list = new List<TValue> {valueForNullKey};
                    list.AddRange(innerDictionary.Values);
                    return list;
                }
                return innerDictionary.Values;
            }
        }

        public TValue this[TKey key]
        {
            get
            {
                if (TypeHelpers.IsNull(key))
                {
                    if (nullKeyHasValue)
                    {
                        return valueForNullKey;
                    }
                    // A missing null key throws here. A missing non-null key gets whatever the
                    // inner dictionary's indexer throws, which for Dictionary is
                    // KeyNotFoundException.
                    throw new ArgumentOutOfRangeException("key");
                }
                return innerDictionary[key];
            }
            set
            {
                if (TypeHelpers.IsNull(key))
                {
                    valueForNullKey = value;
                    nullKeyHasValue = true;
                    return;
                }
                innerDictionary[key] = value;
            }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            nullKeyHasValue = false;
            valueForNullKey = default(TValue);
            innerDictionary.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            if (TypeHelpers.IsNull(item.Key))
            {
                // Both the key and the value must match. Values are compared with the default
                // TValue comparer, not with any key comparer.
                return nullKeyHasValue && EqualityComparer<TValue>.Default.Equals(item.Value, valueForNullKey);
            }
            return innerDictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            if (nullKeyHasValue)
            {
                // The null entry takes arrayIndex, and the inner entries start at the next slot.
                // For example, with arrayIndex 2 and three inner entries, the null entry goes to 2
                // and the inner ones fill 3 to 5. Bounds are left to array indexing and the inner
                // CopyTo.
                array[arrayIndex] = new KeyValuePair<TKey, TValue>(default(TKey), valueForNullKey);
                ++arrayIndex;
            }
            innerDictionary.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                if (nullKeyHasValue)
                {
                    // The extra one is the null-key slot, which the inner dictionary does not
                    // count.
                    return innerDictionary.Count + 1;
                }
                return innerDictionary.Count;
            }
        }

        public bool IsReadOnly
        {
            get { return innerDictionary.IsReadOnly; }
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            if (TypeHelpers.IsNull(item.Key))
            {
                // This removes the entry only when the stored value also matches under the default
                // TValue comparer, the same test that Contains uses.
                if (nullKeyHasValue && EqualityComparer<TValue>.Default.Equals(valueForNullKey, item.Value))
                {
                    nullKeyHasValue = false;
                    valueForNullKey = default(TValue);
                    return true;
                }
                return false;
            }
            return innerDictionary.Remove(item);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Because this is an iterator, nullKeyHasValue is read on the first MoveNext, not when
            // GetEnumerator is called. The null entry comes first, in the same order as Keys,
            // Values and CopyTo.
            if (nullKeyHasValue)
            {
                yield return new KeyValuePair<TKey, TValue>(default(TKey), valueForNullKey);
            }
            foreach (var item in innerDictionary)
            {
                yield return item;
            }
        }

        /// <summary>
        /// This yields the same sequence for non-generic callers, with each KeyValuePair boxed as
        /// an object.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            if (nullKeyHasValue)
            {
                yield return new KeyValuePair<TKey, TValue>(default(TKey), valueForNullKey);
            }
            foreach (var item in innerDictionary)
            {
                yield return item;
            }
        }

        #endregion
    }
}
