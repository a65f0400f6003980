using System.Collections.Generic;

namespace ZALRIVO.Common.Collections
{
    /// <summary>
    /// A Dictionary that can hold multiple values per key
    /// </summary>
    /// <typeparam name="TKey">Dictionary Key Type</typeparam>
    /// <typeparam name="TValue">Values Type</typeparam>
    public class MultiValueDictionary<TKey, TValue> : MultiValueDictionary<TKey, TValue, List<TValue>>
    {
        public MultiValueDictionary()
        {
        }

        public MultiValueDictionary(IEqualityComparer<TKey> keyEqualityComparer)
            : base(keyEqualityComparer)
        {
        }

        /// <summary>
        /// Returns the value-list for the specified Key at a specific index.
        /// If the keys was not found in this dictionary, or the list is not longer than the specified index, false is returned
        /// </summary>
        public bool TryGetValue(TKey key, uint index, out TValue value)
        {
            List<TValue> valueList;
            // The index is unsigned, and the Count comparison is done in a wider type, so the cast
            // below stays in range. With three values, index 2 gives the third value and index 3
            // returns false.
            if (TryGetValues(key, out valueList) && valueList.Count > index)
            {
                value = valueList[(int) index];
                return true;
            }
            value = default(TValue);
            return false;
        }
    }
}
