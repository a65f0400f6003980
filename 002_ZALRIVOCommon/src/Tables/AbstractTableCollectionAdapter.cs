/*
 * Presents a table collection keyed by TInternalKey as one keyed by TKey. Reads such as values,
 * navigation, enumeration and column info are forwarded after the key is converted with
 * ConvertAdapterKeyToInternalKey, and any key coming back is converted with
 * ConvertInternalKeyToAdapterKey. When the wrapped table finds no key, the key generator's NullKey
 * is returned rather than default(TKey). Change notices from the wrapped table are caught by
 * private handlers, their keys converted, and raised again as this adapter's own events. Swapping
 * InternalCollection replays the old table's rows as removed and the new table's keys as added, so
 * listeners see a switch as ordinary changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace ZALRIVO.Common.Tables
{
	public abstract partial class AbstractTableCollectionAdapter<TKey, TInternalKey> : AbstractExtendedDisposable, ITableCollection<TKey>, ITableModel<TKey>, ITableModel, IExtendedDisposable, IDisposable, ITableCollection, IEnumerable
	{
		/// <summary>
		/// The wrapped table, null until InternalCollection is set and again after Dispose;
		/// forwarding members dereference it without a check.
		/// </summary>
		private ITableCollection<TInternalKey> internalCollection;
		public abstract TKey ConvertInternalKeyToAdapterKey(TInternalKey internalKey);
		/// <summary>
		/// Forwarding calls use this conversion on the way in and the other one on the way out, so
		/// a key from GetNodeKeyAtIndex passed back to GetValue goes through both.
		/// </summary>
		public abstract TInternalKey ConvertAdapterKeyToInternalKey(TKey adapterKey);
		public ITableCollection<TInternalKey> InternalCollection
		{
			get
			{
				return this.internalCollection;
			}
			set
			{
				// Assigning the same instance again does nothing, so handlers are not attached
				// twice and no rows are replayed.
				if (value != this.internalCollection)
				{
					if (this.internalCollection != null)
					{
						// New delegate instances still detach the registered ones, because
						// delegates compare equal by target and method.
						TableCollectionHelper<TInternalKey>.UnregisterTableCollectionEvents(this.internalCollection, new EventHandler<TableModelNodeEventArgs<TInternalKey>>(this.InternalCollectionOnNodesAdded), new EventHandler<TableModelNodeEventArgs<TInternalKey>>(this.InternalCollectionOnNodesModified), new EventHandler<TableModelNodeEventArgs<TInternalKey>>(this.InternalCollectionOnNodesWillBeRemoved), new EventHandler<TableModelNodesRemovedEventArgs<TInternalKey>>(this.InternalCollectionOnNodesRemoved), null, null, null, null);
						// Handlers are detached first, so this direct call is the only removal
						// notice listeners get for the old rows; keys and rows are read from the
						// old table before the field changes. No will-be-removed notice comes
						// before it.
						this.InternalCollectionOnNodesRemoved(this.internalCollection, new TableModelNodesRemovedEventArgs<TInternalKey>(this.internalCollection.EnumerateKeys(), this.internalCollection.EnumerateRows()));
					}
					this.internalCollection = value;
					if (this.internalCollection != null)
					{
						TableCollectionHelper<TInternalKey>.RegisterTableCollectionEvents(this.internalCollection, new EventHandler<TableModelNodeEventArgs<TInternalKey>>(this.InternalCollectionOnNodesAdded), new EventHandler<TableModelNodeEventArgs<TInternalKey>>(this.InternalCollectionOnNodesModified), new EventHandler<TableModelNodeEventArgs<TInternalKey>>(this.InternalCollectionOnNodesWillBeRemoved), new EventHandler<TableModelNodesRemovedEventArgs<TInternalKey>>(this.InternalCollectionOnNodesRemoved), null, null, null, null);
						// An empty new table raises nothing, because the handler skips an empty
						// key set.
						this.InternalCollectionOnNodesAdded(this.internalCollection, new TableModelNodeEventArgs<TInternalKey>(this.internalCollection.EnumerateKeys()));
					}
				}
			}
		}
		/// <summary>
		/// The generator is stored as given; it later supplies NullKey and serves as the equality
		/// comparer for the added and modified key sets.
		/// </summary>
		protected AbstractTableCollectionAdapter(ITableModelKeyGenerator<TKey> keyGenerator)
		{
			this.KeyGenerator = keyGenerator;
		}
		private void InternalCollectionOnNodesAdded(object sender, TableModelNodeEventArgs<TInternalKey> e)
		{
			// With the generator as comparer, internal keys that convert to equal adapter keys are
			// reported once; internal keys 3 and 7 both mapping to adapter key 1 give a one-entry
			// set.
			HashSet<TKey> hashSet = new HashSet<TKey>(this.KeyGenerator);
			foreach (TInternalKey current in e.EnumerateNodeKeys())
			{
				hashSet.Add(this.ConvertInternalKeyToAdapterKey(current));
			}
			// A notice with no keys is not passed on.
			if (hashSet.Count > 0)
			{
				this.EmitNodesAdded(hashSet);
			}
		}
		private void InternalCollectionOnNodesModified(object sender, TableModelNodeEventArgs<TInternalKey> e)
		{
			HashSet<TKey> hashSet = new HashSet<TKey>(this.KeyGenerator);
			foreach (TInternalKey current in e.EnumerateNodeKeys())
			{
				hashSet.Add(this.ConvertInternalKeyToAdapterKey(current));
			}
			if (hashSet.Count > 0)
			{
				this.EmitNodesModified(hashSet);
			}
		}
		private void InternalCollectionOnNodesWillBeRemoved(object sender, TableModelNodeEventArgs<TInternalKey> e)
		{
			// A list, unlike the sets above, keeps order and duplicates.
			List<TKey> list = new List<TKey>();
			foreach (TInternalKey current in e.EnumerateNodeKeys())
			{
				list.Add(this.ConvertInternalKeyToAdapterKey(current));
			}
			if (list.Count > 0)
			{
				this.EmitNodesWillBeRemoved(list);
			}
		}
		private void InternalCollectionOnNodesRemoved(object sender, TableModelNodesRemovedEventArgs<TInternalKey> e)
		{
			// Order is kept so the converted keys stay aligned with the row values passed
			// unchanged below.
			List<TKey> list = new List<TKey>();
			foreach (TInternalKey current in e.EnumerateNodeKeys())
			{
				list.Add(this.ConvertInternalKeyToAdapterKey(current));
			}
			if (list.Count > 0)
			{
				// Only keys are converted; row values go through as the wrapped table sent them.
				this.EmitNodesRemoved(list, e.EnumerateValues());
			}
		}
		private void EmitNodesAdded(IEnumerable<TKey> nodeKeys)
		{
			// Copying the delegate to a local before the null test means a handler detaching
			// between test and call cannot cause a null call.
			EventHandler<TableModelNodeEventArgs<TKey>> nodesAdded = this.NodesAdded;
			if (nodesAdded != null)
			{
				nodesAdded(this, new TableModelNodeEventArgs<TKey>(nodeKeys));
			}
		}
		private void EmitNodesWillBeRemoved(IEnumerable<TKey> nodeKeys)
		{
			EventHandler<TableModelNodeEventArgs<TKey>> nodesWillBeRemoved = this.NodesWillBeRemoved;
			if (nodesWillBeRemoved != null)
			{
				nodesWillBeRemoved(this, new TableModelNodeEventArgs<TKey>(nodeKeys));
			}
		}
		private void EmitNodesRemoved(IEnumerable<TKey> nodeKeys, IEnumerable<object[]> nodeValues)
		{
			EventHandler<TableModelNodesRemovedEventArgs<TKey>> nodesRemoved = this.NodesRemoved;
			if (nodesRemoved != null)
			{
				nodesRemoved(this, new TableModelNodesRemovedEventArgs<TKey>(nodeKeys, nodeValues));
			}
		}
		protected override void Dispose(bool disposing)
		{
			// The event handlers are detached from the wrapped table and the reference to it is
			// dropped.
			if (this.internalCollection != null)
			{
				// Unlike the setter, no removed notices are replayed here.
				TableCollectionHelper<TInternalKey>.UnregisterTableCollectionEvents(this.internalCollection, new EventHandler<TableModelNodeEventArgs<TInternalKey>>(this.InternalCollectionOnNodesAdded), new EventHandler<TableModelNodeEventArgs<TInternalKey>>(this.InternalCollectionOnNodesModified), new EventHandler<TableModelNodeEventArgs<TInternalKey>>(this.InternalCollectionOnNodesWillBeRemoved), new EventHandler<TableModelNodesRemovedEventArgs<TInternalKey>>(this.InternalCollectionOnNodesRemoved), null, null, null, null);
			}
			this.internalCollection = null;
		}
		/// <summary>
		/// EventsSuspended and EventsResumed are raised only after the call has reached the wrapped
		/// table.
		/// </summary>
		public event EventHandler EventsSuspended;
		public event EventHandler EventsResumed;
		public TableModelUpdateInfo UpdateInfo
		{
			get;
			private set;
		}
		/// <summary>
		/// The wrapped table holds back its notices; they reach this adapter's listeners when it
		/// resumes.
		/// </summary>
		public void SuspendEvents()
		{
			this.InternalCollection.SuspendEvents();
			this.EmitEventsSuspended();
		}
		/// <summary>
		/// The adapter keeps no suspension state of its own; each call goes straight to the wrapped
		/// table, so calls must be paired there.
		/// </summary>
		public void ResumeEvents()
		{
			this.InternalCollection.ResumeEvents();
			this.EmitEventsResumed();
		}
		protected void EmitEventsSuspended()
		{
			EventHandler eventsSuspended = this.EventsSuspended;
			if (eventsSuspended != null)
			{
				eventsSuspended(this, EventArgs.Empty);
			}
		}
		protected void EmitEventsResumed()
		{
			EventHandler eventsResumed = this.EventsResumed;
			if (eventsResumed != null)
			{
				eventsResumed(this, EventArgs.Empty);
			}
		}
		/// <summary>
		/// Column information involves no keys, so it is passed through with no conversion.
		/// </summary>
		public TableModelColumnDescriptor Columns
		{
			get
			{
				return this.InternalCollection.Columns;
			}
		}
		public uint ColumnCount
		{
			get
			{
				return this.InternalCollection.ColumnCount;
			}
		}
		public Type GetColumnType(uint columnIndex)
		{
			return this.InternalCollection.GetColumnType(columnIndex);
		}
		public IEnumerable<Type> EnumerateColumnTypes()
		{
			return this.InternalCollection.EnumerateColumnTypes();
		}
		public IEnumerable<object> EnumerateValues(uint columnIndex)
		{
			return ((ITableModel)this.InternalCollection).EnumerateValues(columnIndex);
		}
		public IEnumerable<T> EnumerateValues<T>(uint columnIndex)
		{
			return ((ITableModel)this.InternalCollection).EnumerateValues<T>(columnIndex);
		}
		public uint Count
		{
			get
			{
				return this.InternalCollection.Count;
			}
		}
		public event EventHandler<TableModelNodeEventArgs<TKey>> NodesAdded;
		public event EventHandler<TableModelNodeEventArgs<TKey>> NodesModified;
		public event EventHandler<TableModelNodeEventArgs<TKey>> NodesWillBeRemoved;
		public event EventHandler<TableModelNodesRemovedEventArgs<TKey>> NodesRemoved;
		/// <summary>
		/// Public, unlike the other emitters; the modified handler also uses it after converting
		/// keys.
		/// </summary>
		public void EmitNodesModified(IEnumerable<TKey> nodeKeys)
		{
			EventHandler<TableModelNodeEventArgs<TKey>> nodesModified = this.NodesModified;
			if (nodesModified != null)
			{
				nodesModified(this, new TableModelNodeEventArgs<TKey>(nodeKeys));
			}
		}
		public ITableModelKeyGenerator<TKey> KeyGenerator
		{
			get;
			private set;
		}
		public TKey NullKey
		{
			get
			{
				return this.KeyGenerator.NullKey;
			}
		}
		/// <summary>
		/// Whether an adapter key with no internal match converts at all is left to the subclass's
		/// conversion.
		/// </summary>
		public bool ContainsKey(TKey nodeKey)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			return this.InternalCollection.ContainsKey(internalKey);
		}
		public object GetValue(TKey nodeKey, uint columnIndex)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			return this.InternalCollection.GetValue(internalKey, columnIndex);
		}
		public object[] GetValues(TKey nodeKey)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			return this.InternalCollection.GetValues(internalKey);
		}
		public bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			return this.InternalCollection.TryGetValue<TValue>(internalKey, columnIndex, out value);
		}
		public bool TryGetValue(TKey nodeKey, uint columnIndex, out object value)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			return this.InternalCollection.TryGetValue(internalKey, columnIndex, out value);
		}
		public bool TryGetValues(TKey nodeKey, out object[] values)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			return this.InternalCollection.TryGetValues(internalKey, out values);
		}
		/// <summary>
		/// On failure nextKey is the generator's NullKey, so callers can test it against NullKey as
		/// well as the return value.
		/// </summary>
		public bool TryGetNextKey(TKey referenceKey, out TKey nextKey)
		{
			TInternalKey referenceInternalKey = this.ConvertAdapterKeyToInternalKey(referenceKey);
			TInternalKey internalKey;
			bool result;
			if (this.InternalCollection.TryGetNextKey(referenceInternalKey, out internalKey))
			{
				nextKey = this.ConvertInternalKeyToAdapterKey(internalKey);
				result = true;
			}
			else
			{
				nextKey = this.KeyGenerator.NullKey;
				result = false;
			}
			return result;
		}
		public bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey)
		{
			TInternalKey referenceInternalKey = this.ConvertAdapterKeyToInternalKey(referenceKey);
			TInternalKey internalKey;
			bool result;
			if (this.InternalCollection.TryGetPreviousKey(referenceInternalKey, out internalKey))
			{
				previousKey = this.ConvertInternalKeyToAdapterKey(internalKey);
				result = true;
			}
			else
			{
				previousKey = this.KeyGenerator.NullKey;
				result = false;
			}
			return result;
		}
		public bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey)
		{
			TInternalKey internalKey;
			bool result;
			if (this.InternalCollection.GetNodeKey(value, columnIndex, out internalKey))
			{
				nodeKey = this.ConvertInternalKeyToAdapterKey(internalKey);
				result = true;
			}
			else
			{
				nodeKey = this.KeyGenerator.NullKey;
				result = false;
			}
			return result;
		}
		public bool GetNodeKey(ICollectionPath path, out TKey nodeKey)
		{
			TInternalKey internalKey;
			bool result;
			if (this.InternalCollection.GetNodeKey(path, out internalKey))
			{
				nodeKey = this.ConvertInternalKeyToAdapterKey(internalKey);
				result = true;
			}
			else
			{
				nodeKey = this.KeyGenerator.NullKey;
				result = false;
			}
			return result;
		}
		public bool GetNodeKeyAtIndex(uint index, out TKey nodeKey)
		{
			TInternalKey internalKey;
			bool result;
			if (this.InternalCollection.GetNodeKeyAtIndex(index, out internalKey))
			{
				nodeKey = this.ConvertInternalKeyToAdapterKey(internalKey);
				result = true;
			}
			else
			{
				nodeKey = this.KeyGenerator.NullKey;
				result = false;
			}
			return result;
		}
		public bool IsFirstNode(TKey nodeKey)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			return this.InternalCollection.IsFirstNode(internalKey);
		}
		public bool IsLastNode(TKey nodeKey)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			return this.InternalCollection.IsLastNode(internalKey);
		}
		public int GetChildIndex(TKey nodeKey)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			return this.InternalCollection.GetChildIndex(internalKey);
		}
		/// <summary>
		/// Any negative index from the wrapped table becomes -1 with a NullKey parent; the internal
		/// parent key is only converted when the index is zero or more.
		/// </summary>
		public int GetChildIndex(TKey nodeKey, out TKey parentNodeKey)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			TInternalKey parentInternalKey;
			int childIndex = this.InternalCollection.GetChildIndex(internalKey, out parentInternalKey);
			int result;
			if (childIndex >= 0)
			{
				parentNodeKey = this.ConvertInternalKeyToAdapterKey(parentInternalKey);
				result = childIndex;
			}
			else
			{
				parentNodeKey = this.KeyGenerator.NullKey;
				result = -1;
			}
			return result;
		}
		/// <summary>
		/// The query is lazy: keys are converted each time it is enumerated and reflect the wrapped
		/// table at that moment.
		/// </summary>
		public IEnumerable<TKey> EnumerateKeys()
		{
			return 
				from k in this.InternalCollection.EnumerateKeys()
				select this.ConvertInternalKeyToAdapterKey(k);
		}
		public ICollectionPath GetNodePath(TKey nodeKey)
		{
			TInternalKey internalKey = this.ConvertAdapterKeyToInternalKey(nodeKey);
			return this.InternalCollection.GetNodePath(internalKey);
		}
		public IEnumerable<TKey> EnumerateAllNodeKeysUnordered()
		{
			return 
				from k in this.InternalCollection.EnumerateAllNodeKeysUnordered()
				select this.ConvertInternalKeyToAdapterKey(k);
		}
		/// <summary>
		/// Only the key of each pair is converted; the row array is handed out as the wrapped table
		/// gives it.
		/// </summary>
		public IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered()
		{
			return 
				from kvp in this.InternalCollection.EnumerateAllNodesUnordered()
				select new KeyValuePair<TKey, object[]>(this.ConvertInternalKeyToAdapterKey(kvp.Key), kvp.Value);
		}
		/// <summary>
		/// Items from this enumerator come straight from the wrapped table and are not converted.
		/// </summary>
		public IEnumerator GetEnumerator()
		{
			return this.InternalCollection.GetEnumerator();
		}
		public event EventHandler InternalModificationStarted;
		public event EventHandler InternalModificationFinished;
		public event EventHandler<TableCollectionNodesReorderedEventArgs<TKey>> RowsReordered;
		public event EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> RowKeysChanged;
		/// <summary>
		/// Rows carry no keys, so they pass through unchanged.
		/// </summary>
		public IEnumerable<object[]> EnumerateRows()
		{
			return this.InternalCollection.EnumerateRows();
		}
		public IEnumerable<TKey> EnumerateKeys(bool reverse)
		{
			// The reverse flag is passed on; keys come out in the wrapped table's order for that
			// flag.
			return 
				from k in this.InternalCollection.EnumerateKeys(reverse)
				select this.ConvertInternalKeyToAdapterKey(k);
		}
	}
}
