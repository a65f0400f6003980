/*
 * Keeps a tree of rows. Stored nodes sit in the Nodes dictionary, keyed by the key generator, and
 * carry a values array, a parent key and an ordered list of child keys, while the null key stands
 * for a root node that lives outside the dictionary. Readers take the read lock of one shared
 * ReaderWriterLockSlim. Mutators take its write lock, or first an upgradeable read lock when they
 * must walk the tree before changing it, and the recursion policy lets nested helpers lock again.
 * Additions, removals and moves update the dictionary and the parent's child list together and
 * then raise the matching notification, in most cases after the write lock is released.
 * Enumerations are iterators that hold the read lock from their first MoveNext until they finish
 * or are disposed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace ZALRIVO.Common.Tables
{
	public class TableTree<TKey> : AbstractTableTree<TKey>, IMutableTableTree<TKey>
	{
		/// <summary>
		/// True when the node's key equals, by the key generator, the first key in its parent's
		/// child list. A parent with no children gives false, and an unknown nodeKey throws from
		/// GetNode.
		/// </summary>
		public override bool IsFirstNode(TKey nodeKey)
		{
			this.LockRead();
			try
			{
				var node = this.GetNode(nodeKey);
				var parent = this.GetNode(node.ParentNodeKey);
				if (parent.ChildCount > 0)
				{
					TKey firstKey = parent.GetChildKey(0);
					return this.KeyGenerator.Equals(firstKey, nodeKey);
				}
				return false;
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Mirror of IsFirstNode against the last child key: for children [A, B, C], only C gives
		/// true.
		/// </summary>
		public override bool IsLastNode(TKey nodeKey)
		{
			this.LockRead();
			try
			{
				var node = this.GetNode(nodeKey);
				var parent = this.GetNode(node.ParentNodeKey);
				if (parent.ChildCount > 0)
				{
					TKey lastKey = parent.GetChildKey(parent.ChildCount - 1);
					return this.KeyGenerator.Equals(lastKey, nodeKey);
				}
				return false;
			}
			finally
			{
				this.UnlockRead();
			}
		}

		#region Implementation

		/// <summary>
		/// Holds every node except the root, compared by the key generator, which the constructor
		/// passes as the comparer. The root is reached through the null key in GetNode and
		/// TryGetNode instead.
		/// </summary>
		protected readonly Dictionary<TKey, Node> Nodes;
		private readonly TableModelColumnDescriptor columns;

		public override TableModelColumnDescriptor Columns
		{
			get { return this.columns; }
		}

		/// <summary>
		/// The column types fix the length of the arrays built by the Create helpers. The key
		/// generator both makes new keys and serves as the dictionary comparer.
		/// </summary>
		public TableTree(ITableModelKeyGenerator<TKey> keyGenerator, params Type[] columnTypes)
			: base(keyGenerator, null)
		{
			this.Nodes = new Dictionary<TKey, Node>(keyGenerator);
			this.columns = new TableModelColumnDescriptor(columnTypes);
		}

		/// <summary>
		/// Disposes the shared lock once and sets the field to null, so a second disposing call
		/// skips it.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing && this.readerWriterLock != null)
			{
				this.readerWriterLock.Dispose();
				this.readerWriterLock = null;
			}
		}

		/// <summary>
		/// Shared by every Lock and Unlock method. SupportsRecursion lets a thread that holds the
		/// write or upgradeable lock enter it again or take the read lock, which GetAncestors under
		/// PrepareMoveNodes and InsertNodeBeforeInternal rely on. A thread holding only the read
		/// lock still cannot enter the write lock.
		/// </summary>
		private System.Threading.ReaderWriterLockSlim readerWriterLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		protected object[] CreateEmptyNodeValuesArray()
		{
			return new Object[this.Columns.Count];
		}

		/// <summary>
		/// Returns exactly Columns.Count entries: with three columns, values (1, 2) give [1, 2,
		/// null] and values (1, 2, 3, 4) give [1, 2, 3]. The whole sequence is enumerated, even
		/// past the last column.
		/// </summary>
		protected object[] CreateAndFillNodeValuesArray(IEnumerable<object> values)
		{
			object[] arr = new Object[this.Columns.Count];
			int i = 0;
			foreach (var value in values)
			{
				if (i < arr.Length)
				{
					arr[i] = value;
				}
				++i;
			}
			return arr;
		}

		#endregion

		#region ITableModelSetValue<TKey> Members

		/// <summary>
		/// Creates a node whose key comes from GetNextKey and whose values are all null, appended
		/// as the last child of the root.
		/// </summary>
		public TKey AddNode()
		{
			TKey newKey;
			this.LockWrite();
			try
			{
				newKey = this.KeyGenerator.GetNextKey();
				// The dictionary insert comes before AddChildKey, so a duplicate key makes
				// Dictionary.Add throw before the root's child list changes.
				this.Nodes.Add(newKey, this.NodeFactory.Create(this.NullKey, this.CreateEmptyNodeValuesArray()));

				this.GetNode(this.NullKey).AddChildKey(newKey);
			}
			finally
			{
				this.UnlockWrite();
			}

			// Raised after the write lock is released, so handlers can read or change the tree.
			this.OnNodeAdded(newKey, this.ChildCount - 1);

			return newKey;
		}

		public TKey AddNode(params object[] values)
		{
			return this.AddNode((IEnumerable<object>)values);
		}

		/// <summary>
		/// Unlike AddNode(), the key comes from KeyGenerator.GetKey applied to the padded values,
		/// so it can depend on the row content.
		/// </summary>
		public TKey AddNode(IEnumerable<object> values)
		{
			TKey newKey;
			uint index;

			this.LockWrite();
			try
			{
				var nodeValues = CreateAndFillNodeValuesArray(values);
				newKey = this.KeyGenerator.GetKey(nodeValues);
				this.Nodes.Add(newKey, this.NodeFactory.Create(this.NullKey, nodeValues));

				this.GetNode(this.NullKey).AddChildKey(newKey);
				index = this.ChildCount - 1;
			}
			finally
			{
				this.UnlockWrite();
			}

			this.OnNodeAdded(newKey, index);

			return newKey;
		}

		public TKey AddNode(TKey parentNodeKey)
		{
			return this.AddNode(parentNodeKey, this.CreateEmptyNodeValuesArray());
		}

		public TKey AddNode(TKey parentNodeKey, params object[] values)
		{
			return this.AddNode(parentNodeKey, (IEnumerable<object>)values);
		}

		/// <summary>
		/// Appends under parentNodeKey, and the null key puts the node under the root because
		/// GetNode maps it to RootNode. The index passed to OnNodeAdded is read while the lock is
		/// still held.
		/// </summary>
		public TKey AddNode(TKey parentNodeKey, IEnumerable<object> values)
		{
			TKey newKey;
			uint index;

			this.LockWrite();
			try
			{
				var nodeValues = CreateAndFillNodeValuesArray(values);
				var parent = this.GetNode(parentNodeKey);
				newKey = this.KeyGenerator.GetKey(nodeValues);
				this.Nodes.Add(newKey, this.NodeFactory.Create(parentNodeKey, nodeValues));

				parent.AddChildKey(newKey);
				index = parent.ChildCount - 1;
			}
			finally
			{
				this.UnlockWrite();
			}

			this.OnNodeAdded(newKey, index);

			return newKey;
		}

		/// <summary>
		/// Adds a batch under one write lock. Keys are taken from the arrays as given, which are
		/// stored without padding to the column count. The parent's child list is extended once
		/// with all new keys in input order, followed by a single OnNodesAdded.
		/// </summary>
		public void AddNodes(TKey parentNodeKey, IEnumerable<object[]> values)
		{
			List<TKey> list = new List<TKey>();
			this.LockWrite();
			try
			{
				var parent = this.GetNode(parentNodeKey);
				foreach (var nodeValues in values)
				{
					TKey newKey = this.KeyGenerator.GetKey(nodeValues);
					list.Add(newKey);
					this.Nodes.Add(newKey, this.NodeFactory.Create(parentNodeKey, nodeValues));
				}

				parent.AddChildKeys(list);
			}
			finally
			{
				this.UnlockWrite();
			}

			this.OnNodesAdded(list);
		}

		/// <summary>
		/// Like AddNode(parentNodeKey, values) but with a caller-supplied key. A key already in
		/// Nodes makes Dictionary.Add throw before the parent changes.
		/// </summary>
		public void AddNodeWithKey(TKey parentNodeKey, TKey nodeKey, IEnumerable<object> values)
		{
			uint index;
			this.LockWrite();
			try
			{
				var nodeValues = CreateAndFillNodeValuesArray(values);
				var parent = this.GetNode(parentNodeKey);
				this.Nodes.Add(nodeKey, this.NodeFactory.Create(parentNodeKey, nodeValues));

				parent.AddChildKey(nodeKey);
				index = parent.ChildCount - 1;
			}
			finally
			{
				this.UnlockWrite();
			}

			this.OnNodeAdded(nodeKey, index);
		}

		/// <summary>
		/// Stores the values unpadded and raises OnNodeAdded while the write lock is still held, so
		/// handlers run inside the lock.
		/// </summary>
		public TKey InsertNode(TKey parentNodeKey, uint childIndex, params object[] values)
		{
			this.LockWrite();
			try
			{
				var parent = this.GetNode(parentNodeKey);

				TKey newKey = this.KeyGenerator.GetKey(values);
				this.Nodes.Add(newKey, this.NodeFactory.Create(parentNodeKey, values));

				parent.InsertChildKey(childIndex, newKey);
				this.OnNodeAdded(newKey, childIndex);

				return newKey;
			}
			finally
			{
				this.UnlockWrite();
			}
		}

		/// <summary>
		/// Same flow as InsertNode with a caller-supplied key, except that the values are padded to
		/// the column count.
		/// </summary>
		public void InsertNodeWithKey(TKey parentNodeKey, uint childIndex, TKey nodeKey, IEnumerable<object> values)
		{
			this.LockWrite();
			try
			{
				var parent = this.GetNode(parentNodeKey);
				this.Nodes.Add(nodeKey, this.NodeFactory.Create(parentNodeKey, this.CreateAndFillNodeValuesArray(values)));

				parent.InsertChildKey(childIndex, nodeKey);
				this.OnNodeAdded(nodeKey, childIndex);
			}
			finally
			{
				this.UnlockWrite();
			}
		}

		/// <summary>
		/// Checks run under the upgradeable lock, so other readers continue until the single value
		/// write, and only one thread at a time can hold upgradeable mode. A null value passes the
		/// type check for any column. Otherwise the value's runtime type must be assignable to the
		/// column type, so a string for an int column throws ArgumentException, while any value
		/// fits an object column.
		/// </summary>
		public void SetValue(TKey nodeKey, uint columnIndex, object value)
		{
			this.LockReadUpgradeable();
			try
			{
				if (this.ColumnCount <= columnIndex)
				{
					throw new ArgumentOutOfRangeException("columnIndex");
				}

				if (value != null)
				{
					var newValueType = value.GetType();
					var columnType = this.GetColumnType(columnIndex);
					if (!columnType.IsAssignableFrom(newValueType))
					{
						throw new System.ArgumentException("Value has invalid type (" + newValueType.Name + "). Should be " + columnType.Name + ".");
					}
				}

				var node = this.GetNode(nodeKey);
				this.LockWrite();
				try
				{
					node.Values[(int)columnIndex] = value;
				}
				finally
				{
					this.UnlockWrite();
				}
			}
			finally
			{
				this.UnlockReadUpgradeable();
			}
			// Raised after both locks are released.
			this.OnNodeModified(nodeKey);
		}

		#endregion

		#region ITableModelRemoveNode<TKey> Members

		public void RemoveNode(TKey nodeKey)
		{
			if (!this.KeyGenerator.IsNullKey(nodeKey))
			{
				this.LockReadUpgradeable();
				try
				{
					// The subtree is collected lazily. The foreach below runs it to the end, which
					// releases the iterator's read lock before the write lock is requested.
					var nodeTuplesToRemove = this.EnumerateAllNodeTuplesForRemoval(nodeKey);

					var node = this.GetNode(nodeKey);
					var parent = this.GetNode(node.ParentNodeKey);

					var removedKeys = new List<TKey>();
					var removedValues = new List<object[]>();
					foreach (var tuple in nodeTuplesToRemove)
					{
						TKey key = tuple.Item1;
						object[] values = tuple.Item2;
						removedKeys.Add(key);
						removedValues.Add(values);
					}

					// Listeners are told before anything changes, while the nodes can still be
					// looked up.
					this.OnNodesWillBeRemoved(removedKeys);

					this.LockWrite();
					try
					{
						// Only the top node leaves its parent's child list, and its descendants
						// vanish with their dictionary entries. Removing A with children B and C
						// detaches A and deletes B, C and A from Nodes.
						parent.RemoveChildKey(nodeKey, this.KeyGenerator);

						foreach (TKey key in removedKeys)
						{
							this.Nodes.Remove(key);
						}
					}
					finally
					{
						this.UnlockWrite();
					}

					this.OnNodesRemoved(removedKeys, removedValues);
				}
				finally
				{
					this.UnlockReadUpgradeable();
				}
			}
			else
			{
				throw new ArgumentException("Cannot delete the tree root. A nodeKey != NullKey must be specified.");
			}
		}

		/// <summary>
		/// Removes several subtrees with one pair of will-be-removed and removed notifications,
		/// between SuspendEvents and ResumeEvents. A key missing from Nodes throws
		/// KeyNotFoundException from the dictionary indexer in EnumerateAllNodeTuplesForRemoval.
		/// </summary>
		public void RemoveNodes(IEnumerable<TKey> nodeKeys)
		{
			this.LockReadUpgradeable();
			try
			{
				try
				{
					this.SuspendEvents();

					var removedKeysList = new List<TKey>();
					var removedValuesList = new List<object[]>();

					var removedKeysHashSet = new HashSet<TKey>();
					foreach (var nodeKey in nodeKeys)
					{
						if (this.KeyGenerator.IsNullKey(nodeKey))
						{
							throw new ArgumentException("Cannot delete the tree root. A nodeKey != NullKey must be specified.");
						}
						// A key already collected as a descendant of an earlier key is skipped, so
						// a subtree is never removed twice. A descendant given before its
						// ancestor is not collected again with the ancestor's subtree.
						if (removedKeysHashSet.Contains(nodeKey))
						{
							continue;
						}

						var nodeTuplesToRemove = this.EnumerateAllNodeTuplesForRemoval(nodeKey);
						foreach (var tuple in nodeTuplesToRemove)
						{
							TKey key = tuple.Item1;
							object[] values = tuple.Item2;
							if (!removedKeysHashSet.Add(key))
							{
								continue;
							}
							removedKeysList.Add(key);
							removedValuesList.Add(values);
						}
					}

					this.OnNodesWillBeRemoved(removedKeysList);

					this.LockWrite();
					try
					{
						// Every collected key, descendants included, is detached from its parent.
						// Nodes.Remove runs only in the next loop, so each parent is still in the
						// dictionary when GetNode looks it up.
						foreach (TKey key in removedKeysList)
						{
							Node node = this.GetNode(key);
							var parent = this.GetNode(node.ParentNodeKey);
							parent.RemoveChildKey(key, this.KeyGenerator);
						}

						foreach (TKey key in removedKeysHashSet)
						{
							this.Nodes.Remove(key);
						}
					}
					finally
					{
						this.UnlockWrite();
					}

					this.OnNodesRemoved(removedKeysList, removedValuesList);
				}
				finally
				{
					this.ResumeEvents();
				}
			}
			finally
			{
				this.UnlockReadUpgradeable();
			}
		}

		#endregion

		#region IMutableTableTree<TKey> Members

		/// <summary>
		/// Walks parent keys upward and stops at the first null parent key, so neither the node
		/// itself nor the root is included: for E under D under C under the root, the result is {D,
		/// C}. The set uses the default equality for TKey, not the key generator.
		/// </summary>
		public HashSet<TKey> GetAncestors(TKey nodeKey)
		{
			this.LockRead();
			try
			{
				var ancestors = new HashSet<TKey>();
				var node = this.GetNode(nodeKey);
				while (true)
				{
					TKey parentNodeKey = node.ParentNodeKey;
					if (this.KeyGenerator.IsNullKey(parentNodeKey))
					{
						break;
					}
					node = this.GetNode(parentNodeKey);
					ancestors.Add(parentNodeKey);
				}
				return ancestors;
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Validates a move and detaches the nodes. No node may be the reference itself, an
		/// ancestor of it (which would put a node inside its own subtree) or a key missing from
		/// Nodes, and all checks run before the first detach. The new parent is the reference's
		/// parent, or the root for the null key. Each node is removed from its old parent's child
		/// list and given that parent key, but inserting it is left to the caller.
		/// </summary>
		private void PrepareMoveNodes(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey,
			out Node referenceParentNode, out bool referenceIsNull)
		{
			var list = new List<TKey>();
			foreach (var nodeKey in nodeKeys)
			{
				if (this.KeyGenerator.Equals(nodeKey, referenceNodeKey))
				{
					throw new ArgumentException("List of nodes to move contains the reference node");
				}
				list.Add(nodeKey);
			}

			var referenceAncestors = this.GetAncestors(referenceNodeKey);

			// check, if the node list contains a node that is an ancestor of the reference node
			foreach (var key in list)
			{
				if (referenceAncestors.Contains(key))
				{
					throw new ArgumentException("List of nodes contains an ancestor of the reference node");
				}

				// Also check, if the key is valid
				if (!this.Nodes.ContainsKey(key))
				{
					throw new ArgumentException("Invalid node key");
				}
			}

			referenceIsNull = this.KeyGenerator.IsNullKey(referenceNodeKey);
			TKey newParentKey;
			if (referenceIsNull)
			{
				newParentKey = this.NullKey;
				referenceParentNode = this.RootNode;
			}
			else
			{
				newParentKey = this.GetParentKey(referenceNodeKey);
				referenceParentNode = this.GetNode(newParentKey);
			}

			foreach (var key in list)
			{
				var node = this.Nodes[key];
				var parent = this.GetNode(node.ParentNodeKey);
				parent.RemoveChildKey(key, this.KeyGenerator);

				node.ParentNodeKey = newParentKey;
			}
		}

		/// <summary>
		/// The reference is dropped from the list rather than rejected. Its index is taken after
		/// PrepareMoveNodes has detached the moved nodes: with children [A, B, C, D], moving [D]
		/// before B leaves [A, B, C], B sits at 1, and inserting there gives [A, D, B, C]. A null
		/// reference puts the nodes at the front of the root.
		/// </summary>
		public virtual void MoveNodesBefore(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey)
		{
			var list = nodeKeys.ToList();
			this.LockWrite();
			try
			{
				if (list.Contains(referenceNodeKey))
				{
					list.Remove(referenceNodeKey);
				}
				if (list.Count > 0)
				{
					Node referenceParentNode;
					bool referenceIsNull;
					this.PrepareMoveNodes(list, referenceNodeKey,
						out referenceParentNode, out referenceIsNull);

					int pos = referenceIsNull ? 0 : referenceParentNode.GetChildIndex(referenceNodeKey, this.KeyGenerator);
					referenceParentNode.InsertChildKeys((uint)pos, list);
				}
			}
			finally
			{
				this.UnlockWrite();
			}
			// An empty list, or one holding just the reference, raises no event.
			if (list.Count > 0)
			{
				this.OnNodesMoved(list);
			}
		}

		/// <summary>
		/// Inserts right behind the reference, at its index after detaching plus one. With [A, B,
		/// C, D], moving [A] after C leaves [B, C, D], C sits at 1, and inserting at 2 gives [B, C,
		/// A, D]. A null reference appends at the end of the root.
		/// </summary>
		public virtual void MoveNodesAfter(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey)
		{
			var list = nodeKeys.ToList();
			this.LockWrite();
			try
			{
				if (list.Contains(referenceNodeKey))
				{
					list.Remove(referenceNodeKey);
				}
				if (list.Count > 0)
				{
					Node referenceParentNode;
					bool referenceIsNull;
					this.PrepareMoveNodes(list, referenceNodeKey,
						out referenceParentNode, out referenceIsNull);

					uint pos = referenceIsNull ?
						referenceParentNode.ChildCount : (uint)(referenceParentNode.GetChildIndex(referenceNodeKey, this.KeyGenerator) + 1);
					referenceParentNode.InsertChildKeys((uint)pos, list);
				}
			}
			finally
			{
				this.UnlockWrite();
			}
			if (list.Count > 0)
			{
				this.OnNodesMoved(list);
			}
		}

		/// <summary>
		/// Appends the nodes as the last children of the reference node. PrepareMoveNodes points
		/// them at the reference's parent, and the loop below then points them at the reference
		/// itself. The reference is not filtered out here, so naming it among the moved nodes
		/// throws, and the event is raised even for an empty list.
		/// </summary>
		public virtual void MoveNodesInto(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey)
		{
			var list = nodeKeys.ToList();
			this.LockWrite();
			try
			{
				Node _ignore;
				bool _ignore2;
				this.PrepareMoveNodes(list, referenceNodeKey,
					out _ignore, out _ignore2);

				Node referenceNode = this.GetNode(referenceNodeKey);
				uint refChildCount = referenceNode.ChildCount;
				// Both branches give the current child count, so the nodes always go to the end.
				uint pos = refChildCount > 0 ? (uint)refChildCount : 0;

				foreach (var nodeKey in list)
				{
					var node = this.GetNode(nodeKey);
					node.ParentNodeKey = referenceNodeKey;
				}

				referenceNode.InsertChildKeys((uint)pos, list);
			}
			finally
			{
				this.UnlockWrite();
			}
			this.OnNodesMoved(list);
		}

		/// <summary>
		/// Moves nodes to positions given as a parent path and a child index. Entries are sorted by
		/// index ascending before any insert, and because List.Sort is unstable, entries with equal
		/// indices may be applied in either order. All nodes are detached first, so each path is
		/// resolved against the tree without the moved nodes, plus the inserts already made.
		/// </summary>
		public void MoveNodes(IEnumerable<Tuple<TKey, ICollectionPath, uint>> moveInfos)
		{
			var movedNodesList = new List<TKey>();

			this.LockWrite();
			try
			{
				var tmpMoveInfos = moveInfos.ToList();
				tmpMoveInfos.Sort((tuple1, tuple2)
					=> tuple1.Item3 > tuple2.Item3 ? 1 : (tuple1.Item3 < tuple2.Item3 ? -1 : 0));

				foreach (var moveInfo in tmpMoveInfos)
				{
					TKey nodeKey = moveInfo.Item1;
					movedNodesList.Add(nodeKey);
				}

				Node refParentNode;
				bool refIsNull_ignore;
				// The null reference only serves to detach the nodes, and the reference parent it
				// yields is not used.
				this.PrepareMoveNodes(movedNodesList, NullKey, out refParentNode, out refIsNull_ignore);

				foreach (var moveInfo in tmpMoveInfos)
				{
					TKey nodeKey = moveInfo.Item1;
					ICollectionPath parentPath = moveInfo.Item2;
					uint pos = moveInfo.Item3;

					var node = this.GetNode(nodeKey);

					TKey parentKey;
					this.GetNodeKey(parentPath.Indices, out parentKey);
					node.ParentNodeKey = parentKey;

					var parent = this.GetNode(parentKey);
					parent.InsertChildKey(pos, nodeKey);
				}
			}
			finally
			{
				this.UnlockWrite();
			}
			if (movedNodesList.Count > 0)
			{
				this.OnNodesMoved(movedNodesList);
			}
		}

		/// <summary>
		/// Rebuilds the child list of parentNodeKey in the given order. Listed current children are
		/// re-added, listed keys under another parent are detached there and reparented, and
		/// current children left out are appended in their old order. With children [A, B, C] and
		/// order [C, X], where X sits elsewhere, the result is [C, X, A, B]. The event is emitted
		/// inside the write lock, and the result is true whenever nothing throws.
		/// </summary>
		public bool SetSubNodeOrder(TKey parentNodeKey, TKey[] orderedSubNodeKeys)
		{
			this.LockWrite();
			try
			{
				var parentNode = this.GetNode(parentNodeKey);

				// liste der bisher bekannten subnodes (nur keys)
				TKey[] childKeys = parentNode.EnumerateChildNodeKeys().ToArray();
				var childNodesHashSet = new HashSet<TKey>(childKeys);

				// bisherige keys löschen
				parentNode.ClearChildKeys();

				foreach (TKey nodeKey in orderedSubNodeKeys)
				{
					if (childNodesHashSet.Contains(nodeKey))
					{
						parentNode.AddChildKey(nodeKey);
						childNodesHashSet.Remove(nodeKey);
					}
					else
					{
						var node = this.GetNode(nodeKey);
						var nodeParentNode = this.GetNode(node.ParentNodeKey);
						nodeParentNode.RemoveChildKey(nodeKey, this.KeyGenerator);

						node.ParentNodeKey = parentNodeKey;
						parentNode.AddChildKey(nodeKey);
					}
				}
				if (childNodesHashSet.Count > 0)
				{
					foreach (TKey key in childKeys)
					{
						if (childNodesHashSet.Contains(key))
						{
							parentNode.AddChildKey(key);
						}
					}
				}

				this.EmitNodesReordered(parentNodeKey, new TKey[] { parentNodeKey });
				return true;
			}
			finally
			{
				this.UnlockWrite();
			}
		}

		#endregion

		#region IMutableSynchronizedTableSorted Members

		/// <summary>
		/// Read locks taken by the iterator methods stay held until the enumeration ends or is
		/// disposed, so a thread that calls a mutator mid-enumeration gets a
		/// LockRecursionException.
		/// </summary>
		public override void LockRead()
		{
			this.readerWriterLock.EnterReadLock();
		}

		public override void UnlockRead()
		{
			this.readerWriterLock.ExitReadLock();
		}

		/// <summary>
		/// Upgradeable mode admits other readers but only one upgradeable holder at a time.
		/// SetValue, RemoveNode, RemoveNodes and Clear use it to read before entering the write
		/// lock.
		/// </summary>
		public void LockReadUpgradeable()
		{
			this.readerWriterLock.EnterUpgradeableReadLock();
		}

		public void UnlockReadUpgradeable()
		{
			this.readerWriterLock.ExitUpgradeableReadLock();
		}

		public void LockWrite()
		{
			this.readerWriterLock.EnterWriteLock();
		}

		public void UnlockWrite()
		{
			this.readerWriterLock.ExitWriteLock();
		}

		#endregion

		#region Implementation moves

		/// <summary>
		/// Same flow as the path-based MoveNodes, but the target parent is given by key. Original
		/// parents are recorded before anything is detached, so afterwards a node whose parent
		/// changed goes to OnNodesMoved, while a same-parent move only adds that parent to
		/// OnNodesReordered. Moving A from P to index 0 of Q and B to index 2 of P raises moved {A}
		/// and reordered {P}.
		/// </summary>
		public void MoveNodes(IEnumerable<Tuple<TKey, TKey, uint>> moveInfos)
		{
			var movedNodesList = new List<TKey>();

			this.LockWrite();
			HashSet<TKey> movedNodes, reorderedParents;
			try
			{
				var tmpMoveInfos = moveInfos.ToList();
				tmpMoveInfos.Sort((tuple1, tuple2) 
					=> tuple1.Item3 > tuple2.Item3 ? 1 : (tuple1.Item3 < tuple2.Item3 ? -1 : 0));
					
				var originalParentKeys = new Dictionary<TKey, TKey>();
				foreach (var moveInfo in tmpMoveInfos)
				{
					TKey nodeKey = moveInfo.Item1;
					movedNodesList.Add(nodeKey);
					// Dictionary.Add throws if one node appears twice, before any node is
					// detached.
					originalParentKeys.Add(nodeKey, this.GetParentKey(nodeKey));
				}

				// parameters not needed for move without reference
				Node refParentNode;
				bool refIsNull_ignore;

				this.PrepareMoveNodes(movedNodesList, this.NullKey, 
					out refParentNode, out refIsNull_ignore);

				movedNodes = new HashSet<TKey>(this.KeyGenerator);
				reorderedParents = new HashSet<TKey>(this.KeyGenerator);

				foreach (var moveInfo in tmpMoveInfos)
				{
					TKey nodeKey = moveInfo.Item1;
					TKey newParentKey = moveInfo.Item2;
					uint pos = moveInfo.Item3;

					var node = this.GetNode(nodeKey);
					var originalParentKey = originalParentKeys[nodeKey];

					node.ParentNodeKey = newParentKey;

					var parent = this.GetNode(newParentKey);
					parent.InsertChildKey(pos, nodeKey);

					if (!this.KeyGenerator.Equals(originalParentKey, newParentKey))
					{
						movedNodes.Add(nodeKey);
					}
					else
					{
						reorderedParents.Add(originalParentKey);
					}
				}
			}
			finally
			{
				this.UnlockWrite();
			}
			// Both notifications run after the write lock is released, and either is skipped when
			// its set is empty.
			if (movedNodes.Count > 0)
			{
				this.OnNodesMoved(movedNodes);
			}
			if (reorderedParents.Count > 0)
			{
				this.OnNodesReordered(reorderedParents);
			}
		}

		#endregion

		/// <summary>
		/// The null key always succeeds with the root, and any other key is looked up in Nodes.
		/// </summary>
		protected override bool TryGetNode(TKey nodeKey, out Node node)
		{
			if (!this.KeyGenerator.IsNullKey(nodeKey))
			{
				return this.Nodes.TryGetValue(nodeKey, out node);
			}
			else
			{
				node = this.RootNode;
				return true;
			}
		}

		/// <summary>
		/// Unknown keys throw ArgumentException. The null key maps to RootNode, which is why
		/// root-level operations pass NullKey as the parent.
		/// </summary>
		protected override Node GetNode(TKey nodeKey)
		{
			if (!this.KeyGenerator.IsNullKey(nodeKey))
			{
				Node node;
				if (this.Nodes.TryGetValue(nodeKey, out node))
				{
					return node;
				}
				else
				{
					throw new System.ArgumentException("Invalid nodeKey");
				}
			}
			else
			{
				return this.RootNode;
			}
		}

		/// <summary>
		/// The values are padded and the key generated before the lock is taken.
		/// InsertNodeBeforeInternal enters the write lock again, which the recursion policy allows.
		/// </summary>
		public TKey InsertNodeBefore(TKey referenceNodeKey, params object[] values)
		{
			object[] nodeValues = this.CreateAndFillNodeValuesArray(values);
			TKey newNodeKey = this.KeyGenerator.GetKey(nodeValues);

			this.LockWrite();
			try
			{
				return this.InsertNodeBeforeInternal(referenceNodeKey, newNodeKey, nodeValues);
			}
			finally
			{
				this.UnlockWrite();
			}
		}

		private TKey InsertNodeBeforeInternal(TKey referenceNodeKey, TKey newNodeKey, object[] nodeValues)
		{
			this.LockWrite();
			try
			{
				TKey parentNodeKey;
				// The new node takes the reference's slot and pushes it back: with the reference
				// at index 2, the new node lands at 2 and the reference moves to 3.
				int insertPos = GetChildIndex(referenceNodeKey, out parentNodeKey);
				return this.InsertNodeInternal(newNodeKey, parentNodeKey, nodeValues, insertPos);
			}
			finally
			{
				this.UnlockWrite();
			}
		}

		/// <summary>
		/// Unlike InsertNodeBefore, padding and key generation happen inside the lock.
		/// </summary>
		public TKey InsertNodeAfter(TKey referenceNodeKey, params object[] values)
		{
			this.LockWrite();
			try
			{
				object[] nodeValues = this.CreateAndFillNodeValuesArray(values);
				TKey newNodeKey = this.KeyGenerator.GetKey(nodeValues);
				return this.InsertNodeAfterInternal(referenceNodeKey, newNodeKey, nodeValues);
			}
			finally
			{
				this.UnlockWrite();
			}
		}

		private TKey InsertNodeAfterInternal(TKey referenceNodeKey, TKey newNodeKey, object[] nodeValues)
		{
			TKey parentNodeKey;
			// One past the reference: with the reference at index 2, the new node lands at 3.
			int insertPos = GetChildIndex(referenceNodeKey, out parentNodeKey) + 1;

			return this.InsertNodeInternal(newNodeKey, parentNodeKey, nodeValues, insertPos);
		}

		/// <summary>
		/// Shared by both insert helpers, and the caller must hold the write lock. OnNodeAdded is
		/// raised before that lock is released.
		/// </summary>
		private TKey InsertNodeInternal(TKey newNodeKey, TKey parentNodeKey, object[] nodeValues, int insertPos)
		{
			this.Nodes.Add(newNodeKey, this.NodeFactory.Create(parentNodeKey, nodeValues));
			this.GetNode(parentNodeKey).InsertChildKey((uint)insertPos, newNodeKey);
			this.OnNodeAdded(newNodeKey, (uint)insertPos);

			return newNodeKey;
		}

		/// <summary>
		/// Scans Nodes linearly in dictionary order, not tree order, and returns the first node
		/// whose value in the column matches by reference or object.Equals; the root is not
		/// searched. No match gives NullKey and false, and a column index at or past Columns.Count
		/// throws.
		/// </summary>
		public override bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey)
		{
			this.LockRead();
			try
			{
				if (columnIndex < this.Columns.Count)
				{
					foreach (var pair in this.Nodes)
					{
						object curValue = pair.Value.Values[(int)columnIndex];
						if (curValue == value || object.Equals(curValue, value))
						{
							nodeKey = pair.Key;
							return true;
						}
					}
					nodeKey = this.NullKey;
					return false;
				}
				else
				{
					throw new System.ArgumentOutOfRangeException("columnIndex");
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// This is not an iterator, so the read lock is released on return, before the caller walks
		/// the sequence.
		/// </summary>
		public override IEnumerable<Type> EnumerateColumnTypes()
		{
			this.LockRead();
			try
			{
				return this.Columns.EnumerateColumnTypes();
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// As an iterator, this checks columnIndex and takes the read lock only at the first
		/// MoveNext, so a bad index throws then rather than at the call. Values come in the order
		/// of EnumerateNodes.
		/// </summary>
		public override IEnumerable<object> EnumerateValues(uint columnIndex)
		{
			this.LockRead();
			try
			{
				if (columnIndex < this.Columns.Count)
				{
					using (var itr = this.EnumerateNodes().GetEnumerator())
					{
						while (itr.MoveNext())
						{
							object[] values = itr.Current;
							yield return values[columnIndex];
						}
					}
				}
				else
				{
					throw new System.ArgumentOutOfRangeException("columnIndex");
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Same as the one-argument form but limited to the direct children of parentNodeKey; the
		/// null key gives the root's children.
		/// </summary>
		public override IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex)
		{
			this.LockRead();
			try
			{
				if (columnIndex < this.Columns.Count)
				{
					using (var itr = this.EnumerateNodes(parentNodeKey).GetEnumerator())
					{
						while (itr.MoveNext())
						{
							object[] values = itr.Current;
							yield return values[columnIndex];
						}
					}
				}
				else
				{
					throw new System.ArgumentOutOfRangeException("columnIndex");
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Each key from EnumerateKeys(parentNodeKey) yields its value and then, when recursive is
		/// set, the values below it, giving depth-first pre-order. For root children A (with
		/// children B and C) and D, the order is A, B, C, D. Each level of recursion takes the read
		/// lock again on the same thread.
		/// </summary>
		public override IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex, bool recursive)
		{
			this.LockRead();
			try
			{
				if (columnIndex < this.Columns.Count)
				{
					using (var itr = this.EnumerateKeys(parentNodeKey).GetEnumerator())
					{
						while (itr.MoveNext())
						{
							TKey currentKey = itr.Current;
							yield return this.GetValues(currentKey)[columnIndex];
							if (recursive)
							{
								using (var itr2 = this.EnumerateValues(currentKey, columnIndex, true).GetEnumerator())
								{
									while (itr2.MoveNext())
									{
										yield return itr2.Current;
									}
								}
							}
						}
					}
				}
				else
				{
					throw new System.ArgumentOutOfRangeException("columnIndex");
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Covers all stored nodes in dictionary order and skips arrays too short to have the
		/// column, as rows stored unpadded by AddNodes or InsertNode can be. An out-of-range index
		/// yields nothing instead of throwing.
		/// </summary>
		public override IEnumerable<object> EnumerateAllValues(uint columnIndex)
		{
			this.LockRead();
			try
			{
				foreach (var pair in this.Nodes)
				{
					var values = pair.Value.Values;
					if (values.Length > columnIndex)
					{
						yield return values[columnIndex];
					}
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Also skips values that are not TResult, nulls included, since the is test is false for
		/// null.
		/// </summary>
		public override IEnumerable<TResult> EnumerateAllValues<TResult>(uint columnIndex)
		{
			this.LockRead();
			try
			{
				foreach (var pair in this.Nodes)
				{
					var values = pair.Value.Values;
					if (values.Length > columnIndex)
					{
						var value = values[columnIndex];
						if (value is TResult)
						{
							yield return (TResult)value;
						}
					}
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Yields the values arrays in the key order of EnumerateKeys, with the read lock held for
		/// the whole walk.
		/// </summary>
		public override IEnumerable<object[]> EnumerateNodes()
		{
			this.LockRead();
			try
			{
				using (var itr = this.EnumerateKeys().GetEnumerator())
				{
					while (itr.MoveNext())
					{
						TKey key = itr.Current;
						var node = this.Nodes[key];
						yield return node.Values;
					}
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		public override IEnumerable<object[]> EnumerateNodes(TKey parentNodeKey)
		{
			this.LockRead();
			try
			{
				AbstractTableTree<TKey, object[]>.Node parentNode = this.GetNode(parentNodeKey);
				using (var itr = parentNode.EnumerateChildNodeKeys().GetEnumerator())
				{
					while (itr.MoveNext())
					{
						TKey key = itr.Current;
						var node = this.Nodes[key];
						yield return node.Values;
					}
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Looks only in Nodes, which does not hold the root node.
		/// </summary>
		public override bool ContainsKey(TKey nodeKey)
		{
			this.LockRead();
			try
			{
				return this.Nodes.ContainsKey(nodeKey);
			}
			finally
			{
				this.UnlockRead();
			}
		}

		public override Type GetColumnType(uint columnIndex)
		{
			this.LockRead();
			try
			{
				return this.Columns.GetType(columnIndex);
			}
			finally
			{
				this.UnlockRead();
			}
		}

		public override uint ColumnCount
		{
			get { return this.Columns.Count; }
		}

		/// <summary>
		/// Counts stored nodes, so the root is not included.
		/// </summary>
		public override uint Count
		{
			get
			{
				this.LockRead();
				try
				{
					return (uint)this.Nodes.Count;
				}
				finally
				{
					this.UnlockRead();
				}
			}
		}

		/// <summary>
		/// Non-generic form of EnumerateNodes, with the same order and locking.
		/// </summary>
		public override System.Collections.IEnumerator GetEnumerator()
		{
			this.LockRead();
			try
			{
				foreach (var key in this.EnumerateKeys())
				{
					var node = this.Nodes[key];
					yield return node.Values;
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Dictionary order, without a tree walk. The read lock stays held until the enumeration
		/// ends.
		/// </summary>
		public override IEnumerable<TKey> EnumerateAllNodeKeysUnordered()
		{
			this.LockRead();
			try
			{
				foreach (var key in this.Nodes.Keys)
				{
					yield return key;
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		public override IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered()
		{
			this.LockRead();
			try
			{
				foreach (var pair in this.Nodes)
				{
					yield return new KeyValuePair<TKey, object[]>(pair.Key, pair.Value.Values);
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Enumerates all nodes on tree level below node that is specified in nodeKey.
		/// The complete branch is enumerated recursively,
		/// the nodes are sorted according to TableTree node interface.
		/// A read lock is held during the enumeration.
		/// </summary>
		/// <param name="nodeKey">If NullKey, all nodes are enumerated.</param>
		/// <returns>the keys of the nodes in sort order</returns>
		protected virtual IEnumerable<Tuple<TKey, object[]>> EnumerateAllNodeTuplesForRemoval(TKey nodeKey)
		{
			this.LockRead();
			try
			{
				// If NullKey, everything is removed
				if (!this.KeyGenerator.IsNullKey(nodeKey))
				{
					// Child subtrees are yielded before the node itself, in post-order: A with
					// children B (holding E) and C gives E, B, C, A. A key missing from Nodes
					// throws KeyNotFoundException here.
					var node = this.Nodes[nodeKey];
					foreach (var childKey in node.EnumerateChildNodeKeys())
					{
						foreach (var tuple in this.EnumerateAllNodeTuplesForRemoval(childKey))
						{
							yield return tuple;
						}
					}

					yield return new Tuple<TKey, object[]>(nodeKey, node.Values);
				}
				else
				{
					// For the null key, the root itself is never yielded; each key from
					// EnumerateKeys() is expanded in turn.
					foreach (var key in this.EnumerateKeys())
					{
						foreach (var tuple in this.EnumerateAllNodeTuplesForRemoval(key))
						{
							yield return tuple;
						}
					}
				}
			}
			finally
			{
				this.UnlockRead();
			}
		}

		/// <summary>
		/// Collects all nodes through the null-key walk, then clears the root's child list and
		/// Nodes under one write lock. OnNodesWillBeRemoved is raised even when the tree is empty,
		/// while OnNodesRemoved is skipped in that case.
		/// </summary>
		public void Clear()
		{
			this.LockReadUpgradeable();
			try
			{
				var nodeTuplesToRemove = this.EnumerateAllNodeTuplesForRemoval(this.NullKey);

				List<TKey> removedNodeKeys = new List<TKey>();
				List<object[]> removedValues = new List<object[]>();
				// Running the lazy walk to the end here releases its read lock before the write
				// lock is requested.
				foreach (var tuple in nodeTuplesToRemove)
				{
					removedNodeKeys.Add(tuple.Item1);
					removedValues.Add(tuple.Item2);
				}

				this.OnNodesWillBeRemoved(removedNodeKeys);

				var root = this.GetNode(this.NullKey);

				this.LockWrite();
				try
				{
					root.ClearChildKeys();
					this.Nodes.Clear();
				}
				finally
				{
					this.UnlockWrite();
				}

				if (removedNodeKeys.Count > 0)
				{
					this.OnNodesRemoved(removedNodeKeys, removedValues);
				}
			}
			finally
			{
				this.UnlockReadUpgradeable();
			}
		}
	}
}
