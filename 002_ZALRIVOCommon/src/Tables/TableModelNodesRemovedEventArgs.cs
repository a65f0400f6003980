/*
 * Event data for removed table nodes, pairing each key with the data its node held. The
 * two-parameter class keeps the keys through its base and the values in a parallel array of equal
 * length, so GetValue(i) belongs to GetNodeKey(i). The one-parameter class fixes the node data to
 * Object[] and forwards each of its constructors unchanged. Every constructor records the
 * AllNodesRemoved flag, which is false wherever the flag is not passed.
 */
namespace ZALRIVO.Common.Tables
{
    using ZALRIVO.Common.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Each constructor only forwards to the generic base, with Object[] as the node data type.
    /// </summary>
    public class TableModelNodesRemovedEventArgs<TKey> : TableModelNodesRemovedEventArgs<TKey, Object[]>
    {
        public TableModelNodesRemovedEventArgs(TKey[] nodeKeys, Object[][] nodeValues)
            : base(nodeKeys, nodeValues)
        {
        }

        public TableModelNodesRemovedEventArgs(TKey[] nodeKeys, Object[][] nodeValues, Boolean allNodesRemoved)
            : base(nodeKeys, nodeValues, allNodesRemoved)
        {
        }

        public TableModelNodesRemovedEventArgs(IEnumerable<TKey> nodeKeys, IEnumerable<Object[]> nodeValues)
            : base(nodeKeys, nodeValues)
        {
        }

        public TableModelNodesRemovedEventArgs(IEnumerable<TKey> nodeKeys, IEnumerable<Object[]> nodeValues, Boolean allNodesRemoved)
            : base(nodeKeys, nodeValues, allNodesRemoved)
        {
        }

        public TableModelNodesRemovedEventArgs(IEnumerable<KeyValuePair<TKey, Object[]>> nodeKeysAndValues)
            : base(nodeKeysAndValues)
        {
        }

        public TableModelNodesRemovedEventArgs(IEnumerable<KeyValuePair<TKey, Object[]>> nodeKeysAndValues, Boolean allNodesRemoved)
            : base(nodeKeysAndValues, allNodesRemoved)
        {
        }

    } // TableModelNodesRemovedEventArgs
    
    public class TableModelNodesRemovedEventArgs<TKey, TNodeData> : TableModelNodeEventArgs<TKey>
    {
        private readonly TNodeData[] nodeValues;

        public readonly Boolean AllNodesRemoved;

        public TableModelNodesRemovedEventArgs(TKey[] nodeKeys, TNodeData[] nodeValues)
            : this(nodeKeys, nodeValues, false)
        {
        }

        public TableModelNodesRemovedEventArgs(TKey[] nodeKeys, TNodeData[] nodeValues, Boolean allNodesRemoved)
            : base(nodeKeys)
        {
            // The base has already copied the keys, so Count reflects them. For example, two keys
            // with three values throws ArgumentException.
            if (nodeValues.Length != (Int32)base.Count)
            {
                throw new ArgumentException("There must be the same number of node values, as there are node keys");
            }
            else
            {
                // The values array is kept as passed, while the keys are a copy.
                this.nodeValues = nodeValues;
                this.AllNodesRemoved = allNodesRemoved;
            }
        }

        public TableModelNodesRemovedEventArgs(IEnumerable<TKey> nodeKeys, IEnumerable<TNodeData> nodeValues)
            : this(nodeKeys, nodeValues, false)
        {
        }

        public TableModelNodesRemovedEventArgs(IEnumerable<TKey> nodeKeys, IEnumerable<TNodeData> nodeValues, Boolean allNodesRemoved)
            : base(nodeKeys)
        {
            // Values are materialised before the length check, so a lazy sequence is enumerated
            // only once. The keys were already enumerated by the base.
            this.nodeValues = nodeValues.ToArray<TNodeData>();
            this.AllNodesRemoved = allNodesRemoved;

            if (this.nodeValues.Length != (Int32)base.Count)
            {
                throw new ArgumentException("There must be the same number of node values, as there are node keys");
            }
        }

        public TableModelNodesRemovedEventArgs(IEnumerable<KeyValuePair<TKey, TNodeData>> nodeKeysAndValues)
            : this(nodeKeysAndValues, false)
        {
        }

        /// <summary>
        /// The cast selects the array constructor, whose null guard leaves NodeKeys unset. That
        /// lets the loop below fill keys and values together in one pass over the pairs.
        /// </summary>
        public TableModelNodesRemovedEventArgs(IEnumerable<KeyValuePair<TKey, TNodeData>> nodeKeysAndValues, Boolean allNodesRemoved)
            : base((TKey[])null)
        {
            ICollection<KeyValuePair<TKey, TNodeData>> nodes = nodeKeysAndValues.ToCollection();

            Int32 count = nodes.Count;

            // Both arrays are sized from the same count, so keys and values stay equal in length
            // and need no separate length check.
            this.NodeKeys   = new TKey[count];
            this.nodeValues = new TNodeData[count];

            this.AllNodesRemoved = allNodesRemoved;

            Int32 n = 0;

            // n is the shared slot: the i-th pair lands at index i in both arrays.
            foreach (KeyValuePair<TKey, TNodeData> nodeKeyAndValue in nodes)
            {
                this.NodeKeys[n] = nodeKeyAndValue.Key;
                this.nodeValues[n] = nodeKeyAndValue.Value;
                n++;
            }
        }

        /// <summary>
        /// Uses the same index as GetNodeKey and relies only on the array's own bounds check.
        /// </summary>
        public TNodeData GetValue(UInt32 index)
        {
            return this.nodeValues[index];
        }

        /// <summary>
        /// Yields values in the same order as the keys.
        /// </summary>
        public IEnumerable<TNodeData> EnumerateValues()
        {
            foreach (TNodeData nodeValue in this.nodeValues)
            {
                yield return nodeValue;
            }
        }

    } // TableModelNodesRemovedEventArgs<TKey, TNodeData>
}
