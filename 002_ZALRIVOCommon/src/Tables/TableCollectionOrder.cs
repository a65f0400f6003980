/*
 * Presents an ITableCollection in a key order of its own: a private list of keys mirrors the
 * wrapped collection's rows, while values, columns and key lookups are forwarded to that
 * collection. Handlers registered when InternalCollection is set keep the list in step with added,
 * removed and re-keyed rows and pass the changes on; added, modified and removed notices go
 * through a TableModelNodeEventAccumulator, which re-raises them as this object's events.
 * UpdateOrder sorts a copy of the list with QuickSortAsync and CompareFunction, reports progress
 * through UpdateInfo, and swaps the result in only when the sort succeeds. The key list, the
 * accumulator and UpdateInfo each serve as the lock that guards their own use.
 */
namespace ZALRIVO.Common.Tables {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using ZALRIVO.Common.Helpers;
    using ZALRIVO.Common.Localization;

    /// <summary>
    /// a tablecollection that can reorder its data if required
    /// currently postponed is the support for parents and children
    /// </summary>
    public class TableCollectionOrder<TKey> : AbstractExtendedDisposable, ITableCollection<TKey> {
        #region EventAccumulator

        /// <summary>
        /// Collects added, modified and removed notices and hands them back through its Added,
        /// Modified and Removed events, which the constructor wires to NodesAdded, NodesModified
        /// and NodesRemoved. It is also the lock object for every call made on it, so accumulation
        /// state is never touched by two threads at once.
        /// </summary>
        private readonly TableModelNodeEventAccumulator<TKey> eventAccumulator;

        #endregion

        #region Events

        /// <summary>
        /// Raised when this object starts suspending its own events, and also relayed when the
        /// wrapped collection raises its EventsSuspended.
        /// </summary>
        public event EventHandler EventsSuspended;

        /// <summary>
        /// Copies the delegate into a local first, so a subscriber removed on another thread
        /// between the null check and the call cannot cause a null invocation.
        /// </summary>
        protected void EmitEventsSuspended() {
            var handler = EventsSuspended;
            if (handler != null) {
                handler(this, System.EventArgs.Empty);                
            }
        }

        public event EventHandler EventsResumed;

        protected void EmitEventsResumed() {
            var handler = EventsResumed;
            if (handler != null) {
                handler(this, System.EventArgs.Empty);                
            }
        }

        /// <summary>
        /// EventsSuspended is raised only when BeginAccumulation reports true, and the lock keeps
        /// that check and the emit together against a concurrent ResumeEvents.
        /// </summary>
        public void SuspendEvents() {
            lock (this.eventAccumulator) {
                if (this.eventAccumulator.BeginAccumulation()) {
                    this.EmitEventsSuspended();    
                }
            }
        }

        /// <summary>
        /// The counterpart of SuspendEvents; EventsResumed is raised only when EndAccumulation
        /// reports true.
        /// </summary>
        public void ResumeEvents() {
            lock (this.eventAccumulator) {
                if (this.eventAccumulator.EndAccumulation()) {
                    this.EmitEventsResumed();
                }
            }
        }
        #endregion

        #region UpdateInfo
        /// <summary>
        /// Progress object of this collection: it mirrors the wrapped collection's progress and
        /// also carries the progress of UpdateOrder. Every use below locks it first.
        /// </summary>
        public TableModelUpdateInfo UpdateInfo { get; private set; }
        #endregion

        /// <summary>
        /// Checked only when rows are added: with a compare function set, the whole key list is
        /// re-sorted after the new keys are appended. It is false until a caller sets it.
        /// </summary>
        public bool AutoSort { get; set; }

        #region reordering

        /// <summary>
        /// ReorderStarted opens every UpdateOrder run; exactly one of ReorderDone and
        /// ReorderCanceled closes it, depending on whether the sort reported success.
        /// </summary>
        public event EventHandler ReorderStarted;        

        public event EventHandler ReorderDone;        

        public event EventHandler ReorderCanceled;

        /// <summary>
        /// if set nodes are reordered immediately after modification
        /// </summary>
        public bool AutoReorderModifiedNodes { get; set; }

        /// <summary>
        /// the function used to compare nodes
        /// </summary>
        public CompareNodesHandler CompareFunction {
            // Setting the same delegate again does nothing. A new non-null delegate sorts the list
            // at once through UpdateOrder, while setting null keeps the current order and stops
            // the sort on add.
            get { return this.compareFunction; }
            set {
                if (value != this.compareFunction) {
                    this.compareFunction = value;
                    if (this.compareFunction != null) {
                        this.UpdateOrder();
                    }
                }
            }
        }

        /// <returns>-1 if key1 is "smaller" than key2, 0 if both keys are equal, 1 if key1 is "larger" than key2</returns>
        public delegate int CompareNodesHandler(ITableCollection<TKey> tableCollection, TKey key1, TKey key2);

        /// <summary>
        /// Comparer used by CompareFunctionWrapper; null means no sorting is possible.
        /// </summary>
        private TableCollectionOrder<TKey>.CompareNodesHandler compareFunction;

        /// <summary>
        /// Keys in display order. Positions, paths, first/last checks and key enumeration are all
        /// answered from this list, and it is locked for every read and write.
        /// </summary>
        private readonly List<TKey> order;

        /// <summary>
        /// Sorter built around CompareFunctionWrapper; its Progress event feeds UpdateInfo while
        /// UpdateOrder runs.
        /// </summary>
        private QuickSortAsync<TKey> quickSort;

        /// <summary>
        /// Sorts the key list with the current comparer. The list is copied into the sorter under
        /// the lock and the sort runs without holding it, so other threads can still read the old
        /// order meanwhile. The sorted values replace the list only when Sort returns true, and
        /// RowsReordered is then raised with a null new order.
        /// </summary>
        public void UpdateOrder() {
            if (ReorderStarted != null) {
                ReorderStarted(this, System.EventArgs.Empty);
            }
            lock (this.UpdateInfo) {
                this.UpdateInfo.Begin(Localization.Localizer.Default.GetString("Sorting"));
            }
            bool result;
            try {
                // The wrapped collection's events stay suspended while the copy is sorted and
                // written back; the finally block resumes them even if Sort throws.
                this.internalCollection.SuspendEvents();                
                lock (this.order) {
                    this.quickSort.Values = new List<TKey>(this.order);
                }
                result = this.quickSort.Sort();
                if (result == true) {
                    lock (this.order) {
                        this.order.Clear();
                        this.order.AddRange(this.quickSort.Values);
                    }
                }

            } finally {
                this.internalCollection.ResumeEvents();
            }

            if (result == true) {
                this.OnRowsReordered(null);
            }

            // End is reported for a successful sort and Cancel otherwise, both under the same text
            // that Begin used, so progress listeners can match the pair.
            lock (this.UpdateInfo) {
                if (result == true) {
                    this.UpdateInfo.End(Localization.Localizer.Default.GetString("Sorting"));
                } else {
                    this.UpdateInfo.Cancel(Localization.Localizer.Default.GetString("Sorting"));
                }
            }

            EventHandler handler = result == true ? this.ReorderDone : this.ReorderCanceled;
            if (handler != null) {
                handler(this, System.EventArgs.Empty);
            }
        }

        #endregion

        #region TableCollection Management

        /// <summary>
        /// Backing field of InternalCollection; every forwarding member checks it against null
        /// first.
        /// </summary>
        private ITableCollection<TKey> internalCollection;

        /// <summary>
        /// the collection the collection displays
        /// </summary>
        public ITableCollection<TKey> InternalCollection {
            get { return internalCollection; }
            // Swapping collections runs as a full remove then add. The old collection's handlers
            // are removed before its rows are reported as removed, so nothing it raises afterwards
            // reaches this object. The new rows are taken in before its handlers are attached.
            // Setting the same instance again does nothing.
            private set {
                if ((ReferenceEquals(value, internalCollection) == false)) {
                    TableModelUpdateInfo updateInfo;
                    if (internalCollection != null) {
                        TableCollectionHelper<TKey>.UnregisterTableCollectionEvents(internalCollection,
                                                                                    OnInternalCollectionRowsAdded,
                                                                                    OnInternalCollectionRowsModified,
                                                                                    OnInternalCollectionRowsWillBeRemoved,
                                                                                    OnInternalCollectionRowsRemoved,
                                                                                    OnInternalCollectionRowsReordered, 
                                                                                    this.OnInternalCollectionRowKeysChanged,
                                                                                    this.OnInternalCollectionBeginInternalModification,
                                                                                    this.OnInternalCollectionEndInternalModification);
                        internalCollection.EventsSuspended -= this.InternalCollectionOnEventsSuspended;
                        internalCollection.EventsResumed -= this.InternalCollectionOnEventsResumed;

                        // The handlers are detached while holding the lock on the old collection's
                        // UpdateInfo, so they are not changed while that object is raising
                        // progress.
                        updateInfo = this.internalCollection.UpdateInfo;
                        lock (updateInfo) {
                            internalCollection.UpdateInfo.Started -= InternalCollectionOnUpdateStarted;
                            internalCollection.UpdateInfo.Progress -= InternalCollectionOnUpdateProgress;
                            internalCollection.UpdateInfo.Done -= InternalCollectionOnUpdateDone;
                        }

                        // Sends every key and row of the old collection through the remove
                        // handler; this empties the key list and raises NodesRemoved for the keys
                        // it held.
                        this.OnInternalCollectionRowsRemoved(internalCollection, new TableModelNodesRemovedEventArgs<TKey>(internalCollection.EnumerateKeys(), internalCollection.EnumerateRows()));
                    }
                    internalCollection = value;
                    if (internalCollection != null) {
                        // Adds all keys of the new collection to the key list before its events
                        // are hooked up. With AutoSort and a comparer set they are sorted at once.
                        this.OnInternalCollectionRowsAdded(internalCollection, new TableModelNodeEventArgs<TKey>(internalCollection.EnumerateKeys()));
                        TableCollectionHelper<TKey>.RegisterTableCollectionEvents(internalCollection,
                                                                                  OnInternalCollectionRowsAdded,
                                                                                  OnInternalCollectionRowsModified,
                                                                                  OnInternalCollectionRowsWillBeRemoved,
                                                                                  OnInternalCollectionRowsRemoved,
                                                                                  OnInternalCollectionRowsReordered,
                                                                                  this.OnInternalCollectionRowKeysChanged, 
                                                                                  this.OnInternalCollectionBeginInternalModification,
                                                                                  this.OnInternalCollectionEndInternalModification);
                        internalCollection.EventsSuspended += this.InternalCollectionOnEventsSuspended;
                        internalCollection.EventsResumed += this.InternalCollectionOnEventsResumed;

                        updateInfo = this.internalCollection.UpdateInfo;
                        lock (updateInfo) {
                            this.internalCollection.UpdateInfo.Started += this.InternalCollectionOnUpdateStarted;
                            this.internalCollection.UpdateInfo.Progress += this.InternalCollectionOnUpdateProgress;
                            this.internalCollection.UpdateInfo.Done += this.InternalCollectionOnUpdateDone;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Relays the wrapped collection's suspend and resume notices as this object's own events,
        /// without touching the accumulator.
        /// </summary>
        private void InternalCollectionOnEventsSuspended(object sender, EventArgs e) {
            this.EmitEventsSuspended();
        }

        private void InternalCollectionOnEventsResumed(object sender, EventArgs e) {
            this.EmitEventsResumed();
        }

        /// <summary>
        /// Passes the wrapped collection's reorder event args on unchanged; the key list itself is
        /// not reordered here.
        /// </summary>
        private void OnInternalCollectionRowsReordered(object sender, TableCollectionNodesReorderedEventArgs<TKey> e) {
            if(RowsReordered != null) {
                RowsReordered(this, e);
            }
        }

        /// <summary>
        /// The three progress relays copy the wrapped collection's start, progress and done reports
        /// into this object's UpdateInfo, locking it as every other user does.
        /// </summary>
        private void InternalCollectionOnUpdateStarted(object sender, ProgressEventArgs e) {
            lock (this.UpdateInfo) {
                this.UpdateInfo.Begin(e.Text);
            }
        }

        private void InternalCollectionOnUpdateProgress(object sender, ProgressEventArgs e) {
            lock (this.UpdateInfo) {
                this.UpdateInfo.ReportProgress(e.Text, e.Progress);
            }
        }

        private void InternalCollectionOnUpdateDone(object sender, ProgressEventArgs e) {
            lock (this.UpdateInfo) {
                this.UpdateInfo.End(e.Text);
            }
        }

        #endregion

        #region ITableModel

        /// <summary>
        /// Null while no collection is wrapped.
        /// </summary>
        public ITableModelKeyGenerator<TKey> KeyGenerator {
            get {
                if (internalCollection != null) {
                    return internalCollection.KeyGenerator;                    
                }
                return null;
            }
        }

        /// <summary>
        /// will create a new qucicksort
        /// 
        /// a new empty list will be created to store the orders in
        /// </summary>
        public TableCollectionOrder(ITableCollection<TKey> internalCollection) {
            AutoReorderModifiedNodes = true;
            this.quickSort = new QuickSortAsync<TKey>(this.CompareFunctionWrapper);
            this.quickSort.Progress += this.QuickSortOnProgress;
            this.order = new List<TKey>();
            this.UpdateInfo = new TableModelUpdateInfo();
            this.eventAccumulator = new TableModelNodeEventAccumulator<TKey>(this, null);
            this.eventAccumulator.Added += this.EventAccumulatorOnAdded;
            this.eventAccumulator.Modified += this.EventAccumulatorOnModified;
            this.eventAccumulator.Removed += this.EventAccumulatorOnRemoved;
            this.InternalCollection = internalCollection;
        }

        /// <summary>
        /// The sorter's progress may go past 1, so it is capped there before it reaches UpdateInfo;
        /// a report of 1.3 is passed on as 1.
        /// </summary>
        private void QuickSortOnProgress(object sender, ProgressEventArgs e) {
            double progress = e.Progress;
            if (progress > 1) {
                progress = 1;
            }
            lock (this.UpdateInfo) {
                this.UpdateInfo.ReportProgress(Localizer.GetString("Sorting"), progress);
            }
        }

        private void EventAccumulatorOnAdded(object sender, TableModelNodeEventArgs<TKey> e) {
            if (this.NodesAdded != null) {
                this.NodesAdded(this, e);
                
            }
        }

        private void EventAccumulatorOnModified(object sender, TableModelNodeEventArgs<TKey> e) {
            if (this.NodesModified != null) {
                this.NodesModified(this, e);
                
            }
        }

        /// <summary>
        /// Turns the accumulator's removed args into the public args type by passing the same keys
        /// and value arrays through.
        /// </summary>
        private void EventAccumulatorOnRemoved(object sender, TableModelNodesRemovedEventArgs<TKey, object[]> e) {
            if (this.NodesRemoved != null) {
                this.NodesRemoved(this, new TableModelNodesRemovedEventArgs<TKey>(e.EnumerateNodeKeys(), e.EnumerateValues()));
                
            }
        }


        

        /// <summary>
        /// Appends the new keys to the end of the list and, when AutoSort is on and a comparer is
        /// set, sorts the whole list, not only the new keys. Added keys go to the accumulator only
        /// when the args are not empty, so an empty add raises no NodesAdded.
        /// </summary>
        private void OnInternalCollectionRowsAdded(object sender, TableModelNodeEventArgs<TKey> e) {
            lock (this.order) {
                this.order.AddRange(e.EnumerateNodeKeys());
                if ((this.compareFunction != null) && this.AutoSort) {
                    this.order.Sort(this.CompareFunctionWrapper);
                }
            }

            if (e.Count > 0) {
                lock (this.eventAccumulator) {
                    this.eventAccumulator.OnAdded(e.EnumerateNodeKeys());
                }    
            }
            
        }

        /// <summary>
        /// Every modified key is first passed to the accumulator, whether or not it appears in the
        /// key list. The loop then compares each key's index in the list with its index in the
        /// wrapped collection.
        /// </summary>
        private void OnInternalCollectionRowsModified(object sender, TableModelNodeEventArgs<TKey> e) {
            lock (this.eventAccumulator) {
                this.eventAccumulator.OnModified(e.EnumerateNodeKeys());
            }
            if (this.AutoReorderModifiedNodes == true) {
                List<uint> oldPositions = new List<uint>();
                foreach (TKey node in e.EnumerateNodeKeys()) {
                    int newPos = this.GetChildIndex(node);
                    int oldPos = this.internalCollection.GetChildIndex(node);
                    if (newPos != oldPos) {
                        oldPositions.Add((uint) oldPos);
                    }
                }
            }
        }

        /// <summary>
        /// Only keys that appear in the key list are removed and reported. The list is copied into
        /// a set, each removed key is taken out of the set, and the list then keeps only keys still
        /// in the set. Because Remove succeeds only once, a key given twice in the args is recorded
        /// once, so the dictionary never throws on a duplicate. Example: list [a, b, c], args
        /// remove b and x: set {a, c}, recorded {b}, list [a, c], and one removal of b is reported.
        /// </summary>
        private void OnInternalCollectionRowsRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e) {
            HashSet<TKey> containedNodeKeys;
            lock (this.order) {
                containedNodeKeys = new HashSet<TKey>(this.order);
            }
            Dictionary<TKey, object[]> removedNodesWithValues = new Dictionary<TKey, object[]>();
            // Pairs each removed key with its value array by position.
            foreach (var tuple in EnumeratorHelper.EnumerateTuples<TKey, object[]>("Node key", e.EnumerateNodeKeys(),
                                                                                    "node values", e.EnumerateValues())) {
                TKey key = tuple.Item1;
                if (containedNodeKeys.Remove(key) == true) {
                    removedNodesWithValues.Add(key, tuple.Item2);
                }
            }
            lock (this.order) {
                this.order.RemoveAll(nodeKey => !containedNodeKeys.Contains(nodeKey));    
            }

            if (removedNodesWithValues.Count > 0) {
                lock (this.eventAccumulator) {
                    this.eventAccumulator.OnRemoved(removedNodesWithValues.Keys, removedNodesWithValues.Values);
                }
            }
        }

        /// <summary>
        /// Raises NodesWillBeRemoved directly, not through the accumulator, and only for the keys
        /// that are in the list, each checked with a linear search. No event is raised when none
        /// match.
        /// </summary>
        private void OnInternalCollectionRowsWillBeRemoved(object sender, TableModelNodeEventArgs<TKey> e) {
            List<TKey> removedKeys = new List<TKey>();
            lock (this.order) {
                foreach (TKey removedNode in e.EnumerateNodeKeys()) {
                    if (this.order.Contains(removedNode)) {
                        removedKeys.Add(removedNode);
                    }
                }    
            }
            
            if (removedKeys.Count > 0) {
                this.OnRowsWillBeRemoved(removedKeys);    
            }
        }

        /// <summary>
        /// Puts the new key in place of the old one at the same index, so the row keeps its
        /// position. Only the first match is replaced, and pairs whose old key is not in the list
        /// are skipped. The list is updated in both branches; the changed pairs are collected only
        /// when someone listens to RowKeysChanged.
        /// </summary>
        private void OnInternalCollectionRowKeysChanged(object sender, TableModelNodeKeysChangedEventArgs<TKey> e) {
            if (this.RowKeysChanged != null) {
                List<Tuple<TKey, TKey>> changedNodes = new List<Tuple<TKey, TKey>>();
                lock (this.order) {
                    foreach (Tuple<TKey, TKey> item in e.EnumerateOldAndNewNodeKeys()) {
                        TKey oldNodeKey = item.Item1;
                        TKey newNodeKey = item.Item2;
                        var indexOf = this.order.IndexOf(oldNodeKey);
                        if (indexOf >= 0) {
                            this.order[indexOf] = newNodeKey;
                            // Each changed pair is stored with the old key first and the new key
                            // second.
                            changedNodes.Add(new Tuple<TKey, TKey>(oldNodeKey, newNodeKey));
                        } 
                    }    
                }
                
                // No event when none of the changed keys were in the list.
                if (changedNodes.Count > 0) {
                    this.RowKeysChanged(this, new TableModelNodeKeysChangedEventArgs<TKey>(changedNodes));    
                }
            } else {
                lock (this.order) {
                    foreach (Tuple<TKey, TKey> item in e.EnumerateOldAndNewNodeKeys()) {
                        TKey oldNodeKey = item.Item1;
                        TKey newNodeKey = item.Item2;
                        var indexOf = this.order.IndexOf(oldNodeKey);
                        if (indexOf >= 0) {
                            this.order[indexOf] = newNodeKey;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Both relays pass on the wrapped collection as sender rather than this object.
        /// </summary>
        private void OnInternalCollectionBeginInternalModification(object sender, EventArgs e) {
            EventHandler handler = this.InternalModificationStarted;
            if (handler != null) {
                handler(sender,System.EventArgs.Empty);
            }    
        }

        private void OnInternalCollectionEndInternalModification(object sender, EventArgs e) {
            EventHandler handler = this.InternalModificationFinished;
            if (handler != null) {
                handler(sender,System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// emits a NodesModified event, required if you somehow modify a node that does not belong to your instance
        /// </summary>
        public void EmitNodesModified(IEnumerable<TKey> nodeKeys) {
            if (this.NodesModified != null) {
                this.NodesModified(this, new TableModelNodeEventArgs<TKey>(nodeKeys));    
            }
        }

        private void OnRowsWillBeRemoved(IEnumerable<TKey> rowKeys) {
            if (this.NodesWillBeRemoved != null) {
                this.NodesWillBeRemoved(this, new TableModelNodeEventArgs<TKey>(rowKeys));    
            }
        }

        private void OnRowsRemoved(IEnumerable<TKey> nodeKeys, IEnumerable<object[]> nodeValues) {
            if (this.NodesRemoved != null) {
                this.NodesRemoved(this, new TableModelNodesRemovedEventArgs<TKey>(nodeKeys, nodeValues));    
            }
        }

        /// <summary>
        /// UpdateOrder passes null here, so handlers get the reorder notice without the new key
        /// sequence.
        /// </summary>
        private void OnRowsReordered(IEnumerable<TKey> newOrder) {
            if (this.RowsReordered != null) {
                this.RowsReordered(this, new TableCollectionNodesReorderedEventArgs<TKey>(newOrder));    
            }
            
        }

        /// <summary>
        /// Column metadata belongs to the wrapped collection; null while none is wrapped.
        /// </summary>
        public TableModelColumnDescriptor Columns {
            get {
                if (this.internalCollection != null) {
                    return this.internalCollection.Columns;
                }
                return null;
            }
        }

        public event EventHandler<TableModelNodeEventArgs<TKey>> NodesAdded;
        public event EventHandler<TableModelNodeEventArgs<TKey>> NodesModified;
        public event EventHandler<TableModelNodeEventArgs<TKey>> NodesWillBeRemoved;
        public event EventHandler<TableModelNodesRemovedEventArgs<TKey>> NodesRemoved;
        public event EventHandler<TableCollectionNodesReorderedEventArgs<TKey>> RowsReordered;
        public event EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> RowKeysChanged;

        public event EventHandler InternalModificationStarted;
        public event EventHandler InternalModificationFinished;

        public TKey NullKey {
            get { return this.internalCollection.NullKey; }
        }

        /// <summary>
        /// As an iterator, it holds the lock on the key list from the first MoveNext until the
        /// enumeration ends or is disposed. Other threads that change the list wait that long.
        /// </summary>
        public IEnumerable<TKey> EnumerateKeys() {
            lock (this.order) {
                foreach (var rowKey in this.order) {
                    yield return rowKey;
                }
            }
        }

        /// <summary>
        /// Yields from the start key's position to the end of the list. Nothing is yielded when the
        /// start key is not in the list.
        /// </summary>
        public IEnumerable<TKey> EnumerateKeysFrom(TKey startNodeKey) {
            lock (this.order) {
                int childIndex = this.GetChildIndex(startNodeKey);
                if (childIndex >= 0) {
                    uint count = this.Count;
                    for (int i = childIndex; i < count; i++) {
                        yield return this.order[i];
                    }
                }
            }
        }

        /// <summary>
        /// Forward it runs from the start key to the end. In reverse it runs from the start key
        /// down to index 0, start included: with [a, b, c] and start b, reverse yields b then a.
        /// </summary>
        public IEnumerable<TKey> EnumerateKeysFrom(TKey startNodeKey, bool reverse) {
            if (reverse == false) {
                lock (this.order) {
                    int childIndex = this.GetChildIndex(startNodeKey);
                    if (childIndex >= 0) {
                        uint count = this.Count;
                        for (int i = childIndex; i < count; i++) {
                            yield return this.order[i];
                        }
                    }
                }
            } else {
                lock (this.order) {
                    int childIndex = this.GetChildIndex(startNodeKey);
                    if (childIndex >= 0) {
                        for (int i = childIndex; i >= 0; i--) {
                            yield return this.order[i];
                        }
                    }
                }
            }
        }

        public IEnumerable<TKey> EnumerateKeys(bool reverse) {
            lock (this.order) {
                foreach (var nodeKey in TableCollectionHelper<TKey>.EnumerateKeys(this.order, reverse)) {
                    yield return nodeKey;
                }
            }
        }

       

        /// <summary>
        /// Answered by the wrapped collection, not by the key list, and false while no collection
        /// is wrapped.
        /// </summary>
        public bool ContainsKey(TKey rowKey) {
            return this.internalCollection != null && this.internalCollection.ContainsKey(rowKey);
        }

        /// <summary>
        /// Index in this object's order, or -1 when the key is not in the list.
        /// </summary>
        public int GetChildIndex(TKey rowKey) {
            lock (this.order) {
                return this.order.IndexOf(rowKey);
            }
        }

        /// <summary>
        /// The collection is flat, so the parent is always reported as NullKey.
        /// </summary>
        public int GetChildIndex(TKey rowKey, out TKey parentNodeKey) {
            parentNodeKey = this.NullKey;
            lock (this.order) {
                return this.order.IndexOf(rowKey);
            }
        }

        /// <summary>
        /// The value lookups forward to the wrapped collection; the Try forms return false with a
        /// default value when none is wrapped, and GetValue and GetValues throw ArgumentException
        /// instead.
        /// </summary>
        public bool TryGetValue(TKey key, uint columnIndex, out object value) {
            if (this.internalCollection != null) {
                return this.internalCollection.TryGetValue(key, columnIndex, out value);
            }
            value = null;
            return false;
        }

        public bool TryGetValue<TValue>(TKey key, uint columnIndex, out TValue value) {
            if (this.internalCollection != null) {
                return this.internalCollection.TryGetValue(key, columnIndex, out value);
            } 
            value = default(TValue);
            return false;
        }

        public bool TryGetValues(TKey key, out object[] values) {
            if (this.internalCollection != null) {
                return this.internalCollection.TryGetValues(key, out values);
            }
            values = null;
            return false;
        }

        public object GetValue(TKey rowKey, uint columnIndex) {
            if (this.internalCollection != null) {
                return this.internalCollection.GetValue(rowKey, columnIndex);
            }
            throw new ArgumentException("Invalid node key", "rowKey");
        }

        public object[] GetValues(TKey rowKey) {
            if (this.internalCollection != null) {
                return this.internalCollection.GetValues(rowKey);
            }
            throw new ArgumentException("Invalid node key", "rowKey");
        }

        /// <summary>
        /// Reads by position in this object's order; an index at or past the end gives false and
        /// default(TKey).
        /// </summary>
        public bool GetNodeKeyAtIndex(uint index, out TKey nodeKey) {
            lock (this.order) {
                if (this.order.Count > index) {
                    nodeKey = this.order[(int) index];
                    return true;
                }
            }
            nodeKey = default(TKey);
            return false;
        }

        /// <summary>
        /// Finding a key by value goes straight to the wrapped collection, which must be set.
        /// </summary>
        public bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey) {
            return this.internalCollection.GetNodeKey(value, columnIndex, out nodeKey);
        }

        /// <summary>
        /// Only a depth of 1 is accepted, its single index being a position in the key list. Any
        /// other depth throws. An out-of-range index gives NullKey and false.
        /// </summary>
        public bool GetNodeKey(ICollectionPath path, out TKey nodeKey) {
            if (path.Depth == 1) {
                uint desiredIndex = path.Indices[0];
                lock (this.order) {
                    if (this.order.Count > desiredIndex) {
                        nodeKey = this.order[(int) desiredIndex];
                        return true;
                    }
                }
                nodeKey = this.NullKey;
                return false;
            }
            throw new ArgumentException("Invalid path");
        }

        /// <summary>
        /// Returns a one-level path holding the key's position, and throws when the key is not in
        /// the list.
        /// </summary>
        public ICollectionPath GetNodePath(TKey nodeKey) {
            int pos;
            lock (this.order) {
                pos = this.order.IndexOf(nodeKey);    
            }
            
            if (pos >= 0) {
                return new TableCollectionPath((uint) pos);
            } 
            throw new ArgumentException("Invalid nodeKey");               
        }

        /// <summary>
        /// Despite the name, it yields the keys in this object's order, under the same lock as
        /// EnumerateKeys.
        /// </summary>
        public IEnumerable<TKey> EnumerateAllNodeKeysUnordered() {
            lock (this.order) {
                foreach (var nodeKey in this.order) {
                    yield return nodeKey;
                }
            }
        }

        /// <summary>
        /// Pairs come from the wrapped collection in its own enumeration order; nothing is yielded
        /// when none is wrapped.
        /// </summary>
        public IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered() {
            if (this.internalCollection != null) {
                foreach (var keyValuePair in this.internalCollection.EnumerateAllNodesUnordered()) {
                    yield return keyValuePair;
                }
            }
        }

        /// <summary>
        /// Compares the first key to the given one with Equals and returns false on an empty list.
        /// </summary>
        public bool IsFirstNode(TKey nodeKey) {
            lock (this.order) {
                if (this.order.Count > 0) {
                    TKey firstKey = this.order[0];
                    return firstKey.Equals(nodeKey);
                }
            }
            return false;
        }

        /// <summary>
        /// Same check against the last key, at index Count - 1.
        /// </summary>
        public bool IsLastNode(TKey nodeKey) {
            lock (this.order) {
                int count = this.order.Count;
                if (count > 0) {
                    TKey lastKey = this.order[count - 1];
                    return lastKey.Equals(nodeKey);
                }
            }
            return false;
        }

        /// <summary>
        /// Neighbours are found in this object's order, not in the wrapped collection's, with
        /// NullKey passed to the helper.
        /// </summary>
        public bool TryGetNextKey(TKey referenceKey, out TKey nextKey) {
            lock (this.order) {
                return TableCollectionHelper<TKey>.GetNextKey(this.order, this.NullKey, referenceKey, out nextKey);    
            }
        }

        public bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey) {
            lock (this.order) {
                return TableCollectionHelper<TKey>.GetPreviousKey(this.order, this.NullKey, referenceKey, out previousKey);
            }
            
        }

        public IEnumerable<Type> EnumerateColumnTypes() {
            if (this.internalCollection != null) {
                foreach (var columnType in this.internalCollection.EnumerateColumnTypes()) {
                    yield return columnType;
                }
            }
        }

        /// <summary>
        /// Being an iterator, the column range check runs on the first MoveNext, not when the
        /// method is called. Rows whose value array is too short for the column are skipped, not
        /// yielded as null.
        /// </summary>
        public IEnumerable<object> EnumerateValues(uint columnIndex) {
            if (columnIndex >= this.ColumnCount) {
                throw new ArgumentOutOfRangeException("columnIndex");
            }
            lock (this.order) {
                foreach (var nodeKey in this.order) {
                    object[] nodeValues = this.GetValues(nodeKey);
                    if (nodeValues.Length <= columnIndex) {
                        continue;
                    }
                    object value = nodeValues[(int) columnIndex];
                    yield return value;
                }
            }
        }

        /// <summary>
        /// Like the untyped form, but values that are not a T are skipped; null values fail the
        /// type test and are skipped as well.
        /// </summary>
        public IEnumerable<T> EnumerateValues<T>(uint columnIndex) {
            if (columnIndex >= this.ColumnCount) {
                throw new ArgumentOutOfRangeException("columnIndex");
            }
            lock (this.order) {
                foreach (var nodeKey in this.order) {
                    object[] nodeValues = this.GetValues(nodeKey);
                    if (nodeValues.Length <= columnIndex) {
                        continue;
                    }
                    object value = nodeValues[(int) columnIndex];
                    if (value is T) {
                        yield return (T)value;
                    }
                }
            }
        }

        /// <summary>
        /// Value arrays in this object's key order; each is fetched from the wrapped collection
        /// while the key list's lock is held.
        /// </summary>
        public IEnumerable<object[]> EnumerateRows() {
            foreach (var key in this.EnumerateKeys()) {
                yield return this.GetValues(key);
            }
        }

        public Type GetColumnType(uint columnIndex) {
            if (this.internalCollection != null) {
                return this.internalCollection.GetColumnType(columnIndex);
            }
            return null;
        }

        public uint ColumnCount {
            get {
                if (this.internalCollection != null) {
                    return this.internalCollection.ColumnCount;
                }
                return 0;
            }
        }

        /// <summary>
        /// The count comes from the wrapped collection, and is 0 while none is wrapped.
        /// </summary>
        public uint Count {
            get {
                if (this.internalCollection != null) {
                    return this.internalCollection.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// The non-generic enumerator yields the same value arrays as EnumerateRows.
        /// </summary>
        public IEnumerator GetEnumerator() {
            foreach (var key in this.EnumerateKeys()) {
                yield return this.GetValues(key);
            }
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Setting the wrapped collection to null detaches all handlers and runs the remove handler
        /// for every row, so the key list ends up empty.
        /// </summary>
        protected override void Dispose(bool disposing) {
            this.InternalCollection = null;
        }

        #endregion

        #region QuickSort

        /// <summary>
        /// compares two nodes using the current comparision function
        /// </summary>
        private int CompareFunctionWrapper(TKey key1, TKey key2) {
            return this.compareFunction(this.internalCollection, key1, key2);
        }

        #endregion

    }
}
