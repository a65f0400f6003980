/*
 * Keeps a mutable tree of records that each hold one value in a single column. Every non-root node
 * is stored in a dictionary keyed by TKey, and the base class's RootNode stands in whenever a key
 * is the null key. Reads enumerate lazily under a recursive reader-writer lock. AddNode,
 * InsertNode, SetValue and Clear hold an upgradeable read lock, upgrade to a write lock only
 * around the dictionary and child-list changes, and raise change notifications afterwards. Removal
 * gathers each subtree in post-order before touching the dictionary, and moves first detach every
 * moved node through PrepareMoveNodes and then reattach it at its target, keeping each node's
 * ParentNodeKey and its parent's child-key list in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZALRIVO.Common.Tables
{
    /// <summary>
    /// Stores one value per node, so every column index other than 0 is rejected with an
    /// ArgumentOutOfRangeException.
    /// </summary>
    public class SingleColumnTableTree<TKey> : AbstractListTree<TKey>, IMutableTableTree<TKey>
    {
        /// <summary>
        /// Describes exactly one column, whose type is the valueType given to the constructor;
        /// GetColumnType and EnumerateColumnTypes read it.
        /// </summary>
        private readonly TableModelColumnDescriptor columns;

        /// <summary>
        /// Recursion is allowed because calls on one thread nest acquisitions: the recursive
        /// EnumerateValues overload re-enters LockRead at each level, and the mutators take
        /// LockWrite while already holding the upgradeable read lock.
        /// </summary>
        private ReaderWriterLockSlim readWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// valueType becomes the type of the only column, which SetValue checks new values against.
        /// </summary>
        public SingleColumnTableTree(
            ITableModelKeyGenerator<TKey> keyGenerator,
            Type valueType)
            : base(keyGenerator)
        {
            columns = new TableModelColumnDescriptor(new[] { valueType });
            // The key generator doubles as the dictionary's equality comparer, so two keys address
            // the same node exactly when the generator considers them equal.
            Nodes = new Dictionary<TKey, Node>(KeyGenerator);
        }

        /// <summary>
        /// Holds every node except the root, at any depth; the root is reached through RootNode,
        /// which is why Clear can empty this dictionary while the root survives and why Count never
        /// includes the root.
        /// </summary>
        protected Dictionary<TKey, Node> Nodes { get; private set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                // The null check makes a second Dispose skip the lock instead of disposing it
                // again.
                if (readWriteLock != null)
                {
                    readWriteLock.Dispose();
                    readWriteLock = null;
                }
            }
        }

        #region Implementation of AbstractTableTree<TKey,TValue,TNode>

        protected override bool TryGetNode(TKey nodeKey, out Node node)
        {
            // The null key always stands for the root, so a lookup for it succeeds without
            // consulting Nodes.
            if (!TableModelHelper.IsNullKey(this.KeyGenerator, nodeKey))
            {
                return this.Nodes.TryGetValue(nodeKey, out node);
            }
            node = this.RootNode;
            return true;
        }

        /// <summary>
        /// Unlike TryGetNode, an unknown non-null key throws an ArgumentException here, so the add
        /// and insert methods fail before any change when given a bad parent key.
        /// </summary>
        protected override Node GetNode(TKey nodeKey)
        {
            if (!TableModelHelper.IsNullKey(this.KeyGenerator, nodeKey))
            {
                if (this.Nodes.TryGetValue(nodeKey, out var node))
                {
                    return node;
                }
                throw new ArgumentException("Invalid nodeKey");
            }
            return this.RootNode;
        }

        public override bool ContainsKey(TKey nodeKey)
        {
            if (!TableModelHelper.IsNullKey(this.KeyGenerator, nodeKey))
            {
                return this.Nodes.ContainsKey(nodeKey);
            }
            // The root counts as present whenever RootNode has been set.
            return this.RootNode != null;
        }

        public override bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey)
        {
            if (columnIndex == 0)
            {
                // Linear scan in dictionary order with no lock taken; the first node whose stored
                // value is the same reference or Equals the argument wins, so with duplicate
                // values the key returned follows dictionary order, not tree order.
                foreach (var node in Nodes)
                {
                    var v = node.Value.Values;
                    if (v == value || Equals(v, value))
                    {
                        nodeKey = node.Key;
                        return true;
                    }
                }
                // On a miss the out key is NullKey, which the lookup methods treat as the root, so
                // the return value is what tells a miss apart.
                nodeKey = NullKey;
                return false;
            }
            throw new ArgumentOutOfRangeException(nameof(columnIndex));
        }

        public override TableModelColumnDescriptor Columns
        {
            get { return this.columns; }
        }

        public override Type GetColumnType(uint columnIndex)
        {
            if (columnIndex == 0)
            {
                return this.columns.GetType(0);
            }
            throw new ArgumentOutOfRangeException(nameof(columnIndex));
        }

        public override uint ColumnCount
        {
            get { return 1; }
        }

        public override uint Count
        {
            // Counts nodes at all depths, not only top-level ones, and never the root.
            get { return (uint)this.Nodes.Count; }
        }

        public void Clear()
        {
            // The upgradeable lock is held for the whole operation, so no other writer can change
            // the tree between gathering the removed nodes and clearing them.
            LockReadUpgradeable();
            try
            {
                // The removal tuples are copied into a list first because the enumeration reads
                // Nodes lazily and would find nothing once the dictionary is cleared below; the
                // list also supplies what listeners are told.
                List<Tuple<TKey, object[]>> nodeTuples = new List<Tuple<TKey, object[]>>(EnumerateAllNodeTuplesForRemoval(NullKey));
                LockWrite();
                try
                {
                    // Both the root's child list and the dictionary are cleared, so the root keeps
                    // no child keys pointing at deleted nodes.
                    this.RootNode.ClearChildKeys();
                    this.Nodes.Clear();
                }
                finally
                {
                    UnlockWrite();
                }
                // Listeners get the removed keys and their one-element value arrays in post-order,
                // after the write lock is released but while the upgradeable lock still keeps
                // other writers out.
                this.EventAccumulator.OnRemoved(nodeTuples.Select(nodeTuple => nodeTuple.Item1), nodeTuples.Select(nodeTuple => nodeTuple.Item2));
            }
            finally
            {
                UnlockReadUpgradeable();
            }
        }

        /// <summary>
        /// Locks for a writing access
        /// </summary>
        public void LockWrite()
        {
            this.readWriteLock.EnterWriteLock();
        }

        /// <summary>
        /// Unlocks a writing access
        /// </summary>
        public void UnlockWrite()
        {
            this.readWriteLock.ExitWriteLock();
        }

        /// <summary>
        /// Locks a reading access for further write operations. Until <see cref="UnlockReadUpgradeable()"/> is called for this operation, no other read upgradeable lock can be acquired.
        /// </summary>
        public void LockReadUpgradeable()
        {
            this.readWriteLock.EnterUpgradeableReadLock();
        }

        /// <summary>
        /// Unlocks a reading access for further write operations.
        /// </summary>
        public void UnlockReadUpgradeable()
        {
            this.readWriteLock.ExitUpgradeableReadLock();
        }

        /// <summary>
        /// Each enumerator below calls this on its first MoveNext and releases it when enumeration
        /// finishes or the enumerator is disposed, so writers on other threads wait as long as a
        /// caller keeps iterating.
        /// </summary>
        public override void LockRead()
        {
            this.readWriteLock.EnterReadLock();
        }

        public override void UnlockRead()
        {
            this.readWriteLock.ExitReadLock();
        }

        #endregion

        #region Implementation of ITableModel

        public override IEnumerator GetEnumerator()
        {
            LockRead();
            try
            {
                foreach (var nodeKey in this.EnumerateKeys())
                {
                    var node = this.Nodes[nodeKey];
                    // Each row is a new one-element array holding the node's single value, in the
                    // order EnumerateKeys yields keys.
                    yield return new[] { node.Values };
                }
            }
            finally
            {
                UnlockRead();
            }
        }
        #endregion

        #region Implementation of ITableTree

        public override IEnumerable<TKey> EnumerateAllNodeKeysUnordered()
        {
            LockRead();
            try
            {
                // Yields keys in dictionary order, covering every non-root node regardless of
                // depth.
                foreach (var node in this.Nodes)
                {
                    yield return node.Key;
                }
            }
            finally
            {
                UnlockRead();
            }
        }

        public override IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered()
        {
            LockRead();
            try
            {
                foreach (var node in this.Nodes)
                {
                    yield return new KeyValuePair<TKey, object[]>(node.Key, new[] { node.Value.Values });
                }
            }
            finally
            {
                UnlockRead();
            }
        }

        public override IEnumerable<Type> EnumerateColumnTypes()
        {
            LockRead();
            try
            {
                foreach (var type in this.columns.EnumerateColumnTypes())
                {
                    yield return type;
                }
            }
            finally
            {
                UnlockRead();
            }
        }

        public override IEnumerable<object> EnumerateValues(uint columnIndex)
        {
            // Because this is an iterator, the column check, like the rest of the body, runs on
            // the first MoveNext, not at the call.
            if (columnIndex > 0)
            {
                throw new ArgumentOutOfRangeException(nameof(columnIndex));
            }
            LockRead();
            try
            {
                // Starting from the null key yields only the root's direct children;
                // EnumerateAllValues covers every depth.
                foreach (var nodeKey in this.EnumerateChildNodeKeys(NullKey))
                {
                    var node = this.Nodes[nodeKey];
                    yield return node.Values;
                }
            }
            finally
            {
                UnlockRead();
            }
        }

        public override IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex)
        {
            if (columnIndex > 0)
            {
                throw new ArgumentOutOfRangeException(nameof(columnIndex));
            }
            LockRead();
            try
            {
                foreach (var nodeKey in this.EnumerateChildNodeKeys(parentNodeKey))
                {
                    var node = this.Nodes[nodeKey];
                    yield return node.Values;
                }
            }
            finally
            {
                UnlockRead();
            }
        }

        public override IEnumerable<object[]> EnumerateNodes(TKey parentNodeKey)
        {
            LockRead();
            try
            {
                foreach (var nodeKey in this.EnumerateChildNodeKeys(parentNodeKey))
                {
                    var node = this.Nodes[nodeKey];
                    yield return new[] { node.Values };
                }
            }
            finally
            {
                UnlockRead();
            }
        }

        public override IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex, bool recursive)
        {
            if (columnIndex > 0)
            {
                throw new ArgumentOutOfRangeException(nameof(columnIndex));
            }
            LockRead();
            try
            {
                // Pre-order: each child's value comes before its descendants' values. For children
                // A (with child A1) and B, the result is A, A1, B, with each recursion level
                // entering the read lock again.
                foreach (var nodeKey in this.EnumerateChildNodeKeys(parentNodeKey))
                {
                    var node = this.Nodes[nodeKey];
                    yield return node.Values;
                    if (recursive)
                    {
                        foreach (var value in this.EnumerateValues(nodeKey, columnIndex, true))
                        {
                            yield return value;
                        }
                    }
                }
            }
            finally
            {
                UnlockRead();
            }
        }

        public override IEnumerable<object> EnumerateAllValues(uint columnIndex)
        {
            if (columnIndex > 0)
            {
                throw new ArgumentOutOfRangeException(nameof(columnIndex));
            }
            LockRead();
            try
            {
                // Dictionary order, every depth, root excluded.
                foreach (var node in this.Nodes.Values)
                {
                    yield return node.Values;
                }
            }
            finally
            {
                UnlockRead();
            }
        }

        public override IEnumerable<TResult> EnumerateAllValues<TResult>(uint columnIndex)
        {
            if (columnIndex > 0)
            {
                throw new ArgumentOutOfRangeException(nameof(columnIndex));
            }
            LockRead();
            try
            {
                foreach (var node in this.Nodes.Values)
                {
                    // Null values and values not of type TResult are skipped, since the is test
                    // fails for both.
                    if (node.Values is TResult)
                    {
                        yield return (TResult)node.Values;
                    }
                }
            }
            finally
            {
                UnlockRead();
            }
        }

        public override IEnumerable<object[]> EnumerateNodes()
        {
            LockRead();
            try
            {
                foreach (var nodeKey in this.EnumerateKeys())
                {
                    Node node = this.Nodes[nodeKey];
                    yield return new[] { node.Values };
                }
            }
            finally
            {
                UnlockRead();
            }
        }
        #endregion


        public TKey AddNode(TKey parentNodeKey, params object[] nodeValues)
        {
            LockReadUpgradeable();
            try
            {
                // An empty array skips the body, the finally releases the lock, and the
                // ArgumentException after it is thrown.
                if (nodeValues.Length >= 1)
                {
                    Node parentNode = GetNode(parentNodeKey);
                    // The key is built from all given values, but only nodeValues[0] is stored. A
                    // key equal to an existing one makes Dictionary.Add throw, and since Add comes
                    // before AddChildKey, the parent's child list stays unchanged.
                    TKey nodeKey = this.KeyGenerator.GetKey(nodeValues);
                    LockWrite();
                    try
                    {
                        this.Nodes.Add(nodeKey, this.NodeFactory.Create(parentNodeKey, nodeValues[0]));
                        parentNode.AddChildKey(nodeKey);
                    }
                    finally
                    {
                        UnlockWrite();
                    }
                    // The new child was appended, so its index is ChildCount - 1: a parent that
                    // had 3 children reports index 3. The notification runs outside the write lock
                    // but inside the upgradeable one.
                    OnNodeAdded(nodeKey, parentNode.ChildCount - 1);
                    return nodeKey;
                }
            }
            finally
            {
                UnlockReadUpgradeable();
            }
            throw new ArgumentException("nodeValues mustn't be empty");
        }

        public void AddNodeWithKey(TKey parentNodeKey, TKey nodeKey, IEnumerable<object> nodeValues)
        {
            LockReadUpgradeable();
            try
            {
                Node parentNode = GetNode(parentNodeKey);
                LockWrite();
                try
                {
                    // The caller supplies the key; only the first value is stored, and an empty
                    // sequence stores null.
                    this.Nodes.Add(nodeKey, this.NodeFactory.Create(parentNodeKey, nodeValues.FirstOrDefault()));
                    parentNode.AddChildKey(nodeKey);
                }
                finally
                {
                    UnlockWrite();
                }
                OnNodeAdded(nodeKey, parentNode.ChildCount - 1);
            }
            finally
            {
                UnlockReadUpgradeable();
            }
        }

        public TKey InsertNode(TKey parentNodeKey, uint childIndex, params object[] values)
        {
            LockReadUpgradeable();
            try
            {
                if (values.Length >= 1)
                {
                    Node parentNode = this.GetNode(parentNodeKey);
                    if (parentNode != null)
                    {
                        TKey nodeKey = this.KeyGenerator.GetKey(values);
                        LockWrite();
                        try
                        {
                            // Dictionary.Add precedes InsertChildKey, so a duplicate key throws
                            // before the parent's child list changes.
                            this.Nodes.Add(nodeKey, this.NodeFactory.Create(parentNodeKey, values[0]));
                            parentNode.InsertChildKey(childIndex, nodeKey);
                        }
                        finally
                        {
                            UnlockWrite();
                        }
                        // Listeners receive the requested childIndex rather than a position read
                        // back from the parent.
                        OnNodeAdded(nodeKey, childIndex);
                        return nodeKey;
                    }
                    throw new ArgumentException("Invalid parent node key");
                }
            }
            finally
            {
                UnlockReadUpgradeable();
            }
            throw new ArgumentException("nodeValues mustn't be empty");
        }

        /// <summary>
        /// Like AddNodeWithKey, but the node is placed at childIndex among the parent's sub nodes.
        /// </summary>
        public void InsertNodeWithKey(TKey parentNodeKey, uint childIndex, TKey nodeKey, IEnumerable<object> values)
        {
            LockReadUpgradeable();
            try
            {
                Node parentNode = GetNode(parentNodeKey);
                LockWrite();
                try
                {
                    // An empty values sequence stores null, as in AddNodeWithKey.
                    this.Nodes.Add(nodeKey, this.NodeFactory.Create(parentNodeKey, values.FirstOrDefault()));
                    parentNode.InsertChildKey(childIndex, nodeKey);
                }
                finally
                {
                    UnlockWrite();
                }
                OnNodeAdded(nodeKey, childIndex);
            }
            finally
            {
                UnlockReadUpgradeable();
            }
        }

        /// <summary>
        /// Yields post-order, children before their parent, so removal listeners see leaves first.
        /// For the null key it walks the top-level records from EnumerateKeys, so every record is
        /// yielded once.
        /// </summary>
        protected virtual IEnumerable<Tuple<TKey, object[]>> EnumerateAllNodeTuplesForRemoval(TKey nodeKey)
        {
            if (TableModelHelper.IsNullKey(this.KeyGenerator, nodeKey))
            {
                foreach (var key in this.EnumerateKeys())
                {
                    foreach (var nodeTuple in this.EnumerateAllNodeTuplesForRemoval(key))
                    {
                        yield return nodeTuple;
                    }
                }
            }
            else
            {
                // Nodes[nodeKey] throws KeyNotFoundException for an unknown key, but only once
                // enumeration reaches this point, since the method is an iterator.
                Node node = Nodes[nodeKey];
                foreach (var childKey in node.EnumerateChildNodeKeys())
                {
                    foreach (var nodeTuple in this.EnumerateAllNodeTuplesForRemoval(childKey))
                    {
                        yield return nodeTuple;
                    }
                }
                // The node's own tuple follows all its descendants': for A with children A1 and
                // A2, where A1 has child A11, the order is A11, A1, A2, A.
                yield return new Tuple<TKey, object[]>(nodeKey, new[] { node.Values });
            }
        }

        public void SetValue(TKey nodeKey, uint columnIndex, object value)
        {
            if (columnIndex == 0)
            {
                LockReadUpgradeable();
                try
                {
                    Node node;
                    // Only non-null values are type-checked, so null is accepted for any column
                    // type. IsAssignableFrom admits subclasses and interface implementations: an
                    // object column accepts anything, while a string column rejects an int.
                    if (value != null)
                    {
                        Type newType = value.GetType();
                        Type columnType = GetColumnType(columnIndex);
                        if (!columnType.IsAssignableFrom(newType))
                        {
                            throw new ArgumentException("Value has invalid type (" + newType.Name + "). Should be " + columnType.Name + ".");
                        }
                    }

                    // An unknown key throws here, after the type check and before any change.
                    node = GetNode(nodeKey);
                    LockWrite();
                    try
                    {
                        node.Values = value;
                    }
                    finally
                    {
                        UnlockWrite();
                    }
                }
                finally
                {
                    UnlockReadUpgradeable();
                }
                // OnNodeModified runs after both locks are released.
                OnNodeModified(nodeKey);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(columnIndex));
            }
        }

        public void RemoveNode(TKey nodeKey)
        {
            if (!TableModelHelper.IsNullKey(this.KeyGenerator, nodeKey))
            {
                // Only the iterator is created here; the two lookups below run first, so an
                // unknown key fails with GetNode's ArgumentException before any subtree walk.
                IEnumerable<Tuple<TKey, object[]>> nodeTuples = this.EnumerateAllNodeTuplesForRemoval(nodeKey);
                Node node = this.GetNode(nodeKey);
                Node parentNode = this.GetNode(node.ParentNodeKey);
                List<TKey> nodeKeys = new List<TKey>();
                List<object[]> nodeValues = new List<object[]>();
                // The subtree is fully gathered before any change, because the lazy walk reads
                // Nodes and could not run once entries are removed.
                foreach (var nodeTuple in nodeTuples)
                {
                    TKey key = nodeTuple.Item1;
                    object[] values = nodeTuple.Item2;
                    nodeKeys.Add(key);
                    nodeValues.Add(values);
                }
                // Listeners hear before anything changes. Only the top node is then unlinked from
                // its parent, as its descendants' entries all leave the dictionary together.
                this.OnNodesWillBeRemoved(nodeKeys);
                parentNode.RemoveChildKey(nodeKey, this.KeyGenerator);
                foreach (var key in nodeKeys)
                {
                    this.Nodes.Remove(key);
                }
                // Keys and values are reported in post-order, leaves first.
                this.OnNodesRemoved(nodeKeys, nodeValues);
            }
            else
            {
                throw new ArgumentException("Cannot delete the tree root. A nodeKey != NullKey must be specified.");
            }
        }

        /// <summary>
        /// Collects the strict ancestors of a node, excluding the node itself and the root. For a
        /// chain A, B, C under the root, GetAncestors(C) adds B, then A, and stops when A's parent
        /// key is the null key, returning {B, A}.
        /// </summary>
        private HashSet<TKey> GetAncestors(TKey nodeKey)
        {
            var result = new HashSet<TKey>();
            Node node = this.GetNode(nodeKey);
            while (node != null)
            {
                TKey key = node.ParentNodeKey;
                if (TableModelHelper.IsNullKey(this.KeyGenerator, key))
                {
                    break;
                }

                node = this.GetNode(key);
                result.Add(key);
            }
            return result;
        }

        /// <summary>
        /// Validates a move and detaches the moved nodes, leaving reattachment to the caller. It
        /// rejects a list holding the reference node, an ancestor of it (placing that ancestor
        /// beside its own descendant would form a cycle), or a key not in Nodes; for each key the
        /// ancestor test runs before the existence test.
        /// </summary>
        private void PrepareMoveNodes(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey, out Node referenceParentNode, out bool referenceIsNull)
        {
            var referenceKeys = new HashSet<TKey>(nodeKeys);
            if (referenceKeys.Contains(referenceNodeKey))
            {
                throw new ArgumentException("List of nodes to move contains the reference node");
            }
            HashSet<TKey> referenceAncestorKeys = this.GetAncestors(referenceNodeKey);
            foreach (var nodeKey in nodeKeys)
            {
                if (referenceAncestorKeys.Contains(nodeKey))
                {
                    throw new ArgumentException("List of nodes contains an ancestor of the reference node");
                }
                if (!Nodes.ContainsKey(nodeKey))
                {
                    throw new ArgumentException("Invalid node key");
                }
            }

            // The new parent is the root for a null reference and otherwise the reference node's
            // parent, so by default moved nodes become siblings of the reference.
            referenceIsNull = TableModelHelper.IsNullKey(this.KeyGenerator, referenceNodeKey);

            TKey newParentKey;
            if (referenceIsNull)
            {
                newParentKey = NullKey;
                referenceParentNode = this.RootNode;
            }
            else
            {
                newParentKey = this.GetParentKey(referenceNodeKey);
                referenceParentNode = this.GetNode(newParentKey);
            }
            // detach nodes from old parent
            foreach (var nodeKey in nodeKeys)
            {
                Node node = Nodes[nodeKey];
                Node oldParentNode = this.GetNode(node.ParentNodeKey);
                oldParentNode.RemoveChildKey(nodeKey, this.KeyGenerator);
                // ParentNodeKey is updated here, but no child list holds the node yet; until the
                // caller inserts it, the node is reachable only through Nodes.
                node.ParentNodeKey = newParentKey;
            }
        }

        public virtual void MoveNodesInto(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey)
        {
            Node referenceParentNode;
            bool referenceIsNull;
            this.PrepareMoveNodes(nodeKeys, referenceNodeKey, out referenceParentNode, out referenceIsNull);

            // PrepareMoveNodes set each moved node's parent to the reference's parent, so the loop
            // below overrides it with the reference itself.
            Node referenceNode = this.GetNode(referenceNodeKey);
            // ChildCount is read after detaching, so nodes that were already children of the
            // reference are not counted: with children X, Y, Z, moving Y gives pos 2 and the order
            // X, Z, Y.
            uint pos = referenceNode.ChildCount;

            // remember new parent
            foreach (var referenceKey in nodeKeys)
            {
                Node node = Nodes[referenceKey];
                node.ParentNodeKey = referenceNodeKey;
            }

            referenceNode.InsertChildKeys(pos, nodeKeys);

            this.OnNodesMoved(nodeKeys);
        }

        public virtual void MoveNodesBefore(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey)
        {
            var nodeKeysList = new List<TKey>(nodeKeys);
            if (nodeKeysList.Contains(referenceNodeKey))
            {
                // The reference key is dropped from the list instead of being rejected; if nothing
                // remains, no move happens and no event fires.
                nodeKeysList.Remove(referenceNodeKey);
            }
            if (nodeKeysList.Count > 0)
            {
                Node referenceParentNode;
                bool referenceIsNull;
                PrepareMoveNodes(nodeKeysList, referenceNodeKey, out referenceParentNode, out referenceIsNull);

                // The index is looked up after detaching, so it reflects the remaining siblings.
                // With children A, B, C, D, moving D before B detaches D, finds B at 1 and gives
                // A, D, B, C. A null reference puts the nodes first under the root.
                int pos = referenceIsNull ? 0 : referenceParentNode.GetChildIndex(referenceNodeKey, this.KeyGenerator);
                referenceParentNode.InsertChildKeys((uint)pos, nodeKeysList);
                this.OnNodesMoved(nodeKeysList);
            }
        }

        public virtual void MoveNodesAfter(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey)
        {
            var nodeKeysList = new List<TKey>(nodeKeys);
            if (nodeKeysList.Contains(referenceNodeKey))
            {
                nodeKeysList.Remove(referenceNodeKey);
            }
            if (nodeKeysList.Count > 0)
            {
                Node referenceParentNode;
                bool referenceIsNull;
                this.PrepareMoveNodes(nodeKeysList, referenceNodeKey, out referenceParentNode, out referenceIsNull);

                // A null reference appends under the root; otherwise the nodes go right after the
                // reference. With A, B, C, D, moving A after C leaves B, C, D, finds C at 1,
                // inserts at 2 and gives B, C, A, D.
                uint pos = (uint)(referenceIsNull ? (int)referenceParentNode.ChildCount : referenceParentNode.GetChildIndex(referenceNodeKey, this.KeyGenerator) + 1);
                referenceParentNode.InsertChildKeys(pos, nodeKeysList);

                this.OnNodesMoved(nodeKeysList);
            }
        }

        public void MoveNodes(IEnumerable<Tuple<TKey, ICollectionPath, uint>> moveInfos)
        {
            List<Tuple<TKey, ICollectionPath, uint>> moveInfosList = new List<Tuple<TKey, ICollectionPath, uint>>(moveInfos);
            List<TKey> nodeKeyList = new List<TKey>();
            foreach (var moveInfo in moveInfosList)
            {
                var nodeKey = moveInfo.Item1;
                nodeKeyList.Add(nodeKey);
            }
            Node referenceParentNode;
            bool referenceIsNull;
            // With the null key as reference, every listed node is detached and its parent key set
            // to the null key before each one is placed on its own.
            PrepareMoveNodes(nodeKeyList, NullKey, out referenceParentNode, out referenceIsNull);

            // attach nodesat target parent at target position
            foreach (var moveInfo in moveInfosList)
            {
                TKey nodeKey = moveInfo.Item1;
                ICollectionPath addressTargetParent = moveInfo.Item2;
                uint childIndex = moveInfo.Item3;

                Node node = GetNode(nodeKey);
                TKey targetParent;
                // Paths are resolved after all listed nodes are detached, so paths and child
                // indices address the tree without the moved nodes, and each insertion sees those
                // made earlier in the list.
                GetNodeKey(addressTargetParent.Indices, out targetParent);
                node.ParentNodeKey = targetParent;
                Node newParentNode = GetNode(targetParent);
                newParentNode.InsertChildKey(childIndex, nodeKey);
            }
            this.OnNodesMoved(nodeKeyList);
        }

        /// <summary>
        /// Same as the path overload, with the target parent given by its key.
        /// </summary>
        public void MoveNodes(IEnumerable<Tuple<TKey, TKey, uint>> moveInfos)
        {
            List<Tuple<TKey, TKey, uint>> moveInfosList = new List<Tuple<TKey, TKey, uint>>(moveInfos);
            List<TKey> nodeKeyList = moveInfosList.Select(moveInfo => moveInfo.Item1).ToList();
            Node referenceParentNode;
            bool referenceIsNull;
            // Insertions follow list order after every node is detached, so each childIndex counts
            // siblings inserted before it: moving P then Q into T at index 0 leaves Q ahead of P.
            PrepareMoveNodes(nodeKeyList, NullKey, out referenceParentNode, out referenceIsNull);

            foreach (var moveInfo in moveInfosList)
            {
                Node node = GetNode(moveInfo.Item1);
                node.ParentNodeKey = moveInfo.Item2;
                GetNode(moveInfo.Item2).InsertChildKey(moveInfo.Item3, moveInfo.Item1);
            }
            this.OnNodesMoved(nodeKeyList);
        }

        /// <summary>
        /// Rebuilds the child list without locks or notifications and always returns true. Listed
        /// keys that are current children come first, in the given order and each once; other keys
        /// and repeats are skipped, and unlisted children follow in their old order. With children
        /// A, B, C, D and order [C, X, A, C], the result is C, A, B, D.
        /// </summary>
        public bool SetSubNodeOrder(TKey parentNodeKey, TKey[] orderedSubNodeKeys)
        {
            Node parent = this.GetNode(parentNodeKey);
            // The old order is copied before clearing, because the best-effort pass below appends
            // leftovers in it.
            TKey[] childKeys = parent.EnumerateChildNodeKeys().ToArray();
            var subNodeKeys = new HashSet<TKey>(childKeys);
            parent.ClearChildKeys();
            foreach (var key in orderedSubNodeKeys)
            {
                if (subNodeKeys.Contains(key))
                {
                    parent.AddChildKey(key);
                    subNodeKeys.Remove(key);
                }
            }
            if (subNodeKeys.Count > 0)
            {
                // Note: best effort if orderedSubNodes does not contain all child nodes
                foreach (var key in childKeys)
                {
                    if (subNodeKeys.Contains(key))
                    {
                        parent.AddChildKey(key);
                    }
                }
            }
            return true;
        }

        public void RemoveNodes(IEnumerable<TKey> nodeKeys)
        {
            try
            {
                // ResumeEvents sits in the finally, so events are resumed even when a bad key
                // throws during gathering.
                this.SuspendEvents();
                List<TKey> allNodeKeys = new List<TKey>();
                List<object[]> allNodeValues = new List<object[]>();
                var processedNodeKeys = new HashSet<TKey>();
                foreach (TKey nodeKey in nodeKeys)
                {
                    // A null key throws while keys are still being gathered, before anything
                    // changes.
                    if (TableModelHelper.IsNullKey(this.KeyGenerator, nodeKey))
                    {
                        throw new ArgumentException("Cannot delete the tree root. A nodeKey != NullKey must be specified.");
                    }
                    // A node already gathered within an earlier requested ancestor's subtree is
                    // skipped here; when a descendant was listed first, the ancestor's walk skips
                    // its nodes through the failed Add below. Each node is thus reported once.
                    if (!processedNodeKeys.Contains(nodeKey))
                    {
                        foreach (Tuple<TKey, object[]> nodeTuple in this.EnumerateAllNodeTuplesForRemoval(nodeKey))
                        {
                            var key = nodeTuple.Item1;
                            var values = nodeTuple.Item2;
                            if (!processedNodeKeys.Add(key))
                            {
                                continue;
                            }
                            allNodeKeys.Add(key);
                            allNodeValues.Add(values);
                        }
                    }
                }
                this.OnNodesWillBeRemoved(allNodeKeys);
                foreach (var nodeKey in allNodeKeys)
                {
                    // Unlike RemoveNode, every gathered node is unlinked from its parent, not only
                    // the top ones; all are still in Nodes here, so even a parent that is itself
                    // being removed is found.
                    if (this.TryGetNode(nodeKey, out Node node))
                    {
                        Node parentNode = this.GetNode(node.ParentNodeKey);
                        parentNode.RemoveChildKey(nodeKey, this.KeyGenerator);
                    }
                }
                // processedNodeKeys holds the same keys as allNodeKeys, so this removes every
                // gathered entry.
                foreach (var nodeKey in processedNodeKeys)
                {
                    this.Nodes.Remove(nodeKey);
                }
                // Keys and values arrive in gathering order: post-order within each requested
                // subtree, subtrees in request order.
                this.OnNodesRemoved(allNodeKeys, allNodeValues);
            }
            finally
            {
                this.ResumeEvents();
            }
        }
    }
}
