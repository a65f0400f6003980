using System;
using System.Collections;
using System.Collections.Generic;
using ZALRIVO.Common.Diagnostics;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Tables.Adapters;

namespace ZALRIVO.Common.Tables
{
    /// <summary>
    /// Flattens a hierachical table tree to a plain table by ignoring hierarchical information.
    /// </summary>
    public class TableTreeToTableCollectionFlattener<TKey> :
        AbstractTableTreeToTableCollectionAdapter<TKey>
    {
        /// <summary>
        /// Optional filter. When null, every added node is taken; when set, it only screens nodes
        /// at the moment they are added.
        /// </summary>
        private readonly Func<TKey, object[], bool> filterFunction;
        /// <summary>
        /// Holds this adapter's own row order, in the order keys arrived. Lookups, indexes,
        /// enumeration and Count all come from this list, so each of them costs linear time.
        /// </summary>
        private readonly List<TKey> order = new List<TKey>();

        public TableTreeToTableCollectionFlattener()
        {
            
        }
        /// <summary>
        /// Creates a new instance which optionally provides filtering.
        /// </summary>
        /// <param name="filterFunction">An optional function for filtering attached nodes by both their key and value.</param>
        public TableTreeToTableCollectionFlattener(Func<TKey, object[], bool> filterFunction)
        {
            this.filterFunction = filterFunction;
        }

        protected override void OnInternalTreeNodesAdded(object tree, TableModelNodeEventArgs<TKey> e)
        {
            // A rejected node never enters order, so later modify and remove events for it are
            // dropped by the ContainsKey checks below.
            if (filterFunction != null)
            {
                var nodeKeys = new List<TKey>();
                foreach (var nodeKey in e.EnumerateNodeKeys())
                {
                    var value = InternalTree.GetValues(nodeKey);
                    if (filterFunction(nodeKey, value))
                    {
                        nodeKeys.Add(nodeKey);
                        order.Add(nodeKey);
                    }
                }
                // Only the accepted keys are forwarded, and an empty list is still emitted when
                // none pass the filter.
                EmitNodesAdded(nodeKeys);
            }
            else
            {
                // The event keys are enumerated twice here, once to store them and once to forward
                // them.
                order.AddRange(e.EnumerateNodeKeys());
                EmitNodesAdded(e.EnumerateNodeKeys());
            }
        }



        /// <summary>
        /// Forwards only the keys this adapter holds. Values are not run through the filter again,
        /// so a modified row keeps its place even if it would no longer pass.
        /// </summary>
        protected override void OnInternalTreeNodesModified(object tree, TableModelNodeEventArgs<TKey> e)
        {
            var nodeKeys = new List<TKey>();
            foreach (var nodeKey in e.EnumerateNodeKeys())
            {
                if (this.ContainsKey(nodeKey))
                {
                    nodeKeys.Add(nodeKey);
                }
            }
            EmitNodesModified(nodeKeys);
        }

        protected override void OnInternalTreeNodesRemoved(object tree, TableModelNodesRemovedEventArgs<TKey> e)
        {
            var nodeKeys = new List<TKey>();
            var values = new List<object[]>();
            // Pairs each key with the value it had when removed, so the forwarded lists stay
            // aligned by position.
            foreach (var tuple in EnumeratorHelper.EnumerateTuples(e.EnumerateNodeKeys(), e.EnumerateValues()))
            {
                if (this.ContainsKey(tuple.Item1))
                {
                    nodeKeys.Add(tuple.Item1);
                    values.Add(tuple.Item2);
                }
            }

            // Keys are removed from order only after the loop, because removing them inside it
            // would change what ContainsKey returns during the scan.
            foreach (var nodeKey in nodeKeys)
            {
                order.Remove(nodeKey);
            }
            EmitNodesRemoved(nodeKeys, values);
        }

        protected override void OnInternalTreeNodesWillBeRemoved(object tree, TableModelNodeEventArgs<TKey> e)
        {
            var nodeKeys = new List<TKey>();
            foreach (var nodeKey in e.EnumerateNodeKeys())
            {
                if (this.ContainsKey(nodeKey))
                {
                    nodeKeys.Add(nodeKey);                    
                }
            }
            // Sent before removal, while the keys are still in order, so listeners can still read
            // their values.
            EmitNodesWillBeRemoved(nodeKeys);
        }

        
        /// <summary>
        /// Returns a value indicating whether this model contains the given row key.
        /// </summary>
        /// <param name="rowKey">Row key to look for.</param>
        /// <returns>True if this model contains the given row key, false otherwise.</returns>
        public override bool ContainsKey(TKey rowKey)
        {
            return order.Contains(rowKey);
        }

        /// <summary>
        /// Returns the index of the given row key or -1
        /// </summary>
        /// <param name="rowKey">Row key to query.</param>
        /// <returns>The index of the row, or -1</returns>
        public override int GetChildIndex(TKey rowKey)
        {
            return order.IndexOf(rowKey);
        }
        /// <summary>
        /// The view is flat, so every row reports NullKey as its parent.
        /// </summary>
        public override int GetChildIndex(TKey nodeKey, out TKey parentNodeKey)
        {
            parentNodeKey = NullKey;
            return order.IndexOf(nodeKey);
        }


        /// <summary>
        /// Tries to get the value with the given key and column index.
        /// </summary>
        /// <typeparam name="TValue">Type of the value to get.</typeparam>
        /// <param name="key">Key of the row.</param>
        /// <param name="columnIndex">Index of the column to retrieve.</param>
        /// <param name="value">The requested value, if it was available.</param>
        /// <returns>True if the requested value is available, false otherwise.</returns>
        public override bool TryGetValue<TValue>(TKey key, uint columnIndex, out TValue value)
        {
            var tree = this.InternalTree;
            // A key missing from order counts as absent even when the tree holds it, so
            // filtered-out nodes stay hidden.
            if(tree != null && order.Contains(key))
            {
                return tree.TryGetValue(key, columnIndex, out value);
            }
            value = default(TValue);
            return false;

        }
        public override bool TryGetValue(TKey key, uint columnIndex, out object value)
        {
            var tree = this.InternalTree;
            if (tree != null && order.Contains(key))
            {
                return tree.TryGetValue(key, columnIndex, out value);
            }
            value = null;
            return false;
        }
        public override bool TryGetValues(TKey key, out object[] values)
        {
            var tree = this.InternalTree;
            if (tree != null && order.Contains(key))
            {
                return tree.TryGetValues(key, out values);
            }
            values = null;
            return false;
        }


        /// <summary>
        /// Gets the value with the given key and column index.
        /// </summary>
        /// <param name="rowKey">Key of the row to retrieve.</param>
        /// <param name="columnIndex">Index of the column to retrieve.</param>
        /// <returns>The requested values.</returns>
        /// <exception cref="System.ArgumentException">Thrown when the given key does not exist in this model</exception>
        public override object GetValue(TKey rowKey, uint columnIndex)
        {
            // Unlike the TryGet methods, this does not check order, so a filtered-out key still
            // returns the tree's value.
            var tree = this.InternalTree;
            if (tree != null)
            {
                return tree.GetValue(rowKey, columnIndex);
            }
            throw new ArgumentException("Invalid row key");
        }
        public override object[] GetValues(TKey rowKey)
        {
            var tree = this.InternalTree;
            if (tree != null)
            {
                return tree.GetValues(rowKey);
            }
            throw new ArgumentException("Invalid row key");
        }


        /// <summary>
        /// Gets the key at the given index.
        /// </summary>
        /// <param name="index">Index of the row key.</param>
        /// <param name="nodeKey">Returns the node key if it exists.</param>
        /// <returns>True if the key is available, false otherwise</returns>
        public override bool GetNodeKeyAtIndex(uint index, out TKey nodeKey)
        {
            // Index is unsigned, so a negative index cannot occur; the int cast is safe once the
            // index is below Count.
            if (order.Count > index)
            {
                nodeKey = order[(int)index];
                return true;
            }
            nodeKey = default(TKey);
            return false;
        }
        

        /// <summary>
        /// Returns the first key with the given value in the given column index.
        /// </summary>
        /// <param name="value">Value to look for.</param>
        /// <param name="columnIndex">Column to search in.</param>
        /// <param name="nodeKey">Returns the first key with the given value.</param>
        /// <returns>True if a row with the given value was found, false otherwise.</returns>
        public override bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey)
        {
            var tree = this.InternalTree;
            if(tree != null)
            {
                // Searches the whole tree, not just order, so the key found may belong to a
                // filtered-out node.
                return tree.GetNodeKey(value, columnIndex, out nodeKey);
            }
            nodeKey = NullKey;
            return false;
        }


        public override bool IsFirstNode(TKey rowKey)
        {
            var index = order.IndexOf(rowKey);
            // A missing key gives -1 and therefore false, the same answer as for any row that is
            // not first.
            return index == 0;
        }
        public override bool IsLastNode(TKey rowKey)
        {
            var index = order.IndexOf(rowKey);
            // The index >= 0 check keeps an empty order (Count - 1 == -1) from reporting a missing
            // key as last.
            return index >= 0 && index == order.Count - 1;
        }
        public override bool TryGetNextKey(TKey referenceKey, out TKey nextKey)
        {
            return TableCollectionHelper<TKey>.GetNextKey(order, NullKey, referenceKey, out nextKey);
        }
        public override bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey)
        {
            return TableCollectionHelper<TKey>.GetPreviousKey(order, NullKey, referenceKey, out previousKey);
        }

        /// <summary>
        /// Enumerates the values of the node values in the given column.
        /// </summary>
        /// <param name="columnIndex">A 0-based column index</param>
        public override IEnumerable<object> EnumerateValues(uint columnIndex)
        {
            var tree = this.InternalTree;
            if (tree != null)
            {
                foreach (var key in this.order)
                {
                    var value = tree.GetValue(key, columnIndex);
                    yield return value;
                }
            }
        }
        public override IEnumerable<T> EnumerateValues<T>(uint columnIndex)
        {
            var tree = this.InternalTree;
            if (tree != null)
            {
                foreach (var key in this.order)
                {
                    var value = tree.GetValue(key, columnIndex);

                    // Rows whose value is not of type T, including null values, are skipped, so
                    // the sequence can be shorter than Count.
                    if (value is T)
                    {
                        yield return (T)value;
                    }
                }
            }
        }
        public override IEnumerable<object[]> EnumerateRows()
        {
            var tree = this.InternalTree;
            if (tree != null)
            {
                foreach (var key in this.order)
                {
                    var row = tree.GetValues(key);
                    yield return row;
                }
            }
        }
        public override uint Count
        {
            get { return (uint)this.order.Count; }
        }
        public override IEnumerator GetEnumerator()
        {
            foreach (var row in this.EnumerateRows())
            {
                yield return row;
            }
        }


        /// <summary>
        /// The path is a single level holding the row's position, for example [2] for the third
        /// row.
        /// </summary>
        public override ICollectionPath GetNodePath(TKey nodeKey)
        {
            var index = this.order.IndexOf(nodeKey);
            if (index >= 0)
            {
                return new TableTreePath(new uint[] { (uint)index });
            }
            throw new ArgumentException("Invalid nodeKey");
        }
        public override bool GetNodeKey(ICollectionPath path, out TKey nodeKey)
        {
            var indices = path.Indices;
            // Only single-index paths are valid here; an index past the end returns false, while
            // any other path length throws.
            if (indices.Length == 1)
            {
                var idx = indices[0];
                if (order.Count > idx)
                {
                    nodeKey = order[(int)idx];
                    return true;
                }
                nodeKey = this.NullKey;
                return false;
            }
            throw new ArgumentException("Invalid path");
        }
        public override IEnumerable<TKey> EnumerateKeys()
        {
            foreach (var key in order)
            {
                yield return key;
            }
        }

        protected override void OnInternalModelChanged(ITableModel<TKey> oldInternalModel, ITableModel<TKey> newInternalModel)
        {

        }

        public override IEnumerable<TKey> EnumerateKeys(bool reverse)
        {
            if (reverse)
            {
                // Walks backwards by index, from Count - 1 down to 0, without copying the list.
                for(int i = order.Count - 1; i >= 0; i--)
                {
                    yield return order[i];
                }
            }
            else
            {
                foreach(var key in order)
                {
                    yield return key;
                }
            }
        }
    }
}
