/*
 * Keeps one column set per integer node type id and raises SetAdded or SetRemoved when a set
 * enters or leaves. Every set added through AddSet, CreateSet or GetOrCreateSet gets this
 * collection's handlers on its four column events, and RemoveSet detaches them before dropping the
 * set. Only the header redraw request is passed on, re-raised as RedrawHeaderRequest. Column
 * queries and AddColumn look up the set by node type id and hand the work to it.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
	public class TableTreeViewColumnSetCollection<TKey>
		: IEnumerable<TableTreeViewColumnSet<TKey>>
	{
		#region Members

		/// <summary>
		/// Dictionary.Add in AddSet throws ArgumentException on a repeated id, so each id maps to
		/// at most one set.
		/// </summary>
		private readonly Dictionary<int, TableTreeViewColumnSet<TKey>> sets =
			new Dictionary<int, TableTreeViewColumnSet<TKey>>();

		#endregion //Members

		#region Methods

		public event SetEventHandler SetAdded;
		public event SetRemoveEventHandler SetRemoved;

		public void AddSet(int nodeTypeId, TableTreeViewColumnSet<TKey> columnSet)
		{
			// Storing before subscribing means a duplicate id throws here, with no handlers
			// attached and no SetAdded raised.
			this.sets.Add(nodeTypeId, columnSet);

			columnSet.ColumnAdded += this.ColumnSetOnColumnAdded;
			columnSet.ColumnWidthChanged += this.ColumnSetOnColumnWidthChanged;
			columnSet.ColumnWidthRequestChanged += this.ColumnSetOnColumnWidthRequestChanged;
			columnSet.RedrawHeaderRequest += this.ColumnSetOnRedrawHeaderRequest;

			this.EmitSetAdded(nodeTypeId);
		}

		public TableTreeViewColumnSet<TKey> CreateSet(int nodeTypeId)
		{
			// An existing id is an error here, not a lookup; GetOrCreateSet is the variant that
			// returns the existing set instead.
			if (!this.sets.ContainsKey(nodeTypeId))
			{
				TableTreeViewColumnSet<TKey> columnSet = new TableTreeViewColumnSet<TKey>(nodeTypeId);
				this.AddSet(nodeTypeId, columnSet);
				return columnSet;
			}

			throw new ArgumentException(string.Format("A column set for the node type id {0} already exists",
				nodeTypeId));
		}

		/// <summary>
		/// Ids are handled in order, so for (1, 2, 1) sets 1 and 2 stay created when the third call
		/// throws.
		/// </summary>
		public void CreateSets(params int[] nodeTypeIds)
		{
			foreach (var nodeTypeId in nodeTypeIds)
			{
				this.CreateSet(nodeTypeId);
			}
		}

		public TableTreeViewColumnSet<TKey> Get(int nodeTypeId)
		{
			// The indexer throws KeyNotFoundException for an unknown id; TryGetSet is the
			// non-throwing lookup.
			return this.sets[nodeTypeId];
		}

		public TableTreeViewColumnSet<TKey> GetOrCreateSet(int nodeTypeId, out bool created)
		{
			TableTreeViewColumnSet<TKey> set;
			if (this.sets.TryGetValue(nodeTypeId, out set))
			{
				created = false;
				return set;
			}

			// Callers can use created to tell whether this call raised SetAdded.
			created = true;

			set = new TableTreeViewColumnSet<TKey>(nodeTypeId);
			this.AddSet(nodeTypeId, set);
			return set;
		}

		public UInt32 Count => (UInt32) this.sets.Count;

		public bool TryGetSet(Int32 nodeTypeId, out TableTreeViewColumnSet<TKey> columnSet)
		{
			return this.sets.TryGetValue(nodeTypeId, out columnSet);
		}

		public bool RemoveSet(int nodeTypeId)
		{
			TableTreeViewColumnSet<TKey> columnSet;

			// An unknown id returns false and raises no event.
			if (this.sets.TryGetValue(nodeTypeId, out columnSet))
			{
				// Detaching keeps a removed set from calling back into this collection.
				columnSet.ColumnAdded -= this.ColumnSetOnColumnAdded;
				columnSet.ColumnWidthChanged -= this.ColumnSetOnColumnWidthChanged;
				columnSet.ColumnWidthRequestChanged -= this.ColumnSetOnColumnWidthRequestChanged;
				columnSet.RedrawHeaderRequest -= this.ColumnSetOnRedrawHeaderRequest;

				// SetRemoved is raised after the set has left the dictionary, like SetAdded in AddSet.
				this.sets.Remove(nodeTypeId);
				this.EmitSetRemoved(nodeTypeId, columnSet);
				return true;
			}

			return false;
		}

		//-----------------------------------------------//
		//** Column handling                            **//
		//-----------------------------------------------//

		//Create
		public TableTreeViewColumn<TKey>
			AddColumn(int nodeTypeId, string unlocalizedTitle, ICellRenderer cellRenderer,
				TableTreeViewColumn<TKey>.UpdateCellHandlerFunc
					updateCellHandler)
		{
			TableTreeViewColumnSet<TKey> columnSet;
			// A null set given to AddSet is stored before its subscription fails, so a null entry
			// can exist and is rejected here.
			if (this.TryGetSet(nodeTypeId, out columnSet) && columnSet != null)

			{
				return columnSet.AddColumn(unlocalizedTitle, cellRenderer, updateCellHandler);
			}

			throw new ArgumentException("Invalid node type id");
		}

		public IEnumerable<TableTreeViewColumn<TKey>> EnumerateColumns(int nodeTypeId)
		{
			TableTreeViewColumnSet<TKey> columnSet;
			// An unknown id yields an empty sequence; the lookup runs lazily on the first
			// MoveNext, not when this method is called.
			if (this.TryGetSet(nodeTypeId, out columnSet))
			{
				foreach (var column in columnSet.EnumerateColumns())
				{
					yield return column;
				}
			}
		}

		public IEnumerable<TableTreeViewColumn<TKey>> EnumerateVisibleColumns(int nodeTypeId)
		{
			TableTreeViewColumnSet<TKey> columnSet;
			if (this.TryGetSet(nodeTypeId, out columnSet))
			{
				foreach (var column in columnSet.EnumerateVisibleColumns())
				{
					// Visibility is checked again on whatever the set yields, so only columns
					// visible at iteration time come out.
					if (column.Visible)
					{
						yield return column;
					}
				}
			}
		}

		private void ColumnSetOnColumnAdded(TableTreeViewColumnSet<TKey> columnSet,
			IEnumerable<TableTreeViewColumn<TKey>> columns)
		{
		}

		private void ColumnSetOnColumnWidthChanged(TableTreeViewColumnSet<TKey> columnSet,
			IEnumerable<TableTreeViewColumn<TKey>> columns)
		{
		}

		private void ColumnSetOnColumnWidthRequestChanged(TableTreeViewColumnSet<TKey> columnSet,
			IEnumerable<TableTreeViewColumn<TKey>> columns)
		{
		}

		public delegate void RedrawHeaderRequestDelegate(int nodeTypeId, IEnumerable<TableTreeViewColumn<TKey>> columns);

		public event RedrawHeaderRequestDelegate RedrawHeaderRequest;

		private void ColumnSetOnRedrawHeaderRequest(TableTreeViewColumnSet<TKey> columnSet,
			IEnumerable<TableTreeViewColumn<TKey>> columns)
		{
			// Copying the delegate to a local means an unsubscribe between the null check and the
			// call cannot null it. The id passed on is the set's RowTypeId, not the dictionary
			// key.
			var handler = this.RedrawHeaderRequest;
			handler?.Invoke(columnSet.RowTypeId, columns);
		}

		//End Of Column handling

		#endregion //Methods

		#region Events
		public delegate void SetEventHandler(int nodeTypeId);

		public delegate void SetRemoveEventHandler(int nodeTypeId, TableTreeViewColumnSet<TKey> columnSet);

		/// <summary>
		/// Protected so derived collections can raise the event too.
		/// </summary>
		protected void EmitSetAdded(int nodeTypeId)
		{
			var handler = this.SetAdded;
			handler?.Invoke(nodeTypeId);
		}

		protected void EmitSetRemoved(int nodeTypeId, TableTreeViewColumnSet<TKey> columnSet)
		{
			var handler = this.SetRemoved;
			handler?.Invoke(nodeTypeId, columnSet);
		}

		#endregion //Events

		#region IEnumerable<TableTreeViewColumnSet<TKey>> Members
		public IEnumerator<TableTreeViewColumnSet<TKey>> GetEnumerator()
		{
			// Order follows the dictionary's values, which Dictionary does not promise to be
			// insertion order; adding or removing sets during enumeration throws
			// InvalidOperationException.
			foreach (TableTreeViewColumnSet<TKey> set in this.sets.Values)

			{
				yield return set;
			}
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			// The non-generic enumerator walks the same values the same way.
			foreach (TableTreeViewColumnSet<TKey> set in this.sets.Values)

			{
				yield return set;
			}
		}

		#endregion
	}
}
