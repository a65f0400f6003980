/*
 * Presents a hierarchical table tree as a flat, single-level table tree holding a chosen subset of
 * its nodes. A hash set records which keys of the wrapped tree belong to the flat view, and a
 * lazily built list gives their order, which is the wrapped tree's traversal order of those keys.
 * Readers obtain that list through LockOrderRead, which rebuilds it when it has been dropped and
 * leaves a read or upgradeable lock held that the caller must release with UnlockOrderRead. Event
 * handlers from the wrapped tree update the set and list under the write lock and re-emit events
 * limited to contained keys. Every contained node appears at the top level with no children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Tables.Adapters;
using ZALRIVO.Common.Tables.Traversal;
using ZALRIVO.Common.Tables.Visitors;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Tables
{
    public class TableTreeToTableTreeFlattener<TKey> :
        AbstractTableTreeToTableTreeAdapterWithReadWriteLock<TKey>
    {
        /// <summary>
        /// Depth-first visitor that keeps only the keys already in the contained set, so the
        /// collected list is the contained keys in the wrapped tree's traversal order. For example,
        /// with a tree A(B, C), D and contained keys {C, D}, the result is [C, D].
        /// </summary>
        private class CollectNodesVisitor : ITableTreeVisitor<TKey>
        {
            /// <summary>
            /// The flattener's own set, shared by reference, so membership reflects the set as it
            /// is during the traversal.
            /// </summary>
            private readonly HashSet<TKey> containedNodeKeys;

            /// <summary>
            /// Filled during traversal; the flattener adopts this list directly as its cached
            /// order.
            /// </summary>
            public List<TKey>
                CollectedNodeKeys
            { get; private set; }

            public CollectNodesVisitor(HashSet<TKey> containedNodeKeys)
            {
                this.containedNodeKeys = containedNodeKeys;
                CollectedNodeKeys = new List<TKey>();
            }

            public TraversalControlCommand Visit(
                ITableTreeTraversal<TKey> traversal, ITableTree<TKey> tableTree,
                TKey nodeKey, object visitedObject)
            {
                if (containedNodeKeys.Contains(nodeKey))
                    CollectedNodeKeys.Add(nodeKey);
                // Always descends into children, because contained keys may sit at any depth of
                // the wrapped tree.
                return TraversalControlCommand.VisitAndEnter;
            }

            public bool Enter(ITableTreeTraversal<TKey> traversal,
                ITableTree<TKey> tableTree, TKey nodeKey, object enteredObject)
            {
                // Entering is never refused, so the traversal covers the whole subtree below the
                // start node.
                return true;
            }

            public void Leave(ITableTreeTraversal<TKey> traversal,
                ITableTree<TKey> tableTree, TKey nodeKey, object leftObject)
            {

            }
        }

        /// <summary>
        /// Keys of the wrapped tree that are part of the flat view; the tree's key generator serves
        /// as the comparer. It is null while no wrapped tree is set and starts empty for each new
        /// tree, and only the nodes-added handler adds keys to it.
        /// </summary>
        private HashSet<TKey> containedNodeKeys;
        /// <summary>
        /// Cached flat order of the contained keys; null means it must be rebuilt by traversal
        /// before the next ordered read.
        /// </summary>
        private List<TKey> order;
        /// <summary>
        /// Decides which added nodes join the view and which nodes the filtered next/previous
        /// navigation stops on, given a key and its row values.
        /// </summary>
        private readonly Func<TKey, object[], bool> filterFunction;
        /// <summary>
        /// When true, additions drop the cached order so it is rebuilt in the wrapped tree's order;
        /// when false, added keys are appended to the end of the list.
        /// </summary>
        private readonly bool preserveOrder;

        /// <summary>
        /// Returns the flat order with a lock held: a plain read lock when the cache was already
        /// valid (upgradeable is false), or an upgradeable read lock when the list had to be
        /// rebuilt (upgradeable is true). Returns null with no lock held when there is no wrapped
        /// tree. Every non-null result must be paired with UnlockOrderRead(upgradeable) so the
        /// matching lock is released.
        /// </summary>
        private List<TKey> LockOrderRead(out bool upgradeable)
        {
            LockReadInternal();

            // Fast path: a cached list is returned while still holding the read lock taken above.
            if (order != null)
            {
                upgradeable = false;
                return order;
            }
            
            // The read lock is released and an upgradeable one taken instead, because rebuilding
            // the list needs the write lock and it is acquired here from the upgradeable state.
            UnlockReadInternal();
            LockReadUpgradeable();

            // Rebuilding visits every node below the wrapped tree's null key, so its cost grows
            // with the size of the wrapped tree, not with the number of contained keys.
            if (InternalTree != null)
            {
                LockWrite();
                try
                {
                    var visitor = new CollectNodesVisitor(containedNodeKeys);
                    TableTreeTraversal.TraverseSubNodes(InternalTree,
                        InternalTree.NullKey, visitor, 0);
                    order = visitor.CollectedNodeKeys;
                }
                finally { UnlockWrite(); }

                // The caller keeps the upgradeable lock, not a read lock, so it must pass true
                // when unlocking.
                upgradeable = true;
                return order;
            }

            // No wrapped tree: nothing to order, so the lock is dropped before returning null.
            UnlockReadUpgradeable();

            upgradeable = false;
            return null;
        }

        /// <summary>
        /// Like LockOrderRead but always leaves the upgradeable lock held on a non-null result, so
        /// the event handlers can later take the write lock to change the set and list; callers
        /// release it with UnlockOrderRead(true).
        /// </summary>
        private List<TKey> LockOrderReadUpgradeable()
        {
            LockReadUpgradeable();

            if (order != null)
                return order;

            if (InternalTree != null)
            {
                LockWrite();
                try
                {
                    var visitor = new CollectNodesVisitor(containedNodeKeys);
                    TableTreeTraversal.TraverseSubNodes(InternalTree,
                        InternalTree.NullKey, visitor, 0);
                    order = visitor.CollectedNodeKeys;
                }
                finally { UnlockWrite(); }

                return order;
            }

            // Without a wrapped tree the lock is dropped and null tells the caller to skip its
            // work.
            UnlockReadUpgradeable();
            
            return null;
        }

        /// <summary>
        /// Releases whichever lock the matching LockOrderRead call left held; passing the wrong
        /// flag would release a lock that is not held.
        /// </summary>
        private void UnlockOrderRead(bool upgradeable)
        {
            if (upgradeable)
                UnlockReadUpgradeable();
            else
                UnlockReadInternal();
        }

        /// <summary>
        /// Creates a flattener that appends added nodes at the end instead of keeping the wrapped
        /// tree's order.
        /// </summary>
        public TableTreeToTableTreeFlattener(
            Func<TKey, object[], bool> filterFunction)
            : this(filterFunction, false)
        {
        }

        public TableTreeToTableTreeFlattener(
            Func<TKey, object[], bool> filterFunction,
            bool preserveOrder)
        {
            this.filterFunction = filterFunction;
            this.preserveOrder = preserveOrder;
        }

        /// <summary>
        /// A new wrapped tree gets a fresh, empty contained set using its key generator as
        /// comparer, and the cached order is dropped; the base class is then initialized. A null
        /// tree leaves the fields as they are.
        /// </summary>
        protected override void InitializeForInternalTree(
            ITableTree<TKey> newInternalTree)
        {
            if (newInternalTree != null)
            {
                containedNodeKeys = new HashSet<TKey>(
                    newInternalTree.KeyGenerator);
                order = null;
            }

            base.InitializeForInternalTree(newInternalTree);
        }

        /// <summary>
        /// The base is uninitialized first, then the cached order and set are cleared so no keys of
        /// the old tree remain in the view.
        /// </summary>
        protected override void UninitializeForInternalTree(
            ITableTree<TKey> oldInternalTree)
        {
            base.UninitializeForInternalTree(oldInternalTree);
            order = null;
            containedNodeKeys = null;
        }

        /// <summary>
        /// The wrapped tree's key generator, or null when no tree is set; it also decides key
        /// equality in the ordered lookups below.
        /// </summary>
        public override ITableModelKeyGenerator<TKey> KeyGenerator
        {
            get
            {
                LockReadInternal();
                try
                {
                    if (InternalTree != null)
                        return InternalTree.KeyGenerator;
                }
                finally { UnlockReadInternal(); }
                return null;
            }
        }

        /// <summary>
        /// Yields one column's value for each contained node in flat order. As an iterator, the
        /// locks are taken on the first MoveNext and held until enumeration finishes or the
        /// enumerator is disposed, so a caller that stops early must dispose it.
        /// </summary>
        public override IEnumerable<object> EnumerateValues(
            uint columnIndex)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (InternalTree != null)
                    {
                        // The wrapped tree's own read lock is held while its values are read, in
                        // addition to this view's lock.
                        InternalTree.LockRead();
                        try
                        {
                            foreach (var nodeKey in order)
                                yield return InternalTree.GetValue(
                                    nodeKey, columnIndex);
                        }
                        finally { InternalTree.UnlockRead(); }
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
        }

        /// <summary>
        /// Same walk as the untyped overload, but values that are not a T, including nulls, are
        /// skipped rather than cast, so the result can be shorter than the node count.
        /// </summary>
        public override IEnumerable<T> EnumerateValues<T>(uint columnIndex)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (InternalTree != null)
                    {
                        InternalTree.LockRead();
                        try
                        {
                            foreach (var nodeKey in order)
                            {
                                object value = InternalTree.GetValue(
                                    nodeKey, columnIndex);
                                if (value is T)
                                    yield return (T)value;
                            }
                        }
                        finally { InternalTree.UnlockRead(); }
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
        }

        /// <summary>
        /// Every node of the flat view sits at the top level, so depth is 0 for any key.
        /// </summary>
        public override int GetNodeDepth(TKey nodeKey)
        {
            return 0;
        }

        /// <summary>
        /// Yields the contained keys in flat order; the order lock is held for the whole
        /// enumeration.
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    foreach (var item in order)
                        yield return item;
                }
                finally { UnlockOrderRead(upgradeable); }
            }
        }

        /// <summary>
        /// Only the null key has children, which are all contained keys in flat order. A contained
        /// key yields nothing, since flat nodes have no children; any other key throws, but only
        /// once enumeration begins and only while a wrapped tree exists.
        /// </summary>
        public override IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (TableModelHelper.IsNullKey(
                        KeyGenerator, parentNodeKey))
                    {
                        foreach (var item in order)
                            yield return item;
                    }
                    else
                    {
                        if (!containedNodeKeys.Contains(parentNodeKey))
                            throw new ArgumentException(
                                "InvalidNodeKey", "parentNodeKey");
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
        }

        /// <summary>
        /// Same rules as EnumerateKeys(parent), with reverse walking the cached list from its end;
        /// Enumerable.Reverse buffers the list before yielding.
        /// </summary>
        public override IEnumerable<TKey> EnumerateKeys(
            TKey parentNodeKey, bool reverse)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (TableModelHelper.IsNullKey(
                        KeyGenerator, parentNodeKey))
                    {
                        if (reverse)
                            foreach (var item in Enumerable.Reverse(order))
                                yield return item;
                        else
                            foreach (var item in order)
                                yield return item;
                    }
                    else
                    {
                        if (!containedNodeKeys.Contains(parentNodeKey))
                            throw new ArgumentException(
                                "InvalidNodeKey", "parentNodeKey");
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
        }

        /// <summary>
        /// Yields one column per top-level node for the null parent, nothing for a contained
        /// parent, and throws for any unknown parent once enumeration starts.
        /// </summary>
        public override IEnumerable<object> EnumerateValues(
            TKey parentNodeKey, uint columnIndex)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (TableModelHelper.IsNullKey(
                        KeyGenerator, parentNodeKey))
                    {
                        if (InternalTree != null)
                        {
                            InternalTree.LockRead();
                            try
                            {
                                foreach (var item in order)
                                    yield return InternalTree.GetValue(
                                        item, columnIndex);
                            }
                            finally { InternalTree.UnlockRead(); }
                        }
                    }
                    else
                    {
                        if (!containedNodeKeys.Contains(parentNodeKey))
                            throw new ArgumentException(
                                "InvalidNodeKey", "parentNodeKey");
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
        }

        /// <summary>
        /// Yields the full row of each contained node in flat order when the parent is the null
        /// key; the parent rules match EnumerateKeys.
        /// </summary>
        public override IEnumerable<object[]> EnumerateNodes(
            TKey parentNodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (TableModelHelper.IsNullKey(
                        KeyGenerator, parentNodeKey))
                    {
                        if (InternalTree != null)
                        {
                            InternalTree.LockRead();
                            try
                            {
                                foreach (var item in order)
                                    yield return InternalTree.GetValues(item);
                            }
                            finally { InternalTree.UnlockRead(); }
                        }
                    }
                    else
                    {
                        if (!containedNodeKeys.Contains(parentNodeKey))
                            throw new ArgumentException(
                                "InvalidNodeKey", "parentNodeKey");
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
        }

        /// <summary>
        /// Walks the hash set directly, so the order is the set's order rather than the flat order,
        /// and no rebuild of the list is triggered.
        /// </summary>
        public override IEnumerable<TKey> EnumerateAllNodeKeysUnordered()
        {
            LockReadInternal();
            try
            {
                foreach (var item in containedNodeKeys)
                    yield return item;
            }
            finally { UnlockReadInternal(); }
        }

        /// <summary>
        /// Pairs each contained key with its row from the wrapped tree, in hash set order, holding
        /// both this view's and the wrapped tree's read locks.
        /// </summary>
        public override IEnumerable<KeyValuePair<TKey, object[]>>
            EnumerateAllNodesUnordered()
        {
            LockReadInternal();
            try
            {
                if (InternalTree != null)
                {
                    InternalTree.LockRead();
                    try
                    {
                        foreach (var nodeKey in containedNodeKeys)
                            yield return new KeyValuePair<TKey, object[]>(
                                nodeKey, InternalTree.GetValues(nodeKey));
                    }
                    finally { InternalTree.UnlockRead(); }
                }
            }
            finally { UnlockReadInternal(); }
        }

        /// <summary>
        /// The null parent has every contained node as a child; a contained key has none. Any other
        /// key falls through past the lock release and throws.
        /// </summary>
        public override uint GetChildCount(TKey parentNodeKey)
        {
            LockReadInternal();
            try
            {
                if (TableModelHelper.IsNullKey(KeyGenerator, parentNodeKey))
                    return (uint)containedNodeKeys.Count;
                if (containedNodeKeys.Contains(parentNodeKey))
                    return 0;
            }
            finally { UnlockReadInternal(); }

            throw new ArgumentException(
                "InvalidNodeKey", "parentNodeKey");
        }

        /// <summary>
        /// Index of nodeKey among the top-level nodes, or -1 when it is not contained. A contained
        /// parent has no children, so it gives -1; an unknown parent throws.
        /// </summary>
        public override int GetChildIndex(TKey parentNodeKey,
            TKey nodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (TableModelHelper.IsNullKey(
                        KeyGenerator, parentNodeKey))
                        return order.IndexOf(nodeKey);
                    if (containedNodeKeys.Contains(parentNodeKey))
                        return -1;

                    throw new ArgumentException(
                        "InvalidNodeKey", "parentNodeKey");
                }
                finally { UnlockOrderRead(upgradeable); }
            }

            // Without a wrapped tree the order is null: the null parent still gets -1, and any
            // other parent is treated as unknown.
            if (TableModelHelper.IsNullKey(KeyGenerator, parentNodeKey))
                return -1;

            throw new ArgumentException(
                "InvalidNodeKey", "parentNodeKey");
        }

        /// <summary>
        /// Every contained node's parent is the null key; a key outside the view throws.
        /// </summary>
        public override TKey GetParentKey(TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                if (containedNodeKeys.Contains(nodeKey))
                    return NullKey;
            }
            finally { UnlockReadInternal(); }

            throw new ArgumentException("InvalidNodeKey", "nodeKey");
        }

        /// <summary>
        /// Reports the wrapped tree's null key as the parent of any contained node, and false with
        /// this view's null key otherwise.
        /// </summary>
        public override bool TryGetParentKey(TKey nodeKey,
            out TKey parentKey)
        {
            LockReadInternal();
            try
            {
                if (InternalTree != null &&
                    containedNodeKeys.Contains(nodeKey))
                {
                    parentKey = InternalTree.NullKey;
                    return true;
                }
            }
            finally { UnlockReadInternal(); }

            parentKey = NullKey;
            return false;
        }

        /// <summary>
        /// Steps through the wrapped tree's own navigation, skipping nodes the filter rejects,
        /// until the filter accepts one or the tree runs out. This walk tests the filter, not the
        /// contained set. For example, with tree order A, B, C and a filter accepting only C,
        /// starting at A checks B, rejects it, moves on to C and returns C.
        /// </summary>
        public override bool TryGetNextKey(TKey referenceKey,
            Func<TKey, bool> enterNodeFunc, out TKey nextKey)
        {
            LockReadInternal();
            try
            {
                if (InternalTree != null)
                {
                    InternalTree.LockRead();
                    try
                    {
                        while (InternalTree.TryGetNextKey(referenceKey,
                            enterNodeFunc, out nextKey))
                        {
                            var values = InternalTree.GetValues(nextKey);
                            if (filterFunction.Invoke(nextKey, values))
                                return true;
                            // The rejected key becomes the new reference point, so the next call
                            // of the wrapped tree moves past it.
                            referenceKey = nextKey;
                        }
                    }
                    finally { InternalTree.UnlockRead(); }
                }
            }
            finally { UnlockReadInternal(); }
            nextKey = NullKey;
            return false;
        }

        /// <summary>
        /// Mirror of the filtered TryGetNextKey, walking backward through the wrapped tree and
        /// returning the first node the filter accepts.
        /// </summary>
        public override bool TryGetPreviousKey(TKey referenceKey,
            Func<TKey, bool> enterNodeFunc, out TKey previousKey)
        {
            LockReadInternal();
            try
            {
                if (InternalTree != null)
                {
                    InternalTree.LockRead();
                    try
                    {
                        while (InternalTree.TryGetPreviousKey(referenceKey,
                            enterNodeFunc, out previousKey))
                        {
                            var values = InternalTree.GetValues(previousKey);
                            if (filterFunction.Invoke(previousKey, values))
                                return true;
                            referenceKey = previousKey;
                        }
                    }
                    finally { InternalTree.UnlockRead(); }
                }
            }
            finally { UnlockReadInternal(); }
            previousKey = NullKey;
            return false;
        }

        /// <summary>
        /// Nodes of the flat view cannot be moved, in either overload.
        /// </summary>
        public override bool CanMoveNodes(IEnumerable<TKey> nodeKeys)
        {
            return false;
        }

        public override bool CanMoveNodes(
            IEnumerable<TKey> nodeKeys,
            TKey referenceNodeKey, RelativeTreePosition relativePosition)
        {
            return false;
        }

        /// <summary>
        /// Membership in the flat view; false when no wrapped tree is set, because the set is then
        /// null.
        /// </summary>
        public override bool ContainsKey(TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                if (containedNodeKeys != null)
                    return containedNodeKeys.Contains(nodeKey);
            }
            finally { UnlockReadInternal(); }
            return false;
        }

        /// <summary>
        /// Reads straight from the wrapped tree without checking the contained set, so keys outside
        /// the view still return values; it throws only when no tree is set.
        /// </summary>
        public override object GetValue(TKey nodeKey, uint columnIndex)
        {
            LockReadInternal();
            try
            {
                if (InternalTree != null)
                    return InternalTree.GetValue(nodeKey, columnIndex);
            }
            finally { UnlockReadInternal(); }

            throw new ArgumentException("InvalidNodeKey", "nodeKey");
        }

        /// <summary>
        /// Like GetValue, delegates to the wrapped tree for any key and throws only when no wrapped
        /// tree is set.
        /// </summary>
        public override object[] GetValues(TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                if (InternalTree != null)
                    return InternalTree.GetValues(nodeKey);
            }
            finally { UnlockReadInternal(); }

            throw new ArgumentException("InvalidNodeKey", "nodeKey");
        }

        /// <summary>
        /// Only single-level paths can name a node in a flat view; the one index selects a
        /// top-level node, and deeper or empty paths return false.
        /// </summary>
        public override bool GetNodeKey(ICollectionPath path, out TKey nodeKey)
        {
            if (path.Depth == 1)
            {
                uint index = path.Indices[0];
                return TryGetNodeKeyAtIndex(NullKey, index, out nodeKey);
            }
            
            nodeKey = NullKey;
            return false;
        }

        /// <summary>
        /// True only when nodeKey equals the first key of the flat order under the key generator's
        /// equality; an empty order gives false.
        /// </summary>
        public override bool IsFirstNode(TKey nodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (order.Count > 0)
                        return KeyGenerator.Equals(order[0], nodeKey);
                }
                finally { UnlockOrderRead(upgradeable); }
            }
            return false;
        }

        /// <summary>
        /// Compares with the last key of the flat order; an empty view gives false for any key.
        /// </summary>
        public override bool IsLastNode(TKey nodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (order.Count > 0)
                        return KeyGenerator.Equals(order[order.Count-1], nodeKey);
                }
                finally { UnlockOrderRead(upgradeable); }
            }
            return false;
        }

        /// <summary>
        /// Finds the reference key's position in the flat order with a linear search and returns
        /// the following key. With order [X, Y, Z], Y gives Z, while Z or a key not in the view
        /// gives false.
        /// </summary>
        public override bool TryGetNextKey(TKey referenceKey, out TKey nextKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    var index = order.IndexOf(referenceKey);
                    // Both conditions matter: index is -1 for unknown keys and index + 1 equals
                    // Count at the last node.
                    if (index >= 0 && index + 1 < order.Count)
                    {
                        nextKey = order[index + 1];
                        return true;
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }

            nextKey = NullKey;
            return false;
        }

        /// <summary>
        /// Returns the key before the reference in flat order; index 0 (the first node) and -1
        /// (unknown key) both fail the index &gt; 0 test.
        /// </summary>
        public override bool TryGetPreviousKey(TKey referenceKey,
            out TKey previousKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    var index = order.IndexOf(referenceKey);
                    if (index > 0)
                    {
                        previousKey = order[index - 1];
                        return true;
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }

            previousKey = NullKey;
            return false;
        }

        /// <summary>
        /// A contained node's path is its single index in the flat order; null means the key is not
        /// in the view or no wrapped tree is set.
        /// </summary>
        public override ICollectionPath GetNodePath(TKey nodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    var index = order.IndexOf(nodeKey);
                    if (index >= 0)
                    {
                        return new TableCollectionPath((uint)index);
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
            return null;
        }

        /// <summary>
        /// Indexes straight into the flat order; an index at or past Count returns false, and the
        /// cast to int happens only after that bounds check.
        /// </summary>
        public override bool GetNodeKeyAtIndex(uint index, out TKey nodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (order.Count > index)
                    {
                        nodeKey = order[(int) index];
                        return true;
                    }
                }
                finally { UnlockOrderRead(upgradeable); }

            }
            nodeKey = NullKey;
            return false;
        }

        /// <summary>
        /// The parent key is not consulted: any parent resolves the index against the top-level
        /// order, as if it were the null key.
        /// </summary>
        public override bool TryGetNodeKeyAtIndex(TKey parentNodeKey,
            uint index, out TKey nodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (order.Count > index)
                    {
                        nodeKey = order[(int)index];
                        return true;
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
            nodeKey = NullKey;
            return false;
        }

        /// <summary>
        /// Linear scan in flat order for the first node whose value in the column is the same
        /// object as, or Equals, the given value. Rows shorter than columnIndex + 1 are skipped
        /// instead of indexed.
        /// </summary>
        public override bool GetNodeKey(object value, uint columnIndex,
            out TKey nodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (InternalTree != null)
                    {
                        InternalTree.LockRead();
                        try
                        {
                            foreach (var item in order)
                            {
                                var itemValues = InternalTree.GetValues(item);
                                if (itemValues.Length > columnIndex)
                                {
                                    var itemValue = itemValues[columnIndex];
                                    // Reference equality is tested first, and object.Equals also
                                    // matches two nulls, so a null value finds the first row whose
                                    // cell is null.
                                    if (itemValue == value ||
                                        object.Equals(itemValue, value))
                                    {
                                        nodeKey = item;
                                        return true;
                                    }
                                }
                            }
                        }
                        finally { InternalTree.UnlockRead(); }
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }

            nodeKey = NullKey;
            return false;
        }

        /// <summary>
        /// Position of the key in the flat order by linear search, or -1 when absent or when no
        /// wrapped tree is set.
        /// </summary>
        public override int GetNodeIndex(TKey nodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    return order.IndexOf(nodeKey);
                }
                finally { UnlockOrderRead(upgradeable); }
            }

            return -1;
        }

        /// <summary>
        /// Only contained keys are looked up; keys of the wrapped tree outside the view report
        /// false with a default value.
        /// </summary>
        public override bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex,
            out TValue value)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    // The wrapped tree is used through its ITableModel<TKey> interface for the
                    // typed lookup.
                    if (InternalTree != null && containedNodeKeys.Contains(nodeKey))
                    {
                        return ((ITableModel<TKey>)InternalTree).TryGetValue(
                            nodeKey, columnIndex, out value);
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Same rule as the typed overload: values are returned only for keys in the view,
        /// otherwise null and false.
        /// </summary>
        public override bool TryGetValue(TKey nodeKey, uint columnIndex,
            out object value)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (InternalTree != null && containedNodeKeys.Contains(nodeKey))
                    {
                        return ((ITableModel<TKey>)InternalTree).TryGetValue(
                            nodeKey, columnIndex, out value);
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
            value = null;
            return false;
        }

        /// <summary>
        /// Returns a contained node's row from the wrapped tree; keys outside the view give null
        /// and false.
        /// </summary>
        public override bool TryGetValues(TKey nodeKey, out object[] values)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (InternalTree != null &&
                        containedNodeKeys.Contains(nodeKey))
                    {
                        return InternalTree.TryGetValues(nodeKey, out values);
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
            values = null;
            return false;
        }

        /// <summary>
        /// The parent is the null key for every node, including ones not in the view; the return is
        /// the flat index, or -1.
        /// </summary>
        public override int GetChildIndex(TKey nodeKey, out TKey parentNodeKey)
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    parentNodeKey = NullKey;
                    return order.IndexOf(nodeKey);
                }
                finally { UnlockOrderRead(upgradeable); }
            }

            parentNodeKey = NullKey;
            return -1;
        }
        
        /// <summary>
        /// Number of contained keys, read from the set so the order list is not rebuilt; this and
        /// ChildCount give the same figure.
        /// </summary>
        public override uint Count
        {
            get
            {
                LockReadInternal();
                try
                {
                    return (uint)containedNodeKeys.Count;
                }
                finally { UnlockReadInternal(); }
            }
        }

        /// <summary>
        /// Yields each contained node's row in flat order while holding this view's order lock.
        /// </summary>
        public override IEnumerable<object[]> EnumerateNodes()
        {
            bool upgradeable;
            var order = LockOrderRead(out upgradeable);
            if (order != null)
            {
                try
                {
                    if (InternalTree != null)
                    {
                        foreach (var item in order)
                            yield return InternalTree.GetValues(item);
                    }
                }
                finally { UnlockOrderRead(upgradeable); }
            }
        }

        /// <summary>
        /// The top level holds every contained node, so the root's child count equals Count.
        /// </summary>
        public override uint ChildCount
        {
            get
            {
                LockReadInternal();
                try
                {
                    return (uint)containedNodeKeys.Count;
                }
                finally { UnlockReadInternal(); }
            }
        }

        /// <summary>
        /// Admits added nodes of the wrapped tree into the view, updates the set and order, and
        /// re-emits the additions. The upgradeable lock keeps other writers out from the filtering
        /// through to the emitted event; the write lock is held only while the set and list change.
        /// </summary>
        protected override void OnInternalTreeNodesAdded(object tree,
            TableModelNodeEventArgs<TKey> e)
        {
            // Building the order first ensures a list exists for the append path below; with no
            // wrapped tree the event is ignored.
            var order = LockOrderReadUpgradeable();
            if (order != null)
            {
                try
                {
                    ICollection<TKey> addedNodeKeys;
                    // A null filter admits every added key; otherwise each key's row is read from
                    // the wrapped tree and tested before any lock is upgraded.
                    if (filterFunction != null)
                    {
                        var filteredAddedNodeKeys = new List<TKey>();
                        foreach (var nodeKey in e.EnumerateNodeKeys())
                        {
                            var values = InternalTree.GetValues(nodeKey);
                            if (filterFunction.Invoke(nodeKey, values))
                                filteredAddedNodeKeys.Add(nodeKey);
                        }

                        LockWrite();
                        try
                        {
                            // Dropping the order lets the next read rebuild it by traversal,
                            // placing new nodes at their positions in the wrapped tree instead of
                            // at the end.
                            if (preserveOrder)
                            {
                                foreach (var nodeKey in filteredAddedNodeKeys)
                                    containedNodeKeys.Add(nodeKey);
                                // Only the field is cleared; the local order variable still points
                                // at the old list, which is no longer used for updates here.
                                this.order = null;
                            }
                            else
                            {
                                // Appending keeps the existing order and puts the new nodes last,
                                // in the order the event listed them.
                                foreach (var nodeKey in filteredAddedNodeKeys)
                                {
                                    containedNodeKeys.Add(nodeKey);
                                    order.Add(nodeKey);
                                }
                            }
                        }
                        finally { UnlockWrite(); }

                        // Emitted after the write lock is released but while the upgradeable lock
                        // is still held.
                        EmitNodesAdded(filteredAddedNodeKeys);
                    }
                    else
                    {
                        // Without a filter, every added key goes into containedNodeKeys and the
                        // list under the write lock.
                        addedNodeKeys = e.EnumerateNodeKeys().ToCollection();

                        LockWrite();
                        try
                        {
                            foreach (var nodeKey in addedNodeKeys)
                                containedNodeKeys.Add(nodeKey);

                            if (preserveOrder)
                            {
                                this.order = null;
                            }
                            else
                            {
                                this.order.AddRange(addedNodeKeys);
                            }
                        }
                        finally { UnlockWrite(); }

                        // An event with no keys is not forwarded, so listeners only see non-empty
                        // additions.
                        if (addedNodeKeys.Count > 0)
                            EmitNodesAdded(addedNodeKeys);
                    }
                }
                finally { UnlockOrderRead(true); }
            }
        }

        /// <summary>
        /// Forwards modification events for only those keys in the view; changes to other nodes of
        /// the wrapped tree stay silent.
        /// </summary>
        protected override void OnInternalTreeNodesModified(object tree,
            TableModelNodeEventArgs<TKey> e)
        {
            var nodeKeys = new List<TKey>();
            LockReadInternal();
            try
            {
                foreach (var nodeKey in e.EnumerateNodeKeys())
                {
                    if (containedNodeKeys.Contains(nodeKey))
                        nodeKeys.Add(nodeKey);
                }

                // Emitted under the read lock, so the contained set cannot change while listeners
                // handle the event.
                if (nodeKeys.Count > 0)
                    EmitNodesModified(nodeKeys);
            }
            finally { UnlockReadInternal(); }
        }

        /// <summary>
        /// Removes deleted nodes from the view and re-emits the removal with each key's last row
        /// values. Keys and values are paired by position across the two sequences of the event.
        /// </summary>
        protected override void OnInternalTreeNodesRemoved(object tree,
            TableModelNodesRemovedEventArgs<TKey> e)
        {
            var removedNodeKeys = new List<TKey>();
            var removedValues = new List<object[]>();
            // The upgradeable lock is taken, rebuilding the order if needed, so the write lock can
            // be acquired below without releasing in between.
            var order = LockOrderReadUpgradeable();
            if (order != null)
            {
                try
                {
                    foreach (var tuple in EnumeratorHelper.EnumerateTuples(
                        e.EnumerateNodeKeys(), e.EnumerateValues()))
                    {
                        // Keys are only collected here; they leave the set under the write lock.
                        if (containedNodeKeys.Contains(tuple.Item1))
                        {
                            removedNodeKeys.Add(tuple.Item1);
                            removedValues.Add(tuple.Item2);
                        }
                    }

                    // Nothing is locked for writing or emitted when none of the removed nodes were
                    // in the view.
                    if (removedNodeKeys.Count > 0)
                    {
                        LockWrite();
                        try
                        {
                            foreach (var nodeKey in removedNodeKeys)
                            {
                                containedNodeKeys.Remove(nodeKey);
                                // List removal searches linearly for each key, so large removals
                                // cost time proportional to removed count times view size.
                                order.Remove(nodeKey);
                            }
                        }
                        finally { UnlockWrite(); }

                        // The two lists stay aligned: the value at each position belongs to the
                        // key at the same position.
                        EmitNodesRemoved(removedNodeKeys, removedValues);
                    }
                }
                finally { UnlockOrderRead(true); }
            }
        }

        /// <summary>
        /// Announces pending removals only for keys currently in the view, before the wrapped tree
        /// drops them.
        /// </summary>
        protected override void OnInternalTreeNodesWillBeRemoved(object tree,
            TableModelNodeEventArgs<TKey> e)
        {
            var nodeKeys = new List<TKey>();
            LockReadInternal();
            try
            {
                foreach (var nodeKey in e.EnumerateNodeKeys())
                {
                    if (ContainsKey(nodeKey))
                        nodeKeys.Add(nodeKey);
                }

                if (nodeKeys.Count > 0)
                    EmitNodesWillBeRemoved(nodeKeys);
            }
            finally { UnlockReadInternal(); }
        }

        /// <summary>
        /// A reorder in the wrapped tree makes the cached flat order stale, so it is dropped under
        /// the write lock and rebuilt on the next ordered read. The base handler then runs while
        /// the upgradeable lock is still held.
        /// </summary>
        protected override void OnInternalTreeNodesReordered(object sender,
            TableTreeNodesReorderedEventArgs<TKey> e)
        {
            LockReadUpgradeable();
            try
            {
                LockWrite();
                try
                {
                    this.order = null;
                }
                finally { UnlockWrite(); }

                // Called after the order is cleared, so anything the base handler triggers that
                // reads the order sees the rebuilt one.
                base.OnInternalTreeNodesReordered(sender, e);
            }
            finally { UnlockReadUpgradeable(); }
        }
    }
}
