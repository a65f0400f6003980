/*
 * Presents a filtered view of an internal table tree: it keeps its own map from node key to Node
 * entry (a parent key plus an ordered list of child keys), while row values are read from the
 * internal tree. The filter delegate decides for each node, given how many of its children stayed
 * visible, whether the node is kept; the root entry is created with the map and put back whenever
 * it is cleared. Refilter walks the internal tree, gathers added, moved and removed keys, and
 * ApplyRefilterResults then changes the map under the write lock before raising events. Events
 * from the internal tree are turned into incremental updates of the same map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Traversal;

namespace ZALRIVO.Common.Tables
{
    /// <summary>
    /// Structural queries answer from the view's own node map under its read lock. Value queries go
    /// to InternalTree, so they return data for any key the internal tree knows, whether or not
    /// that key is visible here. When several locks are needed, the view's upgradeable read lock is
    /// taken first, then the internal tree's read lock, and the view's write lock only inside both.
    /// </summary>
    public class TableTreeFilter<TKey> : AbstractTableTreeFilter<TKey>, ITableModelFilter
    {
        // -- Inner classes, enumerations & delegates ------------------------------

        public delegate bool FilterFunctionDelegate(ITableTree<TKey> tree, TKey nodeKey, uint filteredSubNodeCount);

        /// <summary>
        /// Bundles the outcome of one refilter pass so that ApplyRefilterResults can change the
        /// node map in one write-locked step. AddedNodeKeys and MovedNodeKeys map a node key to the
        /// parent key it gets in the view. RemovedNodeKeys holds keys whose entries are dropped.
        /// UpdatedSubNodeKeys maps a parent key to its complete new ordered child list, and that
        /// list replaces the parent's children wholesale.
        /// </summary>
        private class RefilterResults
        {
            public readonly IDictionary<TKey, TKey> AddedNodeKeys;
            public readonly IDictionary<TKey, TKey> MovedNodeKeys;
            public readonly HashSet<TKey> RemainingNodeKeys;
            public readonly HashSet<TKey> RemovedNodeKeys;
            public readonly IDictionary<TKey, List<TKey>> UpdatedSubNodeKeys;

            public RefilterResults(IEqualityComparer<TKey> keyEqualityComparer)
            {
                // A null comparer falls back to the default equality of TKey, so that the key
                // collections below can always be built.
                keyEqualityComparer = keyEqualityComparer ?? EqualityComparer<TKey>.Default;

                AddedNodeKeys = new Dictionary<TKey, TKey>(keyEqualityComparer);
                MovedNodeKeys = new Dictionary<TKey, TKey>(keyEqualityComparer);
                RemainingNodeKeys = new HashSet<TKey>(keyEqualityComparer);
                RemovedNodeKeys = new HashSet<TKey>(keyEqualityComparer);
                UpdatedSubNodeKeys = new Dictionary<TKey, List<TKey>>();
            }

            /// <summary>
            /// Takes collections that the caller has already filled. No copies are made, so changes
            /// the caller makes later are seen here.
            /// </summary>
            public RefilterResults(
                IDictionary<TKey, TKey> addedNodeKeys,
                IDictionary<TKey, TKey> movedNodeKeys,
                HashSet<TKey> remainingNodeKeys,
                HashSet<TKey> removedNodeKeys,
                IDictionary<TKey, List<TKey>> updatedSubNodeKeys)
            {
                AddedNodeKeys = addedNodeKeys;
                MovedNodeKeys = movedNodeKeys;
                RemainingNodeKeys = remainingNodeKeys;
                RemovedNodeKeys = removedNodeKeys;
                UpdatedSubNodeKeys = updatedSubNodeKeys;
            }
        }

        /// <summary>
        /// Rebuilds the view as an exact copy of the source tree's structure, used when there is no
        /// filter function. The traversal calls Enter and Leave around each node's sub tree, and a
        /// stack keeps track of the parent that newly met nodes belong to.
        /// </summary>
        private class CopyNodeOrderVisitor : ITableModelVisitor<TKey>
        {
            private readonly ITableTree<TKey> sourceTree;
            private readonly TableTreeFilter<TKey> destinationTree;

            /// <summary>
            /// Key of the node whose sub tree the traversal is currently inside. It starts at the
            /// source tree's null key, which is the root entry.
            /// </summary>
            private TKey currentParentNodeKey;

            private readonly Stack<TKey> parentNodeKeyStack = new Stack<TKey>();

            public CopyNodeOrderVisitor(ITableTree<TKey> sourceTree, TableTreeFilter<TKey> destinationTree)
            {
                this.sourceTree = sourceTree;
                this.destinationTree = destinationTree;

                currentParentNodeKey = this.sourceTree.NullKey;
            }

            /// <summary>
            /// Ensures the visited node has an entry, then rebuilds its child list in source order.
            /// Each child also gets an entry now whose parent is set to this node, so when the
            /// traversal reaches that child later the lookup below finds it and only its own
            /// children are rebuilt.
            /// </summary>
            public bool Visit(ITableModel<TKey> model, TKey nodeKey)
            {
                Node nodeInfo;

                // A miss only happens for nodes that were not listed as a child earlier. Such a
                // node is attached under the current traversal parent and appended to that
                // parent's child list.
                if (!destinationTree.TryGetNode(nodeKey, out nodeInfo))
                {
                    Node parentNodeInfo = destinationTree.GetNode(currentParentNodeKey);
                    nodeInfo = new Node(currentParentNodeKey);
                    destinationTree.nodes.Add(nodeKey, nodeInfo);
                    parentNodeInfo.AddSubNode(nodeKey);
                }

                // Clearing first keeps a node that already had children listed from getting the
                // same child keys twice.
                nodeInfo.Clear();

                foreach (TKey subNodeKey in sourceTree.EnumerateKeys(nodeKey))
                {
                    Node subNodeInfo;

                    if (!destinationTree.TryGetNode(subNodeKey, out subNodeInfo))
                    {
                        // A child met for the first time gets a placeholder entry. Its parent key
                        // is corrected on the next statement, so the value passed here does not
                        // last.
                        subNodeInfo = new Node(currentParentNodeKey);
                        destinationTree.nodes.Add(subNodeKey, subNodeInfo);
                    }

                    nodeInfo.AddSubNode(subNodeKey);
                    subNodeInfo.ParentNodeKey = nodeKey;
                }

                return true;
            }

            /// <summary>
            /// Saves the outer parent before entering this node's sub tree, so that Leave can
            /// restore it once the sub tree is done.
            /// </summary>
            public bool Enter(ITableModel<TKey> model, TKey nodeKey)
            {
                parentNodeKeyStack.Push(currentParentNodeKey);
                currentParentNodeKey = nodeKey;

                return true;
            }

            public void Leave(ITableModel<TKey> model, TKey nodeKey)
            {
                // Pops the value pushed by the matching Enter. This relies on the traversal
                // pairing every Enter with one Leave.
                currentParentNodeKey = parentNodeKeyStack.Pop();
            }
        }


        // -- Fields ---------------------------------------------------------------

        private IDictionary<TKey, Node> nodes;

        /// <summary>
        /// The delegate that decides visibility. While it is null, FilterNode treats every node as
        /// visible.
        /// </summary>
        private FilterFunctionDelegate filterFunction;

        /// <summary>
        /// The key generator of the last non-null internal tree. KeyGenerator falls back to it
        /// while no internal tree is attached.
        /// </summary>
        private ITableModelKeyGenerator<TKey> keyGenerator;


        // -- Properties -----------------------------------------------------------

        public FilterFunctionDelegate FilterFunction
        {
            get
            {
                return filterFunction;
            }

            // Assigning an equal delegate does nothing, because delegate equality compares target
            // and method. Any other value, including null, triggers a full refilter at once.
            set
            {
                if (value != filterFunction)
                {
                    filterFunction = value;

                    Refilter();
                }
            }
        }


        /// <summary>
        /// Keeps the new tree's key generator so that key comparisons and null-key checks still
        /// work after InternalTree is set to null.
        /// </summary>
        protected override void OnInternalTreeChanged(ITableTree<TKey> oldInternalTree, ITableTree<TKey> newInternalTree)
        {
            base.OnInternalTreeChanged(oldInternalTree, newInternalTree);

            if (newInternalTree != null)
            {
                keyGenerator = newInternalTree.KeyGenerator;
            }
        }

        /// <summary>
        /// Prefers the live internal tree's generator. The generator is also used as the
        /// IEqualityComparer for every key set and dictionary built in this class.
        /// </summary>
        public override ITableModelKeyGenerator<TKey> KeyGenerator
        {
            get
            {
                if (InternalTree != null)
                {
                    return InternalTree.KeyGenerator;
                }

                return keyGenerator;
            }
        }

        /// <summary>
        /// Set only in the constructors. PreserveOriginalOrder makes the add and reorder handlers
        /// keep each parent's visible children in the internal tree's order.
        /// </summary>
        public TableTreeFilterFlags Flags
        {
            get;
            private set;
        }

        /// <summary>
        /// The standard Dictionary throws on null keys. So when default(TKey) is null, a dictionary
        /// type that accepts such keys is used instead, and the root entry can be stored under
        /// whatever null key the tree uses.
        /// </summary>
        private IDictionary<TKey, TValue> CreateCompatibleDictionary<TValue>(IEqualityComparer<TKey> keyEqualityComparer)
        {
            if (TypeHelpers.IsNull<TKey>(default(TKey)))
            {
                return new Collections.DictionaryWithNullableKey<TKey, TValue>(keyEqualityComparer);
            }
            else
            {
                return new Dictionary<TKey, TValue>(keyEqualityComparer);
            }
        }


        // -- Construction and disposal --------------------------------------------

        public TableTreeFilter(bool preserveOriginalOrder = false)
            : this(null, preserveOriginalOrder)
        {
            // Repeats the assignment already made by the chained constructor, with the same value.
            Flags = (preserveOriginalOrder ? TableTreeFilterFlags.PreserveOriginalOrder : TableTreeFilterFlags.None);
        }

        /// <summary>
        /// Only stores the delegate. No refilter runs here, so the view is first built when an
        /// internal tree is attached.
        /// </summary>
        public TableTreeFilter(FilterFunctionDelegate filterFunction, bool preserveOriginalOrder = false)
        {
            Flags = (preserveOriginalOrder ? TableTreeFilterFlags.PreserveOriginalOrder : TableTreeFilterFlags.None);
            this.filterFunction = filterFunction;
        }


        // -- Methods --------------------------------------------------------------

        protected override void InitializeForInternalTree(ITableTree<TKey> newInternalTree)
        {
            // A fresh map is made for each newly attached tree, keyed with that tree's generator
            // as comparer and seeded with the root entry under the tree's null key.
            if (newInternalTree != null)
            {
                TKey nullKey;
                nodes = CreateCompatibleDictionary<Node>(newInternalTree.KeyGenerator);
                nullKey = TableModelHelper.GetNullKey<TKey>(newInternalTree);
                nodes.Add(nullKey, new Node(nullKey));
            }

            // With no filter function every node is visible. The whole structure is therefore
            // copied by one traversal that starts below the root, and no filtering is done.
            if (FilterFunction == null)
            {
                ITableTree<TKey> internalTree = InternalTree;
                var visitor = new CopyNodeOrderVisitor(internalTree, this);

                TableTreeHelper.TraverseSubNodes<TKey>(internalTree, internalTree.NullKey, visitor, TraversalMode.VisitEnterLeave);
            }
            else
            {
                base.InitializeForInternalTree(newInternalTree);
            }
        }

        /// <summary>
        /// Drops the map after the base class has detached. Lookups made before a new tree is
        /// attached fail on the null map.
        /// </summary>
        protected override void UninitializeForInternalTree(ITableTree<TKey> oldInternalTree)
        {
            base.UninitializeForInternalTree(oldInternalTree);
            nodes = null;
        }

        /// <summary>
        /// Looks the key up under the read lock. The ArgumentException is thrown only after the
        /// lock is released in finally, so a missing key never leaves the lock held.
        /// </summary>
        protected override Node GetNode(TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                Node node;

                if (nodes.TryGetValue(nodeKey, out node))
                {
                    return node;
                }
            }
            finally
            {
                UnlockReadInternal();
            }

            throw new ArgumentException("InvalidNodeKey");
        }

        /// <summary>
        /// Non-throwing variant of GetNode. The out value is the default value when the key is
        /// absent.
        /// </summary>
        protected override bool TryGetNode(TKey nodeKey, out Node node)
        {
            LockReadInternal();
            try
            {
                return nodes.TryGetValue(nodeKey, out node);
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        /// <summary>
        /// Visibility is decided in this order: keys forced visible during a user change, then the
        /// root key, which is always kept, then the filter delegate. The count lets a filter keep a
        /// parent because of visible descendants. For example, a filter returning
        /// filteredSubNodeCount &gt; 0 keeps a folder that has one matching child.
        /// </summary>
        private bool FilterNode(ITableTree<TKey> tree, TKey nodeKey, uint filteredSubNodeCount)
        {
            if (overrideVisibleNodeKeys.Contains(nodeKey))
            {
                return true;
            }

            if (TableModelHelper.IsNullKey<TKey>(KeyGenerator, nodeKey))
            {
                return true;
            }

            return (filterFunction == null) || filterFunction(tree, nodeKey, filteredSubNodeCount);
        }

        /// <summary>
        /// Resets the view to just the root entry and forgets forced-visible keys. The removal
        /// handler calls it while holding the write lock.
        /// </summary>
        protected void ClearNodes()
        {
            overrideVisibleNodeKeys.Clear();
            nodes.Clear();

            TKey nullKey = TableModelHelper.GetNullKey<TKey>(InternalTree);
            nodes.Add(nullKey, new Node(nullKey));
        }

        public void ClearCache()
        {
        }

        /// <summary>
        /// Applies the results in an order where each step depends on the one before it. New
        /// entries are created first so that later child lists can refer to them. Moved nodes are
        /// detached from their old parent before their parent key is changed. Removed nodes are
        /// announced, detached and dropped. Finally the child lists of the touched parents are
        /// replaced. Events are raised only after the write lock is released.
        /// </summary>
        private void ApplyRefilterResults(RefilterResults refilterResults)
        {
            Dictionary<TKey, object[]> removedNodeValues = null;

            LockWrite();
            try
            {
                // New entries get only their parent link here. Their child lists come from
                // UpdatedSubNodeKeys at the end of this method.
                foreach (KeyValuePair<TKey, TKey> kvp in refilterResults.AddedNodeKeys)
                {
                    nodes.Add(kvp.Key, new Node(kvp.Value));
                }

                // TryGetParentKey reads the entry's current ParentNodeKey. This detaching loop
                // must therefore run before the next loop overwrites that key, or the node would
                // stay listed under its old parent.
                foreach (KeyValuePair<TKey, TKey> kvp in refilterResults.MovedNodeKeys)
                {
                    TKey oldParentNodeKey;
                    Node oldParentNode;

                    if (TryGetParentKey(kvp.Key, out oldParentNodeKey))
                    {
                        if (TryGetNode(oldParentNodeKey, out oldParentNode))
                        {
                            oldParentNode.RemoveSubNode(kvp.Key);
                        }
                    }
                }

                foreach (KeyValuePair<TKey, TKey> kvp in refilterResults.MovedNodeKeys)
                {
                    Node movedNode;

                    if (TryGetNode(kvp.Key, out movedNode))
                    {
                        movedNode.ParentNodeKey = kvp.Value;
                    }
                }

                // Listeners are told before anything changes, so during that event they can still
                // read the nodes that are about to go.
                if (refilterResults.RemovedNodeKeys.Count > 0)
                {
                    EmitNodesWillBeRemoved(refilterResults.RemovedNodeKeys);

                    foreach (TKey removedNodeKey in refilterResults.RemovedNodeKeys)
                    {
                        TKey oldParentNodeKey;
                        Node oldParentNode;

                        // A removed node whose parent entry is already gone is skipped. Either way
                        // its entry is dropped in the next loop.
                        if (TryGetParentKey(removedNodeKey, out oldParentNodeKey) && TryGetNode(oldParentNodeKey, out oldParentNode))
                        {
                            oldParentNode.RemoveSubNode(removedNodeKey);
                        }
                    }

                    removedNodeValues = new Dictionary<TKey, object[]>();

                    foreach (TKey removedNodeKey in refilterResults.RemovedNodeKeys)
                    {
                        object[] values;

                        // Values are read from the internal tree before the entry is dropped, so
                        // that the removed event can report them. If the lookup fails, the stored
                        // value is whatever TryGetValues put in its out parameter.
                        InternalTree.TryGetValues(removedNodeKey, out values);
                        removedNodeValues.Add(removedNodeKey, values);

                        nodes.Remove(removedNodeKey);
                    }
                }

                // Each listed parent gets its complete new child list, in internal tree order as
                // collected by the refilter walk. This also puts added and moved nodes under their
                // new parent.
                foreach (KeyValuePair<TKey, List<TKey>> kvp in refilterResults.UpdatedSubNodeKeys)
                {
                    Node node;

                    if (TryGetNode(kvp.Key, out node))
                    {
                        node.SetChildNodeKeys(kvp.Value);
                    }
                }
            }
            finally
            {
                UnlockWrite();
            }

            // Added, moved and removed events are raised in this fixed order, after the map is
            // consistent and the write lock is released.
            if (refilterResults.AddedNodeKeys.Count > 0)
            {
                EmitNodesAdded(refilterResults.AddedNodeKeys.Keys);
            }

            if (refilterResults.MovedNodeKeys.Count > 0)
            {
                EmitNodesMoved(refilterResults.MovedNodeKeys.Keys);
            }

            if (removedNodeValues != null)
            {
                EmitNodesRemoved(removedNodeValues.Keys, removedNodeValues.Values);
            }
        }

        /// <summary>
        /// Refilters the children of parentNodeKey. Children listed in nodeKeys are evaluated again
        /// recursively. Other children keep their state: they stay only if they were visible
        /// before. nodeKeysToRefilter limits which deeper descendants are evaluated again, and null
        /// means all of them. Each child's outcome is recorded here, while RefilterInternal records
        /// the outcomes of deeper levels.
        /// </summary>
        private void Refilter(TKey parentNodeKey, IEnumerable<TKey> nodeKeys, HashSet<TKey> nodeKeysToRefilter)
        {
            LockReadUpgradeable();
            try
            {
                if (InternalTree != null)
                {
                    InternalTree.LockRead();
                    try
                    {
                        IDictionary<TKey, TKey> addedNodes = CreateCompatibleDictionary<TKey>(KeyGenerator);
                        IDictionary<TKey, TKey> movedNodeKeys = CreateCompatibleDictionary<TKey>(KeyGenerator);
                        HashSet<TKey> remainingNodeKeys = new HashSet<TKey>(KeyGenerator);
                        HashSet<TKey> removedNodeKeys = new HashSet<TKey>(KeyGenerator);
                        IDictionary<TKey, List<TKey>> updatedNodeIndices = CreateCompatibleDictionary<List<TKey>>(KeyGenerator);
                        List<TKey> remainingNodeKeyList = new List<TKey>();

                        // Snapshot of the parent's children as the view shows them now. It decides
                        // whether a child outside nodeKeys is kept.
                        HashSet<TKey> oldNodeKeys = new HashSet<TKey>(EnumerateKeys(parentNodeKey), KeyGenerator);
                        HashSet<TKey> newNodeKeys = new HashSet<TKey>(nodeKeys);

                        // Keys forced visible by an earlier user change lose that status on every
                        // refilter pass. They are cleared before any FilterNode call below and so
                        // have no effect in this pass.
                        if (overrideVisibleNodeKeys.Count > 0)
                        {
                            LockWrite();
                            try
                            {
                                overrideVisibleNodeKeys.Clear();
                            }
                            finally
                            {
                                UnlockWrite();
                            }
                        }

                        // Walks the internal tree's children so that the rebuilt child list
                        // follows the internal order. A key that is visible here but no longer a
                        // child in the internal tree is left out of the new list.
                        foreach (TKey oldNodeKey in InternalTree.EnumerateKeys(parentNodeKey))
                        {
                            RefilterResult refilterResult;

                            if (newNodeKeys.Contains(oldNodeKey))
                            {
                                refilterResult = RefilterInternal(parentNodeKey, oldNodeKey, nodeKeysToRefilter, addedNodes, remainingNodeKeys, movedNodeKeys, removedNodeKeys, updatedNodeIndices);

                                switch (refilterResult)
                                {
                                    case RefilterResult.Added:
                                        {
                                            // The child had no entry before and now passes the
                                            // filter. It becomes a new entry under parentNodeKey.
                                            addedNodes.Add(oldNodeKey, parentNodeKey);
                                            remainingNodeKeyList.Add(oldNodeKey);

                                            break;
                                        }

                                    case RefilterResult.RemainingVisible:
                                        {
                                            remainingNodeKeys.Add(oldNodeKey);
                                            remainingNodeKeyList.Add(oldNodeKey);

                                            break;
                                        }

                                    case RefilterResult.Moved:
                                        {
                                            // The child stays visible, but its stored parent
                                            // differs from its parent in the internal tree, so
                                            // ApplyRefilterResults re-attaches it under
                                            // parentNodeKey.
                                            movedNodeKeys.Add(oldNodeKey, parentNodeKey);
                                            remainingNodeKeyList.Add(oldNodeKey);

                                            break;
                                        }

                                    case RefilterResult.Removed:
                                        {
                                            // A child that is removed is not put in
                                            // remainingNodeKeyList, so it drops out of the
                                            // parent's new child list. A RemainingInvisible result
                                            // matches no case and is ignored.
                                            removedNodeKeys.Add(oldNodeKey);

                                            break;
                                        }
                                }
                            }
                            else if (oldNodeKeys.Contains(oldNodeKey))
                            {
                                remainingNodeKeys.Add(oldNodeKey);
                                remainingNodeKeyList.Add(oldNodeKey);
                            }
                        }

                        // The parent's new child list holds exactly the added, still-visible and
                        // moved children, in internal order.
                        updatedNodeIndices.Add(parentNodeKey, remainingNodeKeyList);

                        RefilterResults refilterResults =
                            new RefilterResults(
                                addedNodes,
                                movedNodeKeys,
                                remainingNodeKeys,
                                removedNodeKeys,
                                updatedNodeIndices);

                        ApplyRefilterResults(refilterResults);
                    }
                    finally
                    {
                        InternalTree.UnlockRead();
                    }
                }
            }
            finally
            {
                UnlockReadUpgradeable();
            }
        }

        /// <summary>
        /// Outcome of refiltering one node against its current state in the view. Added means it
        /// had no entry and now passes. RemainingVisible means it had an entry, passes, and keeps
        /// its parent. RemainingInvisible means it had no entry and still fails. Moved means it
        /// passes but its stored parent differs from its internal parent. Removed means it had an
        /// entry and now fails.
        /// </summary>
        enum RefilterResult
        {
            Added,
            RemainingVisible,
            RemainingInvisible,
            Moved,
            Removed
        }

        /// <summary>
        /// Returns the outcome for nodeKey and merges the outcomes of its descendants into the
        /// caller's collections, but only when nodeKey itself stays visible. Sub results are first
        /// collected in local collections and merged afterwards, because the node's own verdict
        /// depends on how many children survived and is only known after the children have been
        /// handled.
        /// </summary>
        private RefilterResult RefilterInternal(TKey parentNodeKey, TKey nodeKey, HashSet<TKey> nodeKeysToRefilter, IDictionary<TKey, TKey> addedNodes, HashSet<TKey> remainingNodeKeys, IDictionary<TKey, TKey> movedNodeKeys, HashSet<TKey> removedNodeKeys, IDictionary<TKey, List<TKey>> updatedSubNodeKeys)
        {
            List<TKey> remainingNodeKeyList;
            Node node;

            if (TryGetNode(nodeKey, out node))
            {
                IDictionary<TKey, TKey> addedNodes2 = new Dictionary<TKey, TKey>(KeyGenerator);
                HashSet<TKey> remainingNodeKeys2 = new HashSet<TKey>(KeyGenerator);
                HashSet<TKey> removedNodeKeys2 = new HashSet<TKey>(KeyGenerator);
                IDictionary<TKey, TKey> movedNodeKeys2 = new Dictionary<TKey, TKey>(KeyGenerator);

                // The node counts as moved when its stored view parent is not the parent key the
                // walk reached it from in the internal tree.
                bool wasMovedBefore = (KeyGenerator.Equals(node.ParentNodeKey, parentNodeKey) == false);

                remainingNodeKeyList = new List<TKey>();

                // Children visible before this pass. They decide whether a child outside
                // nodeKeysToRefilter is kept without being evaluated again.
                HashSet<TKey> oldNodeKeys2 = new HashSet<TKey>(node.EnumerateChildKeys(), KeyGenerator);

                foreach (TKey subNodeKey in InternalTree.EnumerateKeys(nodeKey))
                {
                    bool isModifiedOrNew = true;

                    // With a restriction set, only listed children are evaluated again. The others
                    // keep their previous visibility unchanged.
                    if (nodeKeysToRefilter != null)
                    {
                        isModifiedOrNew = nodeKeysToRefilter.Contains(subNodeKey);
                    }

                    if (isModifiedOrNew)
                    {
                        RefilterResult refilterResult = RefilterInternal(nodeKey, subNodeKey, nodeKeysToRefilter, addedNodes2, remainingNodeKeys2, movedNodeKeys2, removedNodeKeys2, updatedSubNodeKeys);

                        switch (refilterResult)
                        {
                            case RefilterResult.RemainingInvisible:
                                {
                                    // Nothing to do
                                    break;
                                }

                            case RefilterResult.Added:
                                {
                                    // The parent records the child's outcome, while the child's
                                    // recursive call recorded the grandchildren's outcomes. So
                                    // each key lands in exactly one collection, at the level of
                                    // its parent.
                                    addedNodes2.Add(subNodeKey, nodeKey);
                                    remainingNodeKeyList.Add(subNodeKey);

                                    break;
                                }

                            case RefilterResult.RemainingVisible:
                                {
                                    remainingNodeKeys2.Add(subNodeKey);
                                    remainingNodeKeyList.Add(subNodeKey);

                                    break;
                                }

                            case RefilterResult.Moved:
                                {
                                    movedNodeKeys2.Add(subNodeKey, nodeKey);
                                    remainingNodeKeyList.Add(subNodeKey);

                                    break;
                                }

                            case RefilterResult.Removed:
                                {
                                    removedNodeKeys2.Add(subNodeKey);
                                    // Nothing else to be done

                                    break;
                                }

                            default:
                                {
                                    // RefilterInternal returns only the five enum values, so this
                                    // branch would only run if the enum gained a member without a
                                    // case here.
                                    throw new Exception(string.Format("Invalid RefilterResult '{0}'", refilterResult));
                                }
                        }
                    }
                    else if (oldNodeKeys2.Contains(subNodeKey))
                    {
                        remainingNodeKeys2.Add(subNodeKey);
                        remainingNodeKeyList.Add(subNodeKey);
                    }
                }

                // Number of children that stay visible. For example, with children B (now fails),
                // C (still visible) and D (new and passing), remainingNodeKeyList is [C, D] and
                // the filter receives 2.
                uint oldVisibleSubNodeCount = (uint)remainingNodeKeyList.Count;

                // On success the local sub results become part of the caller's results, and the
                // node's ordered child list is recorded so that ApplyRefilterResults can replace
                // it.
                if (FilterNode(InternalTree, nodeKey, oldVisibleSubNodeCount))
                {
                    DictionaryHelper.AddRange(addedNodes, addedNodes2);
                    HashSetHelper.AddRange(remainingNodeKeys, remainingNodeKeys2);
                    DictionaryHelper.AddRange(movedNodeKeys, movedNodeKeys2);
                    HashSetHelper.AddRange(removedNodeKeys, removedNodeKeys2);

                    if (updatedSubNodeKeys != null)
                    {
                        updatedSubNodeKeys.Add(nodeKey, remainingNodeKeyList);
                    }

                    if (wasMovedBefore == false)
                    {
                        return RefilterResult.RemainingVisible;
                    }
                    else
                    {
                        return RefilterResult.Moved;
                    }
                }

                // The node itself fails, so its whole visible sub tree goes too. Kept, moved and
                // already-removed descendants all become removed. Descendants that were about to
                // be added are simply dropped, because they never got an entry.
                HashSetHelper.AddRange(removedNodeKeys, remainingNodeKeys2);
                HashSetHelper.AddRange(removedNodeKeys, movedNodeKeys2.Keys);
                HashSetHelper.AddRange(removedNodeKeys, removedNodeKeys2);

                return RefilterResult.Removed;
            }
            else
            {
                // The node has no entry yet, so all of its children are evaluated without regard
                // to nodeKeysToRefilter, since none of them could have been listed under it
                // before.
                IDictionary<TKey, TKey> addedNodes2 = new Dictionary<TKey, TKey>(KeyGenerator);
                HashSet<TKey> remainingNodeKeys2 = new HashSet<TKey>(KeyGenerator);
                IDictionary<TKey, TKey> movedNodeKeys2 = new Dictionary<TKey, TKey>(KeyGenerator);
                HashSet<TKey> removedNodeKeys2 = new HashSet<TKey>(KeyGenerator);

                remainingNodeKeyList = new List<TKey>();

                foreach (TKey subNodeKey in InternalTree.EnumerateKeys(nodeKey))
                {
                    RefilterResult refilterResult = RefilterInternal(nodeKey, subNodeKey, nodeKeysToRefilter, addedNodes2, remainingNodeKeys2, movedNodeKeys2, removedNodeKeys2, updatedSubNodeKeys);

                    switch (refilterResult)
                    {
                        case RefilterResult.Added:
                            {
                                addedNodes2.Add(subNodeKey, nodeKey);
                                remainingNodeKeyList.Add(subNodeKey);

                                break;
                            }

                        case RefilterResult.RemainingVisible:
                            {
                                // A child can only stay visible under the same parent if that
                                // parent already had an entry. Reaching this case means the view
                                // and the internal tree disagree.
                                throw new Exception("RefilterResult.RemainingVisible isn't possible for the sub node of a node, that wasn't visible before");
                            }

                        case RefilterResult.Moved:
                            {
                                movedNodeKeys2.Add(subNodeKey, nodeKey);
                                remainingNodeKeyList.Add(subNodeKey);

                                break;
                            }

                        case RefilterResult.Removed:
                            {
                                throw new Exception("RefilterResult.Removed isn't possible for the sub node of a node, that wasn't visible before");
                            }
                    }
                }

                // For example, if two of three children pass or are moved here, the filter is
                // asked about this node with a count of 2. If it then fails, those children do not
                // appear.
                uint remainingVisibleSubNodeCount = (uint)remainingNodeKeyList.Count;

                // The new node is kept only if the filter accepts it. Its added and moved
                // descendants are then merged into the caller's results and its child list is
                // recorded.
                if (FilterNode(InternalTree, nodeKey, remainingVisibleSubNodeCount))
                {
                    DictionaryHelper.AddRange(addedNodes, addedNodes2);
                    DictionaryHelper.AddRange(movedNodeKeys, movedNodeKeys2);

                    if (updatedSubNodeKeys != null)
                    {
                        updatedSubNodeKeys.Add(nodeKey, remainingNodeKeyList);
                    }

                    return RefilterResult.Added;
                }

                // The node stays hidden. The collected added children are dropped together with
                // it.
                return RefilterResult.RemainingInvisible;
            }
        }

        /// <summary>
        /// The change type is not used. Every condition change leads to a full refilter from the
        /// root.
        /// </summary>
        public void Refilter(FilterConditionChangeType conditionChangeType)
        {
            Refilter();
        }

        /// <summary>
        /// Full refilter: every top-level key of the internal tree is evaluated again, and a null
        /// restriction means their whole sub trees are too. The keys are copied to an array while
        /// the internal tree is read-locked.
        /// </summary>
        public void Refilter()
        {
            LockReadUpgradeable();
            try
            {
                if (InternalTree != null)
                {
                    InternalTree.LockRead();
                    try
                    {
                        TKey[] nodeKeys = InternalTree.EnumerateKeys(InternalTree.NullKey).ToArray();
                        Refilter(NullKey, nodeKeys, null);
                    }
                    finally
                    {
                        InternalTree.UnlockRead();
                    }
                }
            }
            finally
            {
                UnlockReadUpgradeable();
            }
        }

        /// <summary>
        /// Adds the newly reported nodes that pass the filter, together with any hidden ancestors
        /// they need, and inserts each at the index that matches its position in the internal tree.
        /// Work is done under the write lock, and the added event is raised after release with
        /// ancestors listed before the nodes below them.
        /// </summary>
        protected override void OnInternalTreeNodesAdded(object tree, TableModelNodeEventArgs<TKey> e)
        {
            List<TKey> simplyAddedNodeKeys = new List<TKey>();
            HashSet<TKey> parentNodeKeysReordered = new HashSet<TKey>();

            LockWrite();
            try
            {
                foreach (TKey nodeKey in e.EnumerateNodeKeys())
                {
                    // Keys that already have an entry are skipped. A key can already be present
                    // because it was created here as an ancestor of an earlier key in the same
                    // event.
                    if (nodes.ContainsKey(nodeKey) == false)
                    {
                        // Inside a user modification the new node is forced visible, so that a row
                        // the user just inserted is not hidden by the filter at once.
                        if (UserModificationDepth > 0)
                        {
                            overrideVisibleNodeKeys.Add(nodeKey);
                        }

                        TKey parentNodeKey;
                        bool hasParentNode = InternalTree.TryGetParentKey(nodeKey, out parentNodeKey);

                        // A node that has just been added has no visible children yet, so the
                        // filter is asked with a count of 0.
                        if (FilterNode(InternalTree, nodeKey, 0))
                        {
                            if (hasParentNode)
                            {
                                // Create virtual parent nodes if needed

                                List<TKey> createParentNodeKeys = new List<TKey>();
                                TKey currentNodeKey = nodeKey;

                                // Climbs the internal tree until an ancestor already has an entry,
                                // collecting the hidden ones from the bottom up. For example, for
                                // Root > A > B > N with only the root visible, the list becomes
                                // [B, A].
                                while (InternalTree.TryGetParentKey(currentNodeKey, out parentNodeKey))
                                {
                                    if (nodes.ContainsKey(parentNodeKey))
                                    {
                                        break;
                                    }

                                    createParentNodeKeys.Add(parentNodeKey);
                                    currentNodeKey = parentNodeKey;
                                }

                                Node lastParentNode = nodes[parentNodeKey];

                                int countCreatedParentNodes = createParentNodeKeys.Count;

                                if (countCreatedParentNodes > 0)
                                {
                                    // Creates the missing ancestors from the top down so that each
                                    // one hangs under the entry made just before it. With [B, A]
                                    // this makes A under the root, then B under A, and N is later
                                    // placed under B.
                                    for (int idx = countCreatedParentNodes - 1; idx >= 0; idx--)
                                    {
                                        TKey createParentNodeKey = createParentNodeKeys[idx];
                                        Node newParentNode = new Node(parentNodeKey);

                                        nodes.Add(createParentNodeKey, newParentNode);
                                        lastParentNode.AddSubNode(createParentNodeKey);
                                        // Every parent that received a new child is recorded, so
                                        // that the ordering pass below can rebuild its child list.
                                        parentNodeKeysReordered.Add(parentNodeKey);
                                        simplyAddedNodeKeys.Add(createParentNodeKey);

                                        lastParentNode = newParentNode;
                                        parentNodeKey = createParentNodeKey;
                                    }
                                }

                                Node newNode = new Node(parentNodeKey);
                                nodes.Add(nodeKey, newNode);

                                // Find correct node index of added node
                                int insertIndex = -1;
                                bool found = false;
                                // Walks the parent's visible children and its internal children
                                // side by side. For each visible child, the internal list is
                                // advanced until it meets either that child or the new node. For
                                // example, with internal order [X, N, Y] and visible [X, Y], X
                                // matches at index 0 and N is met while looking for Y, so N is
                                // inserted at index 1.
                                using (IEnumerator<TKey> existingNodeKeyEnumerator = InternalTree.EnumerateKeys(parentNodeKey).GetEnumerator())
                                using (IEnumerator<TKey> nodeKeyEnumerator = lastParentNode.EnumerateChildKeys().GetEnumerator())
                                {
                                    while (nodeKeyEnumerator.MoveNext())
                                    {
                                        insertIndex++;

                                        TKey originalNodeKey = nodeKeyEnumerator.Current;

                                        while (existingNodeKeyEnumerator.MoveNext())
                                        {
                                            TKey existingNodeKey = existingNodeKeyEnumerator.Current;

                                            if (KeyGenerator.Equals(originalNodeKey, existingNodeKey))
                                            {
                                                break;
                                            }

                                            if (KeyGenerator.Equals(nodeKey, existingNodeKey))
                                            {
                                                found = true;
                                                break;
                                            }
                                        }

                                        if (found)
                                        {
                                            break;
                                        }
                                    }
                                }

                                // An index of -1 appends: the parent had no visible children, or
                                // the node comes after all of them.
                                lastParentNode.InsertSubNode(found ? insertIndex : -1, nodeKey);

                                parentNodeKeysReordered.Add(parentNodeKey);
                                simplyAddedNodeKeys.Add(nodeKey);
                            }
                        }
                    }
                }

                // Rebuilds each touched parent's child list in internal tree order, keeping only
                // keys that were its children before, so the visible order matches the internal
                // order.
                if (Flags.HasFlag(TableTreeFilterFlags.PreserveOriginalOrder))
                {
                    foreach (TKey parentNodeKey in parentNodeKeysReordered)
                    {
                        Node parentNode = GetNode(parentNodeKey);
                        HashSet<TKey> previousSubNodeKeys = new HashSet<TKey>(parentNode.EnumerateChildKeys());
                        
                        parentNode.Clear();

                        foreach (TKey subNodeKey in InternalTree.EnumerateKeys(parentNodeKey))
                        {
                            if (previousSubNodeKeys.Contains(subNodeKey))
                            {
                                parentNode.AddSubNode(subNodeKey);
                            }
                        }
                    }
                }
            }
            finally
            {
                UnlockWrite();
            }

            if (simplyAddedNodeKeys.Count > 0)
            {
                OnNodesAdded(simplyAddedNodeKeys);
            }
        }

        /// <summary>
        /// Only modified keys that are visible here are passed on. Visibility is not re-evaluated
        /// here, so a modified row that no longer matches stays until the next Refilter.
        /// </summary>
        protected override void OnInternalTreeNodesModified(object tree, TableModelNodeEventArgs<TKey> e)
        {
            List<TKey> modifiedNodeKeys = new List<TKey>();

            LockReadInternal();
            try
            {
                // Inside a user modification the changed rows are also forced visible, and
                // FilterNode keeps reporting them as visible until the next refilter pass clears
                // that set.
                if (UserModificationDepth > 0)
                {
                    foreach (TKey nodeKey in e.EnumerateNodeKeys())
                    {
                        if (nodes.ContainsKey(nodeKey))
                        {
                            modifiedNodeKeys.Add(nodeKey);

                            overrideVisibleNodeKeys.Add(nodeKey);
                        }
                    }
                }
                else
                {
                    foreach (TKey nodeKey in e.EnumerateNodeKeys())
                    {
                        if (nodes.ContainsKey(nodeKey))
                        {
                            modifiedNodeKeys.Add(nodeKey);
                        }
                    }
                }
            }
            finally
            {
                UnlockReadInternal();
            }

            if (modifiedNodeKeys.Count > 0)
            {
                OnNodesModified(modifiedNodeKeys);
            }
        }

        /// <summary>
        /// Passes the internal tree's removals on for the nodes that are visible here, together
        /// with the values the event carried. Entries are dropped under the write lock, and the
        /// event is raised after release.
        /// </summary>
        protected override void OnInternalTreeNodesRemoved(object tree, TableModelNodesRemovedEventArgs<TKey> e)
        {
            List<TKey> nodeKeys = new List<TKey>();
            List<object[]> allValues = new List<object[]>();

            // Clears the whole view; only the root entry is put back.
            if (e.AllNodesRemoved)
            {
                LockWrite();
                try
                {
                    // Keeps each value aligned with its key by position in the event.
                    uint index = 0;

                    foreach (TKey nodeKey in e.EnumerateNodeKeys())
                    {
                        nodeKeys.Add(nodeKey);
                        allValues.Add(e.GetValue(index));
                        index++;
                    }

                    ClearNodes();
                }
                finally
                {
                    UnlockWrite();
                }

                if (nodeKeys.Count > 0)
                {
                    OnNodesRemoved(e.EnumerateNodeKeys(), e.EnumerateValues());
                }

                return;
            }

            LockWrite();
            try
            {
                // Go through all removed nodes and see whether the removed node was visible or not.
                // If it was visible remove it.

                foreach (Tuple<TKey, object[]> nodeKeyValues in EnumeratorHelper.EnumerateTuples("Node key", e.EnumerateNodeKeys(), "node values", e.EnumerateValues()))
                {
                    TKey removedNodeKey = nodeKeyValues.Item1;
                    Node removedNode;

                    if (nodes.TryGetValue(removedNodeKey, out removedNode))
                    {
                        TKey parentNodeKey = removedNode.ParentNodeKey;

                        // A parent that was itself removed earlier in this same event is skipped,
                        // since its entry is dropped anyway. The check only covers parents that
                        // came before the child in the event's order.
                        if (nodeKeys.Contains(parentNodeKey) == false)
                        {
                            GetNode(parentNodeKey).RemoveSubNode(removedNodeKey);
                        }

                        nodeKeys.Add(removedNodeKey);
                        allValues.Add(nodeKeyValues.Item2);
                    }
                }

                // Entries are dropped only after the loop, so that the parent lookups above still
                // find entries for removed parents.
                foreach (TKey nodeKey in nodeKeys)
                {
                    nodes.Remove(nodeKey);
                }
            }
            finally
            {
                UnlockWrite();
            }

            if (nodeKeys.Count > 0)
            {
                OnNodesRemoved(nodeKeys, allValues);
            }
        }

        /// <summary>
        /// Forwards the pending removal only for keys visible here. Keys the view never showed are
        /// not announced.
        /// </summary>
        protected override void OnInternalTreeNodesWillBeRemoved(object tree, TableModelNodeEventArgs<TKey> e)
        {
            List<TKey> nodeKeys = new List<TKey>();

            LockReadInternal();
            try
            {
                foreach (TKey nodeKey in e.EnumerateNodeKeys())
                {
                    if (nodes.ContainsKey(nodeKey))
                    {
                        nodeKeys.Add(nodeKey);
                    }
                }
            }
            finally
            {
                UnlockReadInternal();
            }

            if (nodeKeys.Count > 0)
            {
                OnNodesWillBeRemoved(nodeKeys);
            }
        }

        /// <summary>
        /// Handles reorders under the upgradeable read lock and upgrades to write only when the
        /// order is actually applied. Parents that are not in the view are ignored.
        /// </summary>
        protected override void OnInternalTreeNodesReordered(object sender, TableTreeNodesReorderedEventArgs<TKey> e)
        {
            LockReadUpgradeable();
            try
            {
                foreach (TKey parentNodeKey in e.EnumerateParentNodeKeys())
                {
                    if (nodes.ContainsKey(parentNodeKey))
                    {
                        // The new internal order, restricted to children visible here, becomes the
                        // view's child order. Without the flag, the view keeps its existing order,
                        // although the base handler still runs.
                        if (Flags.HasFlag(TableTreeFilterFlags.PreserveOriginalOrder))
                        {
                            TKey[] oldNodeKeys =
                                e.EnumerateOrderedSubNodeKeys(parentNodeKey, InternalTree)
                                    .Where(nodes.ContainsKey)
                                    .ToArray();

                            LockWrite();
                            try
                            {
                                SetSubNodeOrder(parentNodeKey, oldNodeKeys);
                            }
                            finally
                            {
                                UnlockWrite();
                            }
                        }

                        // Called once for each reordered parent that is in the view, each time
                        // with the whole event.
                        base.OnInternalTreeNodesReordered(sender, e);
                    }
                }
            }
            finally
            {
                UnlockReadUpgradeable();
            }
        }

        /// <summary>
        /// Handles moves inside the internal tree. It collects the top-most affected ancestors of
        /// the old and new locations, refilters only those branches with the visited keys as the
        /// restriction set, and then reports which visible nodes changed parent or order. The
        /// visited set stops paths shared by several moved nodes from being walked twice.
        /// </summary>
        protected override void OnInternalTreeNodesMoved(object sender, TableModelNodeEventArgs<TKey> e)
        {
            LockReadUpgradeable();
            try
            {
                if (InternalTree != null)
                {
                    InternalTree.LockRead();
                    try
                    {
                        ITableTree<TKey> internalTree = (ITableTree<TKey>)sender;

                        HashSet<TKey> visited = new HashSet<TKey>(KeyGenerator);
                        HashSet<TKey> removedNodeKeys = new HashSet<TKey>(KeyGenerator);
                        HashSet<TKey> refilterParentNodeKeys = new HashSet<TKey>(KeyGenerator);
                        HashSet<TKey> movedNodeKeys = new HashSet<TKey>(KeyGenerator);
                        HashSet<TKey> sourceParentNodeKeysAffected = new HashSet<TKey>(KeyGenerator);

                        foreach (TKey movedNodeKey in e.EnumerateNodeKeys())
                        {
                            if (visited.Add(movedNodeKey))
                            {
                                TKey destinationParentNodeKey;

                                // A negative index means the internal tree no longer knows the
                                // key. That key is logged and skipped, not processed.
                                if (internalTree.GetChildIndex(movedNodeKey, out destinationParentNodeKey) < 0)
                                {
                                    Logger.Error("TableTreeFilter: The internal tree sent a moved-event with an invalid node id");
                                    continue;
                                }

                                TKey commonParentNodeKey = KeyGenerator.NullKey;

                                Node node;

                                // If the moved node is part of this tree, check whether its parent node changed
                                if (TryGetNode(movedNodeKey, out node))
                                {
                                    TKey sourceParentNodeKey = node.ParentNodeKey;

                                    // A changed parent is collected separately from a reorder
                                    // under the same parent. The two sets are reported by
                                    // different events after the refilter.
                                    if (KeyGenerator.Equals(sourceParentNodeKey, destinationParentNodeKey) == false)
                                    {
                                        removedNodeKeys.Add(movedNodeKey);
                                    }
                                    else
                                    {
                                        sourceParentNodeKeysAffected.Add(sourceParentNodeKey);
                                        movedNodeKeys.Add(movedNodeKey);
                                    }

                                    // If the moved node was also part of the source tree, refilter it, 
                                    // since the source tree is accessing the node values over the sender interface, 
                                    // and might contain index changes, that need to be propagated
                                    foreach (TKey nodeKey in EnumerateNodeKeysFromNodeToRootInternal(sourceParentNodeKey))
                                    {
                                        if (visited.Add(nodeKey) == false)
                                        {
                                            break;
                                        }

                                        commonParentNodeKey = nodeKey;
                                    }

                                    // If the old parent was the root, or its path had already been
                                    // walked, no branch is added for the old location.
                                    if (TableModelHelper.IsNullKey<TKey>(KeyGenerator, commonParentNodeKey) == false)
                                    {
                                        refilterParentNodeKeys.Add(commonParentNodeKey);
                                    }
                                }

                                commonParentNodeKey = movedNodeKey;

                                // Find the common parent node key and refilter it, because existing sub nodes might have indices
                                // that changed because of the moving
                                foreach (TKey nodeKey in TableTreeHelper.EnumerateKeysFromNodeToRoot<TKey>(InternalTree, destinationParentNodeKey))
                                {
                                    if (visited.Add(nodeKey) == false)
                                    {
                                        commonParentNodeKey = NullKey;
                                        break;
                                    }

                                    commonParentNodeKey = nodeKey;
                                }

                                if (TableModelHelper.IsNullKey<TKey>(KeyGenerator, commonParentNodeKey) == false)
                                {
                                    refilterParentNodeKeys.Add(commonParentNodeKey);
                                }
                            }
                        }

                        // Refilters only the collected top-level branches. Passing visited as the
                        // restriction makes RefilterInternal evaluate again only the nodes on the
                        // walked paths and the moved nodes, while other visible children are kept
                        // as they are.
                        Refilter(NullKey, refilterParentNodeKeys, visited);

                        if (removedNodeKeys.Count > 0)
                        {
                            EmitNodesMoved(removedNodeKeys);
                        }

                        if (sourceParentNodeKeysAffected.Count > 0)
                        {
                            foreach (TKey sourceParentNodeKey in sourceParentNodeKeysAffected)
                            {
                                EmitNodesReordered(sourceParentNodeKey, null);
                            }
                        }

                        if (movedNodeKeys.Count > 0)
                        {
                            EmitNodesMoved(movedNodeKeys);
                        }
                    }
                    finally
                    {
                        InternalTree.UnlockRead();
                    }
                }
            }
            finally
            {
                UnlockReadUpgradeable();
            }
        }

        /// <summary>
        /// This is an iterator, so the read lock is taken on the first MoveNext and held until the
        /// enumeration ends or is disposed. A missing parent key raises ArgumentException on first
        /// enumeration, not when the method is called.
        /// </summary>
        public override IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey)
        {            
            LockReadInternal();
            try
            {
                Node parentNode;

                if (nodes.TryGetValue(parentNodeKey, out parentNode))
                {
                    foreach (TKey nodeKey in parentNode.EnumerateChildKeys())
                    {
                        yield return nodeKey;
                    }

                    yield break;
                }
            }
            finally
            {
                UnlockReadInternal();
            }

            throw new ArgumentException("Invalid node key");
        }

        /// <summary>
        /// Same as EnumerateKeys above, but the child order can be reversed. The lock is held
        /// during enumeration in the same way.
        /// </summary>
        public override IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey, bool reverse)
        {
            LockReadInternal();
            try
            {
                Node parentNode;

                if (nodes.TryGetValue(parentNodeKey, out parentNode))
                {
                    foreach (TKey nodeKey in parentNode.EnumerateChildKeys(reverse))
                    {
                        yield return nodeKey;
                    }

                    yield break;
                }
            }
            finally
            {
                UnlockReadInternal();
            }

            throw new ArgumentException("Invalid node key");
        }

        /// <summary>
        /// Yields one value per visible child of the parent, in view order. A null stands in for
        /// any child the internal tree has no value for in that column, so the output stays aligned
        /// with EnumerateKeys. An unknown parent yields nothing.
        /// </summary>
        public override IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex)
        {
            LockReadInternal();
            try
            {
                if (columnIndex < ColumnCount)
                {
                    Node parentNode;

                    if (nodes.TryGetValue(parentNodeKey, out parentNode))
                    {
                        foreach (TKey nodeKey in parentNode.EnumerateChildKeys())
                        {
                            object nodeValue;

                            if (InternalTree.TryGetValue(nodeKey, columnIndex, out nodeValue))
                            {
                                yield return nodeValue;
                            }
                            else
                            {
                                yield return null;
                            }
                        }

                        yield break;
                    }
                }
                else
                {
                    // The column index is checked against ColumnCount before any lookup. The
                    // exception surfaces on first enumeration, because this is an iterator.
                    throw new ArgumentOutOfRangeException("columnIndex");
                }
            }
            finally
            {
                UnlockReadInternal();
            }
        }


        /// <summary>
        /// True only for keys with an entry in the view, including the root entry.
        /// </summary>
        public override bool ContainsKey(TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                return nodes.ContainsKey(nodeKey);
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        public override uint GetChildCount(TKey parentNodeKey)
        {
            LockReadInternal();
            try
            {
                // GetNode throws ArgumentException for a parent that has no entry, instead of
                // returning 0.
                return GetNode(parentNodeKey).SubNodeCount;
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        /// <summary>
        /// Returns -1 when the parent is not in the view. Otherwise the result is whatever the
        /// parent's sub node lookup returns.
        /// </summary>
        public override int GetChildIndex(TKey parentNodeKey, TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                Node parentNode;

                if (TryGetNode(parentNodeKey, out parentNode))
                {
                    return parentNode.GetSubNodeIndex(nodeKey);
                }

                return -1;
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        public override int GetChildIndex(TKey nodeKey, out TKey parentNodeKey)
        {
            LockReadInternal();
            try
            {
                // TryGetParentKey fails only for the null key, which gives -1. A non-null key that
                // is not in the view makes GetNode throw inside it.
                if (TryGetParentKey(nodeKey, out parentNodeKey))
                {
                    Node parentNode = GetNode(parentNodeKey);
                    return parentNode.GetSubNodeIndex(nodeKey);
                }

                return -1;
            }
            finally
            {
                UnlockReadInternal();
            }
        }


        /// <summary>
        /// Values come straight from the internal tree. Visibility in this view is not checked.
        /// </summary>
        public override bool TryGetValue(TKey nodeKey, uint columnIndex, out object value)
        {
            return InternalTree.TryGetValue(nodeKey, columnIndex, out value);
        }

        public override bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value)
        {
            return InternalTree.TryGetValue(nodeKey, columnIndex, out value);
        }

        public override bool TryGetValues(TKey nodeKey, out object[] values)
        {
            return InternalTree.TryGetValues(nodeKey, out values);
        }

        public override object GetValue(TKey nodeKey, uint columnIndex)
        {
            return InternalTree.GetValue(nodeKey, columnIndex);
        }

        public override object[] GetValues(TKey nodeKey)
        {
            return InternalTree.GetValues(nodeKey);
        }


        /// <summary>
        /// Index into the root's visible children, not into the internal tree's top level.
        /// </summary>
        public override bool GetNodeKeyAtIndex(uint index, out TKey nodeKey)
        {
            return TryGetNodeKeyAtIndex(NullKey, index, out nodeKey);
        }

        public override bool TryGetNodeKeyAtIndex(TKey parentNodeKey, uint index, out TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                // A missing parent throws. An index at or beyond the child count returns false
                // with a default key.
                Node parentNode = GetNode(parentNodeKey);

                if (parentNode.SubNodeCount > index)
                {
                    nodeKey = parentNode.GetSubNodeKey(index);
                    return true;
                }

                nodeKey = default(TKey);

                return false;
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        public override bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey)
        {
            return InternalTree.GetNodeKey(value, columnIndex, out nodeKey);
        }


        /// <summary>
        /// The parent is the view's parent. This can differ from the internal tree's parent until a
        /// refilter moves the node.
        /// </summary>
        public override TKey GetParentKey(TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                Node node = GetNode(nodeKey);
                return node.ParentNodeKey;
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        public override bool TryGetParentKey(TKey nodeKey, out TKey parentKey)
        {
            LockReadInternal();
            try
            {
                // The root has no parent, so it reports false and the null key. Any other key must
                // be in the view, or GetNode throws.
                if (!TableModelHelper.IsNullKey<TKey>(KeyGenerator, nodeKey))
                {
                    Node node = GetNode(nodeKey);
                    parentKey = node.ParentNodeKey;

                    return true;
                }

                parentKey = NullKey;
                return false;
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        /// <summary>
        /// Compares with the first visible child of the node's view parent. A parent with no
        /// children gives false.
        /// </summary>
        public override bool IsFirstNode(TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                TKey parentNodeKey = GetParentKey(nodeKey);
                Node parentNode = GetNode(parentNodeKey);

                if (parentNode.SubNodeCount > 0)
                {
                    TKey firstSubNodeKey = parentNode.GetSubNodeKey(0);
                    return firstSubNodeKey.Equals(nodeKey);
                }

                return false;
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        /// <summary>
        /// Same as IsFirstNode but uses the last visible child, at SubNodeCount - 1.
        /// </summary>
        public override bool IsLastNode(TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                TKey parentNodeKey = GetParentKey(nodeKey);
                Node parentNode = GetNode(parentNodeKey);

                if (parentNode.SubNodeCount > 0)
                {
                    TKey lastSubNodeKey = parentNode.GetSubNodeKey(parentNode.SubNodeCount - 1);
                    return lastSubNodeKey.Equals(nodeKey);
                }

                return false;
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        /// <summary>
        /// Pre-order successor in the view. It returns the first child if there is one, otherwise
        /// the next sibling, otherwise the next sibling of the nearest ancestor that has one. At
        /// the end of the tree it returns false with the null key.
        /// </summary>
        public override bool TryGetNextKey(TKey referenceKey, out TKey nextKey)
        {
            LockReadInternal();
            try
            {
                Node node = GetNode(referenceKey);

                if (node.SubNodeCount > 0)
                {
                    nextKey = node.GetSubNodeKey(0);
                    return true;
                }

                TKey nextSiblingKey;

                if (TableTreeHelper.GetNextSiblingKey(this, referenceKey, out nextSiblingKey))
                {
                    nextKey = nextSiblingKey;
                    return true;
                }

                TKey parentNodeKey = GetParentKey(referenceKey);

                // Climbs one ancestor at a time. The root itself has no siblings and ends the
                // loop.
                while (TableModelHelper.IsNullKey<TKey>(KeyGenerator, parentNodeKey) == false)
                {
                    if (TableTreeHelper.GetNextSiblingKey(this, parentNodeKey, out nextSiblingKey))
                    {
                        nextKey = nextSiblingKey;
                        return true;
                    }

                    parentNodeKey = GetParentKey(parentNodeKey);
                }
            }
            finally
            {
                UnlockReadInternal();
            }

            nextKey = NullKey;
            return false;
        }

        /// <summary>
        /// Pre-order predecessor. If there is a previous sibling, the result is that sibling's
        /// deepest last descendant, or the sibling itself when it has no children. Otherwise the
        /// result is the parent, unless that parent is the root.
        /// </summary>
        public override bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey)
        {
            LockReadInternal();
            try
            {
                TKey previousSiblingKey;

                if (TableTreeHelper.GetPreviousSiblingKey(this, referenceKey, out previousSiblingKey))
                {
                    Node previousSiblingNode = GetNode(previousSiblingKey);
                    uint previousSiblingSubNodeCount = previousSiblingNode.SubNodeCount;

                    if (previousSiblingSubNodeCount > 0)
                    {
                        // The always-true delegate lets the last-node search descend into every
                        // level. If the search fails, the sibling's last direct child is used
                        // instead.
                        if (TableTreeHelper.GetLastNodeKey(this, delegate { return true; }, out previousKey, previousSiblingKey) == false)
                        {
                            previousKey = previousSiblingNode.GetSubNodeKey(previousSiblingSubNodeCount - 1);
                        }
                    }
                    else
                    {
                        previousKey = previousSiblingKey;
                    }

                    return true;
                }

                TKey parentNodeKey = GetParentKey(referenceKey);

                if (TableModelHelper.IsNullKey<TKey>(KeyGenerator, parentNodeKey) == false)
                {
                    previousKey = parentNodeKey;
                    return true;
                }

                previousKey = NullKey;
                return false;
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        /// <summary>
        /// Like TryGetNextKey, but children are only entered when enterNodeFunc accepts the
        /// reference node, so collapsed nodes are stepped over.
        /// </summary>
        public override bool TryGetNextKey(TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey nextKey)
        {
            LockReadInternal();
            try
            {
                if (enterNodeFunc(referenceKey))
                {
                    Node node = GetNode(referenceKey);

                    if (node.SubNodeCount > 0)
                    {
                        nextKey = node.GetSubNodeKey(0);
                        return true;
                    }
                }

                TKey nextSiblingKey;

                if (TableTreeHelper.GetNextSiblingKey(this, referenceKey, out nextSiblingKey))
                {
                    nextKey = nextSiblingKey;
                    return true;
                }

                TKey parentNodeKey = GetParentKey(referenceKey);

                while (TableModelHelper.IsNullKey<TKey>(KeyGenerator, parentNodeKey) == false)
                {
                    if (TableTreeHelper.GetNextSiblingKey(this, parentNodeKey, out nextSiblingKey))
                    {
                        nextKey = nextSiblingKey;
                        return true;
                    }

                    parentNodeKey = GetParentKey(parentNodeKey);
                }
            }
            finally
            {
                UnlockReadInternal();
            }

            nextKey = NullKey;
            return false;
        }

        /// <summary>
        /// Like TryGetPreviousKey, but the previous sibling's descendants are used only when
        /// enterNodeFunc accepts that sibling. Otherwise the sibling itself is returned.
        /// </summary>
        public override bool TryGetPreviousKey(TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey previousKey)
        {
            LockReadInternal();
            try
            {
                TKey previousSiblingKey;

                if (TableTreeHelper.GetPreviousSiblingKey(this, referenceKey, out previousSiblingKey))
                {
                    if (enterNodeFunc(previousSiblingKey))
                    {
                        Node previousSiblingNode = GetNode(previousSiblingKey);
                        uint previousSiblingSubNodeCount = previousSiblingNode.SubNodeCount;

                        if (previousSiblingSubNodeCount > 0)
                        {
                            if (TableTreeHelper.GetLastNodeKey(this, delegate { return true; }, out previousKey, previousSiblingKey) == false)
                            {
                                previousKey = previousSiblingNode.GetSubNodeKey(previousSiblingSubNodeCount - 1);
                            }

                            return true;
                        }
                    }

                    previousKey = previousSiblingKey;
                    return true;
                }

                TKey parentNodeKey = GetParentKey(referenceKey);

                if (TableModelHelper.IsNullKey<TKey>(KeyGenerator, parentNodeKey) == false)
                {
                    previousKey = parentNodeKey;
                    return true;
                }

                previousKey = NullKey;
                return false;
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        /// <summary>
        /// Reads each value through the internal tree in the order given by EnumerateKeys().
        /// </summary>
        public override IEnumerable<object> EnumerateValues(uint columnIndex)
        {
            foreach (TKey nodeKey in EnumerateKeys())
            {
                yield return GetValue(nodeKey, columnIndex);
            }
        }

        /// <summary>
        /// Yields each row's full value array from the internal tree, in the order given by
        /// EnumerateKeys().
        /// </summary>
        public override IEnumerable<object[]> EnumerateNodes()
        {
            foreach (TKey nodeKey in EnumerateKeys())
            {
                yield return GetValues(nodeKey);
            }
        }

        /// <summary>
        /// The view has the same columns as the internal tree, so column types are read from it.
        /// </summary>
        public override Type GetColumnType(uint columnIndex)
        {
            return InternalTree.GetColumnType(columnIndex);
        }


        /// <summary>
        /// Row count derived from the map size with the root entry left out.
        /// </summary>
        public override uint Count
        {
            get
            {
                LockReadInternal();
                try
                {
                    uint nodeCount = (uint)nodes.Count;

                    // The root entry does not count as a row, so a view holding only the root
                    // reports 0, and a root with 3 visible rows reports 3.
                    if ((nodeCount == 1 && TableModelHelper.IsNullKey<TKey>(KeyGenerator, nodes.Keys.First())) || (nodeCount > 1 && nodes.ContainsKey(NullKey)))
                    {
                        return nodeCount - 1;
                    }
                    else
                    {
                        return nodeCount;
                    }
                }
                finally
                {
                    UnlockReadInternal();
                }
            }
        }


        /// <summary>
        /// Adds the node's index within its view parent, then repeats for the parent until the root
        /// is reached, so indices are collected deepest first.
        /// </summary>
        private void GetNodePath(TKey nodeKey, ICollection<uint> reverseNodeKeys)
        {
            if (TableModelHelper.IsNullKey<TKey>(KeyGenerator, nodeKey) == false)
            {
                LockReadInternal();
                try
                {
                    TKey parentNodeKey = GetParentKey(nodeKey);
                    Node parentNode = GetNode(parentNodeKey);

                    uint index = (uint)parentNode.GetSubNodeIndex(nodeKey);
                    reverseNodeKeys.Add(index);

                    GetNodePath(parentNodeKey, reverseNodeKeys);
                }
                finally
                {
                    UnlockReadInternal();
                }
            }
        }

        /// <summary>
        /// Reverses the collected indices into root-to-node order. For example, the third child of
        /// the second top-level node collects [2, 1], which becomes the path [1, 2]. The root gives
        /// an empty path.
        /// </summary>
        public override ICollectionPath GetNodePath(TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                List<uint> nodeIndices = new List<uint>();
                
                GetNodePath(nodeKey, nodeIndices);

                nodeIndices.Reverse();
                
                return new TableTreePath(nodeIndices.ToArray());
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        /// <summary>
        /// Counts the parent steps to the root, starting at -1. A top-level node has depth 0, and
        /// the root itself has depth -1.
        /// </summary>
        public override int GetNodeDepth(TKey nodeKey)
        {
            LockReadInternal();
            try
            {
                int depth = -1;

                while (TableModelHelper.IsNullKey<TKey>(KeyGenerator, nodeKey) == false)
                {
                    nodeKey = GetParentKey(nodeKey);
                    depth++;
                }

                return depth;
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        /// <summary>
        /// Follows the path's indices from the root through the view's children. Any index outside
        /// a level's child range gives false. A path of depth 0 gives true with the null key,
        /// meaning the root.
        /// </summary>
        public override bool GetNodeKey(ICollectionPath nodePath, out TKey nodeKey)
        {
            if (nodePath != null)
            {
                nodeKey = NullKey;

                uint depth = nodePath.Depth;

                if (depth > 0)
                {
                    uint nodeIndex = nodePath.Indices[0];

                    LockReadInternal();
                    try
                    {
                        if (TryGetNodeKeyAtIndex(NullKey, nodeIndex, out nodeKey) == false)
                        {
                            return false;
                        }

                        for (int n = 1; n < depth; n++)
                        {
                            // Checked before the lookup so that an index that is too large gives
                            // false and never reaches a throwing path.
                            uint childCount = GetChildCount(nodeKey);
                            nodeIndex = nodePath.Indices[n];

                            if (childCount > nodeIndex)
                            {
                                if (TryGetNodeKeyAtIndex(nodeKey, nodeIndex, out nodeKey) == false)
                                {
                                    return false;
                                }
                            }
                            else
                            {
                                return false;
                            }
                        }

                        return true;
                    }
                    finally
                    {
                        UnlockReadInternal();
                    }
                }

                return true;
            }

            // Only a null path throws. An empty path is a valid reference to the root.
            throw new ArgumentNullException("nodePath");
        }

        /// <summary>
        /// Yields each row's value array, in the same order as EnumerateNodes.
        /// </summary>
        public override System.Collections.IEnumerator GetEnumerator()
        {
            foreach (object[] values in EnumerateNodes())
            {
                yield return values;
            }
        }


        /// <summary>
        /// Whether nodes can be moved is decided by the internal tree, where any move happens.
        /// </summary>
        public override bool CanMoveNodes(IEnumerable<TKey> nodeKeys)
        {
            return InternalTree.CanMoveNodes(nodeKeys);
        }

        public override bool CanMoveNodes(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey, RelativeTreePosition relativePosition)
        {
            return InternalTree.CanMoveNodes(nodeKeys, referenceNodeKey, relativePosition);
        }


        /// <summary>
        /// Yields every key with an entry, including the root entry, in dictionary order. The read
        /// lock is held until the enumeration ends.
        /// </summary>
        public override IEnumerable<TKey> EnumerateAllNodeKeysUnordered()
        {
            LockReadInternal();
            try
            {
                foreach (TKey nodeKey in nodes.Keys)
                {
                    yield return nodeKey;
                }
            }
            finally
            {
                UnlockReadInternal();
            }
        }

        public override IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered()
        {
            LockReadInternal();

            try
            {
                if(InternalTree != null)
                {
                    InternalTree.LockRead();

                    try
                    {
                        // When the view has as many rows as the internal tree, it is treated as
                        // showing everything and the base enumeration is used. Otherwise only keys
                        // in the view are listed, and keys the internal tree has no values for,
                        // such as a root key, are skipped.
                        if (InternalTree.Count == Count)
                        {
                            foreach (var nodeEntry in base.EnumerateAllNodesUnordered())
                            {
                                yield return nodeEntry;
                            }

                            yield break;
                        }
                        else
                        {
                            foreach (var key in nodes.Keys)
                            {
                                object[] values;

                                if (InternalTree.TryGetValues(key, out values))
                                {
                                    yield return new KeyValuePair<TKey, object[]>(key, values);
                                }
                            }
                        }
                    }
                    finally
                    {
                        InternalTree.UnlockRead();
                    }
                }
            }
            finally
            {
                UnlockReadInternal();
            }
        }


        // -- Variables ------------------------------------------------------------

        private HashSet<TKey> overrideVisibleNodeKeys = new HashSet<TKey>();
    }
}
