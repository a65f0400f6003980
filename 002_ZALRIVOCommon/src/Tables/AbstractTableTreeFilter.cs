/*
 * Serves as the base for a filtered view of a table tree that keeps its own parent and child links
 * in Node records, looked up by key through the abstract GetNode and TryGetNode. Value and row
 * enumerations walk EnumerateKeys and read each key with GetValue or GetValues, so they follow the
 * filter's own child order. The node stored under NullKey acts as the hidden root whose children
 * form the top level. SetSubNodeOrder rewrites a parent's child list in place, and a counter
 * tracks nested user modifications.
 */
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Tables.Adapters;

namespace ZALRIVO.Common.Tables
{
	public abstract class AbstractTableTreeFilter<TKey>: AbstractTableTreeToTableTreeAdapterWithReadWriteLock<TKey>, ITableTreeFilter<TKey>
	{
		/// <summary>
		/// Returns the node for a key; SetSubNodeOrder calls it without a presence check, so the
		/// parent key passed there must exist.
		/// </summary>
		protected abstract Node GetNode(TKey nodeKey);

		protected abstract bool TryGetNode(TKey nodeKey, out Node node);

		protected uint UserModificationDepth { get; private set; }

		public virtual void BeginUserModification()
		{
			// Begin and End calls nest: each Begin raises the depth by one and each End lowers it,
			// so every Begin needs a matching End.
			UserModificationDepth++;
		}

		public virtual void EndUserModification()
		{
			UserModificationDepth--;
		}

		protected IEnumerable<TKey> EnumerateNodeKeysFromNodeToRootInternal(TKey nodeKey)
		{
			Node node;

			// Walks upward and yields the start key first; the loop ends at a null key or at a key
			// with no node, and neither of those is yielded. Example: C under B under the root
			// yields C, then B.
			while (!TableModelHelper.IsNullKey(KeyGenerator, nodeKey) && TryGetNode(nodeKey, out node))
			{
				yield return nodeKey;

				nodeKey = node.ParentNodeKey;
			}
		}

		public override IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex)
		{
			foreach (TKey key in EnumerateKeys(parentNodeKey))
			{
				yield return GetValue(key, columnIndex);
			}
		}

		public override IEnumerable<object[]> EnumerateNodes(TKey parentNodeKey)
		{
			foreach (TKey key in EnumerateKeys(parentNodeKey))
			{
				yield return GetValues(key);
			}
		}

		public override uint ChildCount
		{
			get
			{
				Node rootNode;

				// The top-level count comes from the root node kept under NullKey; with no root
				// node the count is zero.
				return TryGetNode(NullKey, out rootNode) ? rootNode.SubNodeCount : 0;
			}
		}

		public override IEnumerable<T> EnumerateValues<T>(uint columnIndex)
		{
			foreach (object obj in EnumerateValues( columnIndex))
			{
				// The is-test also drops null values, because null never matches T.
				if (!(obj is T))
				{
					continue;
				}

				yield return (T) obj;
			}
		}

		#region ITableTreeEx members
		public IEnumerable<object[]> EnumerateRows()
		{
			return EnumerateNodes();
		}
		#endregion

		public override int GetNodeIndex(TKey nodeKey)
		{
			return GetChildIndex(nodeKey);
		}

		protected bool SetSubNodeOrder(TKey parentNodeKey, TKey[] orderedSubNodeKeys)
		{
			Node node = GetNode(parentNodeKey);
			TKey[] curSubNodeKeys = node.EnumerateChildKeys().ToArray();
			// Example: children A, B, C and the order C, X, A give C, then A, then the leftover B,
			// so A, B, C becomes C, A, B. X is skipped as a key that is not a child, and repeats
			// are ignored because each key leaves the set once it is added.
			var curSubNodeKeySet = new HashSet<TKey>(curSubNodeKeys);
			node.Clear();

			foreach (TKey subNodeKey in orderedSubNodeKeys)
			{
				if (curSubNodeKeySet.Contains(subNodeKey))
				{
					node.AddSubNode(subNodeKey);

					curSubNodeKeySet.Remove(subNodeKey);
				}
			}

			// Children missing from the given order keep their old relative order at the end, so
			// no child is dropped.
			if (curSubNodeKeySet.Count > 0)
			{
				foreach (TKey subNodeKey in curSubNodeKeys)
				{
					if (curSubNodeKeySet.Contains(subNodeKey))
					{
						node.AddSubNode(subNodeKey);
					}
				}
			}

			return true;
		}

		#region Dispose.
		/// <summary>
		/// <see cref="IDisposable.Dispose"/>
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}
		#endregion

		protected class Node
		{
			private List<TKey> subNodeKeys;

			public TKey ParentNodeKey { get; set; }

			public uint SubNodeCount { get { return subNodeKeys.GetCount(); } }

			public Node(TKey parentNodeKey)
			{
				ParentNodeKey = parentNodeKey;
			}

			public Node(TKey parentNodeKey, List<TKey> subNodeKeys)
			{
				ParentNodeKey = parentNodeKey;

				// The caller's list is kept by reference, not copied. An empty list is stored as
				// null, as SetChildNodeKeys also does, which is why Sort checks for null.
				if (subNodeKeys.Count > 0)
				{
					this.subNodeKeys = subNodeKeys;
				}
			}

			public IEnumerable<TKey> EnumerateChildKeys()
			{
				return subNodeKeys.Enumerate();
			}

			public IEnumerable<TKey> EnumerateChildKeys(bool reverse)
			{
				return reverse ? subNodeKeys.Enumerate().Reverse() : subNodeKeys.Enumerate();
			}

			public void SetChildNodeKeys(IEnumerable<TKey> newChildNodeKeys)
			{
				subNodeKeys = new List<TKey>(newChildNodeKeys);

				if (subNodeKeys.Count == 0)
				{
					subNodeKeys = null;
				}
			}

			public void Clear()
			{
				ListHelper.Clear(ref subNodeKeys);
			}

			public void AddSubNode(TKey nodeKey)
			{
				ListHelper.Add(ref subNodeKeys, nodeKey);
			}

			public bool RemoveSubNode(TKey nodeKey)
			{
				return ListHelper.Remove(ref subNodeKeys, nodeKey);
			}

			public void InsertSubNode(int index, TKey nodeKey)
			{
				ListHelper.Insert(ref subNodeKeys, (uint) index, nodeKey);
			}

			public bool IsFirstNode(TKey nodeKey)
			{
				return subNodeKeys.GetCount() > 0 && subNodeKeys.Get(0).Equals(nodeKey);
			}

			public bool IsLastNode(TKey nodeKey)
			{
				uint subNodeCount = subNodeKeys.GetCount();
				// With a count of 3 this compares the key at index 2; the count check keeps an
				// empty list from being read.
				return subNodeCount > 0 && subNodeKeys.Get(subNodeCount - 1).Equals(nodeKey);
			}

			public int GetSubNodeIndex(TKey nodeKey)
			{
				return ListHelper.IndexOf(subNodeKeys, nodeKey);
			}

			public void Sort(IComparer<TKey> comparer)
			{
				if (subNodeKeys != null)
				{
					subNodeKeys.Sort(comparer);
				}
			}

			public TKey GetSubNodeKey(uint index)
			{
				return subNodeKeys.Get(index);
			}
		}
	}
}
