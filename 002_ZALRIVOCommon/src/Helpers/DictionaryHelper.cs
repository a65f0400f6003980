/*
 * Static helpers for Dictionary that treat a null dictionary as having no entries, so a dictionary
 * need not be created until something is first added. Mutating helpers either take the dictionary
 * by ref or return it, and the caller must store that result back, because it may be a newly
 * created dictionary or null. Removals that leave a dictionary empty hand back null, so null and
 * empty both mean "no entries". Besides flat dictionaries, it handles multimaps (a key mapped to a
 * collection of items) and two-level dictionaries keyed by a primary and a secondary key. On
 * removal it drops emptied inner containers, and it sets the outer dictionary to null once that is
 * empty too. The enumerators are iterator methods, so their null checks run on the first MoveNext,
 * not at call time.
 */
namespace ZALRIVO.Common.Helpers {

	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class DictionaryHelper {
		/// <summary>
		/// Pairs are added one by one with Add, so a key already present, or repeated in the input,
		/// throws partway through and leaves the earlier pairs added.
		/// </summary>
		public static void AddRange<TKey, TValue>(IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> keyValuePairs)
{
			foreach (var keyValuePair in keyValuePairs)
				dictionary.Add(keyValuePair.Key, keyValuePair.Value);
		}
		
		/// <summary>
		/// Because this is an extension method, calling it on a null dictionary is a static call
		/// that returns 0 instead of throwing.
		/// </summary>
		public static UInt32 GetCount<TKey, TValue>(this Dictionary<TKey, TValue> dictionary) {
			if (dictionary != null)
				return (UInt32)dictionary.Count;
			return 0;
		}
		
		/// <summary>
		/// Remove runs before Add, so an oldKey equal to newKey works. If oldKey is absent, nothing
		/// changes. If a different newKey is already present, Add throws after oldKey has already
		/// been removed.
		/// </summary>
		public static Dictionary<TKey, TValue> ReplaceKey<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey oldKey, TKey newKey) {
			if (dictionary != null) {
				TValue value;
				if (dictionary.TryGetValue(oldKey, out value)) {
					dictionary.Remove(oldKey);
					dictionary.Add(newKey, value);
				}
				return dictionary;
			}
			return null;
		}

		/// <summary>
		/// Adds the value if the key is not yet contained, creating the dictionary when needed.
		/// </summary>
		/// <returns><see langword="true"/> if the value was added.</returns>
		public static Boolean TryAdd<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, TKey key, TValue value) {
			// The ref parameter lets the caller's variable receive the newly created dictionary.
			if (dictionary == null) {
				dictionary = new Dictionary<TKey, TValue> {
					{ key, value }
				};
				return true;
			}
			// An existing key keeps its current value, and false is returned.
			if (!dictionary.ContainsKey(key)) {
				dictionary.Add(key, value);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// A duplicate key throws, as with Dictionary.Add. For a null input, a new dictionary is
		/// returned that the caller must assign.
		/// </summary>
		public static Dictionary<TKey, TValue> Add<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key, TValue value) {
			if (dictionary != null) {
				dictionary.Add(key, value);
				return dictionary;
			} else {
				return new Dictionary<TKey, TValue> {
					{ key, value }
				};
			}
		}

		/// <summary>
		/// Removes the item from dictionary.
		/// </summary>
		/// <returns><see langword="false"/> if <paramref name="key"/> was not found.</returns>
		public static Boolean TryRemove<TKey, TValue>(ref Dictionary<TKey, TValue> dictionary, TKey key) {
			// When the last entry is removed, the caller's variable is set to null to keep
			// null-for-empty. Example: removing "a" from {a:1} returns true and leaves the
			// variable null.
			if (dictionary != null) {
				if (dictionary.Remove(key)) {
					if (dictionary.Count == 0)
						dictionary = null;
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// This is the strict variant: a null dictionary throws ArgumentNullException and a missing
		/// key throws ArgumentException. An emptied dictionary comes back as null.
		/// </summary>
		public static Dictionary<TKey, TValue> Remove<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key) {
			if (dictionary != null) {
				if (dictionary.Remove(key)) {
					return dictionary.Count == 0 ? null : dictionary;
				}
				throw new ArgumentException("Invalid key");
			}
			throw new ArgumentNullException("dictionary");
		}

		/// <summary>
		/// A null dictionary or a missing key returns the input unchanged. Null is returned only
		/// when this removal emptied the dictionary.
		/// </summary>
		public static Dictionary<TKey, TValue> TryRemove<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key) {
			if (dictionary != null) {
				if (dictionary.Remove(key) && dictionary.Count == 0) {
					return null;
				}
			}
			return dictionary;
		}

		/// <summary>
		/// TryGetValue runs before Remove so the removed value can be handed back. With
		/// throwIfKeyDoesntExist false, a miss yields the default value and the input dictionary,
		/// which may be null.
		/// </summary>
		public static Dictionary<TKey, TValue> Remove<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key, Boolean throwIfKeyDoesntExist, out TValue removedValue)
{
			if (dictionary != null) {
				if (dictionary.TryGetValue(key, out removedValue)) {
					dictionary.Remove(key);
					if (dictionary.Count == 0)
						return null;
					else {
						return dictionary;
					}
				}
				if (throwIfKeyDoesntExist)
					throw new ArgumentException("Invalid key");
			} else {
				if (throwIfKeyDoesntExist)
					throw new ArgumentNullException("dictionary");
			}
			removedValue = default(TValue);
			return dictionary;
		}
		
		/// <summary>
		/// A null dictionary is reported as a miss with the default value.
		/// </summary>
		public static Boolean TryGetValue<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key, out TValue value) {
			if (dictionary != null)
				return dictionary.TryGetValue(key, out value);
			value = default(TValue);
			return false;
		}

		/// <summary>
		/// Copy is shallow: it keeps the original comparer, so key matching behaves the same, but
		/// reference-type values are shared between both dictionaries.
		/// </summary>
		public static Dictionary<TKey, TValue> Clone<TKey, TValue>(Dictionary<TKey, TValue> originalDictionary) {
			if (originalDictionary != null) {
				var newDictionary = new Dictionary<TKey, TValue>(originalDictionary.Comparer);
				foreach (var keyValuePair in originalDictionary)
					newDictionary.Add(keyValuePair.Key, keyValuePair.Value);
				return newDictionary;
			}
			return null;
		}

		/// <summary>
		/// TCollection is built through new() and a collection initializer. Example: null
		/// dictionary, key "a", item 1 gives {"a": [1]}. Further items for "a" are added to that
		/// same stored collection.
		/// </summary>
		public static void Add<TKey, TCollection, TItem>(ref Dictionary<TKey, TCollection> dictionary, TKey key, TItem item) where TCollection : ICollection<TItem>, new() {
			if (dictionary == null)
				dictionary = new Dictionary<TKey, TCollection> { { key, new TCollection { item } } };
			else {
				TCollection collection;
				if (!dictionary.TryGetValue(key, out collection))
					dictionary.Add(key, collection = new TCollection { item });
				else
					collection.Add(item);
			}
		}

		/// <summary>
		/// A collection is created and stored for the key even when items is empty, so this can
		/// leave an empty collection in the dictionary. Every branch assigns collection before it
		/// is filled.
		/// </summary>
		public static void AddRange<TKey, TCollection, TItem>(ref Dictionary<TKey, TCollection> dictionary, TKey key, IEnumerable<TItem> items) where TCollection : ICollection<TItem>, new() {
			TCollection collection;
			if (dictionary == null)
				dictionary = new Dictionary<TKey, TCollection> { { key, collection = new TCollection() } };
			else if (!dictionary.TryGetValue(key, out collection))
				dictionary.Add(key, collection = new TCollection());
			CollectionHelpers.AddRange(collection, items);
		}

		/// <summary>
		/// Returns false, changing nothing, when the key or the item is absent. Otherwise an
		/// emptied collection is removed, then an emptied outer dictionary is set to null. Example:
		/// {"a":[1]} minus ("a",1) returns true and leaves null.
		/// </summary>
		public static Boolean Remove<TKey, TCollection, TItem>(ref Dictionary<TKey, TCollection> dictionary, TKey key, TItem item) where TCollection : ICollection<TItem> {
			if (dictionary != null) {
				TCollection collection;
				if (dictionary.TryGetValue(key, out collection) && collection.Remove(item)) {
					if (collection.Count == 0) {
						dictionary.Remove(key);
						if (dictionary.Count == 0)
							dictionary = null;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same pruning as the multimap Remove, but the inner container is a dictionary and the
		/// entry is removed by its secondary key.
		/// </summary>
		public static Boolean Remove<TKey, TKey2, TItem>(ref Dictionary<TKey, Dictionary<TKey2, TItem>> dictionary, TKey key, TKey2 key2) {
			if (dictionary != null) {
				Dictionary<TKey2, TItem> collection;
				if (dictionary.TryGetValue(key, out collection) && collection.Remove(key2)) {
					if (collection.Count == 0) {
						dictionary.Remove(key);
						if (dictionary.Count == 0)
							dictionary = null;
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Flattens every collection into one sequence. The order follows the dictionary's own
		/// enumeration order.
		/// </summary>
		public static IEnumerable<TItem> Enumerate<TKey, TCollection, TItem>(Dictionary<TKey, TCollection> dictionary) where TCollection : ICollection<TItem> {
			if (dictionary != null) {
				foreach (var collection in dictionary.Values) {
					foreach (var item in collection)
						yield return item;
				}
			}
		}

		/// <summary>
		/// A missing key yields an empty sequence rather than throwing.
		/// </summary>
		public static IEnumerable<TItem> Enumerate<TKey, TCollection, TItem>(Dictionary<TKey, TCollection> dictionary, TKey key) where TCollection : ICollection<TItem> {
			if (dictionary != null) {
				TCollection collection;
				if (dictionary.TryGetValue(key, out collection)) {
					foreach (var item in collection)
						yield return item;
				}
			}
		}

		/// <summary>
		/// Missing inner dictionaries are created with the default comparer. A key2 already present
		/// under key1 throws.
		/// </summary>
		public static Dictionary<TKey1, Dictionary<TKey2, TValue>> Add<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, TKey1 key1, TKey2 key2, TValue value) {
			if (dictionary != null) {
				Dictionary<TKey2, TValue> subDictionary;
				if (!dictionary.TryGetValue(key1, out subDictionary)) {
					subDictionary = new Dictionary<TKey2, TValue>();
					dictionary.Add(key1, subDictionary);
				}
				subDictionary.Add(key2, value);
				return dictionary;
			}
			return new Dictionary<TKey1, Dictionary<TKey2, TValue>> {
				{ key1, new Dictionary<TKey2, TValue> {
					{ key2, value }
				}}
			};
		}

		/// <summary>
		/// Same as the returning overload, except the new outer dictionary is written through the
		/// ref parameter.
		/// </summary>
		public static void Add<TKey1, TKey2, TValue>(ref Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, TKey1 key1, TKey2 key2, TValue value)
{
			if (dictionary != null) {
				Dictionary<TKey2, TValue> subDictionary;
				if (!dictionary.TryGetValue(key1, out subDictionary)) {
					subDictionary = new Dictionary<TKey2, TValue>();
					dictionary.Add(key1, subDictionary);
				}
				subDictionary.Add(key2, value);
				return;
			}
			dictionary = new Dictionary<TKey1, Dictionary<TKey2, TValue>> {
				{ key1, new Dictionary<TKey2, TValue> {
					{ key2, value }
				}}
			};
		}

		/// <summary>
		/// The &amp;&amp; chain removes key1 only once its inner dictionary is empty. Null is
		/// returned only when the outer dictionary is empty as well.
		/// </summary>
		public static Dictionary<TKey1, Dictionary<TKey2, TValue>> TryRemove<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, TKey1 key1, TKey2 key2)
{
			if (dictionary != null) {
				Dictionary<TKey2, TValue> subDictionary;
				if (dictionary.TryGetValue(key1, out subDictionary) && subDictionary.Remove(key2)) {
					if (subDictionary.Count == 0 && dictionary.Remove(key1) && dictionary.Count == 0)
						return null;
				}
			}
			return dictionary;
		}

		/// <summary>
		/// There is no null or missing-key handling: the indexers throw KeyNotFoundException for
		/// either absent key, and a null dictionary throws NullReferenceException.
		/// </summary>
		public static TValue Get<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, TKey1 key1, TKey2 key2)
{
			return dictionary[key1][key2];
		}
		
		/// <summary>
		/// A null dictionary or a missing primary key counts as a miss.
		/// </summary>
		public static Boolean TryGetValue<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, TKey1 key1, TKey2 key2, out TValue value)
{
			Dictionary<TKey2, TValue> subDictionary;
			if (dictionary != null && dictionary.TryGetValue(key1, out subDictionary))
				return subDictionary.TryGetValue(key2, out value);
			value = default(TValue);
			return false;
		}

		public static IEnumerable<TValue> EnumerateValues<TKey, TValue>(Dictionary<TKey, TValue> dictionary) {
			if (dictionary != null) {
				foreach (var value in dictionary.Values)
					yield return value;
			}
		}

		/// <summary>
		/// Flattens all inner dictionaries' values in enumeration order.
		/// </summary>
		public static IEnumerable<TValue> EnumerateValues<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary) {
			if (dictionary != null) {
				foreach (var subDictionary in dictionary.Values) {
					foreach (var value in subDictionary.Values) {
						yield return value;
					}
				}
			}
		}

		public static IEnumerable<TValue> EnumerateValuesForPrimaryKey<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, TKey1 key)
{
			if (dictionary != null) {
				Dictionary<TKey2, TValue> subDictionary;
				if (dictionary.TryGetValue(key, out subDictionary)) {
					foreach (var value in subDictionary.Values)
						yield return value;
				}
			}
		}

		/// <summary>
		/// Both the LINQ filter and keyPredicate run lazily as the result is enumerated, once per
		/// primary key.
		/// </summary>
		public static IEnumerable<TValue> EnumerateValuesForPrimaryKey<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, Func<TKey1, Boolean> keyPredicate)
{
			var subDictionaries = dictionary!= null ? dictionary.Where(keyValuePair => keyPredicate(keyValuePair.Key)).Select(keyValuePair => keyValuePair.Value) : null;
			if (subDictionaries != null) {
				foreach (var subDictionary in subDictionaries) {
					foreach (var value in subDictionary.Values)
						yield return value;
				}
			}
		}

		/// <summary>
		/// Yields at most one value per primary key whose inner dictionary contains key. Example:
		/// {x:{k:1}, y:{k:2}, z:{}} with k yields 1 and 2.
		/// </summary>
		public static IEnumerable<TValue> EnumerateValuesForSecondaryKey<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, TKey2 key)
{
			if (dictionary != null) {
				foreach (var subDictionary in dictionary.Values) {
					TValue value;
					if (subDictionary.TryGetValue(key, out value))
						yield return value;
				}
			}
		}

		/// <summary>
		/// Unlike Add, the indexer overwrites an existing key instead of throwing.
		/// </summary>
		public static Dictionary<TKey, TValue> Set<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key, TValue value) {
			if (dictionary != null) {
				dictionary[key] = value;
				return dictionary;
			} else {
				return new Dictionary<TKey, TValue> { {key, value} };
			}
		}

		/// <summary>
		/// keyEqualityComparer is used only when a new dictionary is created; an existing
		/// dictionary keeps its own comparer.
		/// </summary>
		public static Dictionary<TKey, TValue> Set<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key, TValue value, IEqualityComparer<TKey> keyEqualityComparer) {
			if (dictionary != null) {
				dictionary[key] = value;
				return dictionary;
			} else {
				return new Dictionary<TKey, TValue>(keyEqualityComparer) { { key, value } };
			}
		}

		/// <summary>
		/// A new inner dictionary is created with the value already in it; an existing one has key2
		/// overwritten.
		/// </summary>
		public static Dictionary<TKey1, Dictionary<TKey2, TValue>> Set<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, TKey1 key1, TKey2 key2, TValue value) {
			if (dictionary != null) {
				Dictionary<TKey2, TValue> subDictionary;
				if (!dictionary.TryGetValue(key1, out subDictionary)) {
					subDictionary = new Dictionary<TKey2, TValue> { { key2, value } };
					dictionary.Add(key1, subDictionary);
				} else
					subDictionary[key2] = value;
				return dictionary;
			}
			return new Dictionary<TKey1, Dictionary<TKey2, TValue>> {{ key1, new Dictionary<TKey2, TValue> { {key2, value} } }};
		}

		public static IEnumerable<TKey> EnumerateKeys<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
{
			if (dictionary != null) {
				foreach (var key in dictionary.Keys)
					yield return key;
			}
		}

		/// <summary>
		/// Enumerates the contained key-value pairs.
		/// </summary>
		/// <returns>Key-value pairs.</returns>
		/// <param name="dictionary">Dictionary to enumerate.</param>
		public static IEnumerable<KeyValuePair<TKey, TValue>> EnumerateKeyValuePairs<TKey, TValue>(Dictionary<TKey, TValue> dictionary) {
			if (dictionary != null) {
				foreach (var keyValuePair in dictionary)
					yield return keyValuePair;
			}
		}

		public static Boolean IsNullOrEmpty<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
{
			return dictionary == null || dictionary.Count == 0;
		}

		/// <summary>
		/// Enumerates the contained key-value pairs under a specific primary key.
		/// </summary>
		/// <returns>Key-value pairs under a primary key.</returns>
		/// <param name="key1">Primary key.</param>
		public static IEnumerable<KeyValuePair<TKey2, TValue>> EnumerateKeyValuePairs<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, TKey1 key1)
{
			if (dictionary != null) {
				Dictionary<TKey2, TValue> subDictionary;
				if (dictionary.TryGetValue(key1, out subDictionary)) {
					foreach (var keyValuePair in subDictionary)
						yield return keyValuePair;
				}
			}
		}

		public static Boolean ContainsKey<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key)
{
			return dictionary != null && dictionary.ContainsKey(key);
		}
		
		public static Boolean ContainsKey<TKey1, TKey2, TValue>(Dictionary<TKey1, Dictionary<TKey2, TValue>> dictionary, TKey1 key1, TKey2 key2)
{
			Dictionary<TKey2, TValue> subDictionary;
			return dictionary != null && dictionary.TryGetValue(key1, out subDictionary) && subDictionary.ContainsKey(key2);
		}

		/// <summary>
		/// Does a linear scan and returns the first matching key in enumeration order.
		/// valueEqualityComparer is dereferenced for each entry, so it must be non-null whenever
		/// the dictionary has entries.
		/// </summary>
		public static Boolean GetKey<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TValue value, IEqualityComparer<TValue> valueEqualityComparer, out TKey key)
{
			if (dictionary != null) {
				foreach (var keyValuePair in dictionary) {
					if (valueEqualityComparer.Equals(keyValuePair.Value, value)) {
						key = keyValuePair.Key;
						return true;
					}
				}
			}
			key = default(TKey);
			return false;
		}

		/// <summary>
		/// The `is` test fails for a stored null, so null values report false. The detour through
		/// Object lets the generic TValue be cast to TOutValue. Example: a boxed int 5 matches
		/// TOutValue int but not long.
		/// </summary>
		public static Boolean TryGetValueOfType<TKey, TValue, TOutValue>(Dictionary<TKey, TValue> dictionary, TKey key, out TOutValue value)
{
			TValue tmpValue;
			if (dictionary != null && dictionary.TryGetValue(key, out tmpValue) && tmpValue is TOutValue) {
				value = (TOutValue)(Object)tmpValue;
				return true;
			}
			value = default(TOutValue);
			return false;
		}
	}
}
