/*
 * Presents an ITableModel as an ITableCollection. Column metadata, the key generator and unordered
 * enumeration are forwarded to the wrapped model, while ordering, lookup and value access are left
 * to subclasses. Added, modified and removed notices from the wrapped model are fed into an event
 * accumulator created in the constructor. The public Emit methods raise this adapter's own node
 * events. SuspendEvents and ResumeEvents start and end accumulation and announce the change only
 * when the accumulator reports it took effect. Replacing the model rewires its handlers and then
 * calls OnInternalModelChanged so subclasses can react.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables.Adapters {
	public abstract class AbstractTableModelToTableCollectionAdapter<TKey>
		: AbstractExtendedDisposable, ITableCollection<TKey> {

		/// <summary>
		/// Receives key batches from the wrapped model's handlers and also serves as the lock
		/// object for starting and ending accumulation.
		/// </summary>
		private readonly TableModelNodeEventAccumulator<TKey> eventAccumulator;

		#region Constructors
		
		protected AbstractTableModelToTableCollectionAdapter() {
			this.eventAccumulator = new TableModelNodeEventAccumulator<TKey>(this, null);
		}

		#endregion

		#region InternalModel

		private ITableModel<TKey> internalModel;

		protected ITableModel<TKey> InternalModel {
			get {return internalModel;}
			set {
				// Reassigning the current model is ignored, so handlers are never registered
				// twice.
				if(value != internalModel) {

					if(internalModel != null) {
						TableModelHelper<TKey>.UnregisterEvents(internalModel,
							InternalModelOnNodesAdded,
							InternalModelOnNodesModified,
							InternalModelOnNodesWillBeRemoved,
							InternalModelOnNodesRemoved
						);
					}

					// The old reference is kept so that OnInternalModelChanged receives both
					// models. That call comes after the new model's handlers are registered, and
					// it also runs when the model is set to null.
					ITableModel<TKey> old = internalModel;
					internalModel = value;
					if(internalModel != null) {
						TableModelHelper<TKey>.RegisterEvents(internalModel,
							InternalModelOnNodesAdded,
							InternalModelOnNodesModified,
							InternalModelOnNodesWillBeRemoved,
							InternalModelOnNodesRemoved
						);
					}
					OnInternalModelChanged(old, internalModel);
				}
			}
		}

		protected abstract void OnInternalModelChanged(ITableModel<TKey> oldInternalModel, ITableModel<TKey> newInternalModel);

		/// <summary>
		/// Only the key sequence is forwarded to the accumulator. The original event arguments
		/// object is not passed on.
		/// </summary>
		protected virtual void InternalModelOnNodesAdded(object sender, TableModelNodeEventArgs<TKey> e) {
			eventAccumulator.OnAdded(e.EnumerateNodeKeys());
		}

		protected virtual void InternalModelOnNodesModified(object sender, TableModelNodeEventArgs<TKey> e) {
			eventAccumulator.OnModified(e.EnumerateNodeKeys());
		}

		/// <summary>
		/// Does nothing by default, so announcements of pending removals from the wrapped model are
		/// not passed on. Only completed removals reach the accumulator.
		/// </summary>
		protected virtual void InternalModelOnNodesWillBeRemoved(object sender, TableModelNodeEventArgs<TKey> e) {
		}

		/// <summary>
		/// Both keys and removed row values go to the accumulator, because once the rows are gone
		/// the model can no longer supply their values.
		/// </summary>
		protected virtual void InternalModelOnNodesRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e) {
			eventAccumulator.OnRemoved(e.EnumerateNodeKeys(), e.EnumerateValues());
		}

		#endregion

		#region Emit Methods

		/// <summary>
		/// The delegate is copied to a local before the null check, so a handler removed between
		/// the check and the call cannot cause a null invocation.
		/// </summary>
		public void EmitNodesAdded(IEnumerable<TKey> nodeKeys) {
			var e = NodesAdded;
			if(e != null)
				e(this, new TableModelNodeEventArgs<TKey>(nodeKeys));
		}

		public void EmitNodesModified(IEnumerable<TKey> nodeKeys) {
			var e = NodesModified;
			if(e != null)
				e(this, new TableModelNodeEventArgs<TKey>(nodeKeys));
		}

		public void EmitNodesWillBeRemoved(IEnumerable<TKey> nodeKeys) {
			var e = NodesWillBeRemoved;
			if(e != null)
				e(this, new TableModelNodeEventArgs<TKey>(nodeKeys));
		}

		public void EmitNodesRemoved(IEnumerable<TKey> nodeKeys, IEnumerable<object[]> nodeValues) {
			var e = NodesRemoved;
			if(e != null)
				e(this, new TableModelNodesRemovedEventArgs<TKey>(nodeKeys, nodeValues));
		}

		protected void EmitRowsReordered(TableCollectionNodesReorderedEventArgs<TKey> args) {
			var e = RowsReordered;
			if(e != null)
				e(this, args);
		}

		protected void EmitRowKeysChanged(TableModelNodeKeysChangedEventArgs<TKey> args) {
			var e = RowKeysChanged;
			if(e != null)
				e(this, args);
		}

		#endregion

		#region ITableModel<TKey> Members

		public event EventHandler EventsSuspended;
		public event EventHandler EventsResumed;
		public event EventHandler<TableCollectionNodesReorderedEventArgs<TKey>> RowsReordered;
		public event EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> RowKeysChanged;

		/// <summary>
		/// BeginAccumulation runs under the lock. EventsSuspended is raised outside the lock, so
		/// its handlers do not run while holding it, and only when the accumulator returns true.
		/// </summary>
		public void SuspendEvents() {
			bool effective;
			lock(eventAccumulator)
				effective = eventAccumulator.BeginAccumulation();
		
			if(effective) {
				var e = EventsSuspended;
				   if(e != null)
					   e(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Mirrors SuspendEvents: EventsResumed is raised only when EndAccumulation returns true,
		/// and again outside the lock.
		/// </summary>
		public void ResumeEvents() {
			bool effective;
			lock(eventAccumulator)
				effective = eventAccumulator.EndAccumulation();

			if(effective) {
				var e = EventsResumed;
				   if(e != null)
					   e(this, EventArgs.Empty);
			}
		}

		public event EventHandler<TableModelNodeEventArgs<TKey>> NodesAdded;
		public event EventHandler<TableModelNodeEventArgs<TKey>> NodesModified;
		public event EventHandler<TableModelNodeEventArgs<TKey>> NodesWillBeRemoved;
		public event EventHandler<TableModelNodesRemovedEventArgs<TKey>> NodesRemoved;

		/// <summary>
		/// Because this is an iterator, the model is checked when enumeration starts, not when the
		/// method is called. With no model attached, the sequence is empty.
		/// </summary>
		public IEnumerable<TKey> EnumerateAllNodeKeysUnordered() {
			if(internalModel != null) {
				foreach(TKey key in InternalModel.EnumerateAllNodeKeysUnordered())
					yield return key;
			}
		}

		public IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered() {
			if(internalModel != null) {
				foreach(KeyValuePair<TKey, object[]> row in InternalModel.EnumerateAllNodesUnordered())
					yield return row;
			}
		}

		public abstract uint Count {
			get;
		}

		/// <summary>
		/// Returns null when no model is attached; otherwise it returns the model's generator.
		/// </summary>
		public ITableModelKeyGenerator<TKey> KeyGenerator {
			get {
				if(internalModel != null)
					return InternalModel.KeyGenerator;
				return null;
			}
		}

		public abstract IEnumerable<TKey> EnumerateKeys(bool reverse);

		public abstract bool GetNodeKeyAtIndex(uint nodeIndex, out TKey nodeKey);

		public abstract bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey);

		public abstract ICollectionPath GetNodePath(TKey nodeKey);

		public abstract bool GetNodeKey(ICollectionPath path, out TKey nodeKey);

		public abstract bool ContainsKey(TKey nodeKey);

		public abstract object GetValue(TKey nodeKey, uint columnIndex);

		public abstract object[] GetValues(TKey nodeKey);

		public abstract bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value);

		public abstract bool TryGetValue(TKey nodeKey, uint columnIndex, out object value);

		public abstract bool TryGetValues(TKey nodeKey, out object[] values);

		public abstract bool TryGetNextKey(TKey referenceKey, out TKey nextKey);

		public abstract bool TryGetPreviousKey(TKey referenceKey, out TKey previousKey);

		public abstract bool IsFirstNode(TKey nodeKey);

		public abstract bool IsLastNode(TKey nodeKey);

		public abstract int GetChildIndex(TKey nodeKey);

		public abstract int GetChildIndex(TKey nodeKey, out TKey parentNodeKey);

		#endregion
		#region ITableCollection<TKey> Members

		/// <summary>
		/// The possibly null model is passed to TableModelHelper, which decides the key.
		/// </summary>
		public TKey NullKey {
			get { return TableModelHelper<TKey>.GetNullKey(internalModel); }
		}

		public abstract IEnumerable<TKey> EnumerateKeys();

		public abstract IEnumerable<object> EnumerateValues(uint columnIndex);

		public abstract IEnumerable<T> EnumerateValues<T>(uint columnIndex);

		public abstract IEnumerable<object[]> EnumerateRows();

		#endregion

		/// <summary>
		/// Clearing the model unregisters its handlers and calls OnInternalModelChanged with the
		/// old model and null.
		/// </summary>
		protected override void Dispose(bool disposing) {
			InternalModel = null;
		}

		#region IEnumerable Members

		public abstract IEnumerator GetEnumerator();

		#endregion

		#region Columns

		/// <summary>
		/// The column members below forward directly to the wrapped model without a null check of
		/// their own.
		/// </summary>
		public TableModelColumnDescriptor Columns {
			get { return internalModel.Columns; }
		}

		public uint ColumnCount {
			get { return internalModel.ColumnCount; }
		}

		public Type GetColumnType(uint columnIndex) {
			return internalModel.GetColumnType(columnIndex);
		}

		public IEnumerable<Type> EnumerateColumnTypes() {
			return internalModel.EnumerateColumnTypes();
		}

		#endregion

		#region InternalModificationStarted Event

		public event EventHandler InternalModificationStarted;

		#endregion
		#region InternalModificationFinished Event

		public event EventHandler InternalModificationFinished;

		#endregion

		public TableModelUpdateInfo UpdateInfo { get; private set; }
	}
}
