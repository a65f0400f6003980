using System.Collections;
using System.Collections.Generic;

namespace ZALRIVO.Common.Collections
{
	/// <summary>
	/// The name is an analogy to the SortedList.
	/// Unlike SortedList, this will only throw an exception for the key,
	/// allow you to insert indentical values.
	/// This object is extremely fast for adding and removing
	/// </summary>
	public class ValueSortedDictionary<TKey, TValue>
	{
		/// <summary>
		/// The values kept sorted under valueComparer; values that compare equal sit side by side.
		/// </summary>
		private readonly List<TValue> order;
		private readonly Dictionary<TKey, TValue> dictionary;
		private readonly IEqualityComparer<TKey> keyEqualityComparer;
		private readonly IComparer<TValue> valueComparer;

		/// <param name="keyEqualityComparer">
		/// The equality comparer for the keys, nothing special is needed so
		/// usually null is sufficient.
		/// </param>
		/// <param name="valueComparer">
		/// The comparer for the values. Must be able to handle the full
		/// set of any possible item in order.
		/// </param>
		public ValueSortedDictionary(IEqualityComparer<TKey> keyEqualityComparer, IComparer<TValue> valueComparer)
		{
			this.keyEqualityComparer = keyEqualityComparer;
			this.valueComparer = valueComparer;
			// With a null valueComparer, BinarySearch falls back to Comparer<TValue>.Default.
			this.order = new List<TValue>();
			if(this.keyEqualityComparer != null)
				this.dictionary = new Dictionary<TKey, TValue>(this.keyEqualityComparer);
			else
				this.dictionary = new Dictionary<TKey, TValue>();
		}

		public bool Add(TKey key, TValue value)
		{
			if (!dictionary.ContainsKey(key))
			{
				// order is written before dictionary, so if valueComparer throws the dictionary
				// stays unchanged.
				int index = order.BinarySearch(value, valueComparer);
				order.Insert(index < 0 ? ~index : index, value);
				dictionary.Add(key, value);
				return true;				
			}
			return false;
		}

		public bool Remove(TKey key)
		{
			TValue originalValue;
			if (dictionary.TryGetValue(key, out originalValue))
			{
				dictionary.Remove(key);
				// Removes the first value equal to the stored one under the default equality of
				// TValue.
				order.Remove(originalValue);
				return true;
			}
			return false;
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			return dictionary.TryGetValue(key, out value);
		}

		public bool ContainsKey(TKey key)
		{
			return dictionary.ContainsKey(key);
		}

		/// <summary>
		/// Alternative to Count.
		/// </summary>
		public uint Count
		{
			get { return (uint)dictionary.Count; }
		}

		/// <summary>
		/// Enumerate sorted values.
		/// </summary>
		public IEnumerable<TValue> Enumerate()
		{
		    foreach (TValue value in order)
		        yield return value;
		}

		/// <summary>
		/// Index into the value order, 0 being the lowest value; an index at or past Count throws.
		/// </summary>
		public TValue this[uint index]
		{
		    get { return order[(int)index]; }
		}
	}
}
