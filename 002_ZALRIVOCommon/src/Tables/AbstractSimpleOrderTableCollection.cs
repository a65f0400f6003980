/*
 * Keeps an ordered list of row keys on top of the base table collection, so the rows form one flat
 * sequence. Count, every enumeration and every position query read this list, and values are
 * fetched per key through GetValues. Derived classes must keep the list in step with their own row
 * storage by calling AddToOrder, InsertInOrder, RemoveFromOrder and ClearOrder.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Tables
{
	public abstract class AbstractSimpleOrderTableCollection<TKey> : AbstractTableCollection<TKey>
	{
		/// <summary>
		/// Row keys in display order, and the only source for Count and positions, so it must match
		/// the rows the derived class holds.
		/// </summary>
		private readonly List<TKey> order = new List<TKey>();

		protected AbstractSimpleOrderTableCollection(params Type[] types)
			: base(types)
		{
		}

		protected AbstractSimpleOrderTableCollection(ITableModelKeyGenerator<TKey> keyGenerator, params Type[] types)
			: base(keyGenerator, types)
		{
		}

		public override uint Count
		{
			get
			{
				return (uint) this.order.Count;
			}
		}

		public override IEnumerable<TKey> EnumerateKeys()
		{
			foreach (var key in this.order)
			{
				yield return key;
			}
		}

		public override IEnumerable<TKey> EnumerateKeys(bool reverse)
		{
			if (reverse)
			{
				var count = this.order.Count;
				for (var i = count - 1; i >= 0; i--)
				{
					yield return this.order[i];
				}
			}
			else
			{
				foreach (var key in this.order)
				{
					yield return key;
				}
			}
		}

		public override IEnumerable<object> EnumerateValues(uint columnIndex)
		{
			// Because this is an iterator method, this check runs on the first MoveNext, not when
			// the method is called.
			if (columnIndex >= this.ColumnCount)
				throw new ArgumentOutOfRangeException("columnIndex");

			foreach (var key in this.order)
			{
				var values = this.GetValues(key);
				yield return values[columnIndex];
			}
		}

		public override IEnumerable<object[]> EnumerateRows()
		{
			foreach (var key in this.order)
			{
				yield return this.GetValues(key);
			}
		}

		public override bool IsFirstNode(TKey rowKey)
		{
			return this.order.Count > 0 && this.KeyGenerator.Equals(this.order[0], rowKey);
		}

		public override bool IsLastNode(TKey rowKey)
		{
			var count = this.order.Count;
			return count > 0 && this.KeyGenerator.Equals(this.order[count - 1], rowKey);
		}

		public override int GetChildIndex(TKey nodeKey)
		{
			var keyGenerator = this.KeyGenerator;
			// With a key generator, the lookup goes through GetRowIndex using it; without one,
			// List.IndexOf uses the key type's own equality.
			if (keyGenerator != null)
			{
				return this.GetRowIndex(nodeKey, keyGenerator);
			}

			return this.order.IndexOf(nodeKey);
		}

		public override int GetChildIndex(TKey nodeKey, out TKey parentNodeKey)
		{
			// The list is flat, so every row reports NullKey as its parent.
			parentNodeKey = this.NullKey;
			return this.GetChildIndex(nodeKey);
		}

		public override bool GetNodeKeyAtIndex(uint index, out TKey nodeKey)
		{
			if (this.order.Count > index)
			{
				nodeKey = this.order[(int) index];
				return true;
			}

			nodeKey = default(TKey);
			return false;
		}

		public override bool TryGetNextKey(TKey referenceKey, out TKey nextKey)
		{
			return TableCollectionHelper<TKey>.GetNextKey(this.order, this.NullKey, referenceKey, out nextKey);
		}

		public override bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey)
		{
			return TableCollectionHelper<TKey>.GetPreviousKey(this.order, this.NullKey, referenceKey, out previousKey);
		}

		protected void AddToOrder(TKey nodeKey)
		{
			this.order.Add(nodeKey);
		}

		protected void InsertInOrder(int index, TKey nodeKey)
		{
			// A negative index appends: InsertInOrder(-1, k) on [A,B] gives [A,B,k].
			if (index >= 0)
			{
				this.order.Insert(index, nodeKey);
			}
			else
			{
				this.order.Add(nodeKey);
			}
		}

		protected void RemoveFromOrder(TKey nodeKey)
		{
			foreach (var key in this.order)
			{
				if (this.KeyGenerator.Equals(key, nodeKey))
				{
					// Removing inside the foreach works only because break leaves the loop before
					// the enumerator advances again.
					this.order.Remove(key);
					break;
				}
			}
		}

		protected override void UpdateRowKey(TKey oldKey, TKey newKey)
		{
			int index = 0;
			foreach (var key in this.order)
			{
				// The key is replaced in place, so the row keeps its position.
				if (key.Equals(oldKey))
				{
					this.order[index] = newKey;
					break;
				}
				index++;
			}
		}

		protected void ClearOrder()
		{
			this.order.Clear();
		}

		public void MoveRowToPosition(TKey rowKey, uint targetIndex)
		{
			var currentIndex = this.order.IndexOf(rowKey);
			if (currentIndex >= 0)
			{
				if (currentIndex != targetIndex)
				{
					// targetIndex counts positions after the removal: moving A to 2 in [A,B,C]
					// first gives [B,C], then [B,C,A].
					this.order.RemoveAt(currentIndex);
					this.order.Insert((int) targetIndex, rowKey);

					// Listeners get the full new key order.
					this.OnNodesReordered(EnumeratorHelper.Enumerate<TKey>(new IEnumerable<TKey>[] { this.order }));
				}
			}
			else
			{
				throw new ArgumentException("Invalid row key");
			}
		}

		public void Sort(Comparison<TKey> comparison)
		{
			// Only the key list is reordered; no reorder notification is raised here.
			this.order.Sort(comparison);
		}

		public void Sort(IComparer<TKey> comparer)
		{
			this.order.Sort(comparer);
		}
	}
}
