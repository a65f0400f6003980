/*
 * Keeps a separate AccessibleStack for each key, creating it on the first Push and dropping the
 * key as soon as a pop leaves its stack with a count of zero. Peek and the value-checked Pop treat
 * a missing key as an error, while TryPeek and the plain Pop return quietly.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Collections
{
	public class AccessibleStackDictionary<TKey, TValue>
	{
		/// <summary>
		/// Holds only keys that have been pushed and not yet emptied by a pop.
		/// </summary>
		private readonly Dictionary<TKey, AccessibleStack<TValue>> stacks = new Dictionary<TKey, AccessibleStack<TValue>>();

		public void Push(TKey key, TValue value)
		{
			AccessibleStack<TValue> stack;
			if (!stacks.TryGetValue(key, out stack))
			{
				stack = new AccessibleStack<TValue>();
				stacks.Add(key, stack);
			}

			stack.Push(value);
		}

		public void Pop(TKey key)
		{
			AccessibleStack<TValue> stack;
			if (stacks.TryGetValue(key, out stack))
			{
				stack.Pop();
				if (stack.Count == 0)
				{
					stacks.Remove(key);
				}
			}
		}

		public void Pop(TKey key, TValue value)
		{
			AccessibleStack<TValue> stack;
			if (stacks.TryGetValue(key, out stack))
			{
				stack.Pop(value);
				if (stack.Count == 0)
				{
					stacks.Remove(key);
				}
			}
			else
			{
				// A missing key throws here, unlike the one-argument Pop, which does nothing for a
				// missing key.
				throw new ArgumentException("The item on the stack doesn't match the expected item.");
			}
		}

		public TValue Peek(TKey key)
		{
			AccessibleStack<TValue> stack;
			if (stacks.TryGetValue(key, out stack))
			{
				return stack.Peek();
			}
			else
			{
				// A key with no entry is reported the same way as an empty stack.
				throw new InvalidOperationException("The stack is empty.");
			}
		}

		public bool TryPeek(TKey key, out TValue value)
		{
			AccessibleStack<TValue> stack;
			if (stacks.TryGetValue(key, out stack))
			{
				if (stack.TryPeek(out value))
				{
					return true;
				}
				else
				{
					// The out value must still be assigned on every path, so it is reset to the
					// default.
					value = default(TValue);
					return false;
				}
			}
			else
			{
				value = default(TValue);
				return false;
			}
		}

		/// <summary>
		/// Lazily walks the live key collection, so pushing a new key or emptying a stack during
		/// enumeration makes the dictionary enumerator throw.
		/// </summary>
		public IEnumerable<TKey> EnumerateKeys()
		{
			foreach (var key in stacks.Keys)
			{
				yield return key;
			}
		}

		public IEnumerable<Tuple<TKey, TValue>> EnumerateTuples()
		{
			foreach (var item in stacks.Keys)
			{
				TValue value;
				// Yields only the top value of each stack and skips any stack that has no top.
				if (stacks[item].TryPeek(out value))
				{
					yield return new Tuple<TKey, TValue>(item, value);
				}
			}
		}
	}
}
