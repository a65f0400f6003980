/*
 * Keeps a per-item count in a dictionary so the same item can be added many times, and tracks the
 * highest count seen. Adding raises an item's count or inserts it at 1, and removing lowers the
 * count. Depending on a constructor flag, an item that reaches zero is either dropped from the
 * dictionary or kept with count 0. Subclasses can hook OnItemAdded, OnItemCountBecameZero and
 * OnItemRemoved, which fire only on those transitions. Membership, Count and enumeration see
 * distinct items, and with the keep-at-zero option they include items whose count is 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRIVO.Common.Collections
{
    public class CountedHashSet<T> : ISet<T>
    {
        private delegate bool RemoveInternalFunctionDelegate(T item);

        /// <summary>
        /// Chosen once in the constructor from removeItemWhenCountIsZero, so every RemoveInternal
        /// call goes to the same strategy for the set's whole lifetime.
        /// </summary>
        private readonly RemoveInternalFunctionDelegate removeInternalFunction;
        private readonly Dictionary<T, int> data;
        /// <summary>
        /// Cached largest count. Null means the cache is stale, and MaxCount rescans all counts on
        /// its next read.
        /// </summary>
        private int? maxCount;

        public int MaxCount
        {
            // Rescans in one pass only when the cache has been invalidated. With an empty
            // dictionary the result is 0.
            get
            {
                if(maxCount.HasValue)
                {
                    return maxCount.Value;
                }
                maxCount = 0;
                foreach(var value in data.Values)
                {
                    if(maxCount < value)
                    {
                        maxCount = value;
                    }
                }
                return maxCount.Value;
            }
        }

        /// <summary>
        /// Defaults to dropping items once their count reaches zero.
        /// </summary>
        public CountedHashSet()
            : this(true)
        {
        }

        public CountedHashSet(bool removeItemWhenCountIsZero)
        {
            data = new Dictionary<T, int>();
            if(removeItemWhenCountIsZero)
            {
                removeInternalFunction = RemoveInternalRemovingOnCountZero;
            }
            else
            {
                removeInternalFunction = RemoveInternalWithoutRemovingOnCountZero;
            }
        }

        public CountedHashSet(IEqualityComparer<T> comparer)
            : this(comparer, true)
        {
        }

        public CountedHashSet(IEqualityComparer<T> comparer, bool removeItemWhenCountIsZero)
        {
            data = new Dictionary<T, int>(comparer);
            if(removeItemWhenCountIsZero)
            {
                removeInternalFunction = RemoveInternalRemovingOnCountZero;
            }
            else
            {
                removeInternalFunction = RemoveInternalWithoutRemovingOnCountZero;
            }
        }

        /// <summary>
        /// Does a linear scan over all items. With a count of 0 it finds only items kept by the
        /// keep-at-zero option.
        /// </summary>
        public IEnumerable<T> EnumerateItemsWithCount(int count)
        {
            foreach(var keyValuePair in data)
            {
                if(keyValuePair.Value == count)
                {
                    yield return keyValuePair.Key;
                }
            }
        }

        /// <summary>
        /// Returns true only when the item was new. While the cache is null, the lifted comparison
        /// maxCount &lt; count is false, so the cache stays null and MaxCount recomputes it later.
        /// For example, adding "a" twice gives count 2 and raises maxCount from 1 to 2, and only
        /// the first add calls OnItemAdded.
        /// </summary>
        protected bool AddInternal(T item)
        {
            int count;
            if(data.TryGetValue(item, out count))
            {
                count++;
                data[item] = count;
                if(maxCount < count)
                {
                    maxCount = count;
                }
                return false;
            }
            data.Add(item, 1);
            if(maxCount < 1)
            {
                maxCount = 1;
            }
            OnItemAdded(item);
            return true;
        }

        protected bool RemoveInternal(T item)
        {
            return removeInternalFunction(item);
        }

        /// <summary>
        /// Ignores items already at 0, so counts never go negative. When the count being lowered
        /// equals the cached maximum, the cache is cleared because another item may now hold the
        /// maximum. It returns true only on the step to zero, where the item stays in the
        /// dictionary with count 0. A decrement from 3 to 2 returns false.
        /// </summary>
        protected bool RemoveInternalWithoutRemovingOnCountZero(T item)
        {
            int count;
            if(data.TryGetValue(item, out count) && count > 0)
            {
                if(count == maxCount)
                {
                    maxCount = null;
                }
                count--;
                if(count == 0)
                {
                    data[item] = count;
                    OnItemCountBecameZero(item);
                    return true;
                }
                data[item] = count;
            }
            return false;
        }

        /// <summary>
        /// Uses the same decrement rule, but on the step to zero the item leaves the dictionary.
        /// OnItemCountBecameZero runs before OnItemRemoved, and only that step returns true.
        /// </summary>
        protected bool RemoveInternalRemovingOnCountZero(T item)
        {
            int count;
            if(data.TryGetValue(item, out count))
            {
                if(count == maxCount)
                {
                    maxCount = null;
                }
                count--;
                if(count == 0)
                {
                    data.Remove(item);
                    OnItemCountBecameZero(item);
                    OnItemRemoved(item);
                    return true;
                }
                data[item] = count;
            }
            return false;
        }

        protected virtual void OnItemAdded(T item)
        {
        }

        protected virtual void OnItemRemoved(T item)
        {
        }
        protected virtual void OnItemCountBecameZero(T item)
        {
        }

        public bool Add(T item)
        {
            return AddInternal(item);
        }

        public void ExceptWith(IEnumerable<T> other)
        {
            throw new NotImplementedException();
        }

        public void IntersectWith(IEnumerable<T> other)
        {
            throw new NotImplementedException();
        }

        public bool IsProperSubsetOf(IEnumerable<T> other)
        {
            throw new NotImplementedException();
        }

        public bool IsProperSupersetOf(IEnumerable<T> other)
        {
            throw new NotImplementedException();
        }

        public bool IsSubsetOf(IEnumerable<T> other)
        {
            throw new NotImplementedException();
        }

        public bool IsSupersetOf(IEnumerable<T> other)
        {
            throw new NotImplementedException();
        }

        public bool Overlaps(IEnumerable<T> other)
        {
            throw new NotImplementedException();
        }

        public bool SetEquals(IEnumerable<T> other)
        {
            throw new NotImplementedException();
        }

        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Adds each element once per occurrence, so duplicates in other increase counts.
        /// </summary>
        public void UnionWith(IEnumerable<T> other)
        {
            foreach(var item in other)
            {
                AddInternal(item);
            }
        }

        void ICollection<T>.Add(T item)
        {
            AddInternal(item);
        }

        /// <summary>
        /// Resets the cache to 0 to match the empty dictionary, and no removal hooks are called.
        /// </summary>
        public void Clear()
        {
            data.Clear();
            maxCount = 0;
        }

        /// <summary>
        /// Checks key presence, not count, so an item kept at count 0 is still reported as
        /// contained.
        /// </summary>
        public bool Contains(T item)
        {
            return data.ContainsKey(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        public int Count { get { return data.Count; } }

        public bool IsReadOnly { get { return false; } }

        public bool Remove(T item)
        {
            return RemoveInternal(item);
        }

        /// <summary>
        /// Yields each distinct item once, regardless of its count.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return data.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return data.Keys.GetEnumerator();
        }
    }
}
