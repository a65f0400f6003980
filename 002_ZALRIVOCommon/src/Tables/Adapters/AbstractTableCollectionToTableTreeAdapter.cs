/*
 * Wraps an ITableCollection so the tree adapter base can use it, answering column queries straight
 * from that collection. When the collection is swapped, the old collection's rows are reported to
 * the abstract handlers as removed and the new collection's rows as added, so subclasses can
 * rebuild their tree from those calls alone. After attaching, later changes arrive through
 * collection events wired to the same handlers. Dispose clears the collection, which runs the same
 * detach sequence.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.Common;

namespace ZALRIVO.Common.Tables.Adapters {
	public abstract class AbstractTableCollectionToTableTreeAdapter<TKey> : AbstractTableModelToTableTreeAdapter<TKey> {

		#region Constructor

		protected AbstractTableCollectionToTableTreeAdapter() {
		}

		#endregion
		#region Table Node Model Adapter Base

		#region InternalCollection Members

		#region Columns

		/// <remarks>
		/// This method call is simply passed to the <see cref="InternalCollection"/>.
		/// </remarks>
		public override TableModelColumnDescriptor Columns {
			get { return InternalCollection.Columns; }
		}

		/// <remarks>
		/// This method call is simply passed to the <see cref="InternalCollection"/>.
		/// </remarks>
		public override IEnumerable<Type> EnumerateColumnTypes() {
			return InternalCollection.EnumerateColumnTypes();
		}

		/// <remarks>
		/// This method call is simply passed to the <see cref="InternalCollection"/>.
		/// </remarks>
		public override Type GetColumnType(uint columnIndex) {
			return InternalCollection.GetColumnType(columnIndex);
		}

		/// <remarks>
		/// This method call is simply passed to the <see cref="InternalCollection"/>.
		/// </remarks>
		public override uint ColumnCount {
			get { return InternalCollection.ColumnCount; }
		}

		#endregion
		#region NullKey

		public override TKey NullKey {
			get { return internalCollection.NullKey; }
		}

		#endregion
		#endregion
		#region CanMoveNodes

		/// <summary>
		/// Into is always refused. For other positions, the answer is true only when a collection
		/// is attached and holds every key in nodeKeys. referenceNodeKey is not checked, and an
		/// empty nodeKeys with an attached collection yields true.
		/// </summary>
		public override bool CanMoveNodes(IEnumerable<TKey> nodeKeys, TKey referenceNodeKey, RelativeTreePosition relativePosition) {
			if(relativePosition == RelativeTreePosition.Into)
				return false;

			// The field is read once, so the null check and every ContainsKey call use the same
			// collection.
			ITableCollection<TKey> coll = internalCollection;
			if(coll != null) {
				foreach(TKey key in nodeKeys) {
					if(!coll.ContainsKey(key))
						return false;
				}
				return true;
			}
			return false;
		}

		#endregion
		#endregion
		#region InternalCollection Listeners

		/// <summary>
		/// Stays null until a collection is assigned through InternalCollection, which is the only
		/// place that changes it.
		/// </summary>
		private ITableCollection<TKey> internalCollection;

		/// <summary>
		/// Gets or sets the internal <see cref="ITableCollection{TKey}"/> on which this model is based.
		/// </summary>
		/// <value>
		/// An <see cref="ITableCollection{TKey}"/> being an internal representation of this data model. Can be <c>null</c>.
		/// </value>
		public ITableCollection<TKey> InternalCollection {
			get{return internalCollection;}
			set {
				// Assigning the instance that is already attached does nothing, so subclasses
				// never get duplicate remove and add notifications for the same rows.
				if(value != internalCollection) {
				
					if(internalCollection != null) {
						// The old collection's rows are reported in a fixed order: first as about
						// to be removed, then the handlers are detached, then the rows are
						// reported as removed. Handlers are detached in between, so nothing the
						// collection raises afterwards reaches this adapter.
						OnInternalCollectionRowsWillBeRemoved(
							internalCollection,
							new TableModelNodeEventArgs<TKey>(((ITableModel<TKey>)internalCollection).EnumerateKeys())
						);
						TableCollectionHelper<TKey>.UnregisterTableCollectionEvents(
							internalCollection,
							OnInternalCollectionRowsAdded,
							OnInternalCollectionRowsModified,
							OnInternalCollectionRowsWillBeRemoved,
							OnInternalCollectionRowsRemoved,
							OnInternalCollectionRowsReordered,
							OnInternalCollectionRowKeysChanged,
							OnBeginInternalModification,
							OnEndInternalModification
						);
						// EnumerateAllNodesUnordered supplies each row's key together with its
						// values, so the removal notice carries the removed data as well as the
						// keys.
						OnInternalCollectionRowsRemoved(
							internalCollection,
							new TableModelNodesRemovedEventArgs<TKey>(internalCollection.EnumerateAllNodesUnordered())
						);
					}
					internalCollection = value;
					if(internalCollection != null) {
						// An empty new collection produces no added call. Otherwise its current
						// keys are handed over directly, and only then are events registered for
						// later changes.
						if(internalCollection.Count > 0)
							OnInternalCollectionRowsAdded(
								internalCollection,
								new TableModelNodeEventArgs<TKey>(((ITableModel<TKey>)internalCollection).EnumerateKeys())
							);
						TableCollectionHelper<TKey>.RegisterTableCollectionEvents(
							internalCollection,
							OnInternalCollectionRowsAdded,
							OnInternalCollectionRowsModified,
							OnInternalCollectionRowsWillBeRemoved,
							OnInternalCollectionRowsRemoved,
							OnInternalCollectionRowsReordered,
							OnInternalCollectionRowKeysChanged,
							OnBeginInternalModification,
							OnEndInternalModification
						);
					}
				}
			}
		}

		/// <summary>
		/// These handlers are invoked both directly by the InternalCollection setter and by the
		/// attached collection's events, so they must handle either source.
		/// </summary>
		protected abstract void OnInternalCollectionRowsAdded(object sender, TableModelNodeEventArgs<TKey> e);
		protected abstract void OnInternalCollectionRowsModified(object sender, TableModelNodeEventArgs<TKey> e);
		protected abstract void OnInternalCollectionRowsRemoved(object sender, TableModelNodesRemovedEventArgs<TKey> e);
		protected abstract void OnInternalCollectionRowsWillBeRemoved(object sender, TableModelNodeEventArgs<TKey> e);
		protected abstract void OnInternalCollectionRowsReordered(object sender, TableCollectionNodesReorderedEventArgs<TKey> e);
		protected abstract void OnInternalCollectionRowKeysChanged(object sender, TableModelNodeKeysChangedEventArgs<TKey> e);

		#endregion

		/// <summary>
		/// Setting the collection to null makes subclasses receive the full removal sequence before
		/// base disposal runs.
		/// </summary>
		protected override void Dispose(bool disposing) {
			InternalCollection = null;
			base.Dispose(disposing);
		}
	}
}
