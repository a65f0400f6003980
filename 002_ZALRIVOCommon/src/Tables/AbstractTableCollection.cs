using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ZALRIVO.Common.Tables
{
    /// <summary>
    /// Provides basic functionality for implementation of a <see cref="ITableCollection{TKey}"/>.
    /// </summary>
    /// <typeparam name="TKey">An IEqualityComparer&lt;TKey&gt; is used to compare nodes.</typeparam>
    public abstract class AbstractTableCollection<TKey> : AbstractExtendedDisposable, ITableCollection<TKey>
    {
        /// <summary>
        /// The lock supports recursion, so a thread holding the write lock may call
        /// LockRead.
        /// </summary>
        private ReaderWriterLockSlim readWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Creates a new instance of TableCollection
        /// </summary>
        protected AbstractTableCollection(Type[] columnTypes)
        {
            // UpdateInfo is created before the accumulator so that it already exists if an event
            // arrives during construction.
            UpdateInfo = new TableModelUpdateInfo();
            // The accumulator is built before its events are hooked up, and everything is
            // forwarded to this collection's events. Callers lock on it to keep suspension state
            // and queued node events consistent.
            this.EventAccumulator = new TableModelNodeEventAccumulator<TKey>(this, null);
            this.EventAccumulator.Added += EventAccumulatorOnAdded;
            this.EventAccumulator.Modified += EventAccumulatorOnModified;
            this.EventAccumulator.Removed += EventAccumulatorOnRemoved;
            // Internal modification events are forwarded too, but Dispose never unhooks these two
            // handlers.
            this.EventAccumulator.InternalModificationStarted += EventAccumulatorOnInternalModificationStarted;
            this.EventAccumulator.InternalModificationFinished += EventAccumulatorOnInternalModificationFinished;
            // Columns is set last, so nothing earlier in the constructor may read ColumnCount or
            // column types.
            this.Columns = new TableModelColumnDescriptor(columnTypes);
        }

        /// <summary>
        /// Creates a new instance of TableCollection
        /// </summary>
        protected AbstractTableCollection(ITableModelKeyGenerator<TKey> keyGenerator, Type[] columnTypes)
            : this(columnTypes)
        {
            // The base constructor leaves KeyGenerator null, so GetNextKey and GetKey only work
            // after this assignment or after a subclass sets it.
            KeyGenerator = keyGenerator;
        }

        private void EventAccumulatorOnAdded(object sender, TableModelNodeEventArgs<TKey> e)
        {
            // The delegate is copied to a local so that an unsubscribe on another thread between
            // the null check and the call cannot cause a NullReferenceException. The other
            // forwarders use the same pattern.
            var handler = NodesAdded;
            if (handler != null) handler(this, e);
        }

        private void EventAccumulatorOnModified(object sender, TableModelNodeEventArgs<TKey> e)
        {
            var handler = NodesModified;
            if (handler != null) handler(this, e);
        }

        private void EventAccumulatorOnRemoved(object sender, TableModelNodesRemovedEventArgs<TKey, object[]> e)
        {
            var handler = NodesRemoved;
            // Removal arrives with values typed as object arrays, so it is rewrapped into the
            // non-generic removal args that public subscribers expect.
            if (handler != null) handler(this, new TableModelNodesRemovedEventArgs<TKey>(e.EnumerateNodeKeys(), e.EnumerateValues()));
        }

        private void EventAccumulatorOnInternalModificationStarted(object sender, EventArgs e)
        {
            var handler = InternalModificationStarted;
            // The accumulator's sender is passed through unchanged rather than replaced with this,
            // unlike the node events.
            if (handler != null) handler(sender, EventArgs.Empty);
        }

        private void EventAccumulatorOnInternalModificationFinished(object sender, EventArgs e)
        {
            var handler = InternalModificationFinished;
            if (handler != null) handler(sender, EventArgs.Empty);
        }

        #region ITableModel<TKey> Members

        /// <summary>
        /// Gets a structure that contains this model's column names and types.
        /// </summary>
        public TableModelColumnDescriptor Columns { get; private set; }

        /// <summary>
        /// Enumerates the types of this table's columns.
        /// </summary>
        public IEnumerable<Type> EnumerateColumnTypes()
        {
            return this.Columns.EnumerateColumnTypes();
        }

        /// <summary>
        /// Gets the data type of the specified column.
        /// </summary>
        /// <param name="columnIndex">The column index.</param>
        public Type GetColumnType(uint columnIndex)
        {
            return this.Columns.GetType(columnIndex);
        }

        /// <summary>
        /// Gets the number of columns.
        /// </summary>
        public uint ColumnCount
        {
            get { return Columns.Count; }
        }

        /// <summary>
        /// Enumerates (generically typed) the values of the specified column.
        /// </summary>
        /// <typeparam name="T">The expected data type of the enumerated values. Values that are not of type T are skipped.</typeparam>
        /// <param name="columnIndex">The index of the desired column.</param>
        public IEnumerable<T> EnumerateValues<T>(uint columnIndex)
        {
            // Values are matched with "is", so nulls and values of other types are skipped instead
            // of throwing. The result can therefore hold fewer items than Count.
            foreach (var val in EnumerateValues(columnIndex))
            {
                if (val is T)
                    yield return (T)val;
            }
        }

        #endregion ITableModel<TKey> Members

        #region Events

        /// <summary>
        /// This event is fired after any number of nodes have been added to this tree.
        /// If you need to send notifications immediately when an individual node is added, call <see cref="SuspendEvents"/> first and subscribe to this event for immediate notifications. Otherwise you will receive a single notification later when you call ResumeEvents.
        /// </summary>
        public event EventHandler<TableModelNodeEventArgs<TKey>> NodesAdded;
        /// <summary>
        /// This event is fired after one or more nodes have been modified.
        /// If you need to send notifications immediately when a node is modified, call SuspendEvents() first and subscribe to this event for immediate notifications. Otherwise you will receive a single notification later when you call ResumeEvents.
        /// </summary>
        public event EventHandler<TableModelNodeEventArgs<TKey>> NodesModified;
        /// <summary>
        /// This event is fired just before one or more nodes are removed. During event processing, the collection will not have been modified.
        /// </summary>
        public event EventHandler<TableModelNodeEventArgs<TKey>> NodesWillBeRemoved;
        /// <summary>
        /// This event is fired after nodes have been removed from this tree.
        /// If you need to send notifications immediately when a node is removed, call SuspendEvents() first and subscribe to this event for immediate notifications. Otherwise you will receive a single notification later when you call ResumeEvents.
        /// </summary>
        public event EventHandler<TableModelNodesRemovedEventArgs<TKey>> NodesRemoved;
        /// <summary>
        /// This event is fired after any changes have been made to the ordering of child nodes in the tree.
        /// </summary>
        public event EventHandler<TableCollectionNodesReorderedEventArgs<TKey>> RowsReordered;
        /// <summary>
        /// This event is fired if any child node keys are changed.
        /// </summary>
        public event EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> RowKeysChanged;
        /// <summary>
        /// Occurs after internal model changes have been made that are hidden from public API users eg. Items that have been added or removed directly from an underlying collection shared by this model.
        /// </summary>
        public event EventHandler InternalModificationStarted;
        /// <summary>
        /// Occurs after we know that modifications to this collection are complete, so that changes to the underlying collection (shared by this model) can be applied efficiently before updating the model. 
        /// </summary>
        public event System.EventHandler InternalModificationFinished;

        #endregion Events

        #region Event suspension / resumption

        /// <summary>
        /// Suspends event firing. Record lists of nodes to be removed, added or modified, but do not fire events until ResumeEvents() is called.
        /// Repeated calls to SuspendEvents() have no effect.
        /// </summary>
        public void SuspendEvents()
        {
            // Locking the accumulator makes the begin test and the EventsSuspended emit atomic
            // against ResumeEvents on another thread.
            lock (this.EventAccumulator)
            {
                // BeginAccumulation returns true only on the transition into suspension, so nested
                // or repeated calls do not raise EventsSuspended again.
                if (this.EventAccumulator.BeginAccumulation())
                {
                    EmitEventsSuspended();
                }
            }
        }

        /// <summary>
        /// Used by SuspendEvents() and subclasses to fire the EventsSuspended event.
        /// </summary>
        protected void EmitEventsSuspended()
        {
            var handler = this.EventsSuspended;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fired when event suspension begins.
        /// </summary>
        public event EventHandler EventsSuspended;

        /// <summary>
        /// Resumes event firing.
        /// Repeated calls to ResumeEvents() have no effect.
        /// </summary>
        public void ResumeEvents()
        {
            lock (this.EventAccumulator)
            {
                // EndAccumulation reports whether suspension actually ended. EventsResumed is
                // raised only then, and it runs while the accumulator lock is held.
                if (this.EventAccumulator.EndAccumulation())
                {
                    EmitEventsResumed();
                }
            }
        }

        /// <summary>
        /// Used by ResumeEvents() and subclasses to fire the EventsResumed event.
        /// </summary>
        protected void EmitEventsResumed()
        {
            var handler = this.EventsResumed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Fired when event resumption begins.
        /// </summary>
        public event EventHandler EventsResumed;

        #endregion Event suspension / resumption


        /// <summary>
        /// This table collection's key generator can convert node value arrays into equivalent keys and generate new keys when needed.
        /// </summary>
        public ITableModelKeyGenerator<TKey> KeyGenerator { get; protected set; }

        /// <summary>
        /// Gets a valid key for a new table (row).
        /// </summary>
        protected TKey GetNextKey()
        {
            // This throws NullReferenceException if the collection was built without a key
            // generator.
            return this.KeyGenerator.GetNextKey();
        }

        /// <summary>
        /// Gets a key (row key of this row) for the given row. This function is a shortcut for this.KeyGenerator.GetKey(rowValues).
        /// </summary>
        protected TKey GetKey(object[] rowValues)
        {
            return this.KeyGenerator.GetKey(rowValues);
        }

        #region ITableModel Members

        /// <summary>
        /// Contains the keys of added, removed and changed rows until modification is complete.
        /// </summary>
        public TableModelUpdateInfo UpdateInfo { get; private set; }


        #endregion ITableModel Members

        #region Node event firing functions

        /// <summary>
        /// Call this when a collection has changed internally and changes need to be applied to this model's views.
        /// </summary>
        public void BeginInternalModification()
        {
            // This must be paired with EndInternalModification.
            // ExecuteInternalModificationTransaction does this pairing through nested finally
            // blocks.
            this.EmitInternalModificationStarted();
        }

        /// <summary>
        /// Call this when changes to the underlying collection are complete, so that changes to the underlying collection (shared by this model) can be applied efficiently before updating the model. 
        /// </summary>
        public void EndInternalModification()
        {
            this.EmitInternalModificationFinished();
        }

        /// <summary>
        /// Used by BeginInternalModification() and subclasses to fire the InternalModificationStarted event.
        /// </summary>
        protected void EmitInternalModificationStarted()
        {
            lock (this.EventAccumulator)
                this.EventAccumulator.OnInternalModificationStarted();
        }

        /// <summary>
        /// Used by EndInternalModification() and subclasses to fire the InternalModificationFinished event.
        /// </summary>
        protected void EmitInternalModificationFinished()
        {
            lock (this.EventAccumulator)
                this.EventAccumulator.OnInternalModificationFinished();
        }

        /// <summary>
        /// Runs the specified action as an internal modification, with node events suspended until the action has completed.
        /// </summary>
        /// <param name="transaction">The action that modifies this collection.</param>
        public void ExecuteInternalModificationTransaction(Action transaction)
        {
            // The order is begin internal modification, then suspend, then resume, then end.
            // Queued node events are therefore sent before InternalModificationFinished, even when
            // the transaction throws.
            try
            {
                BeginInternalModification();
                try
                {
                    // SuspendEvents sits inside the inner try, so ResumeEvents still runs if
                    // suspension itself throws.
                    SuspendEvents();
                    transaction();
                }
                finally
                {
                    ResumeEvents();
                }
            }
            finally
            {
                EndInternalModification();
            }
        }

        /// <summary>
        /// This is set to null by Dispose, and any later lock on it then throws
        /// ArgumentNullException.
        /// </summary>
        protected TableModelNodeEventAccumulator<TKey> EventAccumulator { get; private set; }

        /// <summary>
        /// Call this function after doing work inside a suspendevents... resumeevents() block and the node events will be sent immediately.
        /// </summary>
        protected virtual void OnRowAdded(TKey nodeKey)
        {
            lock (this.EventAccumulator)
                this.EventAccumulator.OnAdded(nodeKey);
        }

        /// <summary>
        /// Call this function after doing work inside a suspendevents... resumeevents() block and the node events will be sent immediately.
        /// </summary>
        protected void OnNodesAdded(IEnumerable<TKey> nodeKeys)
        {
            lock (this.EventAccumulator)
                this.EventAccumulator.OnAdded(nodeKeys);
        }

        /// <summary>
        /// Call this function after doing work inside a suspendevents... resumeevents() block and the node events will be sent immediately.
        /// </summary>
        [Obsolete("Replace calls to this function by EmitNodesModified(). Overwriting method's functionality should be implemented differently")]
        protected virtual void OnNodeModified(TKey nodeKey)
        {
            lock (this.EventAccumulator)
                this.EventAccumulator.OnModified(nodeKey);
        }

        /// <summary>
        /// Call this after having modified any value of a node or any set of nodes.
        /// </summary>
        public void EmitNodesModified(IEnumerable<TKey> nodeKeys)
        {
            lock (this.EventAccumulator)
                this.EventAccumulator.OnModified(nodeKeys);
        }

        /// <summary>
        /// Call this before removing a node inside a suspendevents... resumeevents() block
        /// </summary>
        protected void OnNodeWillBeRemoved(TKey rowKey)
        {
            // This fires immediately and is not routed through the accumulator, so it is never
            // deferred by SuspendEvents. Handlers see the collection before the removal.
            var handler = this.NodesWillBeRemoved;
            if (handler != null)
                handler(this, new TableModelNodeEventArgs<TKey>(rowKey));
        }

        /// <summary>
        /// Call this before removing nodes inside a suspendevents... resumeevents() block
        /// </summary>
        protected void OnNodesWillBeRemoved(IEnumerable<TKey> nodeKeys)
        {
            var handler = this.NodesWillBeRemoved;
            if (handler != null)
                handler(this, new TableModelNodeEventArgs<TKey>(nodeKeys));
        }

        /// <summary>
        /// Call this function after doing work inside a suspendevents... resumeevents() block and the node event will be sent immediately.
        /// </summary>
        protected virtual void OnNodeRemoved(TKey nodeKey, object[] nodeValues)
        {
            lock (this.EventAccumulator)
                this.EventAccumulator.OnRemoved(nodeKey, nodeValues);
        }

        /// <summary>
        /// Call this function after doing work inside a suspendevents... resumeevents() block and the node events will be sent immediately.
        /// </summary>
        protected void OnNodesRemoved(IEnumerable<TKey> nodeKeys, IEnumerable<object[]> nodeValues)
        {
            lock (this.EventAccumulator)
                this.EventAccumulator.OnRemoved(nodeKeys, nodeValues);
        }

        /// <summary>
        /// Call this function after doing work inside a suspendevents... resumeevents() block and the reorder event will be sent immediately.
        /// </summary>
        protected void OnNodesReordered(IEnumerable<TKey> newOrder)
        {
            // Reorder and key-change events bypass the accumulator and are always sent at once,
            // whether or not events are suspended.
            var handler = this.RowsReordered;
            if (handler != null) handler(this, new TableCollectionNodesReorderedEventArgs<TKey>(newOrder));
        }

        /// <summary>
        /// Call this function after doing work inside a suspendevents... resumeevents() block and the row key change event will be sent immediately.
        /// </summary>
        protected void OnNodeKeysChanged(IEnumerable<Tuple<TKey, TKey>> oldAndNewRowKeys)
        {
            var handler = this.RowKeysChanged;
            if (handler != null)
                handler(this, new TableModelNodeKeysChangedEventArgs<TKey>(oldAndNewRowKeys));
        }

        #endregion Node event firing functions


        /// <summary>
        /// Searches this table collection's rows for the row with a key that has the given <paramref name="rowKey"/> using the specified comparer.
        /// </summary>
        /// <param name="rowKey">The row key to search for.</param>
        /// <param name="comparer">The comparer used for equality testing.</param>
        /// <returns>The index of the table row with the specified key, or -1 if no matching row was found.</returns>
        protected int GetRowIndex(TKey rowKey, IEqualityComparer<TKey> comparer)
        {
            // This is a linear scan in EnumerateKeys order. For example, with keys A, B, C and
            // rowKey C it returns 2 after three comparisons, and -1 if no key matches.
            int index = 0;
            foreach (var key in EnumerateKeys())
            {
                if (comparer.Equals(key, rowKey))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Override to change the key of a row from <paramref name="oldKey"/> to <paramref name="newKey"/>. The default implementation does nothing.
        /// </summary>
        /// <param name="oldKey">The current key of the row.</param>
        /// <param name="newKey">The new key of the row.</param>
        protected virtual void UpdateRowKey(TKey oldKey, TKey newKey)
        {
        }

        #region Data access

        /// <summary>
        /// Gets the number of rows in this collection.
        /// </summary>
        public abstract uint Count { get; }

        /// <summary>
        /// Gets the default key value, which denotes no node.
        /// </summary>
        public TKey NullKey
        {
            // For a reference-type TKey this is null, and for a value type it is that type's
            // default value, such as 0 for int. A real row whose key equals the default therefore
            // cannot be told apart from "no node".
            get { return default(TKey); }
        }

        /// <summary>
        /// Gets whether the specified row exists and, as a by-value out parameter, the row's key.
        /// </summary>
        /// <param name="path">A non-null path of depth 1 to a row in this collection.</param>
        /// <param name="nodeKey">(out) The nodeKey desired.</param>
        public bool GetNodeKey(ICollectionPath path, out TKey nodeKey)
        {
            // Only depth-1 paths are valid in a flat collection. Any other depth throws, whereas
            // an out-of-range index returns false with NullKey.
            if (path.Depth == 1)
            {
                // The bounds check is made against Count without a read lock, so the count can
                // change before GetNodeKeyAtIndex runs.
                if (path.Indices[0] < this.Count)
                {
                    return this.GetNodeKeyAtIndex(path.Indices[0], out nodeKey);
                }
                nodeKey = this.NullKey;
                return false;
            }
            throw new ArgumentException("Invalid path");
        }
        
        /// <summary>
        /// Gets a path to the specified node.
        /// </summary>
        /// <param name="nodeKey">The key of a node in this collection.</param>
        public ICollectionPath GetNodePath(TKey nodeKey)
        {
            int index = GetChildIndex(nodeKey);
            // A negative index means the key was not found, and that case throws instead of
            // returning null.
            if (index >= 0)
            {
                return new TableCollectionPath((uint)index);
            }
            else
            {
                throw new ArgumentException("Invalid rowKey");
            }
        }

        /// <summary>
        /// Enumerates all keys. If this table collection lacks an order, the enumeration is undefined.
        /// </summary>
        public abstract IEnumerable<TKey> EnumerateKeys();

        /// <summary>
        /// Enumerates all node values. The ordering of the enumeration matches that of EnumerateKeys().
        /// </summary>
        public abstract IEnumerable<object[]> EnumerateRows();

        /// <summary>
        /// Enumerates all keys. If this table collection lacks an order, the enumeration order is undefined.
        /// </summary>
        /// <param name="reverse">If true, keys are enumerated in reverse order.</param>
        public abstract IEnumerable<TKey> EnumerateKeys(bool reverse);

        /// <summary>
        /// Enumerates all node keys without regard to order.
        /// If a fast enumerating function is implemented, it is used in preference to the default enumerator.
        /// The model must be locked within a read lock before calling this function.
        /// </summary>
        public abstract IEnumerable<TKey> EnumerateAllNodeKeysUnordered();

        /// <summary>
        /// Enumerates all node values without regard to order.
        /// If a fast enumerating function is implemented, it is used in preference to the default enumerator.
        /// The model must be locked within a read lock before calling this function.
        /// </summary>
        public abstract IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered();

        /// <summary>
        /// Enumerates values in the specified column for all table rows in this table's order.
        /// </summary>
        /// <param name="columnIndex">The index of the column being enumerated.</param>
        public abstract IEnumerable<object> EnumerateValues(uint columnIndex);

        /// <summary>
        /// Determines whether the specified row key exists in this table.
        /// </summary>
        /// <param name="rowKey">The row key to test.</param>
        public abstract bool ContainsKey(TKey rowKey);

        /// <summary>
        /// Returns the index of the requested node within its parent node. If the specified node is not found, -1 is returned.
        /// If this model is a tree, the comparer must be supplied to compare children of model.Root.
        /// The model must be locked within a read lock before calling this function.
        /// </summary>
        public abstract int GetChildIndex(TKey rowKey);

        /// <summary>
        /// Returns the index of the requested node within its parent node (tree model) or -1 if the specified node is not found.
        /// The model must be locked within a read lock before calling this function.
        /// </summary>
        public abstract int GetChildIndex(TKey nodeKey, out TKey parentNodeKey);
        
        /// <summary>
        /// Gets the key of the child of this table (not necessarily of the node given by rowKey) at the given index (row index).
        /// </summary>
        /// <param name="index">Row index of the row for which the key should be returned.</param>
        /// <param name="nodeKey">(out) The row key of the row at the specified index.</param>
        public abstract bool GetNodeKeyAtIndex(uint index, out TKey nodeKey);

        /// <summary>
        /// Returns true iff the specified node is either a child of the root node of this table or is the root node of this table.
        /// </summary>
        /// <param name="rowKey">The row key of the row in question. If null is specified in a non-tree model, the result is undefined.</param>
        /// <returns>True iff the node is a topmost node (or root).</returns>
        public abstract bool IsFirstNode(TKey rowKey);

        /// <summary>
        /// Returns true iff the specified node is the last child of the root node of the lastmost node in this table or the root node of this table.
        /// </summary>
        /// <param name="rowKey">The row key of the row in question. If null is specified in a non-tree model, the result is undefined.</param>
        /// <returns>True iff the node is a rightmost node (or the root).</returns>
        public abstract bool IsLastNode(TKey rowKey);
        
        /// <summary>
        /// Gets the key of the following node in this collection.
        /// </summary>
        /// <param name="referenceKey">The reference node.</param>
        /// <param name="nextKey">(out) The key of the next node, or NullKey if no following node exists.</param>
        public abstract bool TryGetNextKey(TKey referenceKey, out TKey nextKey);

        /// <summary>
        /// Gets the key of the preceding node in this collection.
        /// </summary>
        /// <param name="referenceKey">The reference node.</param>
        /// <param name="previousKey">(out) The key of the preceding node, or NullKey if no preceding node exists.</param>
        public abstract bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey);
        
        /// <summary>
        /// Gets the value of the specified column and table row (node).
        /// </summary>
        /// <typeparam name="TValue">The data type of the specified column.</typeparam>
        /// <param name="key">The row key of the desired row.</param>
        /// <param name="columnIndex">The index of the desired column.</param>
        /// <param name="value">(out) The value of the node at the specified column in the specified row. If the specified row does not exist no value is set.</param>
        public abstract bool TryGetValue<TValue>(TKey key, uint columnIndex, out TValue value);
        
        /// <summary>
        /// Gets the value of the specified column and table row (node).
        /// </summary>
        /// <param name="key">The row key of the desired row.</param>
        /// <param name="columnIndex">The index of the desired column.</param>
        /// <param name="value">(out) The value of the node at the specified column in the specified row. If the specified row does not exist, null is returned.</param>
        public abstract bool TryGetValue(TKey key, uint columnIndex, out object value);

        /// <summary>
        /// Gets the values of the requested row (node).
        /// </summary>
        /// <param name="key">The row key of the desired row.</param>
        /// <param name="values">The values of the requested row (if the lookup was successful) or null.</param>
        public abstract bool TryGetValues(TKey key, out object[] values);
        
        /// <summary>
        /// Returns the value of the node with the specified key in the specified column.
        /// </summary>
        /// <param name="rowKey">The row key of the desired row.</param>
        /// <param name="columnIndex">The index of the desired column.</param>
        public abstract object GetValue(TKey rowKey, uint columnIndex);

        /// <summary>
        /// Returns all values of the node with the specified key.
        /// </summary>
        /// <param name="rowKey">The row key of the desired row.</param>
        public abstract object[] GetValues(TKey rowKey);
        
        /// <summary>
        /// Gets the row key of a table row whose nodeValues in the specified column equal the specified value.
        /// If no key is found, this function returns false, and sets nodeKey to the NullKey.
        /// </summary>
        /// <param name="value">The value to search for.</param>
        /// <param name="columnIndex">The zero-based index of the column to search.</param>
        /// <param name="nodeKey">(out) The key of the first matching row, or NullKey if null is returned.</param>
        public abstract bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey);

        #endregion Data access

        #region System.Collections.IEnumerable Members

        /// <summary>
        /// See System.Collections.IEnumerable.GetEnumerator()
        /// </summary>
        public virtual IEnumerator GetEnumerator()
        {
            // Rows are yielded lazily, so the enumeration reflects the collection at the time it
            // is iterated, not when GetEnumerator is called.
            foreach (var row in this.EnumerateRows())
                yield return row;
        }

        #endregion System.Collections.IEnumerable Members

        /// <summary>
        /// Locks this tree for reading.
        /// If this function is called while holding a write lock, the entire model will be locked for writing until UnlockRead() is called the same number of times.
        /// </summary>
        public void LockRead()
        {
            // Every LockRead must be matched by exactly one UnlockRead on the same thread.
            // ReaderWriterLockSlim throws SynchronizationLockException on an unmatched exit.
            readWriteLock.EnterReadLock();
        }

        /// <summary>
        /// Unlocks this collection for reading.
        /// </summary>
        public void UnlockRead()
        {
            readWriteLock.ExitReadLock();
        }

        /// <summary>
        /// Locks this collection for writing.
        /// </summary>
        protected void LockWrite()
        {
            // Subclasses that call this from inside a read lock will throw, because the lock does
            // not allow upgrading from read to write.
            readWriteLock.EnterWriteLock();
        }

        /// <summary>
        /// Unlocks this collection for writing.
        /// </summary>
        protected void UnlockWrite()
        {
            readWriteLock.ExitWriteLock();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes resources owned by this instance.
        /// </summary>
        /// <remarks>
        /// This function is called by <see cref="IDisposable.Dispose()"/> and automatically by the runtime.
        /// Only when disposing is true, resources owned by other objects may be disposed.
        /// When disposing is false, the caller is the finalizer. Do not refer to other objects that implement IDisposable.
        /// Use this function to free unmanaged resources owned by this instance.
        /// </remarks>
        protected override void Dispose(bool disposing)
        {
            // The field is read once into a local, so the null check and the unhooking both act on
            // the same instance.
            var tmp = EventAccumulator;
            if (tmp != null)
            {
                tmp.Added -= EventAccumulatorOnAdded;
                tmp.Modified -= EventAccumulatorOnModified;
                tmp.Removed -= EventAccumulatorOnRemoved;
                EventAccumulator = null;
            }
            var tmp2 = readWriteLock;
            // The lock is disposed only on the explicit Dispose path. Any later LockRead or
            // LockWrite then throws NullReferenceException.
            if (disposing && tmp2 != null)
            {
                tmp2.Dispose();
                readWriteLock = null;
            }
            // Clearing the subscriber lists releases references to the handlers' targets, so
            // subscribers are not kept alive by this collection.
            if (NodesAdded != null) NodesAdded = null;
            if (NodesModified != null) NodesModified = null;
            if (NodesRemoved != null) NodesRemoved = null;
            if (NodesWillBeRemoved != null) NodesWillBeRemoved = null;
            if (RowKeysChanged != null) RowKeysChanged = null;
            if (RowsReordered != null) RowsReordered = null;
            if (InternalModificationStarted != null) InternalModificationStarted = null;
            if (InternalModificationFinished != null) InternalModificationFinished = null;
        }

        #endregion IDisposable Members
    }
}
