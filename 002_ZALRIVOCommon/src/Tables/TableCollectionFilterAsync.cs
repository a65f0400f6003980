/*
 * Presents a filtered, flat view of a source table collection: rows that pass a filter delegate
 * are held as key-to-values entries plus a separate display order, and most reads are answered
 * from those two structures under a recursive reader-writer lock. A refilter runs on a background
 * thread that scans keys, swaps in the new order and then announces removals and additions. Source
 * add, remove and modify notifications update the view at once or, while any LockRead is
 * outstanding, are queued and replayed by ApplyUpdates once the thread holds no read lock.
 * Outgoing row notifications pass through an accumulator that batches them between SuspendEvents
 * and ResumeEvents, and then through a replaceable invocation delegate. Source progress
 * notifications cancel a running refilter and, if one was cancelled, start a full pass when the
 * source reports it is done.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Localization;

namespace ZALRIVO.Common.Tables
{
    /// <summary>
    /// The shown rows are kept in two structures that change together under the write lock: nodes
    /// maps each key to its row values, and order lists the same keys in display order. Values in
    /// nodes come from the source's GetValues at the moment a row is admitted.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
    public class TableCollectionFilterAsync<TKey> : AbstractExtendedDisposable, ITableCollectionFilter<TKey>, ITableModelAsync
    {
        #region Locale

        /// <summary>
        /// This text labels every Begin, ReportProgress, End and Cancel call on UpdateInfo that a
        /// refilter pass makes.
        /// </summary>
        private readonly string localizedProgressText = Localizer.GetString("Filtering");

        #endregion Locale

        /// <summary>
        /// This receives an action that raises one event. Callers can replace the handler to run
        /// event raising somewhere other than inline, for example on another thread.
        /// </summary>
        public delegate void EventInvocationHandlerDelegate(Action invocation);

        /// <summary>
        /// This guards nodes and order. Recursion is allowed because a thread holding LockRead
        /// still calls Count, GetValue and the other readers, which take the read lock again. A
        /// filter called while a pass holds the read lock may also read through the view and take
        /// it again.
        /// </summary>
        private ReaderWriterLockSlim readWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        /// <summary>
        /// This is non-zero while any LockRead is outstanding. Source add and remove notifications
        /// check it and queue into pendingUpdates instead of touching nodes and order. Readers on
        /// several threads change it, so it is only changed through Interlocked.
        /// </summary>
        private int suspendWriteCount;
        /// <summary>
        /// Changes from the source handlers collect here while suspendWriteCount is non-zero.
        /// ApplyUpdates swaps in a fresh instance rather than emptying this one.
        /// </summary>
        private TableCollectionFilterPendingUpdates<TKey> pendingUpdates = new TableCollectionFilterPendingUpdates<TKey>();
        /// <summary>
        /// This guards filling pendingUpdates and taking it over. The queue itself is replaced, so
        /// it cannot serve as its own lock.
        /// </summary>
        private readonly object pendingUpdatesLock = new Object();
        /// <summary>
        /// Every added, modified and removed notification of this view goes through here, and calls
        /// into it are made under a lock on it. It calls back EventAccumulatorOnAdded,
        /// EventAccumulatorOnModified and EventAccumulatorOnRemoved, which raise the public events.
        /// SuspendEvents and ResumeEvents start and end its batching.
        /// </summary>
        private readonly TableModelNodeEventAccumulator<TKey> eventAccumulator;
        /// <summary>
        /// GetValue, GetValues, TryGetValue, TryGetValues and GetNodeKey read row values from this
        /// dictionary, not from the source.
        /// </summary>
        private Dictionary<TKey, Object[]> nodes = new Dictionary<TKey, object[]>();
        private ITableCollection<TKey> internalCollection;
        /// <summary>
        /// The position of a key in this list is its row index for GetChildIndex, GetNodeKeyAtIndex
        /// and GetNodePath. Rows admitted by the source handlers or by ApplyUpdates are appended at
        /// the end.
        /// </summary>
        private readonly List<TKey> order = new List<TKey>();
        private bool internalCollectionProgressing;
        /// <summary>
        /// This is set when a refilter pass was running as a source update began and was cancelled
        /// for it. InternalCollectionOnUpdateDone reads it to start a full pass again.
        /// </summary>
        private bool updateOnInternalProgressDone;
        /// <summary>
        /// A null filter lets every row through, see FilterRow.
        /// </summary>
        private Func<ITableModel<TKey>, TKey, bool> filterFunction;
        /// <summary>
        /// This guards cancelFilter, refilterThread, conditionChangeType and the two
        /// source-progress flags.
        /// </summary>
        private readonly object refilterLock = new Object();
        /// <summary>
        /// Refilter2 checks this once per key and returns false as soon as it is set, leaving nodes
        /// and order unchanged.
        /// </summary>
        private bool cancelFilter;
        /// <summary>
        /// This holds the thread of the pass in progress, or null once RefilterThread has finished.
        /// </summary>
        private Thread refilterThread;
        /// <summary>
        /// This holds change kinds still to be handled. Refilter ORs requests into it, and only a
        /// pass that completes resets it to the default value.
        /// </summary>
        private FilterConditionChangeType conditionChangeType;
        private EventInvocationHandlerDelegate eventInvocationHandler = DefaultEventInvocationHandler;

        /// <summary>
        /// The filter stays null here, so every source row is shown. InternalCollection is assigned
        /// last because its setter locks eventAccumulator and starts a refilter that uses
        /// UpdateInfo; both must exist first, since locking a null reference throws.
        /// </summary>
        public TableCollectionFilterAsync(ITableCollection<TKey> internalCollection)
        {
            UpdateInfo = new TableModelUpdateInfo();

            this.eventAccumulator = new TableModelNodeEventAccumulator<TKey>(this);
            this.eventAccumulator.Added += this.EventAccumulatorOnAdded;
            this.eventAccumulator.Modified += this.EventAccumulatorOnModified;
            this.eventAccumulator.Removed += this.EventAccumulatorOnRemoved;

            this.InternalCollection = internalCollection;
        }

        /// <summary>
        /// The filter is stored before InternalCollection is set, so the first full pass started by
        /// the setter already applies it.
        /// </summary>
        public TableCollectionFilterAsync(ITableCollection<TKey> internalCollection, Func<ITableModel<TKey>, TKey, bool> filterFunction)
        {
            this.filterFunction = filterFunction;
            UpdateInfo = new TableModelUpdateInfo();

            this.eventAccumulator = new TableModelNodeEventAccumulator<TKey>(this);
            this.eventAccumulator.Added += this.EventAccumulatorOnAdded;
            this.eventAccumulator.Modified += this.EventAccumulatorOnModified;
            this.eventAccumulator.Removed += this.EventAccumulatorOnRemoved;

            this.InternalCollection = internalCollection;
        }

        /// <summary>
        /// Each call must be matched by UnlockRead on the same thread, since the reader-writer lock
        /// is owned per thread. While the count is non-zero, the source handlers queue their
        /// changes instead of taking the write lock, so a reader sees a stable view between the two
        /// calls.
        /// </summary>
        public void LockRead()
        {
            this.readWriteLock.EnterReadLock();
            Interlocked.Increment(ref this.suspendWriteCount);

            // A source that supports the same locking is also locked, so it does not change under
            // the reader either.
            var lockable = this.internalCollection as ITableModelAsync;
            if (lockable != null)
                lockable.LockRead();
        }

        /// <summary>
        /// This releases in the reverse order of LockRead and then flushes any queued changes. With
        /// nested locks, ApplyUpdates only runs once this thread holds no read lock, since
        /// entering the write lock while reading would throw.
        /// </summary>
        public void UnlockRead()
        {
            var lockable = this.internalCollection as ITableModelAsync;
            if (lockable != null)
                lockable.UnlockRead();

            Interlocked.Decrement(ref this.suspendWriteCount);
            this.readWriteLock.ExitReadLock();

            if (!this.readWriteLock.IsReadLockHeld)
                this.ApplyUpdates();
        }

        /// <summary>
        /// A fast check of the three queue counts, made without a lock, decides whether anything is
        /// done at all. Queued additions are then appended to order and nodes, and queued removals
        /// taken out, all under the write lock. Events follow after the write lock is released.
        /// Example: with Added {A} and Removed {B} queued, A goes to the end of order, B leaves it,
        /// and then Removed(B) is announced before Added(A).
        /// </summary>
        public void ApplyUpdates()
        {
            int addedCount = this.pendingUpdates.Added.Count;
            int modifiedCount = this.pendingUpdates.Modified.Count;
            int removedCount = this.pendingUpdates.Removed.Count;

            if (addedCount + modifiedCount + removedCount > 0)
            {
                TableCollectionFilterPendingUpdates<TKey> updates;
                try
                {
                    this.readWriteLock.EnterWriteLock();

                    // The queue is taken over under the write lock, so a second caller that saw
                    // the same changes finds an empty queue and does not replay them again. A
                    // source handler still filling it is waited for.
                    lock (this.pendingUpdatesLock)
                    {
                        updates = this.pendingUpdates;
                        this.pendingUpdates = new TableCollectionFilterPendingUpdates<TKey>();
                    }

                    // Additions are applied before removals. Dictionary.Add throws
                    // ArgumentException for a key that nodes already holds.
                    foreach (KeyValuePair<TKey, Object[]> addedNode in updates.Added)
                    {
                        this.order.Add(addedNode.Key);
                        this.nodes.Add(addedNode.Key, addedNode.Value);
                    }

                    foreach (KeyValuePair<TKey, Object[]> removedNode in updates.Removed)
                    {
                        this.order.Remove(removedNode.Key);
                        this.nodes.Remove(removedNode.Key);
                    }
                }
                finally
                {
                    this.readWriteLock.ExitWriteLock();
                }

                // The taken-over queue is no longer reachable through pendingUpdates, so only this
                // call works on it. Events are raised outside the write lock so that handlers can
                // read the view while they run. Removals go first, then additions, then
                // modifications.
                lock (updates)
                {
                    if (updates.Removed.Count > 0)
                    {
                        // The values passed along are the ones the source supplied when the
                        // removal was queued.
                        this.eventAccumulator.OnRemoved(updates.Removed.Keys, updates.Removed.Values);
                        updates.Removed.Clear();
                    }

                    if (updates.Added.Count > 0)
                    {
                        this.eventAccumulator.OnAdded(updates.Added.Keys);
                        updates.Added.Clear();
                    }

                    if (updates.Modified.Count > 0)
                    {
                        this.eventAccumulator.OnModified(updates.Modified);
                        updates.Modified.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// New event args are built with this view as sender. NodesAdded is read when the action
        /// actually runs, so with a deferring invocation handler the subscribers at that moment get
        /// the event.
        /// </summary>
        private void EventAccumulatorOnAdded(Object sender, TableModelNodeEventArgs<TKey> e)
        {
            var eventArgs = new TableModelNodeEventArgs<TKey>(e.EnumerateNodeKeys());
            EventInvocationHandler(() =>
            {
                if (NodesAdded != null)
                    NodesAdded(this, eventArgs);
            });
        }

        /// <summary>
        /// Same as the added case, for NodesModified.
        /// </summary>
        private void EventAccumulatorOnModified(Object sender, TableModelNodeEventArgs<TKey> e)
        {
            var eventArgs = new TableModelNodeEventArgs<TKey>(e.EnumerateNodeKeys());
            EventInvocationHandler(() =>
            {
                if (NodesModified != null)
                    NodesModified(this, eventArgs);
            });
        }

        /// <summary>
        /// This converts the accumulator's removed args into the public args type, carrying the
        /// keys and their values across.
        /// </summary>
        private void EventAccumulatorOnRemoved(Object sender, TableModelNodesRemovedEventArgs<TKey, Object[]> e)
        {
            var eventArgs = new TableModelNodesRemovedEventArgs<TKey>(e.EnumerateNodeKeys(), e.EnumerateValues());
            EventInvocationHandler(() =>
            {
                if (NodesRemoved != null)
                    NodesRemoved(this, eventArgs);
            });
        }

        /// <summary>
        /// A null filter passes every row. The collection passed in is the source when rows are
        /// first admitted, and this view when MoreRestrictive retests shown rows, so a filter
        /// should read values through the model it is given.
        /// </summary>
        private bool FilterRow(ITableModel<TKey> collection, TKey rowKey)
        {
            return this.filterFunction == null || this.filterFunction(collection, rowKey);
        }

        /// <summary>
        /// These three are raised directly on the refilter thread, not through
        /// EventInvocationHandler. Each pass raises FilteringStarted, then either FilteringDone or
        /// FilteringCanceled.
        /// </summary>
        public event EventHandler FilteringStarted;
        public event EventHandler FilteringDone;
        public event EventHandler FilteringCanceled;

        /// <summary>
        /// This is the body of each background pass. It raises FilteringStarted, begins progress,
        /// runs Refilter2 on the accumulated change kind while the source's events are suspended,
        /// then clears refilterThread and ends or cancels progress before raising Done or Canceled.
        /// </summary>
        private void RefilterThread()
        {
            if (this.FilteringStarted != null)
                this.FilteringStarted(this, EventArgs.Empty);

            lock (this.UpdateInfo)
            {
                UpdateInfo.Begin(localizedProgressText);
            }

            var result = false;
            try
            {
                // Source events stay suspended for the whole pass, and ResumeEvents sits in
                // finally so they resume even if Refilter2 throws.
                this.internalCollection.SuspendEvents();

                // On success the change kind is reset so the next request starts from its own kind
                // alone. A cancelled pass leaves it set, so it is ORed with the next request: for
                // example LessRestrictive cancelled, followed by a MoreRestrictive request, runs
                // as Both.
                if (this.Refilter2(this.conditionChangeType))
                {
                    lock (this.refilterLock) this.conditionChangeType = default(FilterConditionChangeType);
                    result = true;
                }

                Console.WriteLine("Filtering {0}", result ? "done" : "canceled");
            }
            finally
            {
                this.internalCollection.ResumeEvents();
            }

            // The field is cleared before the Done or Canceled handlers run, so a handler that
            // calls Refilter does not end up joining this same thread.
            lock (this.refilterLock) this.refilterThread = null;

            // End is reported for a completed pass and Cancel for an interrupted one, with the
            // same text that Begin used.
            lock (this.UpdateInfo)
            {
                if (result)
                    UpdateInfo.End(localizedProgressText);
                else
                    UpdateInfo.Cancel(localizedProgressText);
            }

            EventHandler handler = result ? this.FilteringDone : this.FilteringCanceled;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Refilter data on a background thread.
        /// </summary>
        public void Refilter(FilterConditionChangeType conditionChangeType)
        {
            // Any pass in progress is told to stop and waited for, then the new kind is ORed in
            // and a fresh thread is started. The caller blocks until the old pass stops; the scan
            // stops at the next key, but its commit and event phase after the scan runs to the
            // end.
            Console.WriteLine("Request refiltering");

            Thread thread = null;
            // The old thread is read and cancel is set under one lock, so no new thread can be
            // registered in between.
            lock (this.refilterLock)
            {
                thread = this.refilterThread;
                this.cancelFilter = true;
            }

            // The join happens outside refilterLock, because the old pass takes refilterLock
            // itself before it ends and would otherwise wait for this caller forever.
            if (thread != null)
                thread.Join();

            lock (this.refilterLock)
            {
                // Requests are ORed together, so asking for LessRestrictive and then
                // MoreRestrictive results in a full Both pass. This happens after the join, so an
                // old pass that completes anyway cannot clear this request when it finishes.
                this.conditionChangeType |= conditionChangeType;
                // Cancel must be cleared before the new thread starts, or the new pass would stop
                // at its first key.
                this.cancelFilter = false;
                // A Thread created this way is a foreground thread, so a running pass keeps the
                // process alive until it ends.
                this.refilterThread = new Thread(this.RefilterThread);
                this.refilterThread.Start();
            }
        }

        /// <summary>
        /// Refilter data.
        /// </summary>
        public bool Refilter2(FilterConditionChangeType conditionChangeType)
        {
            // Only the two restriction bits of the change kind choose the work: a scan that builds
            // the new order in keys, plus the added and removed sets, then a commit under the
            // write lock and the events. It returns false when cancelled during the scan, and in
            // that case nodes and order are unchanged. It returns true otherwise, including when
            // nothing was to be done.
            HashSet<TKey> removed = null;
            Dictionary<TKey, Object[]> added = null;
            List<TKey> keys = null;

            // Bits other than the two restriction flags are dropped. If neither flag is set, no
            // case runs, keys stays null, and the method returns true without changes.
            FilterConditionChangeType ccDo = conditionChangeType & FilterConditionChangeType.Both;
            switch (ccDo)
            {
                // Rows already shown are kept without being retested, and only source rows not yet
                // shown are offered to the filter. The new order follows the source's order.
                // Example: source A, B, C with only B shown and a filter that now admits A but not
                // C gives keys A, B and added {A}.
                case FilterConditionChangeType.LessRestrictive:
                    added = new Dictionary<TKey, Object[]>();
                    keys = new List<TKey>();

                    try
                    {
                        this.readWriteLock.EnterReadLock();

                        // Progress counts every source key, shown or not, so it reaches 1.0 at the
                        // end of the scan; an empty source runs no iteration and divides by
                        // nothing. A report is made only after progress has moved more than 0.01
                        // since the last one: with 1000 rows that is at c = 11 (0.011), then at c
                        // = 22 (0.022), roughly every 11 rows.
                        uint count = this.internalCollection.Count;
                        uint c = 0;
                        double last = 0;
                        double progress = 0;

                        foreach (TKey key in this.internalCollection.EnumerateKeys())
                        {
                            // Returning here leaves through finally, so the read lock is released,
                            // and nothing has been written yet.
                            if (this.cancelFilter) 
                                return false;

                            if (!this.nodes.ContainsKey(key))
                            {
                                if (this.FilterRow(this.internalCollection, key))
                                {
                                    keys.Add(key);
                                    added.Add(key, this.internalCollection.GetValues(key));
                                }

                                c++;
                                progress = c/(double) count;
                                if (progress - last > 0.01)
                                {
                                    UpdateInfo.ReportProgress(localizedProgressText, progress);
                                    last = progress;
                                }
                            }
                            else
                            {
                                keys.Add(key);

                                c++;
                                progress = c/(double) count;
                                if (progress - last > 0.01)
                                {
                                    UpdateInfo.ReportProgress(localizedProgressText, progress);
                                    last = progress;
                                }
                            }
                        }
                    }
                    finally
                    {
                        this.readWriteLock.ExitReadLock();
                    }

                    break;

                // Only currently shown rows are retested, against this view, so the filter sees
                // the stored values. The kept rows stay in their present order. Example: order A,
                // B, C with B rejected gives keys A, C and removed {B}.
                case FilterConditionChangeType.MoreRestrictive:
                    removed = new HashSet<TKey>();
                    keys = new List<TKey>();

                    try
                    {
                        this.readWriteLock.EnterReadLock();

                        // The count of nodes is the denominator here, with the same 0.01 reporting
                        // step as above.
                        int count = this.nodes.Count;
                        uint c = 0;
                        double last = 0;
                        double progress = 0;

                        foreach (TKey key in this.order)
                        {
                            if (this.cancelFilter)
                                return false;

                            // This thread already holds the read lock, and a filter that reads
                            // through the view takes it again, which the recursion policy allows.
                            if (this.FilterRow(this, key))
                            {
                                keys.Add(key);

                                c++;
                                progress = c/(double) count;
                                if (progress - last > 0.01)
                                {
                                    UpdateInfo.ReportProgress(localizedProgressText, progress);
                                    last = progress;
                                }
                            }
                            else
                            {
                                removed.Add(key);
                                c++;
                                progress = c/(double) count;
                                if (progress - last > 0.01)
                                {
                                    UpdateInfo.ReportProgress(localizedProgressText, progress);
                                    last = progress;
                                }
                            }
                        }
                    }
                    finally
                    {
                        this.readWriteLock.ExitReadLock();
                    }

                    break;

                // Every shown key starts out as a removal candidate, and the whole source is
                // scanned. An admitted key that is already shown is struck from removed, and one
                // that is not shown goes to added. Example: shown {A, B}, source A, B, C, filter
                // admits A and C: keys A, C, added {C}, removed {B}.
                case FilterConditionChangeType.Both:

                    added = new Dictionary<TKey, Object[]>();

                    try
                    {
                        this.readWriteLock.EnterReadLock();

                        // The shown keys are copied under the read lock. The scan after this reads
                        // only that copy and the source, never nodes or order.
                        removed = new HashSet<TKey>(order);
                    }
                    finally
                    {
                        this.readWriteLock.ExitReadLock();
                    }

                    keys = new List<TKey>();

                    // Progress here runs over the whole source count, with the same 0.01 reporting
                    // step.
                    uint total = this.internalCollection.Count;
                    uint current = 0;
                    double last2 = 0;

                    foreach (TKey key in this.internalCollection.EnumerateKeys())
                    {
                        if (this.cancelFilter)
                            return false;

                        if (this.FilterRow(this.internalCollection, key))
                        {
                            if (removed.Contains(key))
                            {
                                removed.Remove(key);
                                keys.Add(key);
                            }
                            else
                            {
                                keys.Add(key);
                                added.Add(key, this.internalCollection.GetValues(key));
                            }
                        }

                        current++;
                        double progress = current/(double) total;
                        if (progress - last2 > 0.01)
                        {
                            UpdateInfo.ReportProgress(localizedProgressText, progress);
                            last2 = progress;
                        }
                    }

                    break;
            }

            // The scan result replaces order in one step, and new rows' values go into nodes under
            // the same write lock. Rows that were shown and kept keep the values they already had.
            if (keys != null)
                try
                {
                    this.readWriteLock.EnterUpgradeableReadLock();

                    try
                    {
                        this.readWriteLock.EnterWriteLock();

                        this.order.Clear();
                        this.order.AddRange(keys);

                        if (added != null)
                        {
                            foreach (KeyValuePair<TKey, object[]> kvp in added)
                            {
                                this.nodes.Add(kvp.Key, kvp.Value);
                            }
                        }
                    }
                    finally
                    {
                        this.readWriteLock.ExitWriteLock();
                    }
                }
                finally
                {
                    this.readWriteLock.ExitUpgradeableReadLock();
                }

            // Rejected rows leave nodes in a second write-locked step, after order has already
            // been replaced.
            if (removed != null && removed.Count > 0)
            {
                var removedValues = new List<Object[]>();

                try
                {
                    this.readWriteLock.EnterUpgradeableReadLock();

                    try
                    {
                        this.readWriteLock.EnterWriteLock();

                        foreach (TKey key in removed)
                        {
                            this.nodes.Remove(key);
                            // The announced values are read from the source, not from the stored
                            // snapshot. They are added in the order the unchanged set enumerates,
                            // so they pair by position with the keys passed to OnRemoved.
                            removedValues.Add(this.internalCollection.GetValues(key));
                        }
                    }
                    finally
                    {
                        this.readWriteLock.ExitWriteLock();
                    }
                }
                finally
                {
                    this.readWriteLock.ExitUpgradeableReadLock();
                }

                // Removals are announced before additions, both after every lock on the view has
                // been released.
                lock (this.eventAccumulator) 
                    this.eventAccumulator.OnRemoved(removed, removedValues);
            }

            if (added != null)
                if (added.Count > 0)
                {
                    lock (this.eventAccumulator) 
                        this.eventAccumulator.OnAdded(added.Keys);
                }

            return true;
        }

        /// <summary>
        /// Each new source row is tested against the source, and the admitted rows are appended to
        /// the end of the order. While a reader holds LockRead, admitted rows are queued with their
        /// values instead and announced later by ApplyUpdates. Rows that fail the filter are
        /// dropped and never announced.
        /// </summary>
        private void OnInternalCollectionRowsAdded(Object sender, TableModelNodeEventArgs<TKey> e)
        {
            var itableCollection = (ITableCollection<TKey>) sender;

            var added = new List<TKey>();

            // A monitor on the lock object runs this handler and the removed handler one at a
            // time, so the check of suspendWriteCount and the work that depends on it are not
            // interleaved between them.
            lock (this.readWriteLock)
            {
                // Taking the write lock here would block until the readers release, or throw if
                // this same thread holds a read lock, so the changes are queued instead.
                if (this.suspendWriteCount > 0)
                {
                    foreach (TKey addedNode in e.EnumerateNodeKeys())
                    {
                        // The filter runs and the values are captured now, at the time of the
                        // source event, not when the queue is applied.
                        if (this.FilterRow(itableCollection, addedNode))
                            lock (this.pendingUpdatesLock)
                                this.pendingUpdates.Added.Add(addedNode, itableCollection.GetValues(addedNode));
                    }
                }
                else
                {
                    try
                    {
                        this.readWriteLock.EnterWriteLock();

                        foreach (TKey addedNode in e.EnumerateNodeKeys())
                        {
                            if (this.FilterRow(itableCollection, addedNode))
                            {
                                this.order.Add(addedNode);
                                // Dictionary.Add throws ArgumentException if the key is already
                                // shown.
                                this.nodes.Add(addedNode, itableCollection.GetValues(addedNode));

                                added.Add(addedNode);
                            }
                        }
                    }
                    finally
                    {
                        this.readWriteLock.ExitWriteLock();
                    }
                }
            }

            // The event goes out only on the direct path and after the write lock is released.
            // Queued rows are announced by ApplyUpdates.
            if (added.Count > 0) 
                lock (this.eventAccumulator) 
                    this.eventAccumulator.OnAdded(added);
        }

        /// <summary>
        /// Modified keys are forwarded as they arrive, whether shown or not. The filter is not
        /// rerun here and the values stored in nodes are left as they were, so whether a row is
        /// shown changes only through a refilter.
        /// </summary>
        private void OnInternalCollectionNodesModified(Object sender, TableModelNodeEventArgs<TKey> e)
        {
            lock(this.eventAccumulator)
                this.eventAccumulator.OnModified(e.EnumerateNodeKeys());
        }

        /// <summary>
        /// This handles rows removed from the source. Only keys that were actually shown are
        /// removed and announced. While the view is locked for reading, the shown keys are queued,
        /// and keys still queued as added are taken off that queue instead.
        /// </summary>
        private void OnInternalCollectionNodesRemoved(Object sender, TableModelNodesRemovedEventArgs<TKey> e)
        {
            // These two lists, filled in step, carry the keys and values announced after the locks
            // are released.
            var removed = new List<TKey>();
            var removedValues = new List<Object[]>();

            lock (this.readWriteLock)
            {
                if (this.suspendWriteCount > 0)
                {
                    try
                    {
                        // The read lock is taken again on this thread so that nodes can be
                        // checked; the recursion policy allows that.
                        this.readWriteLock.EnterReadLock();

                        lock (this.pendingUpdatesLock)
                        {
                            // Keys and values from the event are paired by position.
                            foreach (var node in EnumeratorHelper.EnumerateTuples("Node key", e.EnumerateNodeKeys(), "node values", e.EnumerateValues()))
                            {
                                // Example: a row X added and then removed by the source within one
                                // read lock is found in the queued additions and just taken out,
                                // so readers never see X. A key that is neither queued nor shown
                                // is ignored.
                                if (!this.pendingUpdates.Added.Remove(node.Item1) && this.nodes.ContainsKey(node.Item1))
                                    this.pendingUpdates.Removed.Add(node.Item1, node.Item2);
                            }
                        }
                    }
                    finally
                    {
                        this.readWriteLock.ExitReadLock();
                    }
                }
                else
                {
                    try
                    {
                        this.readWriteLock.EnterWriteLock();

                        foreach (Tuple<TKey, Object[]> removedNode in EnumeratorHelper.EnumerateTuples("Node key", e.EnumerateNodeKeys(), "node values", e.EnumerateValues()))
                        {
                            TKey key = removedNode.Item1;

                            // Remove on the dictionary reports whether the key was shown, so only
                            // shown rows are taken from order and announced.
                            if (this.nodes.Remove(key))
                            {
                                this.order.Remove(key);

                                removed.Add(key);
                                removedValues.Add(removedNode.Item2);
                            }
                        }
                    }
                    finally
                    {
                        this.readWriteLock.ExitWriteLock();
                    }
                }
            }

            if (removed.Count > 0) 
                lock (this.eventAccumulator) 
                    this.eventAccumulator.OnRemoved(removed, removedValues);
        }

        /// <summary>
        /// Only the keys that are shown at this moment are forwarded, under the read lock. The
        /// event goes straight out through EventInvocationHandler and is not batched by the
        /// accumulator.
        /// </summary>
        private void OnInternalCollectionRowsWillBeRemoved(Object sender, TableModelNodeEventArgs<TKey> e)
        {
            try
            {
                this.readWriteLock.EnterReadLock();

                this.EmitNodesWillBeRemoved(e.EnumerateNodeKeys().Where(nodeKey => this.nodes.ContainsKey(nodeKey)));
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Reordering in the source is ignored, so order keeps its own sequence.
        /// </summary>
        private void OnInternalCollectionRowsReordered(Object sender, TableCollectionNodesReorderedEventArgs<TKey> e)
        {
        }

        /// <summary>
        /// Key changes in the source are ignored as well.
        /// </summary>
        private void OnInternalCollectionRowKeysChanged(Object sender, TableModelNodeKeysChangedEventArgs<TKey> e)
        {
        }

        /// <summary>
        /// The source is passed on as sender, not this view.
        /// </summary>
        private void OnInternalCollectionBeginInternalModification(Object sender, EventArgs e)
        {
            EventInvocationHandler(() =>
            {
                EventHandler handler = InternalModificationStarted;
                if (handler != null)
                    handler(sender, EventArgs.Empty);
            });
        }

        private void OnInternalCollectionEndInternalModification(Object sender, EventArgs e)
        {
            EventInvocationHandler(() =>
            {
                EventHandler handler = InternalModificationFinished;
                if (handler != null)
                    handler(sender, EventArgs.Empty);
            });
        }

        /// <summary>
        /// Setting null restores the inline default. The row events and InternalModification events
        /// go through this delegate; the Filtering events and EventsSuspended and EventsResumed do
        /// not.
        /// </summary>
        public EventInvocationHandlerDelegate EventInvocationHandler
        {
            get { return this.eventInvocationHandler; }
            set { this.eventInvocationHandler = value ?? DefaultEventInvocationHandler; }
        }

        private static void DefaultEventInvocationHandler(Action invocation)
        {
            invocation();
        }

        /// <summary>
        /// A null key sequence raises nothing. The handler is read when the action runs.
        /// </summary>
        protected void EmitNodesAdded(IEnumerable<TKey> nodeKeys)
        {
            if (nodeKeys != null)
            {
                var eventArgs = new TableModelNodeEventArgs<TKey>(nodeKeys);
                EventInvocationHandler(() =>
                {
                    EventHandler<TableModelNodeEventArgs<TKey>> handler = NodesAdded;
                    if (handler != null)
                        handler(this, eventArgs);
                });
            }
        }

        /// <summary>
        /// Unlike the added, modified and removed paths, this raises NodesWillBeRemoved directly
        /// and is not batched by the accumulator.
        /// </summary>
        protected void EmitNodesWillBeRemoved(IEnumerable<TKey> nodeKeys)
        {
            if (nodeKeys != null)
            {
                var eventArgs = new TableModelNodeEventArgs<TKey>(nodeKeys);
                EventInvocationHandler(() =>
                {
                    EventHandler<TableModelNodeEventArgs<TKey>> handler = NodesWillBeRemoved;
                    if (handler != null)
                        handler(this, eventArgs);
                });
            }
        }

        protected void EmitNodesRemoved(IEnumerable<TKey> nodeKeys, IEnumerable<Object[]> nodeValues)
        {
            if (nodeKeys != null)
            {
                var eventArgs = new TableModelNodesRemovedEventArgs<TKey>(nodeKeys, nodeValues);
                EventInvocationHandler(() =>
                {
                    EventHandler<TableModelNodesRemovedEventArgs<TKey>> handler = NodesRemoved;
                    if (handler != null)
                        handler(this, eventArgs);
                });
            }
        }

        public void EmitNodesModified(IEnumerable<TKey> nodeKeys)
        {
            if (nodeKeys != null)
            {
                var eventArgs = new TableModelNodeEventArgs<TKey>(nodeKeys);
                EventInvocationHandler(() =>
                {
                    EventHandler<TableModelNodeEventArgs<TKey>> handler = NodesModified;
                    if (handler != null)
                        handler(this, eventArgs);
                });
            }
        }

        /// <summary>
        /// The new order is copied into a list at once, so later changes to the given sequence
        /// cannot affect a deferred event. The args are built when the action runs.
        /// </summary>
        protected void OnNodesReordered(IEnumerable<TKey> newOrder)
        {
            var temp = new List<TKey>(newOrder);
            EventInvocationHandler(() =>
            {
                EventHandler<TableCollectionNodesReorderedEventArgs<TKey>> handler = RowsReordered;
                if (handler != null)
                    handler(this, new TableCollectionNodesReorderedEventArgs<TKey>(temp));
            });
        }

        private void InternalCollectionOnEventsSuspended(ITableModel tableModel)
        {
            this.EmitEventsSuspended();
        }

        private void InternalCollectionOnEventsResumed(ITableModel tableModel)
        {
            this.EmitEventsResumed();
        }

        /// <summary>
        /// A source update cancels a pass in progress and waits for it on the source's thread. It
        /// records whether a pass was running, so that a full pass starts again when the update is
        /// done, and then begins progress with the source's text.
        /// </summary>
        private void InternalCollectionOnUpdateStarted(Object sender, ProgressEventArgs e)
        {
            Thread refilterThreadCurrent;
            lock (this.refilterLock)
            {
                this.internalCollectionProgressing = true;
                this.cancelFilter = true;
                refilterThreadCurrent = this.refilterThread;
                // Example: a pass running at this point sets the flag to true, and
                // InternalCollectionOnUpdateDone then calls Refilter(Both); with no pass running
                // it stays false and nothing is restarted.
                this.updateOnInternalProgressDone = refilterThreadCurrent != null;
            }

            if (refilterThreadCurrent != null)
                refilterThreadCurrent.Join();

            lock (UpdateInfo)
                UpdateInfo.Begin(e.Text);
        }

        private void InternalCollectionOnUpdateProgress(Object sender, ProgressEventArgs e)
        {
            lock (UpdateInfo)
                UpdateInfo.ReportProgress(e.Text, e.Progress);
        }

        /// <summary>
        /// The restart decision is read under refilterLock. Refilter is called before progress
        /// ends, so a new pass can call Begin on UpdateInfo before the source's End is reported.
        /// </summary>
        private void InternalCollectionOnUpdateDone(Object sender, ProgressEventArgs e)
        {
            bool doRefilter;
            lock (this.refilterLock)
            {
                doRefilter = this.updateOnInternalProgressDone;
                this.internalCollectionProgressing = false;
            }

            if (doRefilter) 
                this.Refilter(FilterConditionChangeType.Both);

            lock (UpdateInfo)
                UpdateInfo.End(e.Text);
        }

        /// <summary>
        /// This carries the progress of both the refilter passes and the source updates passed
        /// through, and callers lock it around each call.
        /// </summary>
        public TableModelUpdateInfo UpdateInfo { get; private set; }

        /// <summary>
        /// EventsSuspended is raised only when BeginAccumulation returns true. Each call should be
        /// matched by ResumeEvents.
        /// </summary>
        public void SuspendEvents()
        {
            lock (this.eventAccumulator)
            {
                if (this.eventAccumulator.BeginAccumulation())
                    this.EmitEventsSuspended();
            }
        }

        /// <summary>
        /// EventsResumed is raised only when EndAccumulation returns true, which is when the
        /// batched notifications can go out.
        /// </summary>
        public void ResumeEvents()
        {
            lock (this.eventAccumulator)
            {
                if (this.eventAccumulator.EndAccumulation()) 
                    this.EmitEventsResumed();
            }
        }

        public event EventHandler EventsSuspended;
        public event EventHandler EventsResumed;

        protected void EmitEventsSuspended()
        {
            EventHandler handler = this.EventsSuspended;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        protected void EmitEventsResumed()
        {
            EventHandler handler = this.EventsResumed;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// The whole swap runs between SuspendEvents and ResumeEvents, so the removal notices it
        /// makes are batched. The old source is unhooked, read-locked, and all shown rows are
        /// announced as about to be removed. The view is then emptied and the removals announced.
        /// After that the new source is hooked and a full pass is started; it runs in the
        /// background, so its additions arrive after this setter returns.
        /// </summary>
        public ITableCollection<TKey> InternalCollection
        {
            get { return this.internalCollection; }
            private set
            {
                if (!ReferenceEquals(value, this.internalCollection))
                {
                    try
                    {
                        SuspendEvents();

                        if (this.internalCollection != null)
                        {
                            // unregister all event handlers!
                            TableCollectionHelper<TKey>.UnregisterTableCollectionEvents(this.internalCollection,
                                                                                        this.OnInternalCollectionRowsAdded,
                                                                                        this.OnInternalCollectionNodesModified,
                                                                                        this.OnInternalCollectionRowsWillBeRemoved,
                                                                                        this.OnInternalCollectionNodesRemoved,
                                                                                        this.OnInternalCollectionRowsReordered,
                                                                                        this.OnInternalCollectionRowKeysChanged,
                                                                                        this.OnInternalCollectionBeginInternalModification,
                                                                                        this.OnInternalCollectionEndInternalModification);

                            // The old source is held read-locked while its rows are taken out of
                            // the view.
                            var lockable = this.internalCollection as ITableModelAsync;
                            if (lockable != null)
                                lockable.LockRead();

                            lock (this.internalCollection.UpdateInfo)
                            {
                                this.internalCollection.UpdateInfo.Started -= this.InternalCollectionOnUpdateStarted;
                                this.internalCollection.UpdateInfo.Progress -= this.InternalCollectionOnUpdateProgress;
                                this.internalCollection.UpdateInfo.Done -= this.InternalCollectionOnUpdateDone;
                            }

                            try
                            {
                                this.readWriteLock.EnterUpgradeableReadLock();

                                if (this.nodes.Count > 0)
                                {
                                    // The shown keys are announced before anything is cleared. The
                                    // handler takes the read lock again while this thread holds
                                    // the upgradeable lock, which the recursion policy allows.
                                    this.OnInternalCollectionRowsWillBeRemoved(this.internalCollection, new TableModelNodeEventArgs<TKey>(this.nodes.Keys));
                                    try
                                    {
                                        this.readWriteLock.EnterWriteLock();

                                        this.order.Clear();
                                        Dictionary<TKey, Object[]> tmp = this.nodes;
                                        // KeyGenerator is still read from the old source here,
                                        // because internalCollection is only replaced below.
                                        this.nodes = new Dictionary<TKey, object[]>(this.KeyGenerator);
                                        // The old dictionary is kept in tmp, so the removal event
                                        // gets every key and value even though nodes is already
                                        // empty.
                                        lock (this.eventAccumulator)
                                            this.eventAccumulator.OnRemoved(tmp.Keys, tmp.Values);
                                    }
                                    finally
                                    {
                                        this.readWriteLock.ExitWriteLock();
                                    }
                                }
                            }
                            finally
                            {
                                this.readWriteLock.ExitUpgradeableReadLock();
                            }

                            if (lockable != null)
                                lockable.UnlockRead();
                        }
                        else
                        {
                            // With no previous source there is nothing to announce, so both
                            // structures are simply cleared.
                            try
                            {
                                this.readWriteLock.EnterWriteLock();

                                this.nodes.Clear();
                                this.order.Clear();
                            }
                            finally
                            {
                                this.readWriteLock.ExitWriteLock();
                            }
                        }

                        this.internalCollection = value;

                        if (this.internalCollection != null)
                        {
                            // register for some events that are relevant for the filter collection

                            TableCollectionHelper<TKey>.RegisterTableCollectionEvents(this.internalCollection,
                                                                                      this.OnInternalCollectionRowsAdded,
                                                                                      this.OnInternalCollectionNodesModified,
                                                                                      this.OnInternalCollectionRowsWillBeRemoved,
                                                                                      this.OnInternalCollectionNodesRemoved,
                                                                                      this.OnInternalCollectionRowsReordered,
                                                                                      this.OnInternalCollectionRowKeysChanged,
                                                                                      this.OnInternalCollectionBeginInternalModification,
                                                                                      this.OnInternalCollectionEndInternalModification);

                            lock (this.internalCollection.UpdateInfo)
                            {
                                this.internalCollection.UpdateInfo.Started += this.InternalCollectionOnUpdateStarted;
                                this.internalCollection.UpdateInfo.Progress += this.InternalCollectionOnUpdateProgress;
                                this.internalCollection.UpdateInfo.Done += this.InternalCollectionOnUpdateDone;
                            }

                            // A full pass starts on a background thread; until it commits, the
                            // view shows no rows from the new source.
                            this.Refilter(FilterConditionChangeType.Both);
                        }
                    }
                    finally
                    {
                        ResumeEvents();
                    }
                }
            }
        }

        /// <summary>
        /// Delegate equality compares target and method, so assigning an equal delegate does not
        /// refilter. Any real change starts a Both pass, since the direction of the change is not
        /// known.
        /// </summary>
        public Func<ITableModel<TKey>, TKey, bool> FilterFunction
        {
            get { return this.filterFunction; }
            set
            {
                if (!Equals(value, this.filterFunction))
                {
                    this.filterFunction = value;
                    this.Refilter(FilterConditionChangeType.Both);
                }
            }
        }

        /// <summary>
        /// The column layout and types are always the source's own; this view filters rows only.
        /// </summary>
        public TableModelColumnDescriptor Columns
        {
            get { return this.internalCollection.Columns; }
        }

        public uint ColumnCount
        {
            get { return this.internalCollection.ColumnCount; }
        }

        public Type GetColumnType(uint columnIndex)
        {
            return this.internalCollection.GetColumnType(columnIndex);
        }

        public IEnumerable<Type> EnumerateColumnTypes()
        {
            return this.internalCollection.EnumerateColumnTypes();
        }

        /// <summary>
        /// The count comes from order under the read lock.
        /// </summary>
        public uint Count
        {
            get
            {
                try
                {
                    this.readWriteLock.EnterReadLock();
                    return (uint) this.order.Count;
                }
                finally
                {
                    this.readWriteLock.ExitReadLock();
                }
            }
        }

        public event EventHandler<TableModelNodeEventArgs<TKey>> NodesAdded;
        public event EventHandler<TableModelNodeEventArgs<TKey>> NodesModified;
        public event EventHandler<TableModelNodeEventArgs<TKey>> NodesWillBeRemoved;

        public ITableModelKeyGenerator<TKey> KeyGenerator
        {
            get { return this.internalCollection.KeyGenerator; }
        }

        /// <summary>
        /// The view is flat, so every row's parent is the default key.
        /// </summary>
        public TKey NullKey
        {
            get { return default(TKey); }
        }

        public bool ContainsKey(TKey nodeKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                return this.nodes.ContainsKey(nodeKey);
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// This is a linear search of order. It returns -1 for a key that is not shown.
        /// </summary>
        public int GetChildIndex(TKey nodeKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                return this.order.IndexOf(nodeKey);
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The parent is always NullKey, since rows have no nesting.
        /// </summary>
        public int GetChildIndex(TKey nodeKey, out TKey parentNodeKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();

                parentNodeKey = NullKey;
                return this.order.IndexOf(nodeKey);
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The value comes from the stored snapshot. An unshown key throws ArgumentException after
        /// the lock is released, and a column index past the row's length throws from the array
        /// access.
        /// </summary>
        public Object GetValue(TKey nodeKey, uint columnIndex)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                Object[] nodeValues;
                if (this.nodes.TryGetValue(nodeKey, out nodeValues))
                    return nodeValues[columnIndex];
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }

            throw new ArgumentException("Invalid nodeKey");
        }

        public Object[] GetValues(TKey nodeKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                Object[] nodeValues;
                if (this.nodes.TryGetValue(nodeKey, out nodeValues))
                    return nodeValues;
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }

            throw new ArgumentException("Invalid nodeKey");
        }

        /// <summary>
        /// This returns false both for an unshown key and for a value not of TValue. A stored null
        /// is also false, since null is never of any type: for a null in column 2,
        /// TryGetValue&lt;string&gt;(key, 2, out v) gives false and v is null.
        /// </summary>
        public Boolean TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                Object[] nodeValues;
                if (this.nodes.TryGetValue(nodeKey, out nodeValues))
                {
                    var tmp = nodeValues[columnIndex];
                    if (tmp is TValue)
                    {
                        value = (TValue) tmp;
                        return true;
                    }
                }
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }

            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Unlike the generic overload, this returns true for a shown key even when the stored
        /// value is null.
        /// </summary>
        public Boolean TryGetValue(TKey nodeKey, uint columnIndex, out Object value)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                Object[] nodeValues;
                if (this.nodes.TryGetValue(nodeKey, out nodeValues))
                {
                    value = nodeValues[columnIndex];
                    return true;
                }
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }

            value = null;
            return false;
        }

        /// <summary>
        /// On success the caller gets the same array that nodes holds.
        /// </summary>
        public bool TryGetValues(TKey nodeKey, out Object[] values)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                if (this.nodes.TryGetValue(nodeKey, out values))
                    return true;
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }

            values = null;
            return false;
        }

        /// <summary>
        /// On an empty view this returns false. The comparison uses TKey.Equals on the first key in
        /// order.
        /// </summary>
        public Boolean IsFirstNode(TKey nodeKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                if (this.order.Count > 0)
                {
                    TKey firstNode = this.order[0];
                    return firstNode.Equals(nodeKey);
                }
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }

            return false;
        }

        public Boolean IsLastNode(TKey nodeKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                int c = this.order.Count;
                if (c > 0)
                {
                    TKey lastNode = this.order[c - 1];
                    return lastNode.Equals(nodeKey);
                }
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }

            return false;
        }

        /// <summary>
        /// The neighbour is looked up in display order, with NullKey passed to the helper.
        /// </summary>
        public bool TryGetNextKey(TKey referenceKey, out TKey nextKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                return TableCollectionHelper<TKey>.GetNextKey(this.order, NullKey, referenceKey, out nextKey);
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        public bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();
                return TableCollectionHelper<TKey>.GetPreviousKey(this.order, NullKey, referenceKey, out previousKey);
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Being an iterator, this takes the read lock at the first MoveNext and holds it until
        /// enumeration ends or the enumerator is disposed. The enumeration must therefore finish on
        /// the same thread, and writers wait until it does.
        /// </summary>
        public IEnumerable<TKey> EnumerateKeys()
        {
            try
            {
                this.readWriteLock.EnterReadLock();

                foreach (TKey node in this.order)
                {
                    yield return node;
                }
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        public event EventHandler InternalModificationStarted;
        public event EventHandler InternalModificationFinished;

        /// <summary>
        /// The values come from the source's GetValue, not from the stored snapshot, so they can
        /// differ from what GetValue on this view returns.
        /// </summary>
        public IEnumerable<Object> EnumerateValues(uint columnIndex)
        {
            try
            {
                this.readWriteLock.EnterReadLock();

                foreach (TKey node in order)
                {
                    yield return this.internalCollection.GetValue(node, columnIndex);
                }
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Values not of T, including nulls, are skipped.
        /// </summary>
        public IEnumerable<T> EnumerateValues<T>(uint columnIndex)
        {
            foreach (Object val in EnumerateValues(columnIndex))
            {
                if (val is T)
                    yield return (T) val;
            }
        }

        /// <summary>
        /// Rows are read from the source, in this view's display order, while the read lock is
        /// held.
        /// </summary>
        public IEnumerable<Object[]> EnumerateRows()
        {
            try
            {
                this.readWriteLock.EnterReadLock();

                foreach (TKey node in this.order)
                    yield return this.internalCollection.GetValues(node);
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        public event EventHandler<TableModelNodesRemovedEventArgs<TKey>> NodesRemoved;
        public event EventHandler<TableCollectionNodesReorderedEventArgs<TKey>> RowsReordered;
        public event EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> RowKeysChanged;

        /// <summary>
        /// The index is checked against the number of shown rows. With three rows, index 3 returns
        /// false and the default key.
        /// </summary>
        public bool GetNodeKeyAtIndex(uint index, out TKey nodeKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();

                if (this.order.Count > index)
                {
                    nodeKey = this.order[(int) index];
                    return true;
                }

                nodeKey = default(TKey);
                return false;
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The search runs over nodes in dictionary order, not display order, and returns the first
        /// row whose value is the same reference or equal. The column must be below the source's
        /// ColumnCount, or ArgumentOutOfRangeException is thrown.
        /// </summary>
        public bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();

                if (columnIndex < this.internalCollection.ColumnCount)
                {
                    foreach (var node in this.nodes)
                    {
                        var nodeValue = node.Value[columnIndex];
                        if (nodeValue == value || Equals(nodeValue, value))
                        {
                            nodeKey = node.Key;
                            return true;
                        }
                    }

                    nodeKey = this.NullKey;
                    return false;
                }

                throw new ArgumentOutOfRangeException("columnIndex");
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// This yields each row's values from the source, in display order, under the read lock.
        /// </summary>
        public System.Collections.IEnumerator GetEnumerator()
        {
            try
            {
                this.readWriteLock.EnterReadLock();

                foreach (TKey node in this.order)
                {
                    yield return this.internalCollection.GetValues(node);
                }
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Clearing InternalCollection unhooks the source and announces the removal of every shown
        /// row. This needs the lock, so it runs before the lock is disposed.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            InternalCollection = null;

            if (disposing && this.readWriteLock != null)
            {
                this.readWriteLock.Dispose();
                this.readWriteLock = null;
            }
        }

        /// <summary>
        /// LINQ's Reverse reads the whole sequence before yielding the first key, so the read lock
        /// is already released by the time the caller sees any element.
        /// </summary>
        public IEnumerable<TKey> EnumerateKeys(bool reverse)
        {
            if (reverse)
                return this.EnumerateKeys().Reverse();

            return this.EnumerateKeys();
        }

        /// <summary>
        /// The path has one level holding the row index. An unshown key throws ArgumentException.
        /// </summary>
        public ICollectionPath GetNodePath(TKey nodeKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();

                int result = this.order.IndexOf(nodeKey);
                if (result >= 0)
                    return new TableCollectionPath((uint) result);

                throw new ArgumentException("Invalid nodeKey");
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The keys come in dictionary order, not display order; the read lock is taken at the
        /// first MoveNext.
        /// </summary>
        public IEnumerable<TKey> EnumerateAllNodeKeysUnordered()
        {
            this.readWriteLock.EnterReadLock();
            try
            {
                foreach (TKey node in this.nodes.Keys)
                {
                    yield return node;
                }
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Pairs come in dictionary order, with the stored value arrays themselves.
        /// </summary>
        public IEnumerable<KeyValuePair<TKey, Object[]>> EnumerateAllNodesUnordered()
        {
            this.readWriteLock.EnterReadLock();
            try
            {
                foreach (KeyValuePair<TKey, Object[]> node in this.nodes)
                {
                    yield return node;
                }
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Only paths one level deep are valid here. An index past the last row gives false and
        /// NullKey, and a deeper path throws ArgumentException.
        /// </summary>
        public bool GetNodeKey(ICollectionPath path, out TKey nodeKey)
        {
            try
            {
                this.readWriteLock.EnterReadLock();

                if (path.Depth == 1)
                {
                    uint idx = path.Indices[0];
                    if (this.order.Count > idx)
                    {
                        nodeKey = this.order[(int) idx];
                        return true;
                    }

                    nodeKey = this.NullKey;
                    return false;
                }

                throw new ArgumentException("Invalid path");
            }
            finally
            {
                this.readWriteLock.ExitReadLock();
            }
        }
    }
}
