using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.Common.Helpers
{
	/// <summary>
	/// Contains helper classed for manipulating enumerators.
	/// </summary>
	public static class EnumeratorHelper
	{
        /// <summary>
        /// Return an enumerable that returns the specified value a specified number of times
        /// </summary>
        public static IEnumerable<TValue> EnumerateValueMultipleTimes<TValue>(TValue value, uint count)
        {
            for (uint i = 0; i < count; ++i)
            {
                yield return value;
            }
        }
        /// <summary>
        /// Creates an enumerable that contains the specified object, or returns null
        /// if the specified object is null
        /// </summary>
        /// <param name="theObject">The object that will be contained within the returned enumerable, or null if null should be returned</param>
        /// <returns>An enumerable containing the specified object, or null if the specified object is null</returns>
        public static IEnumerable<object> GetEnumerableOrNull(object theObject)
        {
            if (theObject != null)
            {
                return new object[] { theObject };
            }
            return null;
        }

        /// <summary>
        /// Enumerates 'count' number of elements in an enumerable by calling specified function for each one
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(uint count, Func<T> function)
        {
            for (int i = 0; i < count; ++i)
            {
                yield return function();
            }
        }
        /// <summary>
        /// Adds special handling for the first and last elements of an enumerable
        /// </summary>
        /// <typeparam name="T">The type of elements in the enumerable</typeparam>
        /// <param name="enumerable">The enumerable to process</param>
        /// <param name="handleFirstItem">This function will be called with the first element and if it returns 'true' the element will be returned and if it returns 'false' the element will not be returned (and this function will not be called again)</param>
        /// <param name="handleLastItem">This function will be called with the last element</param>
        /// <returns>An enumerable that is identical to <paramref name="enumerable"/> except it uses <paramref name="handleFirstItem"/> and <paramref name="handleLastItem"/> when handling the first and last elements.</returns>
        public static IEnumerable<T> Enumerate<T>(IEnumerable<T> enumerable, Func<T, bool> handleFirstItem, Action<T> handleLastItem)
        {
            // handleLastItem runs only after the caller has enumerated past the last element, so
            // it is skipped if enumeration stops early. It never runs for an empty input.
            using (var enumerator = enumerable.GetEnumerator())
            {
                if (enumerator.MoveNext())
                {
                    T item = enumerator.Current;
                    // For a single-element input, handleLastItem receives that same element, even
                    // if handleFirstItem returned false and the element was not yielded.
                    if (handleFirstItem(item))
                    {
                        yield return item;
                    }
                    while (enumerator.MoveNext())
                    {
                        item = enumerator.Current;
                        yield return item;
                    }
                    // At this point item holds the last element read: the final element, or the
                    // first one when there was only one.
                    handleLastItem(item);
                }
            }
        }

        /// <summary>
        /// Enumerates all items in the enumerable and returns true if all items were equal and false otherwise
        /// </summary>
        public static bool AllValuesAreEqual<T>(IEnumerable<T> enumerable, out uint count, out T value)
        {
            // If the sequence is empty, count is 0, value is default(T), and the result is still
            // true.
            using (var enumerator = enumerable.GetEnumerator())
            {
                count = 0;
                if (enumerator.MoveNext())
                {
                    ++count;
                    value = enumerator.Current;
                    while (enumerator.MoveNext())
                    {
                        ++count;
                        var item = enumerator.Current;
                        // Object.Equals is used, so two nulls compare equal, and types use their
                        // own Equals override.
                        if (!Object.Equals(value, item))
                        {
                            // Reading stops at the first mismatch, so count is then the number of
                            // elements read so far, not the total. For example, [1,1,2,1] returns
                            // false with count 3.
                            return false;
                        }
                    }
                    return true;
                }
                else
                {
                    value = default(T);
                    return true;
                }
            }
        }
        /// <summary>
        /// Enumerates two enumerables and returns the elements in the second enumerable that are not in the first enumerable,
        /// and the indices of items in the second enumerable that are also in the first enumerable.
        /// </summary>
        /// <typeparam name="T">The type of elements in the enumerable parameters</typeparam>
        /// <param name="elementsBefore">The enumerable before the change.  This may be 'null', in which case there are no elements in this enumerable</param>
        /// <param name="elementsAfter">The enumerable after the change.  This may be 'null', in which case there are no elements in this enumerable</param>
        /// <param name="addedElements">will be set to a List of the elements in the <paramref name="elementsAfter"/>
        /// enumerable that are not in the <paramref name="elementsBefore"/> enumerable, in the order
        /// they appear in the <paramref name="elementsAfter"/> enumerable</param>
        /// <param name="removedElementIndices">will be set to a List of integers where each integer value corresponds to
        /// an index of an element in the <paramref name="elementsAfter"/> enumerable that was also present in the
        /// <paramref name="elementsBefore"/> enumerable</param>
        public static void GetEnumerableDeltas<T>(IEnumerable<T> elementsBefore, IEnumerable<T> elementsAfter, out List<T> addedElements, out List<int> removedElementIndices)
        {
            // The HashSet drops duplicates from elementsBefore. Each before-value can match only
            // one after-element, so a repeat in elementsAfter is reported as added. For example,
            // before {a,b} and after [b,c,a,b] give removedElementIndices [0,2] and addedElements
            // [c,b].
            var remaining = elementsBefore != null ? new HashSet<T>(elementsBefore) : new HashSet<T>();

            removedElementIndices = new List<int>();
            addedElements = new List<T>();
            if (elementsAfter != null)
            {
                int i = 0;
                foreach (var item in elementsAfter)
                {
                    // Removing the match keeps one before-value from matching several
                    // after-elements.
                    if (remaining.Contains(item))
                    {
                        remaining.Remove(item);
                        removedElementIndices.Add(i);
                    }
                    else
                    {
                        addedElements.Add(item);
                    }
                    // i counts every element of elementsAfter, matched or not, so the indices
                    // refer to positions in elementsAfter.
                    ++i;
                }
            }
        }
        /// <summary>
        /// Enumerates two enumerables and returns the elements and indices of elements in the second enumerable that are not in the first enumerable,
        /// and the indices of items in the second enumerable that are also in the first enumerable.
        /// </summary>
        /// <typeparam name="T">The type of elements in the enumerable parameters</typeparam>
        /// <param name="elementsBefore">The enumerable before the change.  This may be 'null', in which case there are no elements in this enumerable</param>
        /// <param name="elementsAfter">The enumerable after the change.  This may be 'null', in which case there are no elements in this enumerable</param>
        /// <param name="addedElements">will be set to a List of Tuple's where the first item in the tuple is
        /// the index in the <paramref name="elementsAfter"/> enumerable and the second
        /// item is the item in the <paramref name="elementsAfter"/> enumerable.  The items in the list are sorted
        /// in order of ascending index value</param>
        /// <param name="removedElementIndices">will be set to a List of integers where each integer value corresponds to
        /// an index of an element in the <paramref name="elementsAfter"/> enumerable that was also present in the
        /// <paramref name="elementsBefore"/> enumerable</param>
        public static void GetEnumerableDeltas<T>(IEnumerable<T> elementsBefore, IEnumerable<T> elementsAfter, out List<Tuple<int, T>> addedElements, out List<int> removedElementIndices)
        {
            // Same matching as the list overload, but each added element carries its index. For
            // example, before {a,b} and after [b,c,a] give removedElementIndices [0,2] and
            // addedElements [(1,c)].
            var remaining = elementsBefore != null ? new HashSet<T>(elementsBefore) : new HashSet<T>();

            removedElementIndices = new List<int>();
            addedElements = new List<Tuple<int,T>>();
            if (elementsAfter != null)
            {
                int i = 0;
                foreach (var item in elementsAfter)
                {
                    if (remaining.Contains(item))
                    {
                        remaining.Remove(item);
                        removedElementIndices.Add(i);
                    }
                    else
                    {
                        addedElements.Add(new Tuple<int, T>(i, item));
                    }
                    ++i;
                }
            }
        }
        /// <summary>
        /// Enumerates two enumerables and sets 'addedElements' to the elements in the
        /// <paramref name="elementsAfter"/>  enumerable that are not in the
        /// <paramref name="elementsBefore"/> enumerable and sets 'removedElementIndices'
        /// to the elements in the <paramref name="elementsBefore"/> enumerable that are
        /// not in the <paramref name="elementsAfter"/> enumerable.
        /// </summary>
        /// <typeparam name="T">The type of elements in the enumerable parameters</typeparam>
        /// <param name="elementsBefore">The enumerable before the change.  This may be 'null', in which case there are no elements in this enumerable</param>
        /// <param name="elementsAfter">The enumerable after the change.  This may be 'null', in which case there are no elements in this enumerable</param>
        /// <param name="addedElements">Will be set to a List of the elements in the <paramref name="elementsAfter"/>
        /// enumerable that were not in the <paramref name="elementsBefore"/> enumerable</param>
        /// <param name="removedElements">Will be set to a HashSet of the elements in the <paramref name="elementsBefore"/>
        /// enumerable that are not in the <paramref name="elementsAfter"/> enumerable</param>
        /// <returns>Returns 'true' if any added or removed elements were found</returns>
        public static bool GetEnumerableDeltas<T>(IEnumerable<T> elementsBefore, IEnumerable<T> elementsAfter, out List<T> addedElements, out HashSet<T> removedElements)
        {
            // The set starts as all before-values, and each matching after-value is removed from
            // it. Whatever is left was removed. For example, before [a,b] and after [b,c] give
            // added [c], removed {a}, and the result true.
            removedElements = elementsBefore != null ? new HashSet<T>(elementsBefore) : new HashSet<T>();

            addedElements = new List<T>();
            if (elementsAfter != null)
            {
                foreach (var item in elementsAfter)
                {
                    if (removedElements.Contains(item))
                    {
                        removedElements.Remove(item);
                    }
                    else
                    {
                        addedElements.Add(item);
                    }
                }
            }

            // This returns false only when both outputs are empty. Re-ordering alone, or a changed
            // duplicate count that still matches one element, does not count as a change.
            return ((addedElements.Count > 0) || (removedElements.Count > 0));
        }
        /// <summary>
        /// Enumerates two enumerables and sets 'addedElements' to the elements in the
        /// <paramref name="elementsAfter"/>  enumerable that are not in the
        /// <paramref name="elementsBefore"/> enumerable, sets 'removedElements'
        /// to the elements in the <paramref name="elementsBefore"/> enumerable that are
        /// not in the <paramref name="elementsAfter"/> enumerable and sets 'remainingElements'
        /// to the elements that are in both enumerables.
        /// </summary>
        /// <typeparam name="T">The type of elements in the enumerable parameters</typeparam>
        /// <param name="elementsBefore">The enumerable before the change.  This may be 'null', in which case there are no elements in this enumerable</param>
        /// <param name="elementsAfter">The enumerable after the change.  This may be 'null', in which case there are no elements in this enumerable</param>
        /// <param name="addedElements">Will be set to a List of the elements in the <paramref name="elementsAfter"/>
        /// enumerable that were not in the <paramref name="elementsBefore"/> enumerable</param>
        /// <param name="removedElements">Will be set to a HashSet of the elements in the <paramref name="elementsBefore"/>
        /// enumerable that are not in the <paramref name="elementsAfter"/> enumerable</param>
        /// <param name="remainingElements">Will be set to a HashSet of the elements that are in both the
        /// <paramref name="elementsBefore"/> and the <paramref name="elementsAfter"/> enumerables</param>
        /// <returns>Returns 'true' if any added or removed elements were found</returns>
        public static bool GetEnumerableDeltas<T>(IEnumerable<T> elementsBefore, IEnumerable<T> elementsAfter, out List<T> addedElements, out HashSet<T> removedElements, out HashSet<T> remainingElements)
        {
            // remainingElements receives each value that matched, once per value, since matches
            // are taken out of removedElements as they are found.
            remainingElements = new HashSet<T>();
            removedElements = elementsBefore != null ? new HashSet<T>(elementsBefore) : new HashSet<T>();
            addedElements = new List<T>();
            if (elementsAfter != null)
            {
                foreach (var item in elementsAfter)
                {
                    if (removedElements.Contains(item))
                    {
                        removedElements.Remove(item);
                        remainingElements.Add(item);
                    }
                    else
                    {
                        addedElements.Add(item);
                    }
                }
            }

            return ((addedElements.Count > 0) || (removedElements.Count > 0));
        }
        /// <summary>
        /// Enumerates two enumerables and sets 'addedElements' to the elements in the
        /// <paramref name="elementsAfter"/>  enumerable that are not in the
        /// <paramref name="elementsBefore"/> enumerable and sets 'removedElementIndices'
        /// to the elements in the <paramref name="elementsBefore"/> enumerable that are
        /// not in the <paramref name="elementsAfter"/> enumerable.  In the output parameters,
        /// the 'addedElements' will also have the index of the element in the elementsAfter
        /// enumerable - the first item in the 'addedElements' tuples is the index and the second
        /// item is the element itself.
        /// </summary>
        /// <typeparam name="T">The type of elements in the enumerable parameters</typeparam>
        /// <param name="elementsBefore">The enumerable before the change.  This may be 'null', in which case there are no elements in this enumerable</param>
        /// <param name="elementsAfter">The enumerable after the change.  This may be 'null', in which case there are no elements in this enumerable</param>
        /// <param name="addedElements">Will be set to a List of the elements in the <paramref name="elementsAfter"/>
        /// enumerable that were not in the <paramref name="elementsBefore"/> enumerable along with the index of
        /// this element in the <paramref name="elementsAfter"/> enumerable - the first item in this tuple
        /// will be the index and the second item the element itself</param>
        /// <param name="removedElements">Will be set to a HashSet of the elements in the <paramref name="elementsBefore"/>
        /// enumerable that are not in the <paramref name="elementsAfter"/> enumerable</param>
        public static void GetEnumerableDeltas<T>(IEnumerable<T> elementsBefore, IEnumerable<T> elementsAfter, out List<Tuple<int, T>> addedElements, out HashSet<T> removedElements)
        {
            // Same matching as the HashSet overload. Indices are positions in elementsAfter,
            // counted over every element.
            removedElements = elementsBefore != null ? new HashSet<T>(elementsBefore) : new HashSet<T>();
            addedElements = new List<Tuple<int, T>>();
            if (elementsAfter != null)
            {
                int i = 0;
                foreach (var item in elementsAfter)
                {
                    if (removedElements.Contains(item))
                    {
                        removedElements.Remove(item);
                    }
                    else
                    {
                        addedElements.Add(new Tuple<int, T>(i, item));
                    }
                    ++i;
                }
            }
        }
        /// <summary>
        /// Applies a set of added elements and indices of removed elements to a list, modifying the list
        /// </summary>
        public static void ApplyEnumerableDeltas<T>(List<T> list, List<Tuple<int, T>> addedElements, List<int> removedElementIndices)
        {
            // Removals are applied from the highest index down, so each index refers to a
            // position in the list as it was before any removal.
            foreach (var index in removedElementIndices.OrderByDescending(x => x))
            {
                list.RemoveAt(index);
            }
            // Insertions run after all removals, in list order. Each index is used against the
            // list as it stands at that moment, so ascending indices rebuild the after-order.
            foreach (var tuple in addedElements)
            {
                list.Insert(tuple.Item1, tuple.Item2);
            }
        }
        /// <summary>
        /// Applies a set of added elements and a set of removed elements to a list, modifying the list
        /// </summary>
        public static void ApplyEnumerableDeltas<T>(List<T> list, List<Tuple<int, T>> addedElements, HashSet<T> removedElements)
        {
            // List.Remove deletes only the first equal element for each value in the set.
            foreach (var item in removedElements)
            {
                list.Remove(item);
            }
            foreach (var tuple in addedElements)
            {
                list.Insert(tuple.Item1, tuple.Item2);
            }
        }

        /// <summary>
        /// Enumerates a collection by returning a specified first element (separately from the rest of collection) and then the remaining items
        /// from another collection
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(T firstItem, IEnumerable<T> otherItems)
        {
            yield return firstItem;
            foreach (var item in otherItems)
            {
                yield return item;
            }
        }
        /// <summary>
        /// Enumerates a collection by returning its first items and then the specified last item in it (last item is separated from rest of the enumerated collection)
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(IEnumerable<T> otherItems, T lastItem)
        {
            foreach (var item in otherItems)
            {
                yield return item;
            }
            yield return lastItem;
        }

        /// <summary>
        /// Enumerates multiple enumerables.  First items of the first enumerable are returned, then items of the second enumerable, etc.
        /// Null enumerable elements are ignored
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(params IEnumerable<T>[] enumerables)
        {
            // Only null entries inside the array are skipped.
            foreach (var enumerable in enumerables)
            {
                if (enumerable != null)
                {
                    foreach (var element in enumerable)
                    {
                        yield return element;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates all elements in <paramref name="sourceValues"/> enumerable and returns the elements
        /// processed by <paramref name="conversionFunction"/>
        /// </summary>
        public static IEnumerable<TDestination> EnumerateWithConversion<TSource,TDestination>(IEnumerable<TSource> sourceValues, Func<TSource, TDestination> conversionFunction)
        {
            // Because this is an iterator, the null check and its ArgumentNullException happen on
            // the first MoveNext, not at the call.
            if (conversionFunction != null)
            {
                foreach (var value in sourceValues)
                {
                    yield return conversionFunction(value);
                }
            }
            else
            {
                throw new ArgumentNullException("conversionFunction");
            }
        }

        /// <summary>
        /// Returns an enumerable of tuples that is the combination of the two enumerables.  If the total
        /// number of items in enumerable0 and enumerable1 don't match, an exception will be thrown
        /// </summary>
        public static IEnumerable<Tuple<T0, T1>> EnumerateTuples<T0, T1>(IEnumerable<T0> enumerable0, IEnumerable<T1> enumerable1)
        {
            using (var enumerator0 = enumerable0.GetEnumerator())
            {
                using (var enumerator1 = enumerable1.GetEnumerator())
                {
                    while (enumerator0.MoveNext())
                    {
                        // The exception is raised during enumeration, after all matching pairs
                        // have been yielded. A caller that stops early never sees it.
                        if (!enumerator1.MoveNext())
                        {
                            throw new ArgumentException("Number of elements in enumerable0 doesn't match number of elements in enumerable1");
                        }
                        yield return new Tuple<T0, T1>(enumerator0.Current, enumerator1.Current);
                    }
                    // This extra MoveNext finds a longer enumerable1 only after enumerable0 is
                    // exhausted.
                    if (enumerator1.MoveNext())
                    {
                        throw new ArgumentException("Number of elements in enumerable0 doesn't match number of elements in enumerable1");
                    }
                }
            }
        }
        /// <summary>
        /// Returns an enumerable of tuples that is the combination of the two enumerables.  If the total
        /// number of items in enumerable0 and enumerable1 don't match, an exception will be thrown
        /// </summary>
        /// <param name="name0">The name of enumerable0 that will be used in the exception message if thrown</param>
        /// <param name="name1">The name of enumerable1 that will be used in the exception message if thrown</param>
        public static IEnumerable<Tuple<T0, T1>> EnumerateTuples<T0, T1>(string name0, IEnumerable<T0> enumerable0, string name1, IEnumerable<T1> enumerable1)
        {
            using (var enumerator0 = enumerable0.GetEnumerator())
            {
                using (var enumerator1 = enumerable1.GetEnumerator())
                {
                    // Same pairing as the unnamed overload. The names appear only in the exception
                    // message.
                    while (enumerator0.MoveNext())
                    {
                        if (!enumerator1.MoveNext())
                        {
                            throw new ArgumentException(name0 + " enumerator and " + name1 + " enumerator don't enumerate the same number of elements.");
                        }
                        yield return new Tuple<T0, T1>(enumerator0.Current, enumerator1.Current);
                    }
                    if (enumerator1.MoveNext())
                    {
                        throw new ArgumentException(name0 + " enumerator and " + name1 + " enumerator don't enumerate the same number of elements.");
                    }
                }
            }
        }
        /// <summary>
        /// Enumerates a collection backwards
        /// </summary>
        public static IEnumerable<T> EnumerateReverse<T>(IList<T> collection)
        {
            // Count is read once, before the first yield, so later changes to the collection's
            // length are not seen by this loop.
            int n = collection.Count;
            for (int i = n - 1; i >= 0; --i)
            {
                yield return collection[i];
            }
        }
        /// <summary>
        /// Enumerates a collection within a specified range, in ascending order.  The indexes can be in any order - this will enumerate from the lower value to the higher value.
        /// </summary>
        public static IEnumerable<T> Enumerate<T>(IList<T> collection, int firstIndex, int lastIndex)
		{
			// Both bounds are inclusive after the swap. For example, (5,2) yields items 2,3,4,5 in
			// that order.
			if (firstIndex > lastIndex)
			{
				int x = firstIndex;
				firstIndex = lastIndex;
				lastIndex = x;
			}
			for (int i = firstIndex; i <= lastIndex; ++i)
			{
				yield return collection[i];
			}
		}
		/// <summary>
		/// Returns the first item in an IEnumerable if it has any elements.  If the IEnumerable is empty, this returns false
		/// </summary>
		public static bool GetFirst<T>(IEnumerable<T> enumerable, out T result)
		{
			// This returns from inside foreach, which disposes the enumerator after reading only
			// the first element.
			foreach (var item in enumerable)
			{
				result = item;
				return true;
			}
			result = default(T);
			return false;
		}

        /// <summary>
        /// Enumerates an enumerable containing a single element
        /// </summary>
        public static IEnumerable<T> EnumerateSingleElement<T>(T element)
        {
            yield return element;
        }
		/// <summary>
		/// Enumerates an enumerable containing the specified elements
		/// </summary>
		public static IEnumerable<T> Enumerate<T>(params T[] elements)
		{
			foreach (var element in elements)
			{
				yield return element;
			}
		}
		/// <summary>
		/// Enumerates an enumerable and returns its elements
		/// </summary>
		public static IEnumerable<T> EnumerateEnumerable<T>(this IEnumerable<T> enumerable)
		{
			foreach (var element in enumerable)
			{
				yield return element;
			}
		}
        /// <summary>
        ///Enumerates two collections whose sorted orders are maintained
        /// </summary>
        public static IEnumerable<T> EnumerateMergedSorted<T>(IEnumerable<T> enumerable1, IEnumerable<T> enumerable2, Comparison<T> comparison)
        {
            using (var enumerator1 = enumerable1.GetEnumerator())
            using (var enumerator2 = enumerable2.GetEnumerator())
            {
                bool success1 = enumerator1.MoveNext();
                bool success2 = enumerator2.MoveNext();
                while (success1 && success2)
                {
                    var item1 = enumerator1.Current;
                    var item2 = enumerator2.Current;
                    // The comparison is strict, so on a tie the item from enumerable2 is returned
                    // first. For example, [1,3] and [1,2] give 1 (from enumerable2), then 1, 2, 3.
                    if (comparison(item1, item2) < 0)
                    {
                        yield return item1;
                        success1 = enumerator1.MoveNext();
                    }
                    else
                    {
                        yield return item2;
                        success2 = enumerator2.MoveNext();
                    }
                }
                // At most one of the two inputs still has items here. do/while is used because
                // Current already holds an unread item.
                if (success1)
                {
                    do
                    {
                        yield return enumerator1.Current;
                    } while (enumerator1.MoveNext());
                }
                if (success2)
                {
                    do
                    {
                        yield return enumerator2.Current;
                    } while (enumerator2.MoveNext());
                }
            }
        }
        /// <summary>
        /// Enumerates the specified enumerable and, if lastValue is an element of the enumerable, moves it
        /// to the front of the enumerable.  A custom equality comparer can be passed to be used
        /// when determining equality of lastValue and the enumerable items, or null for the default equality comparer.
        /// </summary>
        public static IEnumerable<TValue> EnumerateWithFirstValue<TValue>(TValue lastValue, IEnumerable<TValue> values, IEqualityComparer<TValue> valueEqualityComparer = null)
        {
            if (valueEqualityComparer == null)
            {
                valueEqualityComparer = EqualityComparer<TValue>.Default;
            }
            // The whole input is copied to an array on the first MoveNext, so values is enumerated
            // exactly once, and before anything is yielded.
            var valuesArray = values.ToArray();
            var count = valuesArray.Length;
            var firstValueIndex = ArrayHelper.IndexOf(valuesArray, lastValue, valueEqualityComparer);
            if (firstValueIndex >= 0)
            {
                // The argument is yielded, not the stored element. With a custom comparer these
                // can differ. Only the first match moves; later equal items stay in place. For
                // example, lastValue b with [a,b,c,b] gives b,a,c,b.
                yield return lastValue;
                for (int i = 0; i < firstValueIndex; ++i)
                {
                    yield return valuesArray[i];
                }
                for (int i = firstValueIndex + 1; i < count; ++i)
                {
                    yield return valuesArray[i];
                }
            }
            else
            {
                // Value isn't in the collection
                foreach (var value in valuesArray)
                {
                    yield return value;
                }
            }
        }
        /// <summary>
        /// Enumerates the specified enumerable and, if firstValue is an element of the enumerable, moves it
        /// to the end of the enumerable.  A custom equality comparer can be passed to be used
        /// when determining equality of firstValue and the enumerable items, or null for the default equality comparer.
        /// </summary>
        public static IEnumerable<TValue> EnumerateWithLastValue<TValue>(TValue firstValue, IEnumerable<TValue> values, IEqualityComparer<TValue> valueEqualityComparer = null)
        {
            if (valueEqualityComparer == null)
            {
                valueEqualityComparer = EqualityComparer<TValue>.Default;
            }
            var valuesArray = values.ToArray();
            var count = valuesArray.Length;
            // As above, only the first match moves, and the argument itself is yielded last. For
            // example, firstValue b with [a,b,c,b] gives a,c,b,b.
            var firstValueIndex = ArrayHelper.IndexOf(valuesArray, firstValue, valueEqualityComparer);
            if (firstValueIndex >= 0)
            {
                for (int i = 0; i < firstValueIndex; ++i)
                {
                    yield return valuesArray[i];
                }
                for (int i = firstValueIndex + 1; i < count; ++i)
                {
                    yield return valuesArray[i];
                }
                yield return firstValue;
            }
            else
            {
                // Value isn't in the collection
                foreach (var value in valuesArray)
                {
                    yield return value;
                }
            }
        }

        /// <summary>
        /// Enumerates all unsigned integers from start through end.  If start>end, will enumerate downward
        /// from start through end
        /// </summary>
        public static IEnumerable<uint> EnumerateUnsignedIntegers(uint start, uint end)
        {
            if (start <= end)
            {
                // In the upward case, both start and end are included.
                for (uint i = start; i <= end; ++i)
                {
                    yield return i;
                }
            }
            else
            {
                // The count of values in the downward case includes both ends. For example, start
                // 5 and end 2 give 4 values: 5,4,3,2.
                uint endOffsetBy = start - end + 1;
                for (uint offset = 0; offset < endOffsetBy; ++offset)
                {
                    yield return start - offset;
                }
            }
        }

        /// <summary>
        /// Enumerates two enumerables of tuples and returns tuples with items back-to-back.  If the number of items in enuemrable of
        /// type T1 is larger, null is returned as items of type T2 until all tuples are returned
        /// </summary>
        public static IEnumerable<Tuple<T1, T2>> EnumerateTuplesFillWithNull<T1, T2>(IEnumerable<T1> enumerable1, IEnumerable<T2> enumerable2)
            where T1 : class
            where T2 : class
        {
            // The enumerators are disposed by hand rather than with using, because enumerator2 may
            // be disposed and set to null partway through. The finally block then disposes only
            // those still held.
            IEnumerator<T1> enumerator1 = null;
            IEnumerator<T2> enumerator2 = null;
            try
            {
                enumerator1 = enumerable1.GetEnumerator();
                enumerator2 = enumerable2.GetEnumerator();
                while (enumerator1.MoveNext())
                {
                    var current1 = enumerator1.Current;
                    if (enumerator2.MoveNext())
                    {
                        yield return new Tuple<T1, T2>(current1, enumerator2.Current);
                    }
                    else
                    {
                        // When enumerable2 runs out first, this pairs the current T1 item with
                        // null. It then leaves enumerator2 null so the tail loop below pads the
                        // remaining T1 items.
                        yield return new Tuple<T1, T2>(current1, null);
                        enumerator2.Dispose();
                        enumerator2 = null;
                        break;
                    }
                }
                // A non-null enumerator2 means enumerable1 was exhausted first, so the leftover T2
                // items are paired with null. For example, [x] and [p,q] give (x,p),(null,q).
                if (enumerator2 != null)
                {
                    while (enumerator2.MoveNext())
                    {
                        yield return new Tuple<T1, T2>(null, enumerator2.Current);
                    }
                }
                else
                {
                    while (enumerator1.MoveNext())
                    {
                        yield return new Tuple<T1, T2>(enumerator1.Current, null);
                    }
                }
            }
            finally
            {
                if (enumerator1 != null)
                {
                    enumerator1.Dispose();
                }
                if (enumerator2 != null)
                {
                    enumerator2.Dispose();
                }
            }
        }
	}
}
