/*
 * Presents the rows of an inner table collection in an order of its own: a key list sorted on a
 * background thread by a caller-supplied comparison. The inner collection reports its changes
 * through events. Added keys are sorted and merged into the list, or appended and followed by a
 * full re-sort when there are many. Removed and renamed keys are taken out of the list or replaced
 * in it. Each change goes to an event accumulator, whose batched events are raised through a
 * replaceable invocation delegate. A recursive reader-writer lock guards the key list and key set,
 * a separate monitor guards the reorder state, and value lookups go straight to the inner
 * collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using ZALRIVO.Common;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Localization;

namespace ZALRIVO.Common.Tables {
	/// <summary>
	/// Exposes a flat list of rows: paths have depth one, parent keys are NullKey, and row values
	/// are read from the wrapped collection.
	/// </summary>
	public class TableCollectionOrderAsync<TKey> : AbstractExtendedDisposable, ITableCollection<TKey>, IExtendedDisposable, ITableModelAsync {
		/// <summary>
		/// Receives each event raise as an action, so a caller can marshal it to another thread or
		/// queue it instead of running it inline.
		/// </summary>
		public delegate void EventInvocationHandlerDelegate(Action invocation);

		/// <summary>
		/// Takes the read lock and then, if the inner collection supports it, the inner read lock
		/// too, so neither list can change while the caller reads. Because ReaderWriterLockSlim
		/// locks belong to a thread, UnlockRead must be called on the same thread.
		/// </summary>
		public void LockRead() {
			readWriteLock.EnterReadLock();
			suspendWriteCount++;
			var lockreading = internalCollection as ITableModelAsync;
			if (lockreading!=null) {
				lockreading.LockRead();
			}
		}

		/// <summary>
		/// Releases the locks in reverse order of LockRead, inner first, and then flushes any
		/// pending updates, which need the write lock and so could not run while the read lock was
		/// held.
		/// </summary>
		public void UnlockRead() {
			var lockreading = internalCollection as ITableModelAsync;
			if (lockreading!=null) {
				lockreading.UnlockRead();
			}
			suspendWriteCount--;
			readWriteLock.ExitReadLock();
			ApplyUpdates();
		}

		/// <summary>
		/// The three counts are read before any lock is taken, and only these counts decide which
		/// groups are forwarded afterwards. Added keys are appended to the end of order without
		/// sorting. Removed keys are found by a linear search in the list. Modified keys do not
		/// change order at all.
		/// </summary>
		public void ApplyUpdates() {
			int addedCount = pendingUpdates.Added.Count;
			int modifiedCount = pendingUpdates.Modified.Count;
			int removedCount = pendingUpdates.Removed.Count;
			if (addedCount+modifiedCount+removedCount>0) {
				try {
					readWriteLock.EnterWriteLock();
					foreach (var kv in pendingUpdates.Added) {
						order.Add(kv.Key);
						containedNodeKeys.Add(kv.Key);
					}
					foreach (var kv in pendingUpdates.Removed) {
						order.Remove(kv.Key);
						containedNodeKeys.Remove(kv.Key);
					}
					Validate();
				} finally {
					readWriteLock.ExitWriteLock();
				}
				// Removals are forwarded before additions and modifications. Each group is cleared
				// only after it has been handed to the accumulator.
				lock (pendingUpdates) {
					if (removedCount>0) {
						eventAccumulator.OnRemoved(pendingUpdates.Removed.Keys, pendingUpdates.Removed.Values);
						pendingUpdates.Removed.Clear();
					}
					if (addedCount>0) {
						eventAccumulator.OnAdded(pendingUpdates.Added.Keys);
						pendingUpdates.Added.Clear();
					}
					if (modifiedCount>0) {
						eventAccumulator.OnModified(pendingUpdates.Modified);
						pendingUpdates.Modified.Clear();
					}
				}
			}
		}

		private void Validate() {
			long keysInOrder = order.Count;
			long count = Count;
		}

		/// <summary>
		/// Fetched once per instance; it is the text reported by every sort this class runs, both
		/// in the foreground and in the background.
		/// </summary>
		readonly string localizedProgressText = Localizer.GetString("Sorting");
		/// <summary>
		/// Recursion support is required here. The InternalCollection setter holds an upgradeable
		/// lock while calling handlers that take read and write locks again. Even so, taking the
		/// write lock while holding a plain read lock still throws LockRecursionException.
		/// </summary>
		private ReaderWriterLockSlim readWriteLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		public event EventHandler EventsSuspended;
		public event EventHandler EventsResumed;

		readonly TableCollectionFilterPendingUpdates<TKey> pendingUpdates = new TableCollectionFilterPendingUpdates<TKey>();

		public TableModelUpdateInfo UpdateInfo { get; private set; }

		public event EventHandler ReorderStarted;
		public event EventHandler ReorderDone;
		public event EventHandler ReorderCanceled;

		private uint suspendWriteCount;

		public void SuspendEvents() {
			lock (eventAccumulator) {
				if (eventAccumulator.BeginAccumulation())
					EmitEventsSuspended();
			}
		}

		public void ResumeEvents() {
			lock (eventAccumulator) {
				if (eventAccumulator.EndAccumulation())
					EmitEventsResumed();
			}
		}

		protected void EmitEventsSuspended() {
			var handler = EventsSuspended;
			if (handler!=null)
				handler(this, EventArgs.Empty);
		}

		protected void EmitEventsResumed() {
			var handler = EventsResumed;
			if (handler!=null)
				handler(this, EventArgs.Empty);
		}

		/// <summary>
		/// Collects the Added, Modified and Removed notifications from every path and emits them
		/// through its own events, which are re-raised by the EventAccumulatorOn handlers. Calls
		/// into it are made under lock on the accumulator itself.
		/// </summary>
		readonly TableModelNodeEventAccumulator<TKey> eventAccumulator;

		ITableCollection<TKey> internalCollection;

		/// <summary>
		/// Set while the inner collection reports a running update. UpdateOrder then only records a
		/// request instead of starting a sort.
		/// </summary>
		private bool internalCollectionProgressing;
		/// <summary>
		/// Records that a sort was cancelled or requested during an inner update, so that
		/// InternalCollectionOnUpdateDone starts one when the update ends.
		/// </summary>
		private bool updateOrderOnInternalProgressDone;

		public bool AutoReorderModifiedNodes { get; set; }

		/// <summary>
		/// Treats every pair of keys as equal; it stands in whenever no comparison is set.
		/// </summary>
		private static int DummyCompareFunction(ITableModel<TKey> model, TKey key1, TKey key2) {
			return 0;
		}

		private Func<ITableCollection<TKey>, TKey, TKey, int> compareFunction = DummyCompareFunction;

		public Func<ITableCollection<TKey>, TKey, TKey, int> CompareFunction {
			get { return compareFunction; }
			// Setting the same delegate does nothing. Setting a new non-null delegate starts a
			// background re-sort. Setting null installs DummyCompareFunction without re-sorting,
			// which leaves the current order in place.
			set {
				if (value!=compareFunction) {
					compareFunction = value;
					if (compareFunction!=null) {
						UpdateOrder();
					} else {
						compareFunction = DummyCompareFunction;
					}
				}
			}
		}

		public ITableCollection<TKey> InternalCollection {
			get { return internalCollection; }
			// Detaches from the old collection by unhooking its events and reporting all its keys
			// first as about to be removed and then as all removed, which empties order and
			// containedNodeKeys. It then attaches the new collection: its keys go through
			// OnInternalCollectionRowsAdded, its events are hooked, and a full reorder is
			// requested.
			private set {
				if (value!=internalCollection) {
					if (internalCollection!=null) {
						TableCollectionHelper<TKey>.UnregisterTableCollectionEvents(internalCollection, OnInternalCollectionRowsAdded, OnInternalCollectionRowsModified, OnInternalCollectionRowsWillBeRemoved, OnInternalCollectionRowsRemoved, null, OnInternalCollectionRowKeysChanged, OnInternalCollectionBeginInternalModification, OnInternalCollectionEndInternalModification);
						internalCollection.EventsSuspended -= InternalCollectionOnEventsSuspended;
						internalCollection.EventsResumed -= InternalCollectionOnEventsResumed;
						// The old collection is read-locked while its keys are enumerated, so its
						// contents cannot shift between the will-be-removed and removed
						// notifications.
						var lockInternal = internalCollection as ITableModelAsync;
						if (lockInternal!=null) {
							lockInternal.LockRead();
						}
						// UpdateInfo is the monitor the progress handlers are attached and
						// detached under; the same object is locked in the progress paths.
						lock (internalCollection.UpdateInfo) {
							internalCollection.UpdateInfo.Started -= InternalCollectionOnUpdateStarted;
							internalCollection.UpdateInfo.Progress -= InternalCollectionOnUpdateProgress;
							internalCollection.UpdateInfo.Done -= InternalCollectionOnUpdateDone;
						}
						try {
							// The upgradeable lock lets the will-be-removed handler take a read
							// lock inside it, and then lets this thread move to the write lock
							// without releasing in between.
							readWriteLock.EnterUpgradeableReadLock();
							if (order.Count>0) {
								OnInternalCollectionRowsWillBeRemoved(internalCollection, new TableModelNodeEventArgs<TKey>(((ITableModel<TKey>) internalCollection).EnumerateKeys()));
								try {
									readWriteLock.EnterWriteLock();
									OnInternalCollectionRowsRemoved(internalCollection, new TableModelNodesRemovedEventArgs<TKey>(((ITableModel<TKey>) internalCollection).EnumerateKeys(), internalCollection.EnumerateRows(), true));
								} finally {
									readWriteLock.ExitWriteLock();
								}
							}
						} finally {
							readWriteLock.ExitUpgradeableReadLock();
						}
						if (lockInternal!=null) {
							lockInternal.UnlockRead();
						}
					} else {
						// First assignment, from the constructor: there is nothing to unhook, so
						// the lists are simply emptied.
						try {
							readWriteLock.EnterWriteLock();
							order.Clear();
							containedNodeKeys.Clear();
						} finally {
							readWriteLock.ExitWriteLock();
						}
					}
					internalCollection = value;
					if (internalCollection!=null) {
						OnInternalCollectionRowsAdded(internalCollection, new TableModelNodeEventArgs<TKey>(((ITableModel<TKey>) internalCollection).EnumerateKeys()));
						TableCollectionHelper<TKey>.RegisterTableCollectionEvents(internalCollection, OnInternalCollectionRowsAdded, OnInternalCollectionRowsModified, OnInternalCollectionRowsWillBeRemoved, OnInternalCollectionRowsRemoved, null, OnInternalCollectionRowKeysChanged, OnInternalCollectionBeginInternalModification, OnInternalCollectionEndInternalModification);
						internalCollection.EventsSuspended += InternalCollectionOnEventsSuspended;
						internalCollection.EventsResumed += InternalCollectionOnEventsResumed;
						lock (internalCollection.UpdateInfo) {
							internalCollection.UpdateInfo.Started += InternalCollectionOnUpdateStarted;
							internalCollection.UpdateInfo.Progress += InternalCollectionOnUpdateProgress;
							internalCollection.UpdateInfo.Done += InternalCollectionOnUpdateDone;
						}
						UpdateOrder();
					}
				}
			}
		}

		private void InternalCollectionOnEventsSuspended(object sender, EventArgs e) {
			EmitEventsSuspended();
		}

		private void InternalCollectionOnEventsResumed(object sender, EventArgs e) {
			EmitEventsResumed();
		}

		/// <summary>
		/// Cancels any running sort and waits for its thread to finish before forwarding the start
		/// of the update. If a sort was running, it is redone when the update ends. The Join
		/// happens outside reorderLock because ReorderThread takes that lock before it exits, so
		/// joining while holding it would deadlock.
		/// </summary>
		private void InternalCollectionOnUpdateStarted(object sender, ProgressEventArgs e) {
			Thread toWait;
			lock (reorderLock) {
				internalCollectionProgressing = true;
				quickSort.Cancel();
				toWait = reorderThread;
				updateOrderOnInternalProgressDone = toWait!=null;
			}
			if (toWait!=null) {
				toWait.Join(); // Wait for reordering to stop
			}
			lock (UpdateInfo) {
				UpdateInfo.Begin(e.Text);
			}
		}

		private void InternalCollectionOnUpdateProgress(object sender, ProgressEventArgs e) {
			lock (UpdateInfo) {
				UpdateInfo.ReportProgress(e.Text, e.Progress);
			}
		}

		/// <summary>
		/// The flag is read and the progressing state cleared under the same lock, so an
		/// UpdateOrder call in between is either deferred to here or runs by itself.
		/// </summary>
		private void InternalCollectionOnUpdateDone(object sender, ProgressEventArgs e) {
			bool update;
			lock (reorderLock) {
				update = updateOrderOnInternalProgressDone;
				internalCollectionProgressing = false;
			}
			if (update)
				UpdateOrder();
			lock (UpdateInfo) {
				UpdateInfo.End(e.Text);
			}
		}

		public ITableModelKeyGenerator<TKey> KeyGenerator {
			get { return internalCollection.KeyGenerator; }
		}

		/// <summary>
		/// The key set uses the inner collection's KeyGenerator as its equality comparer, so a null
		/// argument fails here with a NullReferenceException before the setter is reached. The
		/// accumulator handlers are wired before InternalCollection is assigned, because that
		/// assignment already reports the initial rows as added.
		/// </summary>
		public TableCollectionOrderAsync(ITableCollection<TKey> internalCollection) {
			AutoReorderModifiedNodes = true;
			quickSort = new QuickSortAsync<TKey>(CompareFunctionWrapper);
			quickSort.Progress += QuickSortOnProgress;
			this.order = new List<TKey>();
			containedNodeKeys = new HashSet<TKey>(internalCollection.KeyGenerator);
			UpdateInfo = new TableModelUpdateInfo();
			eventAccumulator = new TableModelNodeEventAccumulator<TKey>(this, null);
			eventAccumulator.Added += EventAccumulatorOnAdded;
			eventAccumulator.Modified += EventAccumulatorOnModified;
			eventAccumulator.Removed += EventAccumulatorOnRemoved;
			InternalCollection = internalCollection;
		}

		/// <summary>
		/// Clamps the sorter's progress to at most 1, so a reported 1.2 is shown as 1, before
		/// forwarding it with the sorting text.
		/// </summary>
		private void QuickSortOnProgress(object sender, ProgressEventArgs e) {
			double progress = e.Progress;
			if (progress>1)
				progress = 1;
			lock (UpdateInfo) {
				UpdateInfo.ReportProgress(localizedProgressText, progress);
			}
		}

		/// <summary>
		/// Wraps the accumulated keys in new arguments with this collection as sender and raises
		/// NodesAdded through EventInvocationHandler.
		/// </summary>
		private void EventAccumulatorOnAdded(object sender, TableModelNodeEventArgs<TKey> e) {
			TableModelNodeEventArgs<TKey> eventArgs = new TableModelNodeEventArgs<TKey>(e.EnumerateNodeKeys());
			EventInvocationHandler(() => {
				var handler = NodesAdded;
				if (handler!=null)
					handler(this, eventArgs);
			});
		}

		private void EventAccumulatorOnModified(object sender, TableModelNodeEventArgs<TKey> e) {
			TableModelNodeEventArgs<TKey> eventArgs = new TableModelNodeEventArgs<TKey>(e.EnumerateNodeKeys());
			EventInvocationHandler(() => {
				var modifiedHandler = NodesModified;
				if (modifiedHandler!=null)
					modifiedHandler(this, eventArgs);
			});
		}

		private void EventAccumulatorOnRemoved(object sender, TableModelNodesRemovedEventArgs<TKey, object[]> e) {
			TableModelNodesRemovedEventArgs<TKey> eventArgs = new TableModelNodesRemovedEventArgs<TKey>(e.EnumerateNodeKeys(), e.EnumerateValues());
			EventInvocationHandler(() => {
				var handler = NodesRemoved;
				if (handler!=null)
					handler(this, eventArgs);
			});
		}

		/// <summary>
		/// Under 50000 new keys, for example 120, the batch is sorted at once on this thread and
		/// merged with the current order, and the merged list replaces order under the write lock.
		/// At 50000 or more, the keys are appended unsorted and a background reorder is requested.
		/// The Added notification follows in both cases, unless the batch was empty.
		/// </summary>
		private void OnInternalCollectionRowsAdded(object sender, TableModelNodeEventArgs<TKey> e) {
			List<TKey> temp = new List<TKey>(e.EnumerateNodeKeys());
			if (temp.Count<50000) {
				lock (UpdateInfo) {
					UpdateInfo.Begin(localizedProgressText);
				}
				{
					// A separate sorter instance keeps the shared background sorter and its cancel
					// state untouched. Its comparison goes through the CompareFunction property,
					// which is never null.
					QuickSortAsync<TKey> quickSort2 = new QuickSortAsync<TKey>((key1, key2) => CompareFunction(internalCollection, key1, key2)) {Values = temp};
					quickSort2.Progress += QuickSortOnProgress;
					quickSort2.Sort();
				}
				lock (UpdateInfo) {
					UpdateInfo.End(localizedProgressText);
				}

				var newOrder = new List<TKey>(EnumeratorHelper.EnumerateMergedSorted(temp, order, (key1, key2) => CompareFunction(internalCollection, key1, key2)));
				try {
					readWriteLock.EnterWriteLock();
					order.Clear();
					containedNodeKeys.Clear();
					order.AddRange(newOrder);
					foreach (var key in newOrder) {
						containedNodeKeys.Add(key);
					}
				} finally {
					readWriteLock.ExitWriteLock();
				}
			} else {
				try {
					readWriteLock.EnterWriteLock();
					order.AddRange(temp);
					foreach (var key in temp) {
						containedNodeKeys.Add(key);
					}
				} finally {
					readWriteLock.ExitWriteLock();
				}
				UpdateOrder();
			}
			if (temp.Count>0) {
				lock (eventAccumulator) {
					eventAccumulator.OnAdded(temp);
				}
			}
		}

		private void OnInternalCollectionRowsModified(object sender, TableModelNodeEventArgs<TKey> e) {
			lock (eventAccumulator) {
				eventAccumulator.OnModified(e.EnumerateNodeKeys());
			}
		}

		/// <summary>
		/// When everything was removed, both lists are simply cleared and all keys and values are
		/// passed on.
		/// </summary>
		private void OnInternalCollectionRowsRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e) {
			if (e.AllNodesRemoved) {
				try {
					readWriteLock.EnterWriteLock();
					order.Clear();
					containedNodeKeys.Clear();
				} finally {
					readWriteLock.ExitWriteLock();
				}
				lock (eventAccumulator) {
					eventAccumulator.OnRemoved(e.EnumerateNodeKeys(), e.EnumerateValues());
				}
			} else {
				// Otherwise a set of the remaining keys is built, reported keys are struck from
				// it, and order is filtered against it. For example, with order [a, b, c] and
				// removed [b, x], the set becomes {a, c}, order becomes [a, c], and only b is
				// reported, since x was never held here.
				var removedEntries = new Dictionary<TKey, object[]>();
				HashSet<TKey> tempContainedNodeKeys;
				try {
					readWriteLock.EnterWriteLock();
					tempContainedNodeKeys = new HashSet<TKey>(order);
				} finally {
					readWriteLock.ExitWriteLock();
				}
				// Values are paired with keys only when someone listens for removals; without
				// listeners the values are not enumerated at all.
				if (eventAccumulator.HasRemovedListeners) {
					foreach (var pair in EnumeratorHelper.EnumerateTuples<TKey, object[]>("Node key", e.EnumerateNodeKeys(), "node values", e.EnumerateValues())) {
						var key = pair.Item1;
						if (tempContainedNodeKeys.Remove(key)) {
							removedEntries.Add(key, pair.Item2);
						}
					}
				} else {
					foreach (var key in e.EnumerateNodeKeys()) {
						tempContainedNodeKeys.Remove(key);
					}
				}
				try {
					readWriteLock.EnterWriteLock();
					order.RemoveAll(nodeKey => !tempContainedNodeKeys.Contains(nodeKey));
					containedNodeKeys.RemoveWhere(nodeKey => !tempContainedNodeKeys.Contains(nodeKey));
				} finally {
					readWriteLock.ExitWriteLock();
				}
				if (removedEntries.Count>0) {
					lock (eventAccumulator) {
						eventAccumulator.OnRemoved(removedEntries.Keys, removedEntries.Values);
					}
				}
			}
		}

		/// <summary>
		/// Forwards only the keys this collection currently holds; if none of the reported keys are
		/// held, no event is raised.
		/// </summary>
		private void OnInternalCollectionRowsWillBeRemoved(object sender, TableModelNodeEventArgs<TKey> e) {
			List<TKey> willBeRemovedRowKeys = new List<TKey>();
			try {
				readWriteLock.EnterReadLock();
				foreach (var key in e.EnumerateNodeKeys()) {
					if (containedNodeKeys.Contains(key)) {
						willBeRemovedRowKeys.Add(key);
					}
				}
			} finally {
				readWriteLock.ExitReadLock();
			}
			if (willBeRemovedRowKeys.Count>0)
				OnRowsWillBeRemoved(willBeRemovedRowKeys);
		}

		/// <summary>
		/// Each renamed key is swapped in place in order, so its position stays the same; each
		/// lookup is a linear search. When a handler is attached, only the pairs actually found
		/// here are re-raised, in one event.
		/// </summary>
		private void OnInternalCollectionRowKeysChanged(object sender, TableModelNodeKeysChangedEventArgs<TKey> e) {
			EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> handler = RowKeysChanged;
			if (handler!=null) {
				List<Tuple<TKey, TKey>> updatedRowKeys = new List<Tuple<TKey, TKey>>();
				try {
					readWriteLock.EnterWriteLock();
					foreach (var keys in e.EnumerateOldAndNewNodeKeys()) {
						TKey oldRowKey = keys.Item1;
						TKey newRowKey = keys.Item2;
						var index = order.IndexOf(oldRowKey);
						if (index>=0) {
							order[index] = newRowKey;
							updatedRowKeys.Add(new Tuple<TKey, TKey>(oldRowKey, newRowKey));
						}
					}
				} finally {
					readWriteLock.ExitWriteLock();
				}
				if (updatedRowKeys.Count>0) {
					EventInvocationHandler(() => {
						var temp = RowKeysChanged;
						if (temp!=null)
							handler(this, new TableModelNodeKeysChangedEventArgs<TKey>(updatedRowKeys));
					});
				}
			} else {
				try {
					readWriteLock.EnterWriteLock();
					foreach (var keys in e.EnumerateOldAndNewNodeKeys()) {
						TKey oldRowKey = keys.Item1;
						TKey newRowKey = keys.Item2;
						var index = order.IndexOf(oldRowKey);
						if (index>=0) {
							order[index] = newRowKey;
						}
					}
				} finally {
					readWriteLock.ExitWriteLock();
				}
			}
		}

		private void OnInternalCollectionBeginInternalModification(object sender, EventArgs e) {
			EventInvocationHandler(() => {
				var handler = InternalModificationStarted;
				if (handler!=null)
					handler(sender, EventArgs.Empty);
			});
		}

		private void OnInternalCollectionEndInternalModification(object sender, EventArgs e) {
			EventInvocationHandler(() => {
				var handler = InternalModificationFinished;
				if (handler!=null)
					handler(sender, EventArgs.Empty);
			});
		}

		/// <summary>
		/// Starts as direct invocation on the calling thread.
		/// </summary>
		private EventInvocationHandlerDelegate eventInvocationHandler = DefaultEventInvocationHandler;

		public EventInvocationHandlerDelegate EventInvocationHandler {
			get { return eventInvocationHandler; }
			set {
				// Assigning null restores direct invocation rather than disabling events.
				eventInvocationHandler = value ?? DefaultEventInvocationHandler;
			}
		}

		private static void DefaultEventInvocationHandler(Action invocation) {
			invocation();
		}

		/// <summary>
		/// Lets a caller announce modified rows directly. The event is raised through
		/// EventInvocationHandler, not through the accumulator.
		/// </summary>
		public void EmitNodesModified(IEnumerable<TKey> nodeKeys) {
			if (nodeKeys!=null) {
				TableModelNodeEventArgs<TKey> eventArgs = new TableModelNodeEventArgs<TKey>(nodeKeys);
				EventInvocationHandler(() => {
					var handler = NodesModified;
					if (handler!=null)
						handler(this, eventArgs);
				});
			}
		}

		private void OnRowsWillBeRemoved(IEnumerable<TKey> nodeKeys) {
			if (nodeKeys!=null) {
				TableModelNodeEventArgs<TKey> eventArgs = new TableModelNodeEventArgs<TKey>(nodeKeys);
				EventInvocationHandler(() => {
					var handler = NodesWillBeRemoved;
					if (handler!=null)
						handler(this, eventArgs);
				});
			}
		}

		private void OnRowsRemoved(IEnumerable<TKey> nodeKeys, IEnumerable<object[]> nodeValues) {
			if (nodeKeys!=null) {
				TableModelNodesRemovedEventArgs<TKey> eventArgs = new TableModelNodesRemovedEventArgs<TKey>(nodeKeys, nodeValues);
				EventInvocationHandler(() => {
					var handler = NodesRemoved;
					if (handler!=null)
						handler(this, eventArgs);
				});
			}
		}

		/// <summary>
		/// The new order is copied when it is given. ReorderThread passes null, which means
		/// listeners receive no key list and must read the order again.
		/// </summary>
		private void OnRowsReordered(IEnumerable<TKey> newOrder) {
			var temp = newOrder!=null ? new List<TKey>(newOrder) : null;
			EventInvocationHandler(() => {
				var handler = RowsReordered;
				if (handler!=null)
					handler(this, new TableCollectionNodesReorderedEventArgs<TKey>(temp));
			});
		}

		public TableModelColumnDescriptor Columns {
			get {
				if (internalCollection!=null) {
					return internalCollection.Columns;
				} else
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
		public TKey NullKey => TableModelHelper<TKey>.GetNullKey(internalCollection);

		/// <summary>
		/// The read lock is held from the first MoveNext until the enumeration ends or the
		/// enumerator is disposed. While it is held, writers on other threads block. Taking the
		/// write lock on the same thread during the loop throws, so callers must finish or dispose
		/// the loop on the thread that started it.
		/// </summary>
		public IEnumerable<TKey> EnumerateKeys() {
			try {
				readWriteLock.EnterReadLock();
				foreach (var nodeKey in order) {
					yield return nodeKey;
				}
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Yields from the position of startNodeKey to the end. It yields nothing if the key is not
		/// in order.
		/// </summary>
		public IEnumerable<TKey> EnumerateKeysFrom(TKey startNodeKey) {
			int childIndex;
			int childCount;
			try {
				readWriteLock.EnterReadLock();
				childIndex = GetChildIndex(startNodeKey);
				if (childIndex<0)
					yield break;
				childCount = order.Count;
				while (childIndex<childCount) {
					yield return order[childIndex];
					childIndex++;
				}
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Forward enumeration runs from the start key to the end; Count is read before the lock is
		/// taken. Reverse enumeration runs from the start key down to index 0. For example, a key
		/// at index 2 yields the keys at indexes 2, 1 and 0.
		/// </summary>
		public IEnumerable<TKey> EnumerateKeysFrom(TKey startNodeKey, bool reverse) {
			int childIndex;
			if (!reverse) {
				uint childCount = Count;
				try {
					readWriteLock.EnterReadLock();
					childIndex = GetChildIndex(startNodeKey);
					if (childIndex<0)
						yield break;
					while (childIndex<childCount) {
						yield return order[childIndex];
						childIndex++;
					}
				} finally {
					readWriteLock.ExitReadLock();
				}
			} else {
				try {
					readWriteLock.EnterReadLock();
					childIndex = GetChildIndex(startNodeKey);
					if (childIndex<0)
						yield break;
					while (childIndex>=0) {
						yield return order[childIndex];
						childIndex--;
					}
				} finally {
					readWriteLock.ExitReadLock();
				}
			}
		}

		public IEnumerable<TKey> EnumerateKeys(bool reverse) {
			try {
				readWriteLock.EnterReadLock();
				foreach (var nodeKey in TableCollectionHelper<TKey>.EnumerateKeys(order, reverse)) {
					yield return nodeKey;
				}
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Answers from the inner collection, not from order.
		/// </summary>
		public bool ContainsKey(TKey rowKey) {
			return internalCollection.ContainsKey(rowKey);
		}

		public int GetChildIndex(TKey rowKey) {
			try {
				readWriteLock.EnterReadLock();
				return order.IndexOf(rowKey);
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		/// <summary>
		/// The list is flat, so parentNodeKey is always NullKey; the return value is the position
		/// in order, or -1.
		/// </summary>
		public int GetChildIndex(TKey rowKey, out TKey parentNodeKey) {
			parentNodeKey = NullKey;
			try {
				readWriteLock.EnterReadLock();
				return order.IndexOf(rowKey);
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		public bool TryGetValue<TValue>(TKey key, uint columnIndex, out TValue value) {
			return internalCollection.TryGetValue(key, columnIndex, out value);
		}

		public bool TryGetValue(TKey key, uint columnIndex, out object value) {
			return internalCollection.TryGetValue(key, columnIndex, out value);
		}

		public bool TryGetValues(TKey key, out object[] values) {
			return internalCollection.TryGetValues(key, out values);
		}

		public object GetValue(TKey rowKey, uint columnIndex) {
			return internalCollection.GetValue(rowKey, columnIndex);
		}

		public object[] GetValues(TKey rowKey) {
			return internalCollection.GetValues(rowKey);
		}

		/// <summary>
		/// An index at or past the end returns false with a default key; an index below the end
		/// reads that entry.
		/// </summary>
		public bool GetNodeKeyAtIndex(uint index, out TKey nodeKey) {
			try {
				readWriteLock.EnterReadLock();
				if (order.Count>index) {
					nodeKey = order[(int) index];
					return true;
				}
			} finally {
				readWriteLock.ExitReadLock();
			}
			nodeKey = default(TKey);
			return false;
		}

		public bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey) {
			return internalCollection.GetNodeKey(value, columnIndex, out nodeKey);
		}

		/// <summary>
		/// Only paths of depth one are valid and any other depth throws. An index past the end
		/// returns false with NullKey.
		/// </summary>
		public bool GetNodeKey(ICollectionPath path, out TKey nodeKey) {
			if (path.Depth==1) {
				uint index = path.Indices[0];
				try {
					readWriteLock.EnterReadLock();
					if (order.Count>index) {
						nodeKey = order[(int) index];
						return true;
					}
				} finally {
					readWriteLock.ExitReadLock();
				}
			} else
				throw new ArgumentException("Invalid path");
			nodeKey = NullKey;
			return false;
		}

		/// <summary>
		/// Throws for a key that is not in order instead of returning a null path.
		/// </summary>
		public ICollectionPath GetNodePath(TKey nodeKey) {
			try {
				readWriteLock.EnterReadLock();
				int index = order.IndexOf(nodeKey);
				if (index>=0)
					return new TableCollectionPath((uint) index);
				else
					throw new ArgumentException("Invalid nodeKey");
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Enumerates the key set, so the keys come without sort order but with the same membership
		/// as order.
		/// </summary>
		public IEnumerable<TKey> EnumerateAllNodeKeysUnordered() {
			try {
				readWriteLock.EnterReadLock();
				foreach (var nodeKey in containedNodeKeys) {
					yield return nodeKey;
				}
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		public IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered() {
			try {
				readWriteLock.EnterReadLock();
				foreach (var kv in InternalCollection.EnumerateAllNodesUnordered()) {
					yield return kv;
				}
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Compares with the key's own Equals, not with the KeyGenerator comparer.
		/// </summary>
		public bool IsFirstNode(TKey nodeKey) {
			try {
				readWriteLock.EnterReadLock();
				if (order.Count>0) {
					TKey firstNodeKey = order[0];
					return firstNodeKey.Equals(nodeKey);
				}
				return false;
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		public bool IsLastNode(TKey nodeKey) {
			try {
				readWriteLock.EnterReadLock();
				var count = order.Count;
				if (count>0) {
					TKey lastNodeKey = order[count-1];
					return lastNodeKey.Equals(nodeKey);
				}
				return false;
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		public bool TryGetNextKey(TKey referenceKey, out TKey nextKey) {
			try {
				readWriteLock.EnterReadLock();
				return TableCollectionHelper<TKey>.GetNextKey(order, NullKey, referenceKey, out nextKey);
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		public bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey) {
			try {
				readWriteLock.EnterReadLock();
				return TableCollectionHelper<TKey>.GetPreviousKey(order, NullKey, referenceKey, out previousKey);
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		public IEnumerable<Type> EnumerateColumnTypes() {
			return internalCollection.EnumerateColumnTypes();
		}

		/// <summary>
		/// Because this is an iterator, the range check runs on the first MoveNext, not when the
		/// method is called. Rows with fewer values than columnIndex + 1 are skipped instead of
		/// yielding null.
		/// </summary>
		public IEnumerable<object> EnumerateValues(uint columnIndex) {
			if (columnIndex>=ColumnCount)
				throw new ArgumentOutOfRangeException(nameof(columnIndex));
			try {
				readWriteLock.EnterReadLock();
				foreach (var key in order) {
					var values = GetValues(key);
					if (values.Length>columnIndex) {
						object value = values[columnIndex];
						yield return value;
					}
				}
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		/// <summary>
		/// Also skips values that are null or not of type T, so the count can be lower than Count.
		/// </summary>
		public IEnumerable<T> EnumerateValues<T>(uint columnIndex) {
			if (columnIndex>=ColumnCount)
				throw new ArgumentOutOfRangeException(nameof(columnIndex));
			try {
				readWriteLock.EnterReadLock();
				foreach (var key in order) {
					var values = GetValues(key);
					if (values.Length>columnIndex) {
						object value = values[columnIndex];
						if (value is T)
							yield return (T) value;
					}
				}
			} finally {
				readWriteLock.ExitReadLock();
			}
		}

		/// <summary>
		/// GetValues runs while EnumerateKeys holds the read lock, so the rows come out in the
		/// current sort order.
		/// </summary>
		public IEnumerable<object[]> EnumerateRows() {
			foreach (var nodeKey in EnumerateKeys()) {
				yield return GetValues(nodeKey);
			}
		}

		public Type GetColumnType(uint columnIndex) {
			return internalCollection.GetColumnType(columnIndex);
		}

		public uint ColumnCount => internalCollection.ColumnCount;

		/// <summary>
		/// Read without the lock; during an update it can reflect a state that is part-way through.
		/// </summary>
		public uint Count => (uint)order.Count;

		public IEnumerator GetEnumerator() {
			foreach (TKey nodeKey in EnumerateKeys()) {
				yield return GetValues(nodeKey);
			}
		}

		/// <summary>
		/// Cancels any running sort, and when disposing, waits for its thread before detaching from
		/// the inner collection and disposing the lock. The join happens outside reorderLock for
		/// the same reason as in UpdateOrder.
		/// </summary>
		protected override void Dispose(bool disposing) {
			Thread toWait;
			lock (reorderLock) {
				var sort = quickSort;
				if (sort!=null) {
					sort.Cancel();
				}
				toWait = reorderThread;
			}
			if (disposing && toWait!=null)
				toWait.Join(); // Wait for reordering to stop
			InternalCollection = null;
			if (disposing && readWriteLock!=null) {
				readWriteLock.Dispose();
				readWriteLock = null;
			}
		}

		/// <summary>
		/// Sort order of the rows. Every read and write goes through readWriteLock.
		/// </summary>
		private readonly List<TKey> order;
		/// <summary>
		/// Same keys as order, kept for fast membership checks. Reorders leave it untouched, since
		/// they only permute order.
		/// </summary>
		private readonly HashSet<TKey> containedNodeKeys;

		/// <summary>
		/// Shared background sorter. UpdateOrder and the update-start handler cancel it, and
		/// UpdateOrder resets it before each new run.
		/// </summary>
		private QuickSortAsync<TKey> quickSort;

		/// <summary>
		/// The running reorder thread, or null. It is read and written only under reorderLock.
		/// </summary>
		private Thread reorderThread;
		private object reorderLock = new object();

		/// <summary>
		/// Reads the comparison field at every call, so a comparison set while a sort runs is used
		/// by the following sort.
		/// </summary>
		private int CompareFunctionWrapper(TKey key1, TKey key2) {
			return compareFunction(internalCollection, key1, key2);
		}

		/// <summary>
		/// Sorts a copy of order outside the lock, so readers are not blocked. The copy replaces
		/// order under the write lock only if Sort reports that it completed. Inner events stay
		/// suspended for the whole sort and are resumed even if it throws. reorderThread is cleared
		/// before progress ends and before ReorderDone or ReorderCanceled is raised.
		/// </summary>
		private void ReorderThread() {
			var reorderStarted = ReorderStarted;
			if (reorderStarted!=null) {
				reorderStarted(this, EventArgs.Empty);
			}
			lock (UpdateInfo) {
				UpdateInfo.Begin(localizedProgressText);
			}
			bool reordered;
			try {
				internalCollection.SuspendEvents();
				QuickSortAsync<TKey> sort;
				lock (reorderLock) {
					sort = quickSort;
				}
				try {
					readWriteLock.EnterReadLock();
					sort.Values = new List<TKey>(order);
				} finally {
					readWriteLock.ExitReadLock();
				}
				reordered = sort.Sort();
				if (reordered) {
					try {
						readWriteLock.EnterWriteLock();
						order.Clear();
						order.AddRange(sort.Values);
					} finally {
						readWriteLock.ExitWriteLock();
					}
				}
			} finally {
				internalCollection.ResumeEvents();
			}
			if (reordered) {
				OnRowsReordered(null);
			}
			lock (reorderLock) {
				reorderThread = null;
			}
			lock (UpdateInfo) {
				if (reordered)
					UpdateInfo.End(localizedProgressText);
				else
					UpdateInfo.Cancel(localizedProgressText);
			}
			var reorderDone = reordered ? ReorderDone : ReorderCanceled;
			if (reorderDone!=null)
				reorderDone(this, EventArgs.Empty);
			Validate();
		}

		/// <summary>
		/// While the inner collection is updating, the request is only recorded and is carried out
		/// when the update ends. Otherwise the running sort is cancelled and joined outside the
		/// lock, to avoid deadlocking with ReorderThread, and a fresh thread is started after the
		/// sorter has been reset.
		/// </summary>
		public void UpdateOrder() {
			Console.WriteLine("Request sorting");
			Thread toWait;
			lock (reorderLock) {
				if (internalCollectionProgressing) {
					updateOrderOnInternalProgressDone = true;
					return;
				}
				toWait = reorderThread;
				quickSort.Cancel();
			}
			if (toWait!=null) {
				toWait.Join(); // Wait for last reordering to stop
			}
			lock (reorderLock) {
				quickSort.Reset();
				reorderThread = new Thread(ReorderThread);
				reorderThread.Start();
				Validate();
			}
		}
	}
}
