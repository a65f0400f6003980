/*
 * Acts as a proxy that answers every tree and table query by passing it straight to InternalTree,
 * so it shows the same keys, values and order. Where a member is forwarded through a cast to
 * ITableModel, ITableModel<TKey> or ITableTree, the cast binds the call to that interface's member
 * rather than a same-named member of InternalTree's own type. Changes in the inner tree reach the
 * proxy through the OnInternalTree handlers, which re-emit the same node keys as the proxy's own
 * events, so listeners can subscribe to the proxy alone. Apart from KeyGenerator, each member
 * expects InternalTree to be set.
 */
using System.Collections;
using System.Collections.Generic;
using ZALRIVO.Common.Tables.Adapters;

namespace ZALRIVO.Common.Tables
{
	public abstract class AbstractTableTreeProxy<TKey> : AbstractTableTreeToTableTreeAdapter<TKey>
	{
		public override ITableModelKeyGenerator<TKey> KeyGenerator
		{
			// This is the only forwarded member that checks for a missing inner tree; it returns
			// null instead of dereferencing it.
			get { return InternalTree != null ? InternalTree.KeyGenerator : null; }
		}

		public override IEnumerable<object> EnumerateValues(uint columnIndex)
		{
			// Casting to ITableModel selects the overload that takes only a column index, not the
			// per-parent overload forwarded further down.
			return ((ITableModel) InternalTree).EnumerateValues(columnIndex);
		}

		public override IEnumerable<T> EnumerateValues<T>(uint columnIndex)
		{
			return ((ITableModel) InternalTree).EnumerateValues<T>(columnIndex);
		}

		public override int GetNodeDepth(TKey nodeKey)
		{
			return InternalTree.GetNodeDepth(nodeKey);
		}

		public override IEnumerator GetEnumerator()
		{
			return InternalTree.GetEnumerator();
		}

		public override IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey)
		{
			return InternalTree.EnumerateKeys(parentNodeKey);
		}

		public override IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey, bool reverse)
		{
			return InternalTree.EnumerateKeys(parentNodeKey, reverse);
		}

		public override IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex)
		{
			return InternalTree.EnumerateValues(parentNodeKey, columnIndex);
		}

		public override IEnumerable<object[]> EnumerateNodes(TKey parentNodeKey)
		{
			return InternalTree.EnumerateNodes(parentNodeKey);
		}

		public override uint GetChildCount(TKey parentNodeKey)
		{
			return InternalTree.GetChildCount(parentNodeKey);
		}

		public override int GetChildIndex(TKey parentNodeKey, TKey nodeKey)
		{
			return InternalTree.GetChildIndex(parentNodeKey, nodeKey);
		}

		public override TKey GetParentKey(TKey nodeKey)
		{
			return InternalTree.GetParentKey(nodeKey);
		}

		public override bool TryGetParentKey(TKey nodeKey, out TKey parentKey)
		{
			return InternalTree.TryGetParentKey(nodeKey, out parentKey);
		}

		/// <summary>
		/// The enterNodeFunc callback is handed to the inner tree unchanged, and the proxy adds no
		/// filtering of its own.
		/// </summary>
		public override bool TryGetNextKey(TKey referenceKey, System.Func<TKey, bool> enterNodeFunc, out TKey nextKey)
		{
			return InternalTree.TryGetNextKey(referenceKey, enterNodeFunc, out nextKey);
		}

		public override bool TryGetPreviousKey(TKey referenceKey, System.Func<TKey, bool> enterNodeFunc, out TKey previousKey)
		{
			return InternalTree.TryGetPreviousKey(referenceKey, enterNodeFunc, out previousKey);
		}

		/// <summary>
		/// Move checks are answered by the inner tree, so the proxy allows exactly the moves the
		/// inner tree allows.
		/// </summary>
		public override bool CanMoveNodes(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey, RelativeTreePosition relativePosition)
		{
			return InternalTree.CanMoveNodes(nodeKeys, referenceNodeKey, relativePosition);
		}

		public override bool ContainsKey(TKey nodeKey)
		{
			return InternalTree.ContainsKey(nodeKey);
		}

		public override object GetValue(TKey nodeKey, uint columnIndex)
		{
			return InternalTree.GetValue(nodeKey, columnIndex);
		}

		public override object[] GetValues(TKey nodeKey)
		{
			return InternalTree.GetValues(nodeKey);
		}

		public override bool GetNodeKey(ICollectionPath path, out TKey nodeKey)
		{
			// Path lookups resolve against the inner tree, and keys are shared, so a path
			// addresses the same node through the proxy as through the inner tree.
			return ((ITableModel<TKey>) InternalTree).GetNodeKey(path, out nodeKey);
		}

		public override bool IsFirstNode(TKey nodeKey)
		{
			return InternalTree.IsFirstNode(nodeKey);
		}

		public override bool IsLastNode(TKey nodeKey)
		{
			return InternalTree.IsLastNode(nodeKey);
		}

		public override bool TryGetNextKey(TKey referenceKey, out TKey nextKey)
		{
			return ((ITableModel<TKey>) InternalTree).TryGetNextKey(referenceKey, out nextKey);
		}

		public override bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey)
		{
			return ((ITableModel<TKey>) InternalTree).TryGetPreviousKey(referenceKey, out previousKey);
		}

		public override ICollectionPath GetNodePath(TKey nodeKey)
		{
			return InternalTree.GetNodePath(nodeKey);
		}

		public override bool GetNodeKeyAtIndex(uint index, out TKey nodeKey)
		{
			return InternalTree.GetNodeKeyAtIndex(index, out nodeKey);
		}

		public override bool TryGetNodeKeyAtIndex(TKey parentNodeKey, uint index, out TKey nodeKey)
		{
			return InternalTree.TryGetNodeKeyAtIndex(parentNodeKey, index, out nodeKey);
		}

		public override bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey)
		{
			return ((ITableModel<TKey>) InternalTree).GetNodeKey(value, columnIndex, out nodeKey);
		}

		public override int GetNodeIndex(TKey nodeKey)
		{
			return InternalTree.GetNodeIndex(nodeKey);
		}

		public override bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value)
		{
			return ((ITableModel<TKey>) InternalTree).TryGetValue(nodeKey, columnIndex, out value);
		}

		public override bool TryGetValue(TKey nodeKey, uint columnIndex, out object value)
		{
			return ((ITableModel<TKey>) InternalTree).TryGetValue(nodeKey, columnIndex, out value);
		}

		public override bool TryGetValues(TKey nodeKey, out object[] values)
		{
			return InternalTree.TryGetValues(nodeKey, out values);
		}

		public override int GetChildIndex(TKey nodeKey, out TKey parentNodeKey)
		{
			return ((ITableModel<TKey>) InternalTree).GetChildIndex(nodeKey, out parentNodeKey);
		}

		/// <summary>
		/// Count and ChildCount both come from the inner tree, so the proxy neither hides nor adds
		/// rows.
		/// </summary>
		public override uint Count
		{
			get { return InternalTree.Count; }
		}

		#region ITableTreeEx members
		public override IEnumerable<object[]> EnumerateNodes()
		{
			// Casting to ITableTree picks its parameterless EnumerateNodes rather than the
			// per-parent overload above.
			return ((ITableTree) InternalTree).EnumerateNodes();
		}

		public override uint ChildCount
		{
			get { return InternalTree.ChildCount; }
		}
		#endregion

		#region Event forwarding.
		protected override void OnInternalTreeNodesAdded(object sender, TableModelNodeEventArgs<TKey> e)
		{
			// Re-raises inner additions with the same keys, so listeners can look those keys up
			// through the proxy directly.
			EmitNodesAdded(e.EnumerateNodeKeys());
		}

		protected override void OnInternalTreeNodesModified(object sender, TableModelNodeEventArgs<TKey> e)
		{
			EmitNodesModified(e.EnumerateNodeKeys());
		}

		protected override void OnInternalTreeNodesRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e)
		{
			// Passes on both keys and values, so proxy listeners receive the same data the inner
			// tree's event carried.
			EmitNodesRemoved(e.EnumerateNodeKeys(), e.EnumerateValues());
		}

		protected override void OnInternalTreeNodesWillBeRemoved(object sender, TableModelNodeEventArgs<TKey> e)
		{
			// Keeps the advance notice separate from NodesRemoved, mirroring the inner tree's
			// two-step removal events.
			EmitNodesWillBeRemoved(e.EnumerateNodeKeys());
		}
		#endregion
	}
}
