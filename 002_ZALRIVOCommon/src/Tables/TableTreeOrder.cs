/*
 * Keeps its own child order for every node of an underlying table tree, while all cell values are
 * read through to that tree. A map from node key to Node stores each node's parent key and its
 * ordered child keys. With a compare function, children are kept sorted by it; without one, their
 * order is copied from the underlying tree by CopyNodeOrderVisitor. Handlers for the underlying
 * tree's add, move, remove and reorder events update the map under the write lock, then raise this
 * model's own events. While a user modification block is open, added and moved nodes can be placed
 * into, before or after a chosen reference node instead of at their sorted index, and nested
 * blocks save and restore that reference on two stacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Collections;
using ZALRIVO.Common.Comparers;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Tables

{
	/// <summary>
	/// GetNode and TryGetNode are overridden to resolve keys in the nodes map, so node lookups here
	/// go through this class's own order rather than the internal tree's.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Max 42")]
	public class TableTreeOrder<TKey> : AbstractTableTreeFilter<TKey>, ITableTreeOrder<TKey>
	{
		/// <summary>
		/// Wraps the user compare function; sorted placement and the Sort calls in Refilter apply
		/// only while HasCompareFunction is true.
		/// </summary>
		readonly GenericComparer<TKey> comparer = new GenericComparer<TKey>();
		/// <summary>
		/// Cached from the last internal tree, so KeyGenerator can still answer while no tree is
		/// attached.
		/// </summary>
		ITableModelKeyGenerator<TKey> keyGenerator;
		/// <summary>
		/// Node key to Node (parent key plus ordered child keys). It is seeded with a root entry on
		/// initialization, on uninitialization and when all nodes are removed, so GetNode(NullKey)
		/// succeeds in those states.
		/// </summary>
		IDictionary<TKey, Node> nodes;
		
		/// <summary>
		/// Reference key and position of each enclosing user modification block; a non-zero count
		/// means a block is open.
		/// </summary>
		readonly Stack<TKey> userModificationReferenceNodeKeyStack = new Stack<TKey>();
		readonly Stack<RelativeTreePosition> userModificationRelativePositionStack = new Stack<RelativeTreePosition>();
		
		/// <summary>
		/// Target of the innermost user modification block, read by
		/// AddWithActiveUserModificationBlock.
		/// </summary>
		TKey userModificationReferenceNodeKey;
		RelativeTreePosition userModificationRelativePosition;
	
		/// <summary>
		/// An order without a compare function counts as empty, since it then only mirrors the
		/// internal tree's order.
		/// </summary>
		public static bool IsNullOrEmpty(TableTreeOrder<TKey> tableTreeOrder)
		{
			return tableTreeOrder == null || tableTreeOrder.CompareFunction == null;
		}
		
		public Comparison<TKey> CompareFunction
		{
			get
			{
				return comparer.CompareFunction;
			}
			set
			{
				// Refilter runs only when SetCompareFunction returns true; setting null switches
				// the view back to copying the internal tree's order.
				if (comparer.SetCompareFunction(value)) {
					Refilter();
				}
			}
		}

		protected override void OnInternalTreeChanged(ITableTree<TKey> oldInternalTree, ITableTree<TKey> newInternalTree)
		{
			// The saved reference keys belong to the current tree, so swapping trees inside a
			// block would leave them naming keys of a different tree.
			if (userModificationReferenceNodeKeyStack.Count > 0)
			{
				throw new InvalidOperationException("The internal tree can't be changed, as long as the TableTreeOrder has an active user modification block");
			}
			base.OnInternalTreeChanged(oldInternalTree, newInternalTree);
			if (newInternalTree != null)
			{
				keyGenerator = newInternalTree.KeyGenerator;
				// Resets the placement to the root with position Into, which is what blocks opened
				// without an explicit reference use.
				userModificationReferenceNodeKey = keyGenerator.NullKey;
			}
			else
			{
				userModificationReferenceNodeKey = default(TKey);
			}
			userModificationRelativePosition = RelativeTreePosition.Into;
		}
		
		public override ITableModelKeyGenerator<TKey> KeyGenerator
		{
			get
			{
				return InternalTree != null ? InternalTree.KeyGenerator : keyGenerator;
			}
		}
		
		/// <summary>
		/// Rebuilds the order of the whole tree under the write lock and raises one reorder event
		/// for the root. It sorts every node's children when a compare function is set, and
		/// otherwise copies the internal tree's order. It does nothing while the map is null.
		/// </summary>
		protected void Refilter()
		{
		
			LockWrite();
			try {
				if (nodes != null) {
					if (comparer != null && comparer.HasCompareFunction) {
						GetNode(NullKey).Sort(comparer);
						foreach (var pair in nodes) {
							pair.Value.Sort(comparer);
						}
						EmitNodesReordered(NullKey, null);
					} else {
						var visitor = new CopyNodeOrderVisitor(InternalTree, this);
						TableTreeHelper.Traverse(InternalTree, InternalTree.NullKey, visitor);
						EmitNodesReordered(NullKey, null);
					}
				}
			}
			finally {
				UnlockWrite();
			}
		}
		
		protected override void InitializeForInternalTree(ITableTree<TKey> newInternalTree)
		{
			if (newInternalTree != null) {
				 // The map uses the new tree's key generator for key equality, and its root entry
				 // is keyed by that tree's NullKey.
				 nodes = new DictionaryWithNullableKey<TKey, Node>(newInternalTree.KeyGenerator) {
					new KeyValuePair<TKey, Node>(newInternalTree.NullKey, new Node(newInternalTree.NullKey))
				};
			}

			base.InitializeForInternalTree(newInternalTree);
		}
		
		protected override void UninitializeForInternalTree(ITableTree<TKey> oldInternalTree)
		{
			base.UninitializeForInternalTree(oldInternalTree);
			
			// After detaching, only a root entry keyed by default(TKey) remains, so lookups of the
			// root still succeed.
			nodes = new DictionaryWithNullableKey<TKey, Node> {
				new KeyValuePair<TKey, Node>(default(TKey), new Node(default(TKey)))
			};
		}
		
		/// <summary>
		/// Unlike TryGetNode, this throws ArgumentException for a key that is not in the map.
		/// </summary>
		protected override Node GetNode(TKey nodeKey)
		{
			Node node;

			if (nodes.TryGetValue(nodeKey, out node)) {
				return node;
			}

			throw new ArgumentException("Invalid node key");
		}

		protected override bool TryGetNode(TKey nodeKey, out Node node)
		{
			return nodes.TryGetValue(nodeKey, out node);
		}
		
		/// <summary>
		/// Chooses where key goes among parentNode's current children. Sorted: it scans for the
		/// first child that compares greater, so equal keys land after existing equals; with
		/// children 1, 3, 5, key 4 gives 2 and key 3 also gives 2. Unsorted: it uses the key's
		/// index under its parent in the internal tree, or the end of the list when that index is
		/// negative.
		/// </summary>
		uint GetInsertIndex(TKey key, Node parentNode)
		{
			TKey keyAfter;

			if (comparer != null && comparer.HasCompareFunction) {
				uint j = 0;
				if (comparer != null) {
					for (; j < parentNode.SubNodeCount; ++j) {
						var subkey = parentNode.GetSubNodeKey(j);

						if (comparer.Compare(subkey, key) > 0) {
							break;
						}
					}
				}
				return j;
			} else {
				int j = InternalTree.GetChildIndex(key, out keyAfter);
				if (j >= 0) {
					return (uint) j;
				}
				return parentNode.SubNodeCount;
			}
		}

		/// <summary>
		/// Registers added nodes in the map, places them, and raises NodesAdded for them. Without a
		/// compare function the whole order is recopied, and listeners are notified before the
		/// finally releases the write lock. With one, new keys are grouped by parent and placed,
		/// and notification follows the unlock.
		/// </summary>
		protected override void OnInternalTreeNodesAdded(object sender, TableModelNodeEventArgs<TKey> e)
		{
			var keys = new List<TKey>();
			LockWrite();
			try {
				var tree = sender as ITableTree<TKey>;
				if (tree != null) {
					if (CompareFunction == null) {
						keys = e.EnumerateNodeKeys().ToList();
						var visitor = new CopyNodeOrderVisitor(InternalTree, this);
						TableTreeHelper.Traverse(InternalTree, InternalTree.NullKey, visitor);
						OnNodesAdded(keys);
						return;
					} else {
						// add items with a compare function
						IDictionary<TKey, List<Tuple<TKey, uint>>> parentKeyPair;
						// Dictionary throws on a null key, so nullable key types use
						// DictionaryWithNullableKey.
						if (TypeHelpers.IsNullableType(typeof(TKey))) {
							parentKeyPair = new DictionaryWithNullableKey<TKey, List<Tuple<TKey, uint>>>();
						} else {
							parentKeyPair = new Dictionary<TKey, List<Tuple<TKey, uint>>>();
						}
						// GetNode(parentKey) below throws unless the parent is already mapped or
						// was added earlier in this loop, so a parent must come before its
						// children in this sequence.
						var reorderedNodes = TableTreeHelper.EnumerateNodeKeysInOriginalOrder(tree, e.EnumerateNodeKeys()).ToList();
					
						foreach (var nodeKey in reorderedNodes) {
							var parentKey = tree.GetParentKey(nodeKey);
							nodes.Add(nodeKey, new Node(parentKey));
							keys.Add(nodeKey);
							
							List<Tuple<TKey, uint>> parentList;
							
							if (!parentKeyPair.TryGetValue(parentKey, out parentList)) {
								parentList = new List<Tuple<TKey, uint>>();
								parentKeyPair.Add(parentKey, parentList);
							}
							var parentNode = GetNode(parentKey);
							// The index is computed against the parent's children as they were
							// before this batch, since none of the batch is inserted yet.
							var insertIndex = GetInsertIndex(nodeKey, parentNode);
							parentList.Add(new Tuple<TKey, uint>(nodeKey, insertIndex));
						}
					
						// Outside a user modification block, the new keys are merged with the
						// existing children and the whole list is re-sorted, so the computed
						// indices go unused.
						if (UserModificationDepth == 0) {
							foreach (var pair in parentKeyPair) {
								var parentKey = pair.Key;

								var childNodes = new List<TKey>(EnumerateKeys(parentKey));
								var parentNode = GetNode(parentKey);
								foreach (var nodeInfo in pair.Value) {
									childNodes.Add(nodeInfo.Item1);
								}
								childNodes.Sort(CompareFunction);
								parentNode.SetChildNodeKeys(childNodes);
							}
						} else {
							foreach (var pair in parentKeyPair) {
								var parentKey = pair.Key;
								var toInsert = pair.Value;
								// Keys are inserted in ascending index order, one at a time,
								// each index shifted by the keys already inserted. Each index only
								// positions its key relative to the siblings that were there before.
								// List.Sort is not stable, so keys that share an index may end up
								// in any order.
								toInsert.Sort((tuple1, tuple2) => Comparer<uint>.Default.Compare(tuple1.Item2, tuple2.Item2));
							
								// Keys whose parent matches the open block's reference placement
								// are positioned there and skip index insertion.
								if (UserModificationDepth > 0 && AddWithActiveUserModificationBlock(parentKey, toInsert.Select(nodeInfo => nodeInfo.Item1))) {
									continue;
								}
								
								var parentNode = GetNode(parentKey);
								var insertedCount = 0;
								foreach (var nodeInfo in toInsert) {
									var nodeKey = nodeInfo.Item1;
									// Example: indices 1, 1, 3 insert at 1, 2 and 5, so each key
									// lands after the ones inserted before it.
									parentNode.InsertSubNode((int) nodeInfo.Item2 + insertedCount, nodeKey);
									insertedCount++;
								}
							}
						}
					}
				}
			}
			finally {
				UnlockWrite();
			}
		
			if (keys.Count > 0) {
				OnNodesAdded(keys);
			}
		}
		
		/// <summary>
		/// Places nodeKeys relative to the open block's reference node and returns true. It returns
		/// false, leaving the keys unplaced, when the reference node is missing from the map or
		/// parentNodeKey is not the parent the position implies. Into appends to the reference
		/// node's children; After and Before insert among its siblings, keeping the given order.
		/// </summary>
		bool AddWithActiveUserModificationBlock(TKey parentNodeKey, IEnumerable<TKey> nodeKeys)
		{
			Node referenceNode;
			
			if (TryGetNode(userModificationReferenceNodeKey, out referenceNode)) {
				switch (userModificationRelativePosition) {
					case RelativeTreePosition.Into:
						if (KeyGenerator.Equals(parentNodeKey, userModificationReferenceNodeKey)) {
							foreach (var nodeKey in nodeKeys) {
								referenceNode.AddSubNode(nodeKey);
							}
							return true;
						}
						break;
					case RelativeTreePosition.After:
						if (KeyGenerator.Equals(parentNodeKey, referenceNode.ParentNodeKey)) {
							var parentNode = GetNode(referenceNode.ParentNodeKey);
							// With siblings A, R, B and keys X, Y, After R gives A, R, X, Y, B.
							var index = parentNode.GetSubNodeIndex(userModificationReferenceNodeKey);
							index++;
							foreach (var nodeKey in nodeKeys) {
								parentNode.InsertSubNode(index, nodeKey);
								index++;
							}
							return true;
						}
						break;
					case RelativeTreePosition.Before:
						if (KeyGenerator.Equals(parentNodeKey, referenceNode.ParentNodeKey)) {
							var parentNode = GetNode(referenceNode.ParentNodeKey);
							// Before R gives A, X, Y, R, B, since each insert pushes R one place
							// right.
							var index = parentNode.GetSubNodeIndex(userModificationReferenceNodeKey);
							foreach (var nodeKey in nodeKeys) {
								parentNode.InsertSubNode(index, nodeKey);
								index++;
							}
							return true;
						}
						break;
				}
			}
			
			return false;
		}
		
		protected override void OnInternalTreeNodesModified(object tree, TableModelNodeEventArgs<TKey> e)
		{
			// Keys are copied under the read lock and listeners are notified after it is released;
			// modified values neither re-sort nor move the node here.
			var keys = new List<TKey>();
			LockReadInternal();
			try {
				foreach (var nodeKey in e.EnumerateNodeKeys()) {
					keys.Add(nodeKey);
				}
			}
			finally {
				UnlockReadInternal();
			}
		
			if (keys.Count > 0) {
				OnNodesModified(keys);
			}
		}

		/// <summary>
		/// Detaches removed nodes from their parents, drops them from the map, and then raises
		/// NodesRemoved with their keys and value rows.
		/// </summary>
		protected override void OnInternalTreeNodesRemoved(object tree, TableModelNodesRemovedEventArgs<TKey> e)
		{
			// When everything is removed, the map is emptied and only the root entry is put back,
			// so GetNode(NullKey) keeps working.
			if (e.AllNodesRemoved) {
				LockWrite();
				try {
					nodes.Clear();
					nodes.Add(NullKey, new Node(NullKey));
				}
				finally {
					UnlockWrite();
				}
				if (e.Count > 0) {
					OnNodesRemoved(e.EnumerateNodeKeys(), e.EnumerateValues());
				}
			} else {
				var keys = new List<TKey>();
				var values = new List<object[]>();

				LockWrite();
				try {
					foreach (var pair in EnumeratorHelper.EnumerateTuples("Node key", e.EnumerateNodeKeys(), "node values", e.EnumerateValues())) {
						var nodeKey = pair.Item1;
						// GetParentKey reads the map, which is why map entries are removed only
						// after this loop: a later key in the batch may still need an earlier one
						// as its parent.
						var parentKey = GetParentKey(nodeKey);

						// Root children are detached from the root entry. A missing parent is only
						// logged, and the key is still removed from the map.
						if (TableModelHelper.IsNullKey(KeyGenerator, parentKey) || ContainsKey(parentKey)) {
							var parentNode = GetNode(parentKey);
							parentNode.RemoveSubNode(nodeKey);
						} else {
							Logger.Tsnbp("Parent of removed node doesn't exist");
						}
						// The root key is never dropped from the map or reported.
						if (!TableModelHelper.IsNullKey(KeyGenerator, nodeKey)) {
							keys.Add(nodeKey);
							values.Add(pair.Item2);
						}
					}
					foreach (var nodeKey in keys) {
						nodes.Remove(nodeKey);
					}
				}
				finally {
					UnlockWrite();
				}
			
				if (keys.Count > 0) {
					OnNodesRemoved(keys, values);
				}
			}
		}
		
		protected override void OnInternalTreeNodesWillBeRemoved(object tree, TableModelNodeEventArgs<TKey> e)
		{
			// Forwarded before removal, while the keys are still in the map.
			OnNodesWillBeRemoved(e.EnumerateNodeKeys());
		}
		
		/// <summary>
		/// Without a compare function, the whole order is recopied from the internal tree while its
		/// read lock is held. With one, each moved node is detached from its old parent in the map,
		/// given its new parent, and re-placed.
		/// </summary>
		protected override void OnInternalTreeNodesMoved(object sender, TableModelNodeEventArgs<TKey> e)
		{
			if (CompareFunction == null) {
				LockWrite();
				try {
					if (InternalTree != null) {
					 	InternalTree.LockRead();
						try {
				 			var visitor = new CopyNodeOrderVisitor(InternalTree, this);
							TableTreeHelper.Traverse(InternalTree, InternalTree.NullKey, visitor);
						}
						finally {
							InternalTree.UnlockRead();
						}
					}
				}
				finally {
					UnlockWrite();
				}
				
				EmitNodesMoved(e.EnumerateNodeKeys());
			} else {
				LockWrite();
				try {
					IDictionary<TKey, List<TKey>> newParentKeyCache;
					if (TypeHelpers.IsNullableType(typeof(TKey))) {
						newParentKeyCache = new DictionaryWithNullableKey<TKey, List<TKey>>();
					} else {
						newParentKeyCache = new Dictionary<TKey, List<TKey>>();
					}
					foreach (var nodeKey in e.EnumerateNodeKeys()) {
						var node = GetNode(nodeKey);
						TKey newParentNodeKey, oldParentNodeKey;
						// The internal tree supplies the new parent and the map still holds the
						// old one; a node for which either lookup fails is left where it is.
						if (InternalTree.GetChildIndex(nodeKey, out newParentNodeKey) >= 0 && TryGetParentKey(nodeKey, out oldParentNodeKey)) {
							var oldParentNode = GetNode(oldParentNodeKey);
							oldParentNode.RemoveSubNode(nodeKey);
							node.ParentNodeKey = newParentNodeKey;
							
							List<TKey> list;
							if (!newParentKeyCache.TryGetValue(newParentNodeKey, out list)) {
								list = new List<TKey>();
								newParentKeyCache.Add(newParentNodeKey, list);
							}
							list.Add(nodeKey);
						}
					}
					
					// Each new parent's group goes to the block's reference node when it fits,
					// otherwise to sorted indices one key at a time, so later keys are compared
					// with earlier ones of the same group.
					foreach (var pair in newParentKeyCache) {
						var parentNodeKey = pair.Key;
						var nodeKeys = pair.Value;
						if (UserModificationDepth <= 0 || !AddWithActiveUserModificationBlock(parentNodeKey, nodeKeys)) {
							var parentNode = GetNode(parentNodeKey);
							foreach (var nodeKey in nodeKeys) {
								var newIndex = GetInsertIndex(nodeKey, parentNode);
								parentNode.InsertSubNode((int) newIndex, nodeKey);
							}
						}
					}
				}
				finally {
					UnlockWrite();
				}
				
				base.OnInternalTreeNodesMoved(sender, e);
			}
		}
		
		/// <summary>
		/// An internal reorder only matters when the order is copied; with a compare function the
		/// sorted order stays, and the event goes to the base handler.
		/// </summary>
		protected override void OnInternalTreeNodesReordered(object sender, TableTreeNodesReorderedEventArgs<TKey> e)
		{
			if (CompareFunction == null) {
				LockWrite();
				try {
					var visitor = new CopyNodeOrderVisitor(InternalTree, this);
					TableTreeHelper.Traverse(InternalTree, InternalTree.NullKey, visitor);
				}
				finally {
					UnlockWrite();
				}
				EmitNodesReordered(NullKey, null);
			} else {
				base.OnInternalTreeNodesReordered(sender, e);
			}
		}
		
		/// <summary>
		/// Iterator: the read lock is taken at the first MoveNext and released when enumeration
		/// ends or the enumerator is disposed, so an undisposed, partly read enumerator keeps
		/// holding it.
		/// </summary>
		public override IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey)
		{
			LockReadInternal();
			try {
				foreach (var key in GetNode(parentNodeKey).EnumerateChildKeys()) {
					yield return key;
				}
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey, bool reverse)
		{
			LockReadInternal();
			try {
				foreach (var key in GetNode(parentNodeKey).EnumerateChildKeys(reverse)) {
					yield return key;
				}
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		/// <summary>
		/// The column check runs lazily, so an out-of-range column throws on the first MoveNext
		/// rather than at the call.
		/// </summary>
		public override IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex)
		{
			LockReadInternal();
			try {
				if (columnIndex >= ColumnCount) {
					throw new ArgumentOutOfRangeException("columnIndex");
				}
				foreach (var key in EnumerateKeys(parentNodeKey)) {
					var values = GetValues(key);
					yield return values[columnIndex];
				}
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override bool ContainsKey(TKey nodeKey)
		{
			LockReadInternal();
			try {
				return nodes.ContainsKey(nodeKey);
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override uint GetChildCount(TKey parentNodeKey)
		{
			LockReadInternal();
			try {
				return GetNode(parentNodeKey).SubNodeCount;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		/// <summary>
		/// Returns -1 when the parent is not in the map.
		/// </summary>
		public override int GetChildIndex(TKey parentNodeKey, TKey nodeKey)
		{
			LockReadInternal();
			try {
				Node node;
				if (TryGetNode(parentNodeKey, out node)) {
					return node.GetSubNodeIndex(nodeKey);
				}
				return -1;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		/// <summary>
		/// The root has no parent, so it yields -1 with parentNodeKey set to NullKey.
		/// </summary>
		public override int GetChildIndex(TKey nodeKey, out TKey parentNodeKey)
		{
			LockReadInternal();
			try {
				if (TryGetParentKey(nodeKey, out parentNodeKey)) {
					return GetNode(parentNodeKey).GetSubNodeIndex(nodeKey);
				}
				return -1;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override object GetValue(TKey nodeKey, uint columnIndex)
		{
			LockReadInternal();
			try {
				// Values are not stored here; they come from the internal tree, and the call
				// throws when none is attached.
				if (InternalTree != null) {
					return InternalTree.GetValue(nodeKey, columnIndex);
				}
				throw new ArgumentException("InvalidNodeKey", "nodeKey");
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override object[] GetValues(TKey nodeKey)
		{
			LockReadInternal();
			try {
				if (InternalTree != null) {
					return InternalTree.GetValues(nodeKey);
				}
				throw new ArgumentException("InvalidNodeKey", "nodeKey");
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		/// <summary>
		/// Looks only among the root's children.
		/// </summary>
		public override bool GetNodeKeyAtIndex(uint index, out TKey nodeKey)
		{
			return TryGetNodeKeyAtIndex(NullKey, index, out nodeKey);
		}
		
		public override bool TryGetNodeKeyAtIndex(TKey parentNodeKey, uint index, out TKey nodeKey)
		{
			LockReadInternal();
			try {
				var node = GetNode(parentNodeKey);
				
				if (node.SubNodeCount > index) {
					nodeKey = node.GetSubNodeKey(index);
					return true;
				}
				nodeKey = default(TKey);
				return false;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey)
		{
			LockReadInternal();
			
			try {
				if (InternalTree != null) {
					return InternalTree.GetNodeKey(value, columnIndex, out nodeKey);
				}
				throw new ArgumentException("InvalidNodeKey", "nodeKey");
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override TKey GetParentKey(TKey nodeKey)
		{
			LockReadInternal();
			try {
				return GetNode(nodeKey).ParentNodeKey;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		/// <summary>
		/// Returns false only for the null key; any other key missing from the map makes GetNode
		/// throw.
		/// </summary>
		public override bool TryGetParentKey(TKey nodeKey, out TKey parentKey)
		{
			LockReadInternal();
			
			try {
				if (!TableModelHelper.IsNullKey(KeyGenerator, nodeKey)) {
					var node = GetNode(nodeKey);
					parentKey = node.ParentNodeKey;
					return true;
				}
				parentKey = NullKey;
				return false;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override bool IsFirstNode(TKey nodeKey)
		{
			LockReadInternal();
			
			try {
				TKey parentNodeKey = GetParentKey(nodeKey);
				return GetNode(parentNodeKey).IsFirstNode(nodeKey);
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override bool IsLastNode(TKey nodeKey)
		{
			LockReadInternal();
			
			try {
				TKey parentNodeKey = GetParentKey(nodeKey);
				return GetNode(parentNodeKey).IsLastNode(nodeKey);
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		/// <summary>
		/// Pre-order successor: the first child, else the next sibling, else the next sibling of
		/// the nearest ancestor that has one; false after the last node. Example: in root(A(A1),
		/// B), A1 has no children and no sibling, so the walk climbs to A and returns B.
		/// </summary>
		public override bool TryGetNextKey(TKey referenceKey, out TKey nextKey)
		{
			LockReadInternal();
			
			try {
				Node referenceNode;
				if (!TryGetNode(referenceKey, out referenceNode)) {
					nextKey = NullKey;
					return false;
				}
				if (referenceNode.SubNodeCount > 0) {
					nextKey = referenceNode.GetSubNodeKey(0);
					return true;
				}
				TKey nextSibling;
				if (TableTreeHelper.GetNextSiblingKey(this, referenceKey, out nextSibling)) {
					nextKey = nextSibling;
					return true;
				}
				
				for (var parent = GetParentKey(referenceKey); !TableModelHelper.IsNullKey(KeyGenerator, parent); parent = GetParentKey(parent)) {
					if (TableTreeHelper.GetNextSiblingKey(this, parent, out nextSibling)) {
						nextKey = nextSibling;
						return true;
					}
				}
				nextKey = NullKey;
				return false;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		/// <summary>
		/// Pre-order predecessor: the last descendant of the previous sibling, else that sibling,
		/// else the parent; false for the first top-level node.
		/// </summary>
		public override bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey)
		{
			LockReadInternal();
			
			try {
				TKey previousSibling;
				
				if (TableTreeHelper.GetPreviousSiblingKey(this, referenceKey, out previousSibling)) {
					Node referenceNode;
					if (!TryGetNode(previousSibling, out referenceNode)) {
						previousKey = NullKey;
						return false;
					}
					var count = referenceNode.SubNodeCount;

					if (count > 0) {
						TKey lastNode;
						// GetLastNodeKey searches down from previousSibling; the sibling's last
						// child is the fallback when it finds nothing.
						if (TableTreeHelper.GetLastNodeKey(this, temp => true, out lastNode, previousSibling)) {
							previousKey = lastNode;
							return true;
						}
						previousKey = referenceNode.GetSubNodeKey(count - 1);
						return true;
					}
					
					previousKey = previousSibling;
					return true;
				}
				var parent = GetParentKey(referenceKey);
				if (!TableModelHelper.IsNullKey(KeyGenerator, parent)) {
					previousKey = parent;
					return true;
				}
				previousKey = NullKey;
				return false;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		/// <summary>
		/// Same walk as TryGetNextKey, but the reference node's children are visited only when
		/// enterNodeFunc accepts it, so a rejected subtree is stepped over.
		/// </summary>
		public override bool TryGetNextKey(TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey nextKey)
		{
			LockReadInternal();
			
			try {
				if (enterNodeFunc(referenceKey)) {
					Node referenceNode;
					if (!TryGetNode(referenceKey, out referenceNode)) {
						nextKey = NullKey;
						return false;
					}
					if (referenceNode.SubNodeCount > 0) {
						nextKey = referenceNode.GetSubNodeKey(0);
						return true;
					}
				}
				TKey nextSibling;
				if (TableTreeHelper.GetNextSiblingKey(this, referenceKey, out nextSibling)) {
					nextKey = nextSibling;
					return true;
				}
				for (var parent = GetParentKey(referenceKey); !TableModelHelper.IsNullKey(KeyGenerator, parent); parent = GetParentKey(parent)) {
					if (TableTreeHelper.GetNextSiblingKey(this, parent, out nextSibling)) {
						nextKey = nextSibling;
						return true;
					}
				}
				nextKey = NullKey;
				return false;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override bool TryGetPreviousKey(TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey previousKey)
		{
			LockReadInternal();
			
			try {
				TKey previousSibling;
				
				if (TableTreeHelper.GetPreviousSiblingKey(this, referenceKey, out previousSibling)) {
					// When enterNodeFunc rejects the previous sibling, the sibling itself is
					// returned without descending.
					if (enterNodeFunc(previousSibling)) {
						Node referenceNode;
						if (!TryGetNode(previousSibling, out referenceNode)) {
							previousKey = NullKey;
							return false;
						}
						var count = referenceNode.SubNodeCount;

						if (count > 0) {
							TKey lastNode;
							if (TableTreeHelper.GetLastNodeKey(this, temp => true, out lastNode, previousSibling)) {
								previousKey = lastNode;
								return true;
							}
							previousKey = referenceNode.GetSubNodeKey(count - 1);
							return true;
						}
					}
					previousKey = previousSibling;
					return true;
				}
				var parent = GetParentKey(referenceKey);
				if (!TableModelHelper.IsNullKey(KeyGenerator, parent)) {
					previousKey = parent;
					return true;
				}
				previousKey = NullKey;
				return false;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override IEnumerable<object> EnumerateValues(uint columnIndex)
		{
			// Reads values one key at a time through GetValue, and each call takes the read lock
			// on its own.
			foreach (var key in EnumerateKeys()) {
				yield return GetValue(key, columnIndex);
			}
		}
		
		public override IEnumerable<object[]> EnumerateNodes()
		{
			foreach (var key in EnumerateKeys()) {
				yield return GetValues(key);
			}
		}
		
		public override Type GetColumnType(uint columnIndex)
		{
			LockReadInternal();
			
			try {
				if (InternalTree != null) {
					return InternalTree.GetColumnType(columnIndex);
				}
			}
			finally {
				UnlockReadInternal();
			}
			// Returns null instead of throwing when no internal tree is attached.
			return null;
		}
		
		public override uint Count
		{
			get
			{
				LockReadInternal();
				try {
					var count = (uint) nodes.Count;
					// Leaves out the root entry. Example: a root plus 3 rows gives 4 entries and a
					// Count of 3.
					if ((count == 1 && TableModelHelper.IsNullKey(KeyGenerator, nodes.Keys.First())) || (count > 1 && nodes.ContainsKey(NullKey))) {
						return count - 1;
					}
					return count;
				}
				finally {
					UnlockReadInternal();
				}
			}
		}
		
		/// <summary>
		/// Collects child indices from nodeKey up to the root, deepest first; the root adds nothing
		/// and ends the recursion. A node at index 2 under a top-level node at index 0 gives 2, 0.
		/// </summary>
		void GetNodePath(TKey nodeKey, ICollection<uint> reverseNodeKeys)
		{
			LockReadInternal();
			
			try {
				if (!TableModelHelper.IsNullKey(KeyGenerator, nodeKey)) {
					var parentNodeKey = GetParentKey(nodeKey);
					var subindex = (uint) GetNode(parentNodeKey).GetSubNodeIndex(nodeKey);
					reverseNodeKeys.Add(subindex);
					GetNodePath(parentNodeKey, reverseNodeKeys);
				}
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override ICollectionPath GetNodePath(TKey nodeKey)
		{
			LockReadInternal();
			
			try {
				var reverseNodeKeys = new List<uint>();
				GetNodePath(nodeKey, reverseNodeKeys);
				// Reversed to root-first order, so the example becomes 0, 2.
				reverseNodeKeys.Reverse();
				return new TableTreePath(reverseNodeKeys.ToArray());
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override int GetNodeDepth(TKey nodeKey)
		{
			LockReadInternal();
			
			try {
				// Starting at -1 makes the root -1 and a top-level node 0; a node under a
				// top-level node loops twice and gives 1.
				int depth = -1;
				while (!TableModelHelper.IsNullKey(KeyGenerator, nodeKey)) {
					nodeKey = GetParentKey(nodeKey);
					depth++;
				}
				return depth;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		/// <summary>
		/// Follows the path's indices from the root's children downward. An empty path yields
		/// NullKey and true, and any index past a node's child count gives false.
		/// </summary>
		public override bool GetNodeKey(ICollectionPath nodePath, out TKey nodeKey)
		{
			LockReadInternal();
			
			try {
				if (nodePath != null) {
					nodeKey = NullKey;
					uint depth = nodePath.Depth;
					if (depth > 0) {
						uint index = nodePath.Indices[0];
						if (!GetNodeKeyAtIndex(index, out nodeKey)) {
							return false;
						}
						var node = GetNode(nodeKey);
						for (int i = 1; i < depth; ++i) {
							index = nodePath.Indices[i];
							if (node.SubNodeCount > index) {
								var subkey = node.GetSubNodeKey(index);
								node = GetNode(subkey);
								nodeKey = subkey;
							} else {
								return false;
							}
						}
					}
					return true;
				}
				throw new ArgumentNullException("nodePath");
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override IEnumerator GetEnumerator()
		{
			foreach (var values in EnumerateNodes()) {
				yield return values;
			}
		}
		
		public override bool TryGetValue(TKey nodeKey, uint columnIndex, out object value)
		{
			LockReadInternal();
			
			try {
				if (InternalTree != null) {
					return InternalTree.TryGetValue(nodeKey, columnIndex, out value);
				}
			}
			finally {
				UnlockReadInternal();
			}
			// Without an internal tree, value is null and the result is false.
			value = null;
			return false;
		}

		public override bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value)
		{
			LockReadInternal();
			
			try {
				if (InternalTree != null) {
					return InternalTree.TryGetValue(nodeKey, columnIndex, out value);
				}
			}
			finally {
				UnlockReadInternal();
			}
			value = default(TValue);
			return false;
		}
		
		public override bool TryGetValues(TKey nodeKey, out object[] values)
		{
			LockReadInternal();
			
			try {
				if (InternalTree != null) {
					return InternalTree.TryGetValues(nodeKey, out values);
				}
			}
			finally {
				UnlockReadInternal();
			}
			values = null;
			return false;
		}
		
		public override bool CanMoveNodes(IEnumerable<TKey> nodeKeys)
		{
			LockReadInternal();
			
			try {
				// Manual moves are allowed only while no compare function fixes the order.
				return CompareFunction == null;
			}
			finally {
				UnlockReadInternal();
			}
		}
		
		public override bool CanMoveNodes(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey, RelativeTreePosition relativePosition)
		{
			LockReadInternal();
			
			try {
				// With a compare function moves are refused; otherwise the internal tree decides.
				if (CompareFunction != null) {
					return false;
				} else if (InternalTree != null) {
					return InternalTree.CanMoveNodes(nodeKeys, referenceNodeKey, relativePosition);
				}
			}
			finally {
				UnlockReadInternal();
			}
			
			return false;
		}
		
		public override void BeginUserModification()
		{
			// Saves the current reference so the matching EndUserModification can restore it.
			userModificationReferenceNodeKeyStack.Push(userModificationReferenceNodeKey);
			userModificationRelativePositionStack.Push(userModificationRelativePosition);
			base.BeginUserModification();
		}

		public override void EndUserModification()
		{
			// Restores the enclosing block's reference after the base ends this level; an
			// unmatched call makes Pop throw InvalidOperationException once the base call returns.
			base.EndUserModification();
			userModificationReferenceNodeKey = userModificationReferenceNodeKeyStack.Pop();
			userModificationRelativePosition = userModificationRelativePositionStack.Pop();
		}
		
		/// <summary>
		/// Opens a block whose added and moved nodes go Into, Before or After referenceNodeKey. The
		/// previous reference is pushed first, so it comes back when this block ends.
		/// </summary>
		public void BeginUserModification(TKey referenceNodeKey, RelativeTreePosition relativePosition)
		{
			BeginUserModification();
			userModificationReferenceNodeKey = referenceNodeKey;
			userModificationRelativePosition = relativePosition;
		}
		
		/// <summary>
		/// Rebuilds the destination's child lists so they match the source tree. Enter makes the
		/// entered node the current parent and Leave restores the previous one, and Visit treats
		/// currentParentNodeKey as the parent of the visited node.
		/// </summary>
		class CopyNodeOrderVisitor : ITableModelVisitor<TKey>
		{
			readonly ITableTree<TKey> sourceTree;
			readonly TableTreeOrder<TKey> destinationTree;
			TKey currentParentNodeKey;
			readonly Stack<TKey> parentNodeKeyStack = new Stack<TKey>();
			
			public CopyNodeOrderVisitor(ITableTree<TKey> sourceTree, TableTreeOrder<TKey> destinationTree)
			{
				this.sourceTree = sourceTree;
				this.destinationTree = destinationTree;
			}
			
			public bool Visit(ITableModel<TKey> model, TKey nodeKey)
			{
				Node copiedNode;
				// A node that is not yet mapped is created under the current parent and appended
				// to that parent's children.
				if (!destinationTree.TryGetNode(nodeKey, out copiedNode)) {
					var parentNode = destinationTree.GetNode(currentParentNodeKey);
					copiedNode = new Node(currentParentNodeKey);
					destinationTree.nodes.Add(nodeKey, copiedNode);
					parentNode.AddSubNode(nodeKey);
				}
				// Children are cleared and re-added in source order; missing child entries are
				// created, and each child's parent is set to nodeKey.
				copiedNode.Clear();
				foreach (var childNode in sourceTree.EnumerateKeys(nodeKey)) {
					Node childCopiedNode;
					if (!destinationTree.TryGetNode(childNode, out childCopiedNode)) {
						// The parent given here is replaced by nodeKey after the child is added.
						childCopiedNode = new Node(currentParentNodeKey);
						destinationTree.nodes.Add(childNode, childCopiedNode);
					}
					copiedNode.AddSubNode(childNode);
					childCopiedNode.ParentNodeKey = nodeKey;
				}
				return true;
			}
			
			public bool Enter(ITableModel<TKey> model, TKey nodeKey)
			{
				parentNodeKeyStack.Push(currentParentNodeKey);
				currentParentNodeKey = nodeKey;
				return true;
			}
			
			public void Leave(ITableModel<TKey> model, TKey nodeKey)
			{
				currentParentNodeKey = parentNodeKeyStack.Pop();
			}
		}
	}
}
