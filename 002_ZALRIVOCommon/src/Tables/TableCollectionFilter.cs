/*
 * Presents a filtered, flat view of another table collection: rows of the wrapped collection that
 * pass FilterFunction are kept in a key-to-values dictionary and an ordered key list, and the read
 * members answer from that view. Change events from the wrapped collection are turned into events
 * about the visible rows. Add, modify and remove notifications go through an event accumulator
 * that SuspendEvents and ResumeEvents bracket, while will-be-removed, reorder, key-change and
 * internal-modification notices are raised directly. Assigning InternalCollection detaches from
 * the old source, empties the view, attaches to the new source and runs a full Refilter, and
 * UpdateInfo reports progress of both the source and each Refilter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Localization;

namespace ZALRIVO.Common.Tables {
   /// <summary>
   /// Shows the same columns as the wrapped collection but only its filtered rows, under the same
   /// keys; paths are one level deep because the view is flat.
   /// </summary>
   public class TableCollectionFilter<TKey> : AbstractExtendedDisposable, ITableCollectionFilter<TKey> {
      public TableModelUpdateInfo UpdateInfo { get; private set; }

      #region Event Handling

      /// <summary>
      /// Collects added, modified and removed notifications, and the constructor routes its output
      /// to NodesAdded, NodesModified and NodesRemoved. Every call into it is made under a lock on
      /// the accumulator itself, and value lookups fall back to it for rows that were just removed.
      /// </summary>
      private readonly TableModelNodeEventAccumulator<TKey> eventAccumulator;

      /// <summary>
      /// Starts holding back accumulated events; each call is meant to be matched by ResumeEvents,
      /// as the InternalCollection setter does in a finally block.
      /// </summary>
      public void SuspendEvents() {
         lock(eventAccumulator) {
            eventAccumulator.BeginAccumulation();
         }
      }

      /// <summary>
      /// Ends accumulation started by SuspendEvents; the accumulator's Added, Modified and Removed
      /// events reach listeners through the proxy handlers below.
      /// </summary>
      public void ResumeEvents() {
         lock(eventAccumulator) {
            eventAccumulator.EndAccumulation();
         }
      }

      /// <summary>
      /// In this class it is raised only when the wrapped collection reports its own suspension,
      /// not by SuspendEvents above.
      /// </summary>
      public event EventHandler EventsSuspended;

      protected void EmitEventsSuspended() {
         var handler = EventsSuspended;
         if(handler != null) handler(this, EventArgs.Empty);
      }

      public event EventHandler EventsResumed;

      protected void EmitEventsResumed() {
         var handler = EventsResumed;
         if(handler != null) handler(this, EventArgs.Empty);
      }
      #endregion

      /// <summary>
      /// Changing the source empties the view and rebuilds it against the new collection; assigning
      /// the same instance again does nothing because of the reference check.
      /// </summary>
      public ITableCollection<TKey> InternalCollection {
         get { return internalCollection; }
         private set {
            if(!ReferenceEquals(value, internalCollection)) {
               try {
                  // Events produced while swapping are accumulated and released by ResumeEvents in
                  // the finally block, even if a step throws.
                  SuspendEvents();

                  if(internalCollection != null) {
                     // Unregister from collection
                     TableCollectionHelper<TKey>.UnregisterTableCollectionEvents(internalCollection, OnInternalCollectionRowsAdded, OnInternalCollectionNodesModified, OnInternalCollectionRowsWillBeRemoved, OnInternalCollectionNodesRemoved, OnInternalCollectionRowsReordered, OnInternalCollectionRowKeysChanged, OnInternalCollectionBeginInternalModification, OnInternalCollectionEndInternalModification);
                     internalCollection.EventsSuspended -= InternalCollectionOnEventsSuspended;
                     internalCollection.EventsResumed -= InternalCollectionOnEventsResumed;

                     lock(internalCollection.UpdateInfo) {
                        internalCollection.UpdateInfo.Started -= InternalCollectionOnUpdateStarted;
                        internalCollection.UpdateInfo.Progress -= InternalCollectionOnUpdateProgress;
                        internalCollection.UpdateInfo.Done -= InternalCollectionOnUpdateDone;
                     }

                     // remove all rows
                     if(nodes.Count > 0) {
                        // Announces removal of every shown row before the view is emptied.
                        OnInternalCollectionRowsWillBeRemoved(internalCollection, new TableModelNodeEventArgs<TKey>(nodes.Keys));
                        order.Clear();
                        var oldNodes = nodes;
                        // Swapping in a new dictionary lets the old one go to the accumulator with
                        // its keys and values intact; the new one's comparer comes from
                        // KeyGenerator, which at this point still reads the outgoing collection.
                        nodes = new Dictionary<TKey, object[]>((IEqualityComparer<TKey>)KeyGenerator);
                        lock(eventAccumulator) eventAccumulator.OnRemoved(oldNodes.Keys, oldNodes.Values);
                     }
                  } else {
                     // With no previous source the view is cleared directly and events go straight
                     // to listeners, bypassing the accumulator. When the constructor reaches this
                     // branch the order is empty and no handler can be attached yet, so nothing is
                     // raised.
                     EmitNodesWillBeRemoved(order);
                     var oldOrder = new List<TKey>(order);
                     order.Clear();
                     nodes.Clear();
                     // The removed-values argument is built from an empty object array and the
                     // removed key count.
                     EmitNodesRemoved(oldOrder, EnumeratorHelper.EnumerateValueMultipleTimes(new object[0], (uint)oldOrder.Count));
                  }

                  // Stored before registration and Refilter because both read internalCollection.
                  internalCollection = value;

                  // Hooks every notification the view depends on, then a full refilter in both
                  // directions fills the empty view with all rows that pass.
                  if(internalCollection != null) {
                     // Register with new collection
                     TableCollectionHelper<TKey>.RegisterTableCollectionEvents(internalCollection, OnInternalCollectionRowsAdded, OnInternalCollectionNodesModified, OnInternalCollectionRowsWillBeRemoved, OnInternalCollectionNodesRemoved, OnInternalCollectionRowsReordered, OnInternalCollectionRowKeysChanged, OnInternalCollectionBeginInternalModification, OnInternalCollectionEndInternalModification);
                     internalCollection.EventsSuspended += InternalCollectionOnEventsSuspended;
                     internalCollection.EventsResumed += InternalCollectionOnEventsResumed;

                     lock(internalCollection.UpdateInfo) {
                        internalCollection.UpdateInfo.Started += InternalCollectionOnUpdateStarted;
                        internalCollection.UpdateInfo.Progress += InternalCollectionOnUpdateProgress;
                        internalCollection.UpdateInfo.Done += InternalCollectionOnUpdateDone;
                     }

                     // apply filter
                     Refilter(FilterConditionChangeType.Both);
                  }
               } finally {
                  ResumeEvents();
               }
            }
         }
      }

      /// <summary>
      /// Mirrors the wrapped collection's suspension to this view's listeners.
      /// </summary>
      private void InternalCollectionOnEventsSuspended(object sender, EventArgs e) {
         EmitEventsSuspended();
      }

      private void InternalCollectionOnEventsResumed(object sender, EventArgs e) {
         EmitEventsResumed();
      }

      /// <summary>
      /// The three update handlers copy the wrapped collection's progress into this view's
      /// UpdateInfo, each under a lock on that object.
      /// </summary>
      private void InternalCollectionOnUpdateStarted(object sender, ProgressEventArgs e) {
         lock(UpdateInfo) UpdateInfo.Begin(e.Text);
      }

      private void InternalCollectionOnUpdateProgress(object sender, ProgressEventArgs e) {
         lock(UpdateInfo) UpdateInfo.ReportProgress(e.Text, e.Progress);
      }

      private void InternalCollectionOnUpdateDone(object sender, ProgressEventArgs e) {
         lock(UpdateInfo) UpdateInfo.End(e.Text);
      }

      /// <summary>
      /// Predicate deciding which rows of the wrapped collection are shown; null shows every row.
      /// Setting a different delegate runs a full refilter, while a delegate that Equals the
      /// current one (same method, target and invocation list) is ignored.
      /// </summary>
      public Func<ITableModel<TKey>, TKey, bool> FilterFunction {
         get {
            return filterFunction;
         }

         set {
            if(!Equals(value, filterFunction)) {
               filterFunction = value;
               Refilter(FilterConditionChangeType.Both);
            }
         }
      }

      private ITableCollection<TKey> internalCollection;
      /// <summary>
      /// Visible rows mapped to the value arrays taken from the source when they became visible;
      /// every handler keeps its key set in step with order.
      /// </summary>
      private Dictionary<TKey, object[]> nodes = new Dictionary<TKey, object[]>();
      /// <summary>
      /// Visible keys in display order; Count, indexing, navigation and enumeration all read from
      /// this list.
      /// </summary>
      private readonly List<TKey> order = new List<TKey>();
      private Func<ITableModel<TKey>, TKey, bool> filterFunction;

      /// <summary>
      /// UpdateInfo and the accumulator must exist before InternalCollection is assigned, because
      /// the setter and Refilter lock on both and a lock on null throws.
      /// </summary>
      public TableCollectionFilter(ITableCollection<TKey> internalCollection) {
         UpdateInfo = new TableModelUpdateInfo();

         eventAccumulator = new TableModelNodeEventAccumulator<TKey>(this, null);
         eventAccumulator.Added += EventAccumulatorOnAdded;
         eventAccumulator.Modified += EventAccumulatorOnModified;
         eventAccumulator.Removed += EventAccumulatorOnRemoved;

         InternalCollection = internalCollection;
      }

      // Event accumulation Proxy

      private void EventAccumulatorOnAdded(object sender, TableModelNodeEventArgs<TKey> e) {
         // Re-raises the accumulator's batches with this view as sender.
         var handler = NodesAdded;
         if(handler != null) handler(this, e);
      }

      private void EventAccumulatorOnModified(object sender, TableModelNodeEventArgs<TKey> e) {
         var handler = NodesModified;
         if(handler != null) handler(this, e);
      }

      /// <summary>
      /// Converts the accumulator's removal arguments to the public removal argument type, keeping
      /// keys and values paired.
      /// </summary>
      private void EventAccumulatorOnRemoved(object sender, TableModelNodesRemovedEventArgs<TKey, object[]> e) {
         var handler = NodesRemoved;
         if(handler != null) handler(this, new TableModelNodesRemovedEventArgs<TKey>(e.EnumerateNodeKeys(), e.EnumerateValues()));
      }

      // Filtering

      private bool FilterRow(ITableModel<TKey> collection, TKey rowKey) {
         // A missing filter accepts every row. The model passed in is what the filter reads values
         // from: the source during Refilter's full and widening passes, but this view during the
         // narrowing pass.
         return filterFunction == null || filterFunction(collection, rowKey);
      }

      /// <summary>
      /// Recomputes the view after the filter changed. LessRestrictive only looks for newly passing
      /// rows among the hidden ones, MoreRestrictive only re-tests shown rows, and Both re-tests
      /// every row of the source; a value whose masked bits match none of these leaves the view
      /// unchanged.
      /// </summary>
      public void Refilter(FilterConditionChangeType conditionChangeType) {
         lock(UpdateInfo) UpdateInfo.Begin(Localizer.GetString("Filtering"));
         try {
            // The source's notifications are held back while the view is rebuilt and released in
            // the finally block.
            internalCollection.SuspendEvents();

            // Calculate new view

            HashSet<TKey> hideNodes = null;
            Dictionary<TKey, object[]> showNodes = null;
            List<TKey> newOrder = null;

            // Each case yields the complete new order plus the rows to add (showNodes) and/or the
            // rows to drop (hideNodes).
            switch(conditionChangeType & FilterConditionChangeType.Both) {
               case FilterConditionChangeType.LessRestrictive:
               {
                  showNodes = new Dictionary<TKey, object[]>();
                  newOrder = new List<TKey>();

                  // Walks the source in its own order so shown rows keep their relative positions;
                  // rows already shown are kept without re-testing. Example: source A,B,C,D with
                  // A,C shown, where B now passes but D does not, gives newOrder A,B,C and
                  // showNodes {B}.
                  foreach(var rowKey in internalCollection.EnumerateKeys()) {
                     if(!nodes.ContainsKey(rowKey)) {
                        if(FilterRow(internalCollection, rowKey)) {
                           newOrder.Add(rowKey);
                           showNodes.Add(rowKey, internalCollection.GetValues(rowKey));
                        }
                     } else {
                        newOrder.Add(rowKey);
                     }
                  }
                  break;
               }

               case FilterConditionChangeType.MoreRestrictive:
               {
                  hideNodes = new HashSet<TKey>();
                  newOrder = new List<TKey>();

                  // Only shown rows are re-tested, and against this view, so the filter sees the
                  // values held in nodes; newOrder is order minus the failures.
                  foreach(var rowKey in order) {
                     if(!FilterRow(this, rowKey)) {
                        hideNodes.Add(rowKey);
                     } else {
                        newOrder.Add(rowKey);
                     }
                  }
                  break;
               }

               case FilterConditionChangeType.Both:
               {
                  showNodes = new Dictionary<TKey, object[]>();
                  // Starts by assuming every shown row will be hidden and strikes each one that
                  // still passes. Example: shown A,B and source A,B,C with A and C passing gives
                  // hideNodes {B}, showNodes {C} and newOrder A,C.
                  hideNodes = new HashSet<TKey>(order);
                  newOrder = new List<TKey>();

                  foreach(var rowKey in internalCollection.EnumerateKeys()) {
                     if(FilterRow(internalCollection, rowKey)) {
                        if(hideNodes.Contains(rowKey)) {
                           hideNodes.Remove(rowKey);
                           newOrder.Add(rowKey);
                        } else {
                           newOrder.Add(rowKey);
                           showNodes.Add(rowKey, internalCollection.GetValues(rowKey));
                        }
                     }
                  }
                  break;
               }
            }

            // Apply the new view

            if(newOrder != null) {
               // The order is replaced and new rows enter nodes first; removals then leave nodes
               // and are reported before additions.
               order.Clear();
               order.AddRange(newOrder);
               if(showNodes != null) {
                  foreach(var node in showNodes) {
                     nodes.Add(node.Key, node.Value);
                  }
               }
            }

            if(hideNodes != null && hideNodes.Count > 0) {
               var removedValues = new List<object[]>();
               foreach(var rowKey in hideNodes) {
                  nodes.Remove(rowKey);
                  // The removed values handed to the accumulator are read from the source at this
                  // point.
                  removedValues.Add(internalCollection.GetValues(rowKey));
               }
               lock(eventAccumulator) eventAccumulator.OnRemoved(hideNodes, removedValues);
            }

            if(showNodes != null && showNodes.Count > 0) {
               lock(eventAccumulator) eventAccumulator.OnAdded(showNodes.Keys);
            }
         } finally {
            internalCollection.ResumeEvents();
         }

         lock(UpdateInfo) UpdateInfo.End(Localizer.GetString("Filtering"));
      }

      /// <summary>
      /// Adds the given rows to the indices.
      /// </summary>
      private void OnInternalCollectionRowsAdded(object sender, TableModelNodeEventArgs<TKey> e) {
         // Rows that pass the filter are appended to the end of the display order wherever the
         // source placed them; nodes.Add throws if a key is already shown.
         var collection = (ITableCollection<TKey>)sender;
         var newRows = new List<TKey>();
         foreach(var rowKey in e.EnumerateNodeKeys()) {
            if(FilterRow(collection, rowKey)) {
               order.Add(rowKey);
               nodes.Add(rowKey, collection.GetValues(rowKey));
               newRows.Add(rowKey);
            }
         }

         if(newRows.Count > 0) {
            lock(eventAccumulator) eventAccumulator.OnAdded(newRows);
         }
      }

      /// <summary>
      /// Modifies the given rows in the indices.
      /// </summary>
      private void OnInternalCollectionNodesModified(object sender, TableModelNodeEventArgs<TKey> e) {
         // Forwards only keys that are shown. The filter is not re-run, so a modified row stays
         // shown or hidden until the next Refilter. The Where is lazy and consults nodes when the
         // sequence is enumerated.
         lock(eventAccumulator) eventAccumulator.OnModified(e.EnumerateNodeKeys().Where(nodeKey => nodes.ContainsKey(nodeKey)));
      }

      private void OnInternalCollectionNodesRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e) {
         var removedNodeKeys = new List<TKey>();
         var removedNodeValues = new List<object[]>();
         // Keys and values arrive as two sequences zipped into pairs. Rows this view never showed
         // are skipped, and the values from the event are kept so the accumulator can still answer
         // lookups for them.
         foreach(var pair in EnumeratorHelper.EnumerateTuples("Node key", e.EnumerateNodeKeys(), "node values", e.EnumerateValues())) {
            var nodeKey = pair.Item1;
            if(nodes.Remove(nodeKey)) {
               order.Remove(nodeKey);
               removedNodeKeys.Add(nodeKey);
               removedNodeValues.Add(pair.Item2);
            }
         }

         if(removedNodeKeys.Count > 0) {
            lock(eventAccumulator) eventAccumulator.OnRemoved(removedNodeKeys, removedNodeValues);
         }
      }

      private void OnInternalCollectionRowsWillBeRemoved(object sender, TableModelNodeEventArgs<TKey> e) {
         // Only keys currently shown are announced, and the check is deferred until a listener
         // enumerates the sequence. This event is raised directly, not through the accumulator.
         EmitNodesWillBeRemoved(e.EnumerateNodeKeys().Where(nodeKey => nodes.ContainsKey(nodeKey)));
      }

      /// <summary>
      /// Rebuilds the display order from the source's new order, keeping only shown rows. Example:
      /// shown A,C and source order C,B,A give C,A. If a shown key is absent from the source, for
      /// instance shown A,C against source C,B, it throws reporting 1 missing key before order is
      /// touched.
      /// </summary>
      private void OnInternalCollectionRowsReordered(object sender, TableCollectionNodesReorderedEventArgs<TKey> e) {
         var collection = (ITableCollection<TKey>)sender;
         var newOrder = new List<TKey>();
         foreach(var rowKey in collection.EnumerateKeys()) {
            if(nodes.ContainsKey(rowKey)) {
               newOrder.Add(rowKey);
            }
         }

         var keys = new HashSet<TKey>(order);
         foreach(var key in newOrder) {
            keys.Remove(key);
         }
         if(keys.Count != 0) {
            throw new ArgumentException(string.Format("nodeKeys enumeration is missing {0} keys", keys.Count));
         }

         order.Clear();
         order.AddRange(newOrder);

         // Listeners get the filtered newOrder, limited to the rows this view shows.
         OnNodesReordered(newOrder);
      }

      /// <summary>
      /// Renames shown keys in place, keeping their position and values; keys this view does not
      /// show are ignored. Both branches update the view the same way, but the first also collects
      /// the applied changes so listeners hear only about shown keys, and it raises nothing if none
      /// applied. Each lookup is a linear search of order.
      /// </summary>
      private void OnInternalCollectionRowKeysChanged(object sender, TableModelNodeKeysChangedEventArgs<TKey> e) {
         var handler = RowKeysChanged;
         if(handler != null) {
            var keyChanges = new List<Tuple<TKey, TKey>>();

            foreach(var keyChange in e.EnumerateOldAndNewNodeKeys()) {
               var oldKey = keyChange.Item1;
               var newKey = keyChange.Item2;

               var i = order.IndexOf(oldKey);
               if(i >= 0) {
                  keyChanges.Add(new Tuple<TKey, TKey>(oldKey, newKey));
                  order[i] = newKey;
                  // A key found in order is expected in nodes too; the dictionary indexer throws
                  // otherwise.
                  var values = nodes[oldKey];
                  nodes.Remove(oldKey);
                  nodes[newKey] = values;
               }
            }

            if(keyChanges.Count > 0) {
               handler(this, new TableModelNodeKeysChangedEventArgs<TKey>(keyChanges));
            }
         } else {
            foreach(var keyChange in e.EnumerateOldAndNewNodeKeys()) {
               var oldKey = keyChange.Item1;
               var newKey = keyChange.Item2;

               var i = order.IndexOf(oldKey);
               if(i >= 0) {
                  order[i] = newKey;
                  var values = nodes[oldKey];
                  nodes.Remove(oldKey);
                  nodes[newKey] = values;
               }
            }
         }
      }

      /// <summary>
      /// Forwarded with the source collection, not this view, as sender.
      /// </summary>
      private void OnInternalCollectionBeginInternalModification(object sender, EventArgs e) {
         var handler = InternalModificationStarted;
         if(handler != null) handler(sender, EventArgs.Empty);
      }

      private void OnInternalCollectionEndInternalModification(object sender, EventArgs e) {
         var handler = InternalModificationFinished;
         if(handler != null) handler(sender, EventArgs.Empty);
      }

      // self emitting events

      protected void EmitNodesAdded(IEnumerable<TKey> nodeKeys) {
         // Raises straight to listeners, bypassing the accumulator; the same holds for the other
         // Emit methods below.
         var handler = NodesAdded;
         if(handler != null) handler(this, new TableModelNodeEventArgs<TKey>(nodeKeys));
      }

      protected void EmitNodesWillBeRemoved(IEnumerable<TKey> nodeKeys) {
         var handler = NodesWillBeRemoved;
         if(handler != null) handler(this, new TableModelNodeEventArgs<TKey>(nodeKeys));
      }

      protected void EmitNodesRemoved(IEnumerable<TKey> nodeKeys, IEnumerable<object[]> nodeValues) {
         var handler = NodesRemoved;
         if(handler != null) handler(this, new TableModelNodesRemovedEventArgs<TKey>(nodeKeys, nodeValues));
      }

      /// <summary>
      /// Keys not shown are filtered out lazily, when listeners enumerate them.
      /// </summary>
      public void EmitNodesModified(IEnumerable<TKey> nodeKeys) {
         var handler = NodesModified;
         if(handler != null) handler(this, new TableModelNodeEventArgs<TKey>(nodeKeys.Where(nodeKey => nodes.ContainsKey(nodeKey))));
      }

      protected void OnNodesReordered(IEnumerable<TKey> newOrder) {
         var handler = RowsReordered;
         if(handler != null) handler(this, new TableCollectionNodesReorderedEventArgs<TKey>(newOrder));
      }

      #region IReadOnlyTableModel Members

      /// <summary>
      /// Column metadata comes straight from the source; the view filters rows only.
      /// </summary>
      public TableModelColumnDescriptor Columns {
         get { return internalCollection.Columns; }
      }

      public uint ColumnCount {
         get { return internalCollection.ColumnCount; }
      }

      public Type GetColumnType(uint columnIndex) {
         return internalCollection.GetColumnType(columnIndex);
      }

      public IEnumerable<Type> EnumerateColumnTypes() {
         return internalCollection.EnumerateColumnTypes();
      }

      /// <summary>
      /// Counts visible rows, not the source's.
      /// </summary>
      public uint Count {
         get { return (uint)order.Count; }
      }

      public event EventHandler<TableModelNodeEventArgs<TKey>> NodesAdded;
      public event EventHandler<TableModelNodeEventArgs<TKey>> NodesModified;
      public event EventHandler<TableModelNodeEventArgs<TKey>> NodesWillBeRemoved;
      public event EventHandler<TableModelNodesRemovedEventArgs<TKey>> NodesRemoved;

      #endregion

      #region ITableModel<TKey> Members

      /// <summary>
      /// Null while no source is attached.
      /// </summary>
      public ITableModelKeyGenerator<TKey> KeyGenerator {
         get { return internalCollection != null ? internalCollection.KeyGenerator : null; }
      }

      /// <summary>
      /// The view is flat, so GetChildIndex reports this default key as every row's parent.
      /// </summary>
      public TKey NullKey {
         get { return default(TKey); }
      }

      public bool ContainsKey(TKey nodeKey) {
         return nodes.ContainsKey(nodeKey);
      }

      /// <summary>
      /// Linear search; gives -1 for rows not shown.
      /// </summary>
      public int GetChildIndex(TKey nodeKey) {
         return order.IndexOf(nodeKey);
      }

      public int GetChildIndex(TKey nodeKey, out TKey parentNodeKey) {
         parentNodeKey = NullKey;
         return order.IndexOf(nodeKey);
      }

      /// <summary>
      /// Reads shown rows from nodes, then falls back to values the accumulator holds for removed
      /// rows, so listeners handling a removal can still read them; other keys throw
      /// ArgumentException. columnIndex is not range-checked here, so an index past the array
      /// throws from the array access.
      /// </summary>
      public object GetValue(TKey nodeKey, uint columnIndex) {
         object[] values;
         if(nodes.TryGetValue(nodeKey, out values)) {
            return values[columnIndex];
         } else {
            lock(eventAccumulator) {
               if(eventAccumulator.TryGetRemovedNodeValues(nodeKey, out values)) {
                  return values[columnIndex];
               }
            }
         }
         throw new ArgumentException("Invalid nodeKey");
      }

      public object[] GetValues(TKey nodeKey) {
         object[] values;
         if(nodes.TryGetValue(nodeKey, out values)) {
            return values;
         } else {
            lock(eventAccumulator) {
               if(eventAccumulator.TryGetRemovedNodeValues(nodeKey, out values)) {
                  return values;
               }
            }
         }
         throw new ArgumentException("Invalid nodeKey");
      }

      /// <summary>
      /// Same lookup as GetValue, but unknown keys give false and a null value instead of throwing.
      /// </summary>
      public bool TryGetValue(TKey nodeKey, uint columnIndex, out object value) {
         object[] values;
         if(nodes.TryGetValue(nodeKey, out values)) {
            value = values[columnIndex];
            return true;
         } else {
            lock(eventAccumulator) {
               if(eventAccumulator.TryGetRemovedNodeValues(nodeKey, out values)) {
                  value = values[columnIndex];
                  return true;
               }
            }
         }
         value = null;
         return false;
      }

      /// <summary>
      /// Gives false when the stored value is not a TValue, including when it is null, because the
      /// is test fails for null. Example: a stored 5 read as string gives false and null.
      /// </summary>
      public bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value) {
         object[] values;
         if(nodes.TryGetValue(nodeKey, out values)) {
            var v = values[columnIndex];
            if(v is TValue) {
               value = (TValue)v;
               return true;
            }
            value = default(TValue);
            return false;
         } else {
            lock(eventAccumulator) {
               if(eventAccumulator.TryGetRemovedNodeValues(nodeKey, out values)) {
                  var v = values[columnIndex];
                  if(v is TValue) {
                     value = (TValue)v;
                     return true;
                  }
               }
            }
         }
         value = default(TValue);
         return false;
      }

      public bool TryGetValues(TKey nodeKey, out object[] values) {
         if(nodes.TryGetValue(nodeKey, out values)) {
            return true;
         } else {
            lock(eventAccumulator) {
               if(eventAccumulator.TryGetRemovedNodeValues(nodeKey, out values)) {
                  return true;
               }
            }
         }
         values = null;
         return false;
      }

      /// <summary>
      /// Compared with TKey's own Equals rather than the dictionary's comparer; an empty view gives
      /// false.
      /// </summary>
      public bool IsFirstNode(TKey nodeKey) {
         if(order.Count > 0) {
            return order[0].Equals(nodeKey);
         } else {
            return false;
         }
      }

      public bool IsLastNode(TKey nodeKey) {
         var c = order.Count;
         if(c > 0) {
            return order[c - 1].Equals(nodeKey);
         } else {
            return false;
         }
      }

      /// <summary>
      /// Neighbours follow display order; the helper receives NullKey together with the order list.
      /// </summary>
      public bool TryGetNextKey(TKey referenceKey, out TKey nextKey) {
         return TableCollectionHelper<TKey>.GetNextKey(order, NullKey, referenceKey, out nextKey);
      }

      public bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey) {
         return TableCollectionHelper<TKey>.GetPreviousKey(order, NullKey, referenceKey, out previousKey);
      }

      /// <summary>
      /// Lazy: changing the view while a caller is still enumerating makes the list enumerator
      /// throw InvalidOperationException.
      /// </summary>
      public IEnumerable<TKey> EnumerateKeys() {
         foreach(var nodeKey in order) {
            yield return nodeKey;
         }
      }

      public event EventHandler InternalModificationStarted;
      public event EventHandler InternalModificationFinished;

      #endregion

      #region ITableCollection<TKey> Members

      /// <summary>
      /// Values are read from the source for each shown key, not from the arrays held in nodes.
      /// </summary>
      public IEnumerable<object> EnumerateValues(uint columnIndex) {
         foreach(var nodeKey in order) {
            yield return internalCollection.GetValue(nodeKey, columnIndex);
         }
      }

      /// <summary>
      /// Values that are not T, nulls included, are skipped rather than returned as default.
      /// </summary>
      public IEnumerable<T> EnumerateValues<T>(uint columnIndex) {
         foreach(var v in EnumerateValues(columnIndex)) {
            if(v is T) {
               yield return (T)v;
            }
         }
      }

      public IEnumerable<object[]> EnumerateRows() {
         foreach(var nodeKey in order) {
            yield return internalCollection.GetValues(nodeKey);
         }
      }

      public event EventHandler<TableCollectionNodesReorderedEventArgs<TKey>> RowsReordered;
      public event EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> RowKeysChanged;

      /// <summary>
      /// Counts from zero in display order; an index at or past Count gives false and the default
      /// key.
      /// </summary>
      public bool GetNodeKeyAtIndex(uint index, out TKey nodeKey) {
         if(order.Count > index) {
            nodeKey = order[(int)index];
            return true;
         }
         nodeKey = default(TKey);
         return false;
      }

      /// <summary>
      /// Linear scan in dictionary order, which is unspecified, so with duplicate values the key
      /// returned need not be the first in display order. Matches by reference or Equals; the
      /// column is range-checked against the source.
      /// </summary>
      public bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey) {
         if(columnIndex < internalCollection.ColumnCount) {
            foreach(var pair in nodes) {
               var v = pair.Value[columnIndex];
               if(ReferenceEquals(v, value) || Equals(v, value)) {
                  nodeKey = pair.Key;
                  return true;
               }
            }
            nodeKey = NullKey;
            return false;
         } else {
            throw new ArgumentOutOfRangeException("columnIndex");
         }
      }

      #endregion

      #region IEnumerable

      /// <summary>
      /// Yields each shown row's value array from the source, in display order.
      /// </summary>
      public IEnumerator GetEnumerator() {
         foreach(var nodeKey in order) {
            yield return internalCollection.GetValues(nodeKey);
         }
      }

      #endregion

      /// <summary>
      /// Detaching through the setter unsubscribes from the source and empties the view.
      /// </summary>
      protected override void Dispose(bool disposing) {
         InternalCollection = null;
      }

      /// <summary>
      /// Reverse buffers all keys before yielding the first one.
      /// </summary>
      public IEnumerable<TKey> EnumerateKeys(bool reverse) {
         return reverse ? EnumerateKeys().Reverse() : EnumerateKeys();
      }

      /// <summary>
      /// A path is a single row index into the display order.
      /// </summary>
      public ICollectionPath GetNodePath(TKey nodeKey) {
         var rowIndex = order.IndexOf(nodeKey);
         if(rowIndex >= 0) return new TableCollectionPath((uint)rowIndex);
         throw new ArgumentException("Invalid nodeKey");
      }

      /// <summary>
      /// Dictionary order, not display order.
      /// </summary>
      public IEnumerable<TKey> EnumerateAllNodeKeysUnordered() {
         foreach(var nodeKey in nodes.Keys) {
            yield return nodeKey;
         }
      }

      public IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered() {
         foreach(var pair in nodes) {
            yield return pair;
         }
      }

      /// <summary>
      /// Only one-level paths are accepted and any other depth throws, while an index past the end
      /// gives false and NullKey.
      /// </summary>
      public bool GetNodeKey(ICollectionPath path, out TKey nodeKey) {
         if(path.Depth == 1) {
            var rowIndex = path.Indices[0];
            if(order.Count > rowIndex) {
               nodeKey = order[(int)rowIndex];
               return true;
            }
            nodeKey = NullKey;
            return false;
         }
         throw new ArgumentException("Invalid path");
      }
   }
}
