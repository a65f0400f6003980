using System.Collections.Generic;

namespace ZALRIVO.Common.Collections
{
	/// <summary>
	/// A dictionary that can have multiple values for a single key.
	/// </summary>
	/// <typeparam name="TKey">The type of the keys in the dictionary.</typeparam>
	/// <typeparam name="TValue">The type of the values.</typeparam>
	/// <typeparam name="TCollection">The type of the collection of values. The default constructor will be used to add new collections as new values are added for an existing key.</typeparam>
	public class MultiValueDictionary<TKey, TValue, TCollection> : IEnumerable<KeyValuePair<TKey, ICollection<TValue>>> where TCollection : ICollection<TValue>, new()
	{
		/// <summary>
		/// Keys map to the concrete collection type so callers of TryGetValues and
		/// EnumerateKeyValuePairs get TCollection back without a cast.
		/// </summary>
		readonly Dictionary<TKey, TCollection> dictionary;

		/// <summary>
		/// Initializes a new instance of the MultiValueDictionary class that is empty and uses the default equality comparer for the key type.
		/// </summary>
		public MultiValueDictionary()
		{
			dictionary = new Dictionary<TKey, TCollection>();
		}

		/// <summary>
		/// Initializes a new instance of the MultiValueDictionary class that is empty and uses a specified <see cref="IEqualityComparer{TKey}"/>" to compare keys.
		/// </summary>
		/// <param name="keyEqualityComparer">The equality comparer to use when determining how two keys are considered equal.</param>
		public MultiValueDictionary(IEqualityComparer<TKey> keyEqualityComparer)
		{
			dictionary = new Dictionary<TKey, TCollection>(keyEqualityComparer);
		}

		/// <summary>
		/// Adds a value.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value to add.</param>
		public void Add(TKey key, TValue value)
		{
			TCollection values;

			// A key exists only while it has a collection, so a new collection is created on the
			// first value for a key.
			if (!dictionary.TryGetValue(key, out values))
			{
				values = new TCollection();
				dictionary.Add(key, values);
			}

			values.Add(value);
		}

		/// <summary>
		/// Adds a value collection. The values are added to any existing collection that is associated with the key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="values">The collection of values to add.</param>
		public void Add(TKey key, TCollection values)
		{
			TCollection presentValues;

			// When the key is new, the caller's collection instance itself is stored rather than
			// copied, so later changes the caller makes to it show up here. An empty collection
			// added this way leaves a key with no values, which Remove(key, value) never cleans
			// up.
			if (!dictionary.TryGetValue(key, out presentValues))
			{
				dictionary.Add(key, values);
			}
			else
			{
				// The key already has a collection, so the values are copied into it and the
				// passed collection is not kept.
				foreach (var value in values)
				{
					presentValues.Add(value);
				}
			}
		}

		/// <summary>
		/// Adds a collection of values.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="values">The collection of values to add.</param>
		public void Add(TKey key, IEnumerable<TValue> values)
		{
			TCollection presentValues;

			// Unlike the TCollection overload, this always stores a fresh collection, so an empty
			// sequence still creates the key with an empty collection.
			if (!dictionary.TryGetValue(key, out presentValues))
			{
				presentValues = new TCollection();
				dictionary.Add(key, presentValues);
			}

			// Duplicate handling depends on TCollection: a list keeps duplicates, a set drops
			// them.
			foreach (var value in values)
			{
				presentValues.Add(value);
			}
		}

		/// <summary>
		/// Removes a key and all its associated values.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>true if the element is successfully removed; otherwise, false.</returns>
		public bool Remove(TKey key)
		{
			return dictionary.Remove(key);
		}

		/// <summary>
		/// Removes a specific value from a key's value collection.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		/// <returns>true if the element is successfully removed; otherwise, false.</returns>
		public bool Remove(TKey key, TValue value)
		{
			TCollection values;
			if (dictionary.TryGetValue(key, out values))
			{
				// Only the first matching value is removed when TCollection allows duplicates.
				if (values.Remove(value))
				{
					// Dropping the key here means ContainsKey stays false for a key whose last
					// value was removed.
					if (values.Count == 0)
					{
						// value collection is empty, remove the whole key
						dictionary.Remove(key);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Determines whether the dictionary contains the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>True if the dictionary contains the specified key, otherwise false.</returns>
		public bool ContainsKey(TKey key)
		{
			return dictionary.ContainsKey(key);
		}

		/// <summary>
		/// Gets the values that are associated with the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="values">
		/// Returns the collection of values associated with the key if it is found in the
		/// collection; otherwise the returned this parameter is not initialized and no further
		/// changes must be made to the collection.
		/// </param>
		/// <returns>true if the collection contains the specified key; otherwise, false.</returns>
		public bool TryGetValues(TKey key, out TCollection values)
		{
			// The returned collection is the live stored instance, so changes to it change this
			// dictionary directly.
			return dictionary.TryGetValue(key, out values);
		}

		/// <summary>
		/// Enumerates all key-values pairs in the collection.
		/// </summary>
		/// <returns>An enumerable object.</returns>
		public IEnumerable<KeyValuePair<TKey, TCollection>> EnumerateKeyValuePairs()
		{
			// Yields the stored pairs lazily; changing the dictionary while this is enumerated
			// makes the underlying Dictionary enumerator throw.
			foreach (var pair in dictionary)
			{
				yield return pair;
			}
		}

		/// <summary>
		/// Enumerates all values associated with the specified key.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <returns>An enumerable object.</returns>
		public IEnumerable<TValue> Enumerate(TKey key)
		{
			TCollection values;

			// An absent key yields an empty sequence instead of throwing.
			if (dictionary.TryGetValue(key, out values))
			{
				foreach (var value in values)
				{
					yield return value;
				}
			}
		}

		/// <summary>
		/// Enumerates all keys in the collection.
		/// </summary>
		/// <returns>An enumerable object.</returns>
		public IEnumerable<TKey> EnumerateKeys()
		{
			foreach (var key in dictionary.Keys)
			{
				yield return key;
			}
		}

		/// <summary>
		/// Removes all keys and their associated values from the collection.
		/// </summary>
		public void Clear()
		{
			dictionary.Clear();
		}

		/// <summary>
		/// Returns an enumerator over all keys and their value collections.
		/// </summary>
		/// <returns>An enumerator.</returns>
		public IEnumerator<KeyValuePair<TKey, ICollection<TValue>>> GetEnumerator()
		{
			foreach (var keyValue in dictionary)
			{
				// Each value collection is exposed through ICollection<TValue> without a copy, so
				// callers can still change the stored values.
				yield return new KeyValuePair<TKey, ICollection<TValue>>(keyValue.Key, keyValue.Value);
			}
		}

		/// <summary>
		/// The non-generic enumerator yields the same pairs as the generic one, boxed.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			foreach (var keyValue in dictionary)
			{
				yield return new KeyValuePair<TKey, ICollection<TValue>>(keyValue.Key, keyValue.Value);
			}
		}
	}
}
