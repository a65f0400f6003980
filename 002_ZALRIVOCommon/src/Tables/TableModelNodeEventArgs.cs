/*
 * Event data naming one or more table node keys. The keys are copied into an array at
 * construction, so later changes to the caller's collection do not show through. Readers get the
 * key count, index a single key, or enumerate the keys in order.
 */
namespace ZALRIVO.Common.Tables
{
    using ZALRIVO.Common.Helpers;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class TableModelNodeEventArgs<TKey> : EventArgs
    {
        /// <summary>
        /// The protected setter lets derived classes fill the keys themselves, as the removed-nodes
        /// constructor taking key/value pairs does.
        /// </summary>
        protected TKey[] NodeKeys { get; set; }

        public TableModelNodeEventArgs(TKey nodeKey)
        {
            this.NodeKeys = new TKey[] { nodeKey };
        }

        public TableModelNodeEventArgs(TKey[] nodeKeys)
        {
            if (nodeKeys != null)
            {
                this.NodeKeys = nodeKeys.ToArray<TKey>();
            }
        }

        public TableModelNodeEventArgs(IEnumerable<TKey> nodeKeys)
        {
            if (nodeKeys != null)
            {
                this.NodeKeys = nodeKeys.ToArray<TKey>();
            }
        }

        public UInt32 Count 
        {
            get
            {
                return (UInt32)this.NodeKeys.Length;
            }
        }

        public IEnumerable<TKey> EnumerateNodeKeys()
        {
            foreach (TKey nodeKey in this.NodeKeys)
            {
                yield return nodeKey;
            }
        }

        /// <summary>
        /// Not range-checked here: an index at or past Count throws IndexOutOfRangeException from
        /// the array access.
        /// </summary>
        public TKey GetNodeKey(UInt32 index)
        {
            return this.NodeKeys[index];
        }

    } // TableModelNodeEventArgs
}
