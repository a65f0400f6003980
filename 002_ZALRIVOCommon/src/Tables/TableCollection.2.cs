/*
 * Keeps a mutable table of rows keyed by TKey. Each row is an object array held in a dictionary
 * that uses the key generator as its equality comparer, while the base class tracks row order
 * separately. Add, insert and remove calls run between BeginInternalModification and
 * EndInternalModification and change the dictionary and the order together under the write lock.
 * Most notifications are raised after that lock is released. Reads fall back to EventAccumulator's
 * removed-row values, so handlers can still read rows that were just deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Tables {
	public class TableCollection<TKey> : AbstractSimpleOrderTableCollection<TKey>, IMutableTableCollection<TKey> {

		#region Constructor

		public TableCollection(ITableModelKeyGenerator<TKey> keyGenerator, params Type[] columnTypes) :
			base(keyGenerator, columnTypes) {

			// The key generator must also implement IEqualityComparer<TKey>, or this cast throws;
			// Clear and UpdateKey repeat the same cast.
			Rows = new Dictionary<TKey, object[]>((IEqualityComparer<TKey>)keyGenerator);
		}

		#endregion Constructor

		#region Rows

		protected Dictionary<TKey, object[]> Rows { get; private set; }

		/// <summary>
		/// Values beyond ColumnCount are dropped and missing trailing cells stay null. For example,
		/// with 3 columns, (a, b) becomes {a, b, null}, and its key is computed from that array.
		/// With no values at all, the key comes from GetNextKey instead of from row content.
		/// </summary>
		public TKey AddRow(params object[] values) {
			try {
				BeginInternalModification();
				int valuesCount = values.Length;
				uint nColumns = ColumnCount;

				object[] rowValues = new object[nColumns];

				TKey key;
				if (valuesCount > 0) {
					Array.Copy(values, 0, rowValues, 0, Math.Min(nColumns, valuesCount));
					key = GetKey(rowValues);
				}
				else {
					key = KeyGenerator.GetNextKey();
				}

				LockWrite();
				try {
					// A duplicate key makes Add throw, so neither the row nor the order entry is
					// added and OnRowAdded is not raised.
					Rows.Add(key, rowValues);
					AddToOrder(key);
				}
				finally {
					UnlockWrite();
				}

				OnRowAdded(key);
				return key;
			}
			finally {
				EndInternalModification();
			}
		}

		/// <summary>
		/// The whole batch runs under one write lock, and a single OnNodesAdded carries every new
		/// key. If a duplicate key throws partway through, rows added before it stay in the table
		/// and the notification is skipped.
		/// </summary>
		public IList<TKey> AddRows(IEnumerable<object[]> rows) {
			try {
				BeginInternalModification();
				List<TKey> nodeKeys = new List<TKey>();

				uint nColumns = ColumnCount;

				LockWrite();
				try {
					foreach (object[] rowValues in rows) {
						object[] actualRowValues = new object[nColumns];
						int valuesCount = rowValues.Length;

						TKey key;
						if (valuesCount > 0) {
							Array.Copy(rowValues, 0, actualRowValues, 0, Math.Min(nColumns, valuesCount));
							key = GetKey(actualRowValues);
						}
						else {
							key = KeyGenerator.GetNextKey();
						}

						Rows.Add(key, actualRowValues);
						AddToOrder(key);
						nodeKeys.Add(key);
					}
				}
				finally {
					UnlockWrite();
				}

				// An empty input raises no event but still returns an empty list.
				if (nodeKeys.Count > 0) {
					OnNodesAdded(nodeKeys);
				}

				return nodeKeys;
			}
			finally {
				EndInternalModification();
			}
		}

		public TKey InsertRow(int insertIndex, params object[] values) {
			try {
				BeginInternalModification();
				// Unlike AddRow, the key is always derived from the row values via GetKey, even
				// when no values are given.
				object[] rowValues = TableCollectionHelper<TKey>.CreateAndFillRowValuesArray(ColumnCount, values);
				TKey key = GetKey(rowValues);

				LockWrite();
				try {
					Rows.Add(key, rowValues);
					InsertInOrder(insertIndex, key);
				}
				finally {
					UnlockWrite();
				}

				OnRowAdded(key);
				return key;
			}
			finally {
				EndInternalModification();
			}
		}

		public virtual void RemoveNode(TKey key) {
			try {
				BeginInternalModification();

				object[] rowValue;

				LockWrite();
				try {
					if(Rows.TryGetValue(key, out rowValue)) {
						// Raised while the row is still present and the write lock is held, so
						// handlers can still read the row.
						OnNodeWillBeRemoved(key);

						Rows.Remove(key);
						RemoveFromOrder(key);
					}
				}
				finally {
					UnlockWrite();
				}

				// Runs even when the key was absent; in that case the table is unchanged and
				// rowValue is null.
				OnNodeRemoved(key, rowValue);
			}
			finally {
				EndInternalModification();
			}
		}

		public virtual void RemoveNodes(IEnumerable<TKey> nodeKeys) {
			try {
				BeginInternalModification();
				List<TKey> removedNodeKeys = new List<TKey>();
				List<object[]> removedRowValues = new List<object[]>();

				LockWrite();
				try {
					foreach(TKey nodeKey in nodeKeys) {
						object[] rowValue;
						if(Rows.TryGetValue(nodeKey, out rowValue)) {
							OnNodeWillBeRemoved(nodeKey);
							Rows.Remove(nodeKey);
							RemoveFromOrder(nodeKey);
							removedNodeKeys.Add(nodeKey);
							removedRowValues.Add(rowValue);
						} else {
							// Keys processed before the unknown one are already removed, and the
							// exception skips OnNodesRemoved for them.
							throw new ArgumentException("The specified nodeKey doesn't exist");
						}
					}
				}
				finally {
					UnlockWrite();
				}

				if(removedNodeKeys.Count > 0) {
					OnNodesRemoved(removedNodeKeys, removedRowValues);
				}
			}
			finally {
				EndInternalModification();
			}
		}

		public override bool GetNodeKey(object value, uint columnIndex, out TKey nodeKey) {
			uint nColumns = ColumnCount;
			if(columnIndex < nColumns) {
				// Linear scan in dictionary order, not table order, so with several matching cells
				// it returns whichever row the dictionary yields first. object.Equals lets a null
				// search value match a null cell.
				foreach(KeyValuePair<TKey, object[]> kvp in Rows) {
					object v = kvp.Value[columnIndex];
					if(v == value || object.Equals(v, value)) {
						nodeKey = kvp.Key;
						return true;
					}
				}

				nodeKey = NullKey;
				return false;
			}

			throw new ArgumentOutOfRangeException("columnIndex");
		}

		public override IEnumerable<TKey> EnumerateAllNodeKeysUnordered() {
			// Yields in dictionary order without taking a lock; changing Rows during enumeration
			// makes the dictionary enumerator throw.
			foreach(TKey key in Rows.Keys) {
				yield return key;
			}
		}

		public override IEnumerable<KeyValuePair<TKey, object[]>> EnumerateAllNodesUnordered() {
			foreach(var kvp in Rows) {
				yield return kvp;
			}
		}

		#endregion Rows

		#region Cells

		#region SetValue

		/// <summary>
		/// The only difference from the public overload is that the modified event can be
		/// suppressed. Null passes the type check for any column. Otherwise the runtime type must
		/// be assignable to the column type: a string fits an object column, but an int in a string
		/// column throws. No write lock is taken here.
		/// </summary>
		protected virtual void SetValue(TKey key, uint columnIndex, object value, bool fireRowModifiedEvent) {
			if(ColumnCount > columnIndex) {
				if(value != null) {
					Type valueType = value.GetType();
					Type columnType = GetColumnType(columnIndex);
					if(!columnType.IsAssignableFrom(valueType)) {
						throw new ArgumentException("Value has invalid type (" + valueType.Name + "). Should be " + columnType.Name + ".");
					}
				}

				object[] rowValues;
				if (Rows.TryGetValue(key, out rowValues)) {
					rowValues[columnIndex] = value;
					if (fireRowModifiedEvent) {
						OnNodeModified(key);
					}
				}
				else {
					throw new ArgumentException("Invalid key");
				}
			}
			else {
				throw new ArgumentOutOfRangeException("columnIndex");
			}
		}

		public virtual void SetValue(TKey key, uint columnIndex, object value) {
			if(ColumnCount > columnIndex) {
				if(value != null) {
					Type valueType = value.GetType();
					Type columnType = GetColumnType(columnIndex);
					if(!columnType.IsAssignableFrom(valueType)) {
						throw new ArgumentException("Value has invalid type (" + valueType.Name + "). Should be " + columnType.Name + ".");
					}
				}

				object[] rowValues;
				if(Rows.TryGetValue(key, out rowValues)) {
					rowValues[columnIndex] = value;
					OnNodeModified(key);
				} else {
					throw new ArgumentException("Invalid key");
				}
			}
			else {
				throw new ArgumentOutOfRangeException("columnIndex");
			}
		}

		#endregion SetValue

		#region TryGetValue

		public override bool TryGetValue(TKey nodeKey, uint columnIndex, out object value) {
			if(ColumnCount > columnIndex) {
				object[] rowValues;
				if (Rows.TryGetValue(nodeKey, out rowValues)) {
					value = rowValues[columnIndex];
					return true;
				}

				// Rows already removed from the dictionary may still be held by EventAccumulator
				// while their removal is being reported, so their cells stay readable.
				lock (EventAccumulator) {
					if(EventAccumulator.TryGetRemovedNodeValues(nodeKey, out rowValues)) {
						value = rowValues[columnIndex];
						return true;
					}
				}

				value = null;
				return false;
			}
			else {
				throw new ArgumentOutOfRangeException("columnIndex");
			}
		}

		public override bool TryGetValue<TValue>(TKey nodeKey, uint columnIndex, out TValue value) {
			if(ColumnCount > columnIndex) {
				object[] rowValues;
				if (Rows.TryGetValue(nodeKey, out rowValues)) {
					object val = rowValues[columnIndex];
					// A null cell, or a value of another type, returns false. For example, a boxed
					// int read as long fails, because no numeric conversion is done.
					if (val is TValue) {
						value = (TValue)val;
						return true;
					}

					value = default(TValue);
					return false;
				}

				lock (EventAccumulator) {
					if(EventAccumulator.TryGetRemovedNodeValues(nodeKey, out rowValues)) {
						object val = rowValues[columnIndex];
						if (val is TValue) {
							value = (TValue)val;
							return true;
						}
					}
				}

				value = default(TValue);
				return false;
			}
			else {
				throw new ArgumentOutOfRangeException("columnIndex");
			}
		}

		public override bool TryGetValues(TKey nodeKey, out object[] values) {
			if (Rows.TryGetValue(nodeKey, out values)) {
				return true;
			}

			lock (EventAccumulator) {
				if (EventAccumulator.TryGetRemovedNodeValues(nodeKey, out values)) {
					return true;
				}
			}

			values = null;
			return false;
		}

		#endregion TryGetValue

		#region GetValue

		/// <summary>
		/// Returns the value of the node with specified rowKey and columnIndex
		/// </summary>
		public override object GetValue(TKey nodeKey, uint columnIndex) {
			// The column is checked before the key, so a bad column throws
			// ArgumentOutOfRangeException even for an unknown key.
			if(ColumnCount > columnIndex) {
				return GetValues(nodeKey)[columnIndex];
			}
			else {
				throw new ArgumentOutOfRangeException("columnIndex");
			}
		}

		/// <summary>
		/// Returns all the cell values of the node with the specified rowKey
		/// </summary>
		public override object[] GetValues(TKey nodeKey) {
			object[] result;
			if (Rows.TryGetValue(nodeKey, out result)) {
				// The stored array itself is returned, so writing into it changes the row without
				// raising OnNodeModified.
				return result;
			}
			lock (EventAccumulator) {
				if (EventAccumulator.TryGetRemovedNodeValues(nodeKey, out result)) {
					return result;
				}
			}

			throw new ArgumentException("Invalid key");
		}

		#endregion GetValue

		#endregion Cells

		#region NodeKeys

		public override bool ContainsKey(TKey rowKey) {
			// The null check comes first because Dictionary.ContainsKey throws on a null key.
			return
				!TypeHelpers.IsNull(rowKey) &&
				Rows.ContainsKey(rowKey);
		}
		#endregion NodeKeys

		#region Methods

		public void Clear() {
			if(Count > 0) {
				try {
					BeginInternalModification();

					List<TKey> rowKeys = new List<TKey>(EnumerateKeys());
					// Keys are reported last row first.
					rowKeys.Reverse();
					OnNodesWillBeRemoved(rowKeys);

					ClearOrder();
					// The old dictionary is kept because the Select below is deferred: removed
					// values are looked up in oldRows only when handlers enumerate them. No write
					// lock is taken during the swap.
					var oldRows = Rows;
					Rows = new Dictionary<TKey, object[]>((IEqualityComparer<TKey>)KeyGenerator);
					OnNodesRemoved(rowKeys, rowKeys.Select(key => oldRows[key]));
				}
				finally {
					EndInternalModification();
				}
			}
		}

		#endregion Methods

		#region Modification

		protected override void UpdateRowKey(TKey oldKey, TKey newKey) {
			object[] rowValue;
			if (Rows.TryGetValue(oldKey, out rowValue)) {
				Rows.Remove(oldKey);
				Rows.Add(newKey, rowValue);
			}

			// The dictionary entry is moved first, and then the base class updates the order for
			// the same key pair before the change is reported.
			base.UpdateRowKey(oldKey, newKey);

			OnNodeKeysChanged(new Tuple<TKey, TKey>[] { new Tuple<TKey, TKey>(oldKey, newKey) });
		}

		/// <summary>
		/// Compares the using the keyGenerator specified at constructor the key of the row with rowKey 
		/// key with the key using him to calculate the new row key based on the actual values and updates the rowkey
		/// if this two keys has changed.
		/// </summary>
		/// <param name="rowKey"></param>
		public void UpdateKey(TKey rowKey) {
			object[] values;
			if (Rows.TryGetValue(rowKey, out values)) {
				TKey newKey = KeyGenerator.GetKey(values);
				// The generator's own comparer decides whether the key changed; if the keys are
				// equal, nothing is moved and no event is raised.
				if(!((IEqualityComparer<TKey>)KeyGenerator).Equals(newKey, rowKey)) {
					UpdateRowKey(rowKey, newKey);
				}
			}
			else {
				throw new ArgumentException("Invalid row key");
			}
		}
		#endregion Modification

		#region Disposal

		protected override void Dispose(bool disposing) {
			// No table-specific cleanup happens here; Rows is left as it is.
			base.Dispose(disposing);
		}

		#endregion Disposal
	}
}
