/*
 * Keeps a stack in a List<T> whose last element is the top, so pushes append and pops remove from
 * the end while every item stays readable by position. Positional access through Peek(uint) and
 * the indexer counts from the bottom, with index 0 being the first item pushed. Pop(T) checks the
 * popped item with a comparison chosen once per instance: reference identity when T is a class,
 * and EqualityComparer<T>.Default otherwise, so interface and value types go through the default
 * comparer.
 */
namespace ZALRIVO.Common.Collections
{
	using System.Collections.Generic;

	public class AccessibleStack<T> : IAccessibleStack<T>
	{
		#region CompareDelegate

		delegate bool CompareFunctionDelegate(T a, T b);

		#endregion

		#region Private Static Methods

		private static bool CompareClassType(T a, T b)
		{
			return ReferenceEquals(a, b);
		}

		private static bool CompareNonClassType(T a, T b)
		{
			return EqualityComparer<T>.Default.Equals(a, b);
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Must run in every constructor, since Pop(T) calls compareFunction without a null check.
		/// </summary>
		private void InitItemComparison()
		{
			if (typeof(T).IsClass)
				compareFunction = CompareClassType;
			else
				compareFunction = CompareNonClassType;
		}

		#endregion

		#region Public Constructors

		public AccessibleStack()
		{
			items = new List<T>();
			InitItemComparison();
		}

		public AccessibleStack(int capacity)
		{
			items = new List<T>(capacity);
			InitItemComparison();
		}

		public AccessibleStack(IEnumerable<T> items)
		{
			this.items = new List<T>(items);
			InitItemComparison();
		}

		#endregion

		#region IAccessibleStack<T> Members

		public void Push(T item)
		{
			items.Add(item);
		}
		/// <summary>
		/// Items are appended in enumeration order, so the last item of itemsToPush ends on top.
		/// </summary>
		public void Push(IEnumerable<T> itemsToPush)
		{
			items.AddRange(itemsToPush);
		}

		/// <summary>
		/// An empty stack yields default(T) instead of throwing, so a null or zero result cannot be
		/// told apart from a stored default value; TryPop makes that distinction.
		/// </summary>
		public T Pop()
		{
			var index = items.Count - 1;
			if (index >= 0)
			{
				var item = items[index];
				items.RemoveAt(index);
				return item;
			}
			else
				return default(T);
		}

		public T Pop(T expectedItem)
		{
			var index = items.Count - 1;
			if (index >= 0)
			{
				var item = items[index];
				// The item is removed before the comparison, so it stays off the stack even when
				// the mismatch exception is thrown.
				items.RemoveAt(index);

				if (!compareFunction(item, expectedItem))
					throw new System.ArgumentException("The item on the stack doesn't match the expected item.");

				return item;
			}
			else
				throw new System.InvalidOperationException("The stack is empty.");
		}

		public bool TryPop(out T item)
		{
			var index = items.Count - 1;
			if (index >= 0)
			{
				item = items[index];
				items.RemoveAt(index);
				return true;
			}
			else
			{
				item = default(T);
				return false;
			}
		}

		public T Peek()
		{
			var index = items.Count - 1;
			if (index >= 0)
				return items[index];
			else
				throw new System.InvalidOperationException("The stack is empty.");
		}

		/// <summary>
		/// Index 0 is the bottom item; with three items, Peek(2) returns the top.
		/// </summary>
		public T Peek(uint index)
		{
			if (items.Count > index)
				return items[(int)index];
			else
				throw new System.ArgumentOutOfRangeException(nameof(index));
		}

		public bool TryPeek(out T topOfStackItem)
		{
			var index = items.Count - 1;
			if (index >= 0)
			{
				topOfStackItem = items[index];
				return true;
			}
			else
			{
				topOfStackItem = default(T);
				return false;
			}
		}

		public void Clear()
		{
			items.Clear();
		}

		public int Count
		{
			get { return items.Count; }
		}

		public T this[int index]
		{
			get { return items[index]; }
		}

		/// <summary>
		/// Uses the list's default equality, not compareFunction, so class items match by their
		/// Equals.
		/// </summary>
		public bool Contains(T item)
		{
			return items.Contains(item);
		}

		public IEnumerable<T> EnumerateTopToBottom()
		{
			var count = items.Count;

			for (var index = count - 1; index >= 0; --index)
				yield return items[index];
		}

		public IEnumerable<T> EnumerateBottomToTop()
		{
			foreach (var item in items)
				yield return item;
		}
		#endregion

		#region Private Fields

		CompareFunctionDelegate compareFunction;
		readonly List<T> items;

		#endregion
	}
}
