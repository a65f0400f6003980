/*
 * Wraps another tree (InternalTree) and shows it as a flat list with one extra row after the
 * wrapped root children, identified by emptyNodeKey and filled from emptyNodeValues. Most queries
 * first test the key against emptyNodeKey with the wrapped KeyGenerator and answer the extra row
 * locally; any other key is passed to InternalTree. At the root (the null key), counts and
 * enumerations add the extra row, and its index equals the wrapped root child count. Queries made
 * with the extra row as parent return nothing, 0, -1 or false. Change events from the wrapped tree
 * are re-emitted with the same keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZALRIVO.Common.Tables.Adapters;

namespace ZALRIVO.Common.Tables
{
    /// <summary>
    /// A filter that adds an additional row which is visually inteded to be a empty row. This row always shows at the end of the list
    /// </summary>
    public class TableTreeAdditionalEmptyNodeFilter<TKey> : AbstractTableTreeToTableTreeAdapter<TKey> 
    {
        /// <summary>
        /// Key of the extra row. If it equals a key of the wrapped tree, that node is answered as
        /// the extra row by every method that tests this key first.
        /// </summary>
        private readonly TKey emptyNodeKey;
        /// <summary>
        /// Column values of the extra row, indexed by column index. A column index past its length
        /// throws IndexOutOfRangeException. GetValues, TryGetValues and both EnumerateNodes
        /// overloads hand out this same array instance.
        /// </summary>
        private readonly object[] emptyNodeValues;

        /// <summary>
        /// Both arguments are stored as given; the array is not copied, so later changes to it show
        /// in the extra row.
        /// </summary>
        public TableTreeAdditionalEmptyNodeFilter(TKey emptyNodeKey, object[] emptyNodeValues)
        {
            this.emptyNodeKey = emptyNodeKey;
            this.emptyNodeValues = emptyNodeValues;
        }

        #region AbstractTableTreeToTableTreeAdapter<TKey> methods

        /// <summary>
        /// Uses the wrapped tree's key generator, so every emptyNodeKey comparison follows the
        /// wrapped tree's key equality and null-key rules.
        /// </summary>
        public override ITableModelKeyGenerator<TKey> KeyGenerator
        {
            get { return InternalTree.KeyGenerator; }
        }

        /// <summary>
        /// Yields the wrapped column values, then the extra row's value last. For example, wrapped
        /// values A and B with extra value E give A, B, E.
        /// </summary>
        public override IEnumerable<object> EnumerateValues(uint columnIndex)
        {
            foreach (var value in InternalTree.EnumerateValues(columnIndex))
            {
                yield return value;
            }

            yield return emptyNodeValues[columnIndex];
        }

        /// <summary>
        /// The extra value is skipped when it is not a T. Because `is` is false for null, a null
        /// extra value is skipped too.
        /// </summary>
        public override IEnumerable<T> EnumerateValues<T>(uint columnIndex)
        {
            foreach (var value in InternalTree.EnumerateValues<T>(columnIndex))
            {
                yield return value;
            }

            object v = emptyNodeValues[columnIndex];
            if (v is T)
            {
                yield return (T) v;
            }
        }

        /// <summary>
        /// Returns 0 for every key, so even nested wrapped nodes report root depth.
        /// </summary>
        public override int GetNodeDepth(TKey nodeKey)
        {
            return 0;
        }

        /// <summary>
        /// Yields the wrapped items, then the extra row's whole values array as one last item.
        /// </summary>
        public override IEnumerator GetEnumerator()
        {
            foreach (var value in InternalTree)
            {
                yield return value;
            }

            yield return emptyNodeValues;
        }

        /// <summary>
        /// The extra row has no children, so it yields nothing. Under the root, the extra key
        /// follows the wrapped root keys; other parents pass through unchanged.
        /// </summary>
        public override IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey)
        {
            if (KeyGenerator.Equals(parentNodeKey, emptyNodeKey))
            {
                yield break;
            }

            foreach (var key in InternalTree.EnumerateKeys(parentNodeKey))
            {
                yield return key;
            }

            if (TableModelHelper.IsNullKey(KeyGenerator, parentNodeKey))
            {
                yield return emptyNodeKey;
            }
        }

        /// <summary>
        /// The extra row is last in forward order, so reverse order yields it first. For example,
        /// forward K1, K2, E gives E, K2, K1 in reverse.
        /// </summary>
        public override IEnumerable<TKey> EnumerateKeys(TKey parentNodeKey, bool reverse)
        {
            if (KeyGenerator.Equals(parentNodeKey, emptyNodeKey))
            {
                yield break;
            }

            if (reverse && TableModelHelper.IsNullKey(KeyGenerator, parentNodeKey))
            {
                yield return emptyNodeKey;
            }

            foreach (var key in InternalTree.EnumerateKeys(parentNodeKey, reverse))
            {
                yield return key;
            }

            if (!reverse && TableModelHelper.IsNullKey(KeyGenerator, parentNodeKey))
            {
                yield return emptyNodeKey;
            }
        }

        /// <summary>
        /// Same placement as EnumerateKeys: the extra row's value for this column comes after the
        /// wrapped root values and appears only under the root.
        /// </summary>
        public override IEnumerable<object> EnumerateValues(TKey parentNodeKey, uint columnIndex)
        {
            if (KeyGenerator.Equals(parentNodeKey, emptyNodeKey))
            {
                yield break;
            }

            foreach (var value in InternalTree.EnumerateValues(parentNodeKey, columnIndex))
            {
                yield return value;
            }

            if (TableModelHelper.IsNullKey(KeyGenerator, parentNodeKey))
            {
                yield return emptyNodeValues[columnIndex];
            }
        }

        /// <summary>
        /// Appends the extra row's values array after the wrapped root nodes, and only under the
        /// root.
        /// </summary>
        public override IEnumerable<object[]> EnumerateNodes(TKey parentNodeKey)
        {
            if (KeyGenerator.Equals(parentNodeKey, emptyNodeKey))
            {
                yield break;
            }

            foreach (var node in InternalTree.EnumerateNodes(parentNodeKey))
            {
                yield return node;
            }

            if (TableModelHelper.IsNullKey(KeyGenerator, parentNodeKey))
            {
                yield return emptyNodeValues;
            }
        }

        /// <summary>
        /// Root count is the wrapped count plus one; for example, 3 wrapped root children give 4.
        /// The extra row has 0 children.
        /// </summary>
        public override uint GetChildCount(TKey parentNodeKey)
        {
            if (!KeyGenerator.Equals(parentNodeKey, emptyNodeKey))
            {
                if (TableModelHelper.IsNullKey<TKey>(KeyGenerator, parentNodeKey))
                {
                    return InternalTree.GetChildCount(parentNodeKey) + 1;
                }

                return InternalTree.GetChildCount(parentNodeKey);
            }

            return 0;
        }

        /// <summary>
        /// The extra row's index under the root equals the wrapped root child count (3 children
        /// give index 3). It is -1 under any other parent, and every node under the extra row gets
        /// -1.
        /// </summary>
        public override int GetChildIndex(TKey parentNodeKey, TKey nodeKey)
        {
            if (!KeyGenerator.Equals(parentNodeKey, emptyNodeKey))
            {
                if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
                {
                    if (TableModelHelper.IsNullKey<TKey>(KeyGenerator, parentNodeKey))
                    {
                        return (int)InternalTree.GetChildCount(parentNodeKey);
                    }
                    return -1;
                }
                return InternalTree.GetChildIndex(parentNodeKey, nodeKey);
            }
            return -1;
        }

        /// <summary>
        /// The extra row sits at the root, so its parent is the null key.
        /// </summary>
        public override TKey GetParentKey(TKey nodeKey)
        {
            if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
            {
                return KeyGenerator.NullKey;
            }
            return InternalTree.GetParentKey(nodeKey);
        }

        public override bool TryGetParentKey(TKey nodeKey, out TKey parentKey)
        {
            if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
            {
                parentKey = KeyGenerator.NullKey;
                return true;
            }
            return InternalTree.TryGetParentKey(nodeKey, out parentKey);
        }

        /// <summary>
        /// Moving forward from the wrapped tree's last node leads to the extra row; in that case
        /// enterNodeFunc is not consulted. Moving on from the extra row fails and gives the null
        /// key.
        /// </summary>
        public override bool TryGetNextKey(TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey nextKey)
        {
            if (KeyGenerator.Equals(referenceKey, emptyNodeKey))
            {
                nextKey = KeyGenerator.NullKey;
                return false;
            }
            if (InternalTree.IsLastNode(referenceKey))
            {
                nextKey = emptyNodeKey;
                return true;
            }
            return InternalTree.TryGetNextKey(referenceKey, enterNodeFunc, out nextKey);
        }

        /// <summary>
        /// From the extra row this returns the wrapped tree's last root child, not a deeper
        /// descendant, and enterNodeFunc is not used. With no wrapped root children it returns
        /// false and the null key.
        /// </summary>
        public override bool TryGetPreviousKey(TKey referenceKey, Func<TKey, bool> enterNodeFunc, out TKey previousKey)
        {
            if (KeyGenerator.Equals(referenceKey, emptyNodeKey))
            {
                var c = InternalTree.GetChildCount(KeyGenerator.NullKey);

                if (c > 0 && InternalTree.TryGetNodeKeyAtIndex(KeyGenerator.NullKey, (uint)c - 1, out previousKey))
                {
                    return true;
                }

                previousKey = KeyGenerator.NullKey;
                return false;
            }             
            
            return InternalTree.TryGetPreviousKey(referenceKey, enterNodeFunc, out previousKey);
        }

        /// <summary>
        /// The keys are copied into a list, so the sequence is enumerated once here and the same
        /// list goes to the wrapped tree. Any occurrence of the extra key rejects the whole move.
        /// </summary>
        public override bool CanMoveNodes(IEnumerable<TKey> nodeKeys)
        {
            var nodeKeyList = new List<TKey>(nodeKeys);

            foreach (var nodeKey in nodeKeyList)
            {
                if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
                {
                    return false;
                }
            }

            return InternalTree.CanMoveNodes(nodeKeyList);
        }

        /// <summary>
        /// Only the moved keys are tested against the extra key; referenceNodeKey and
        /// relativePosition go to the wrapped tree unchanged.
        /// </summary>
        public override bool CanMoveNodes(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey, RelativeTreePosition relativePosition)
        {
            var nodeKeyList = new List<TKey>(nodeKeys);

            foreach (var nodeKey in nodeKeyList)
            {
                if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
                {
                    return false;
                }
            }

            return InternalTree.CanMoveNodes(nodeKeyList, referenceNodeKey, relativePosition);
        }

        /// <summary>
        /// The extra key counts as contained without asking the wrapped tree.
        /// </summary>
        public override bool ContainsKey(TKey nodeKey)
        {
            if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
            {
                return true;
            }
            return InternalTree.ContainsKey(nodeKey);
        }

        /// <summary>
        /// For the extra row the value comes straight from emptyNodeValues, so this call and the
        /// TryGetValue overloads read the same source.
        /// </summary>
        public override object GetValue(TKey nodeKey, uint columnIndex)
        {
            if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
            {
                return emptyNodeValues[columnIndex];
            }
            return InternalTree.GetValue(nodeKey, columnIndex);
        }

        public override object[] GetValues(TKey nodeKey)
        {
            if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
            {
                return emptyNodeValues;
            }
            return InternalTree.GetValues(nodeKey);
        }

        /// <summary>
        /// Accepts only paths of depth 1 and resolves the index through TryGetNodeKeyAtIndex on the
        /// root. So an index equal to the wrapped root count gives the extra key, and a larger
        /// index throws ArgumentOutOfRangeException there. Success means the resolved key is not
        /// the null key.
        /// </summary>
        public override bool GetNodeKey(ICollectionPath path, out TKey nodeKey)
        {
            if (path.Depth == 1)
            {
                var index = path.Indices[0];
                TryGetNodeKeyAtIndex(KeyGenerator.NullKey, index, out nodeKey);
                return !TableModelHelper.IsNullKey(KeyGenerator, nodeKey);
            }

            throw new ArgumentException("Only lists supported");
        }

        /// <summary>
        /// The extra row is never first, so with an empty wrapped tree no key reports first.
        /// </summary>
        public override bool IsFirstNode(TKey nodeKey)
        {
            return !KeyGenerator.Equals(nodeKey, emptyNodeKey) && InternalTree.IsFirstNode(nodeKey);
        }

        /// <summary>
        /// Only the extra row reports last; the wrapped tree's own last node gets false here.
        /// </summary>
        public override bool IsLastNode(TKey nodeKey)
        {
            return KeyGenerator.Equals(nodeKey, emptyNodeKey);
        }

        /// <summary>
        /// Works like the enterNodeFunc overload: the wrapped last node steps to the extra row, and
        /// the extra row has no next key. The final fallback branch is reached only if the two
        /// opposite key checks both fail.
        /// </summary>
        public override bool TryGetNextKey(TKey referenceKey, out TKey nextKey)
        {
            if (KeyGenerator.Equals(referenceKey, emptyNodeKey))
            {
                nextKey = KeyGenerator.NullKey;
                return false;
            }
            if (!KeyGenerator.Equals(referenceKey, emptyNodeKey))
            {
                if (InternalTree.IsLastNode(referenceKey))
                {
                    nextKey = emptyNodeKey;
                    return true;
                }
                return InternalTree.TryGetNextKey(referenceKey, out nextKey);
            }
            nextKey = InternalTree.NullKey;
            return false;
        }

        public override bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey)
        {
            if (KeyGenerator.Equals(referenceKey, emptyNodeKey))
            {
                var c = InternalTree.GetChildCount(KeyGenerator.NullKey);

                if (c > 0 && InternalTree.TryGetNodeKeyAtIndex(KeyGenerator.NullKey, (uint)c - 1, out previousKey))
                {
                    return true;
                }

                previousKey = KeyGenerator.NullKey;
                return false;
            }
            return InternalTree.TryGetPreviousKey(referenceKey, out previousKey);
        }

        /// <summary>
        /// The extra row's path is a single index equal to the wrapped root child count, which
        /// matches GetChildIndex.
        /// </summary>
        public override ICollectionPath GetNodePath(TKey nodeKey)
        {
            if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
            {
                return new TableTreePath(new uint[] { InternalTree.GetChildCount(KeyGenerator.NullKey) });
            }

            return InternalTree.GetNodePath(nodeKey);
        }

        /// <summary>
        /// An index equal to the wrapped root child count maps to the extra row; other indices go
        /// to the wrapped tree. For example, with 3 root children, index 3 gives the extra key and
        /// index 2 gives a wrapped key.
        /// </summary>
        public override bool GetNodeKeyAtIndex(uint index, out TKey nodeKey)
        {
          
            if (InternalTree.GetChildCount(InternalTree.NullKey) == index)
            {
                nodeKey = emptyNodeKey;
                return true;
            }
            return InternalTree.GetNodeKeyAtIndex(index, out nodeKey);
        }

        /// <summary>
        /// Under the root, indices 0 to c-1 go to the wrapped tree, index c gives the extra key,
        /// and anything above c throws. With the extra row as parent it returns false and the null
        /// key. Other parents are passed through unchanged.
        /// </summary>
        public override bool TryGetNodeKeyAtIndex(TKey parentNodeKey, uint index, out TKey nodeKey)
        {
            if (!KeyGenerator.Equals(parentNodeKey, emptyNodeKey))
            {
                if (TableModelHelper.IsNullKey<TKey>(KeyGenerator, parentNodeKey))
                {
                    var c = InternalTree.GetChildCount(parentNodeKey);

                    if (index > c)
                    {
                        throw new ArgumentOutOfRangeException("index");
                    }

                    if (index == c)
                    {
                        nodeKey = emptyNodeKey;
                        return true;
                    }
                }
                return InternalTree.TryGetNodeKeyAtIndex(parentNodeKey, index, out nodeKey);
            }

            nodeKey = InternalTree.NullKey;
            return false;   
            
        }

        /// <summary>
        /// The wrapped tree is searched first, so if a wrapped node holds the same value as the
        /// extra row in this column, the wrapped key is returned.
        /// </summary>
        public override bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey)
        {
            if (InternalTree.GetNodeKey(value, columnIndex, out nodeKey))
            {
                return true;
            }

            // Values are matched by equality, so values of different or non-comparable types
            // simply do not match.
            if (Equals(value, emptyNodeValues[columnIndex]))
            {
                nodeKey = emptyNodeKey;
                return true;
            }

            return false;
        }

        public override int GetNodeIndex(TKey nodeKey)
        {
            if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
            {
                // This uses the wrapped tree's root child count, which matches the index that
                // GetChildIndex and GetNodePath report for the same row.
                return (int) InternalTree.GetChildCount(KeyGenerator.NullKey);
            }
            return InternalTree.GetNodeIndex(nodeKey);
        }

        #endregion

        #region ITableModel<TKey> methods

        /// <summary>
        /// For the extra row, a stored value that is not a TValue (null included) gives false and
        /// default(TValue).
        /// </summary>
        public override bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value)
        {
            if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
            {
                object obj = emptyNodeValues[columnIndex];
                if (obj is TValue)
                {
                    value = (TValue)obj;
                    return true;
                }
                value = default(TValue);
                return false;

            }
            return InternalTree.TryGetValue(nodeKey, columnIndex, out value);
        }

        /// <summary>
        /// Unlike the generic overload, this returns true for the extra row whatever its stored
        /// value is, even null.
        /// </summary>
        public override bool TryGetValue(TKey nodeKey, uint columnIndex, out object value)
        {
            if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
            {
                value = emptyNodeValues[columnIndex];
                return true;
            }
            return InternalTree.TryGetValue(nodeKey, columnIndex, out value);
        }

        public override bool TryGetValues(TKey nodeKey, out object[] values)
        {
            if (KeyGenerator.Equals(nodeKey, emptyNodeKey))
            {
                values = emptyNodeValues;
                return true;
            }
            return InternalTree.TryGetValues(nodeKey, out values);
        }

        /// <summary>
        /// The parent is always reported as the null key, which fits the flat list. The index comes
        /// from the single-argument GetChildIndex overload.
        /// </summary>
        public override int GetChildIndex(TKey nodeKey, out TKey parentNodeKey)
        {
            parentNodeKey = KeyGenerator.NullKey;
            return GetChildIndex(nodeKey);
        }

        #endregion

        #region ITreeModel<TKey> methods

        /// <summary>
        /// Counts every wrapped node plus the one extra row.
        /// </summary>
        public override uint Count
        {
            get { return InternalTree.Count + 1; }
        }

        /// <summary>
        /// The cast to ITableTree selects the wrapped tree's parameterless EnumerateNodes; the
        /// extra row's values array is appended last.
        /// </summary>
        public override IEnumerable<object[]> EnumerateNodes()
        {
            foreach (var node in ((ITableTree)InternalTree).EnumerateNodes())
            {
                yield return node;
            }

            yield return emptyNodeValues;
        }

        #endregion

        #region ITreeListModel methods

        /// <summary>
        /// Root-level child count plus the extra row, matching GetChildCount on the null key.
        /// </summary>
        public override uint ChildCount
        {
            get { return InternalTree.ChildCount + 1; }
        }

        #endregion
        
        #region Internaltree events

        /// <summary>
        /// Added keys are forwarded as they are. Because the extra row's index is derived from the
        /// wrapped root count, it moves down without an event of its own.
        /// </summary>
        protected override void OnInternalTreeNodesAdded(object sender, TableModelNodeEventArgs<TKey> e)
        {
            EmitNodesAdded(e.EnumerateNodeKeys());
        }

        protected override void OnInternalTreeNodesModified(object sender, TableModelNodeEventArgs<TKey> e)
        {
            EmitNodesModified(e.EnumerateNodeKeys());
        }

        /// <summary>
        /// Both the removed keys and their values are passed on in the order the event gives them.
        /// </summary>
        protected override void OnInternalTreeNodesRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e)
        {
            EmitNodesRemoved(e.EnumerateNodeKeys(), e.EnumerateValues());
        }

        /// <summary>
        /// Forwarded before the removal, so listeners can still query the wrapped nodes through
        /// this wrapper.
        /// </summary>
        protected override void OnInternalTreeNodesWillBeRemoved(object sender, TableModelNodeEventArgs<TKey> e)
        {
            EmitNodesWillBeRemoved(e.EnumerateNodeKeys());
        }

        #endregion
    }

}
