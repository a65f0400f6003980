/*
 * Keeps an ordered list of table tree view columns for one row type and re-raises their changes as
 * set-level events. Each add or insert overload builds a column, subscribes to its width,
 * width-request and header-redraw notifications, stores it and then raises ColumnAdded. Each
 * relayed event carries just that one column. Lookups run either over all columns or over visible
 * ones only, and these give different positions for the same column. Disposing the set disposes
 * every stored column and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
	public class TableTreeViewColumnSet<TKey> : AbstractDisposable
	{
		public delegate void ColumnHandler(TableTreeViewColumnSet<TKey> columnSet, IEnumerable<TableTreeViewColumn<TKey>> columns);
		public delegate void UpdateNodeInfoHandler(ITableModel<TKey> model, TKey nodeKey, TableTreeViewNodeInfo<TKey> nodeInfo);

		public UpdateNodeInfoHandler UpdateNodeInfo { get; set; }
		public event ColumnHandler ColumnAdded;
		public event ColumnHandler ColumnRemoved;
		public event ColumnHandler ColumnWidthChanged;
		public event ColumnHandler ColumnWidthRequestChanged;
		public event ColumnHandler RedrawHeaderRequest;

		public int RowTypeId { get; private set; }

		/// <summary>
		/// List order is the column order that every index lookup and enumeration below follows,
		/// whether counting all columns or only visible ones.
		/// </summary>
		readonly List<TableTreeViewColumn<TKey>> columns = new List<TableTreeViewColumn<TKey>>();

		public TableTreeViewColumnSet(int rowTypeId)
		{
			RowTypeId = rowTypeId;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The set owns its columns, so each one is disposed here before the list is
				// cleared.
				foreach (TableTreeViewColumn<TKey> column in columns)
					column.Dispose();
				columns.Clear();
			}
		}

		void OnColumnWidthChanged(TableTreeViewColumn<TKey> column)
		{
			ColumnWidthChanged?.Invoke(this, EnumeratorHelper.Enumerate(column));
		}

		public void EmitColumnWidthsChanged()
		{
			// Passes the live list, not a snapshot, so handlers see every column in current order.
			ColumnWidthChanged?.Invoke(this, columns);
		}

		void OnColumnWidthRequestChanged(TableTreeViewColumn<TKey> column)
		{
			ColumnWidthRequestChanged?.Invoke(this, EnumeratorHelper.Enumerate(column));
		}

		void EmitColumnAdded(TableTreeViewColumnSet<TKey> columnSet, TableTreeViewColumn<TKey> column)
		{
			ColumnAdded?.Invoke(columnSet, EnumeratorHelper.Enumerate(column));
		}

		void EmitColumnRemoved(TableTreeViewColumnSet<TKey> columnSet, TableTreeViewColumn<TKey> column)
		{
			ColumnRemoved?.Invoke(columnSet, EnumeratorHelper.Enumerate(column));
		}

		public TableTreeViewColumn<TKey> AddColumn(string id, ICellRenderer cellRenderer, TableTreeViewColumn<TKey>.UpdateCellHandlerFunc updateCellHandler)
		{
			return AddColumn(id, null, cellRenderer, updateCellHandler);
		}

		public TableTreeViewColumn<TKey> AddColumn(string id, string displayName, ICellRenderer cellRenderer, TableTreeViewColumn<TKey>.UpdateCellHandlerFunc updateCellHandler)
		{
			var column = new TableTreeViewColumn<TKey>(id, displayName, cellRenderer, updateCellHandler);
			// Handlers are attached before the column is stored, so the set relays the column's
			// notifications from the moment it is added.
			column.WidthChanged += OnColumnWidthChanged;
			column.WidthRequestChanged += OnColumnWidthRequestChanged;
			column.RedrawHeaderRequest += ColumnOnRedrawHeaderRequest;
			columns.Add(column);
			EmitColumnAdded(this, column);
			return column;
		}

		public TableTreeViewColumn<TKey> InsertColumn(int index, string id, ICellRenderer cellRenderer, TableTreeViewColumn<TKey>.UpdateCellHandlerFunc updateCellHandler)
		{
			return InsertColumn(index, id, null, cellRenderer, updateCellHandler);
		}

		public TableTreeViewColumn<TKey> InsertColumn(int index, string id, string displayName, ICellRenderer cellRenderer, TableTreeViewColumn<TKey>.UpdateCellHandlerFunc updateCellHandler)
		{
			var column = new TableTreeViewColumn<TKey>(id, displayName, cellRenderer, updateCellHandler);
			column.WidthChanged += OnColumnWidthChanged;
			column.WidthRequestChanged += OnColumnWidthRequestChanged;
			column.RedrawHeaderRequest += ColumnOnRedrawHeaderRequest;
			// List.Insert accepts indices 0 through Count inclusive and throws
			// ArgumentOutOfRangeException for anything outside that range, before ColumnAdded is
			// raised.
			columns.Insert(index, column);
			EmitColumnAdded(this, column);
			return column;
		}

		void ColumnOnRedrawHeaderRequest(TableTreeViewColumn<TKey> column)
		{
			RedrawHeaderRequest?.Invoke(this, new[] {column});
		}

		public TableTreeViewColumn<TKey> AddColumn(string id, int widthRequest, ICellRenderer cellRenderer, TableTreeViewColumn<TKey>.UpdateCellHandlerFunc updateCellHandler)
		{
			return AddColumn(id, null, widthRequest, cellRenderer, updateCellHandler);
		}

		public TableTreeViewColumn<TKey> AddColumn(string title, string displayName, int widthRequest, ICellRenderer cellRenderer, TableTreeViewColumn<TKey>.UpdateCellHandlerFunc updateCellHandler)
		{
			var column = new TableTreeViewColumn<TKey>(title, displayName, cellRenderer, updateCellHandler);
			column.WidthChanged += OnColumnWidthChanged;
			column.WidthRequestChanged += OnColumnWidthRequestChanged;
			column.RedrawHeaderRequest += ColumnOnRedrawHeaderRequest;
			// The chained assignment sets WidthRequest, then Width, to the same value. Handlers
			// are already attached, so any notification these setters raise reaches the set's
			// width events before ColumnAdded.
			column.Width = column.WidthRequest = widthRequest;
			columns.Add(column);
			EmitColumnAdded(this, column);
			return column;
		}

		public TableTreeViewColumn<TKey> InsertColumn(int index, string id, int widthRequest, ICellRenderer cellRenderer, TableTreeViewColumn<TKey>.UpdateCellHandlerFunc updateCellHandler)
		{
			return InsertColumn(index, id, null, widthRequest, cellRenderer, updateCellHandler);
		}

		public TableTreeViewColumn<TKey> InsertColumn(int index, string title, string displayName, int widthRequest, ICellRenderer cellRenderer, TableTreeViewColumn<TKey>.UpdateCellHandlerFunc updateCellHandler)
		{
			var column = new TableTreeViewColumn<TKey>(title, displayName, cellRenderer, updateCellHandler);
			column.WidthChanged += OnColumnWidthChanged;
			column.WidthRequestChanged += OnColumnWidthRequestChanged;
			column.RedrawHeaderRequest += ColumnOnRedrawHeaderRequest;
			column.Width = column.WidthRequest = widthRequest;
			columns.Insert(index, column);
			EmitColumnAdded(this, column);
			return column;
		}

		public int ColumnCount => columns.Count;

		public IEnumerable<TableTreeViewColumn<TKey>> EnumerateColumns()
		{
			foreach (TableTreeViewColumn<TKey> column in columns)
				yield return column;
		}

		public IEnumerable<TableTreeViewColumn<TKey>> EnumerateVisibleColumns()
		{
			foreach (TableTreeViewColumn<TKey> column in columns)
				if (column.Visible)
					yield return column;
		}

		public IEnumerable<TableTreeViewColumn<TKey>> EnumerateVisibleColumnsReverse()
		{
			// Enumerable.Reverse is called explicitly so the LINQ sequence is used instead of
			// List.Reverse, which would reorder the stored list in place.
			foreach (TableTreeViewColumn<TKey> column in Enumerable.Reverse(columns))
				if (column.Visible)
					yield return column;
		}

		/// <summary>
		/// An unsigned index rules out negatives, so the only miss is an index at or past Count,
		/// which returns null.
		/// </summary>
		public TableTreeViewColumn<TKey> GetColumn(uint columnIndex)
		{
			if (columnIndex < columns.Count)
				return columns[(int)columnIndex];
			return null;
		}

		public TableTreeViewColumn<TKey> GetVisibleColumn(uint visibleColumnIndex)
		{
			// There can never be more visible columns than total columns, so an index at or past
			// Count is rejected early and returns null.
			if (visibleColumnIndex < columns.Count)
			{
				uint visibleIndex = 0;
				// Counts only visible columns while walking all of them. With A visible, B hidden
				// and C visible, visible index 1 skips B and returns C.
				foreach (TableTreeViewColumn<TKey> column in columns)
				{
					if (column.Visible)
					{
						if (visibleIndex == visibleColumnIndex)
							return column;
						++visibleIndex;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The index is counted in the chosen space. With columns A (hidden) and B (visible),
		/// looking up B gives index 1 over all columns but 0 over visible ones. The Id match is
		/// case-sensitive, unlike GetColumnIndex. On a miss, index ends up equal to the number of
		/// columns scanned.
		/// </summary>
		public bool GetColumn(string columnId, bool visibleOnly, out TableTreeViewColumn<TKey> column, out uint index)
		{
			index = 0;
			foreach (TableTreeViewColumn<TKey> checkColumn in visibleOnly ? EnumerateVisibleColumns() : EnumerateColumns())
			{
				if (string.Equals(checkColumn.Id, columnId, StringComparison.InvariantCulture))
				{
					column = checkColumn;
					return true;
				}

				++index;
			}

			column = null;
			return false;
		}

		/// <summary>
		/// Compares by reference, so only this exact column instance matches. A hidden or foreign
		/// column gives -1.
		/// </summary>
		public int GetVisibleIndex(TableTreeViewColumn<TKey> column)
		{
			int visibleIndex = 0;
			foreach (TableTreeViewColumn<TKey> checkColumn in EnumerateVisibleColumns())
			{
				if (checkColumn == column)
					return visibleIndex;

				++visibleIndex;
			}
			return -1;
		}

		public int GetColumnIndex(string columnId)
		{
			int index = 0;
			foreach (TableTreeViewColumn<TKey> column in EnumerateColumns())
			{
				// Matching ignores case, so if two Ids differ only in case, the first in list
				// order wins.
				if (StringComparer.InvariantCultureIgnoreCase.Equals(columnId, column.Id))
					return index;

				++index;
			}
			return -1;
		}

		public int GetVisibleColumnIndex(string columnId)
		{
			int visibleIndex = 0;
			foreach (TableTreeViewColumn<TKey> visibleColumn in EnumerateVisibleColumns())
			{
				if (StringComparer.InvariantCultureIgnoreCase.Equals(columnId, visibleColumn.Id))
					return visibleIndex;

				++visibleIndex;
			}
			return -1;
		}
	}
}
