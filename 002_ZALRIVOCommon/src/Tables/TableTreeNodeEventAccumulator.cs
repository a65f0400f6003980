/*
 * Collects tree-node moved and reordered notifications on top of the base node accumulator. While
 * Depth is above zero, keys are gathered into two sets. At Depth zero the matching event fires at
 * once. EmitEvents takes the gathered sets, raises at most one Moved and one Reordered event, then
 * lets the base emit its own events. Removing a node while keys are being gathered drops its key
 * from both sets, and IgnoreDepth above zero discards incoming moves and reorders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Tables
{
    /// <summary>
    /// Implemnets <see cref="ITableModelEventAccumulator"/> for <see cref="ITableModel"/> models
    /// </summary>
    public class TableTreeNodeEventAccumulator<TKey> : TableModelNodeEventAccumulator<TKey>
    {
        /// <summary>
        /// Event accumulates tree nodes' moved event
        /// </summary>
        public event EventHandler<TableModelNodeEventArgs<TKey>> Moved;
        /// <summary>
        /// Keys of moved nodes gathered while Depth is above zero; as a set it holds each key once
        /// per emitted event.
        /// </summary>
        private HashSet<TKey> moved;

        /// <summary>
        /// Event accumulates tree nodes' reordered event
        /// </summary>
        public event EventHandler<TableTreeNodesReorderedEventArgs<TKey>> Reordered;
        /// <summary>
        /// Keys of parents whose children were reordered, gathered the same way as moved keys.
        /// </summary>
        private HashSet<TKey> reordered;

        public TableTreeNodeEventAccumulator(object sender, IEqualityComparer<TKey> nodeKeyEqualityComparer = null)
            : base(sender, nodeKeyEqualityComparer)
        {
            // A null comparer falls back to default equality so both sets can be built with one
            // comparer.
            nodeKeyEqualityComparer = nodeKeyEqualityComparer ?? EqualityComparer<TKey>.Default;
            this.moved = new HashSet<TKey>(nodeKeyEqualityComparer);
            this.reordered = new HashSet<TKey>(nodeKeyEqualityComparer);
        }

        /// <summary>
        /// Emits sender's <see cref="Moved"/> event
        /// </summary>
        /// <param name="movedNodeKeys"></param>
        private void EmitMoved(IEnumerable<TKey> movedNodeKeys)
        {
            var handler = this.Moved;
            if (handler != null)
            {
                handler(this.Sender, new TableModelNodeEventArgs<TKey>(movedNodeKeys));
            }
        }

        /// <summary>
        /// Emits sender's <see cref="Reordered"/> event
        /// </summary>
        /// <param name="reorderedParentNodeKeys"></param>
        private void EmitReordered(IEnumerable<TKey> reorderedParentNodeKeys)
        {
            var handler = this.Reordered;
            if (handler != null)
            {
                handler(this.Sender, new TableTreeNodesReorderedEventArgs<TKey>(reorderedParentNodeKeys));
            }
        }

        #region ITableModelEventAccumulator implementations
        public override void OnRemoved(IEnumerable<TKey> nodeKeys, IEnumerable<object[]> nodeValues)
        {
            // Materialized once because the keys are enumerated here and again by the base call.
            ICollection<TKey> nodeKeysCollection = nodeKeys.ToCollection();
            // Pruning only happens while keys are being gathered, e.g. move A then remove A in one
            // batch gives no Moved event naming A.
            if (this.IgnoreDepth == 0 && this.Depth > 0)
            {
                foreach (var removedKey in nodeKeysCollection)
                {
                    this.moved.Remove(removedKey);
                    this.reordered.Remove(removedKey);
                }
            }

            base.OnRemoved(nodeKeysCollection, nodeValues);
        }

        public override void OnRemoved(TKey nodeKey, object[] nodeValues)
        {
            if (this.IgnoreDepth == 0 && this.Depth > 0)
            {
                // Same pruning as the collection overload, for a single key.
                this.moved.Remove(nodeKey);
                this.reordered.Remove(nodeKey);
            }

            base.OnRemoved(nodeKey, nodeValues);
        }

        /// <summary>
        /// Notifies sender when nodes are about to be moved [Threadsafe]
        /// </summary>
        /// <param name="nodeKeys"></param>
        public void OnMoved(IEnumerable<TKey> nodeKeys)
        {
            // Moves reported while IgnoreDepth is above zero are dropped, not deferred.
            if (this.IgnoreDepth > 0) return; // Ignored depth

            if (this.Depth > 0)
            {
                // Gathering merges repeated keys across calls, so three moves of one node emit
                // that key once.
                foreach (var nodeKey in nodeKeys)
                {
                    if (!moved.Contains(nodeKey))
                    {
                        moved.Add(nodeKey);
                    }
                }
            }
            else
            {
                // Immediate emission passes the caller's sequence as given, duplicates included.
                EmitMoved(nodeKeys);
            }
        }

        /// <summary>
        /// Notifies sender when nodes are about to be reordered [Threadsafe]
        /// </summary>
        /// <param name="reorderedParentNodeKeys"></param>
        public void OnReordered(IEnumerable<TKey> reorderedParentNodeKeys)
        {
            // Reorders reported while IgnoreDepth is above zero are dropped, not deferred.
            if (this.IgnoreDepth > 0) return; // Ignored depth

            if (this.Depth > 0)
            {
                foreach (var nodeKey in reorderedParentNodeKeys)
                {
                    if (!reordered.Contains(nodeKey))
                    {
                        reordered.Add(nodeKey);
                    }
                }
            }
            else
            {
                // Immediate emission passes the caller's parent keys as given.
                EmitReordered(reorderedParentNodeKeys);
            }
        }

        #endregion

        protected override void EmitEvents()
        {
            // Get current state and remove it from notification properties
            var movedOnly = this.moved; this.moved = new HashSet<TKey>(movedOnly.Comparer);
            var reorderedOnly = this.reordered; this.reordered = new HashSet<TKey>(reorderedOnly.Comparer);

            // Emit events with values from current state
            var movedHandler = this.Moved;
            // An empty set raises nothing, so a batch with no moves emits no Moved event.
            if (movedHandler != null && movedOnly.Count > 0)
            {
                movedHandler(
                    this.Sender,
                    new TableModelNodeEventArgs<TKey>(movedOnly)
                );
            }

            var reorderedHandler = this.Reordered;
            if (reorderedHandler != null && reorderedOnly.Count > 0)
            {
                reorderedHandler(
                    this.Sender,
                    new TableTreeNodesReorderedEventArgs<TKey>(reorderedOnly)
                );
            }

            // Base events are raised after Moved and Reordered.
            base.EmitEvents();
        }
    }
}
