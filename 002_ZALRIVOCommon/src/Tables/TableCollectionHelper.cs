using System;
using System.Collections;
using System.Collections.Generic;

namespace ZALRIVO.Common.Tables
{
	public static class TableCollectionHelper<TKey>
	{
		public static void RegisterTableCollectionEvents( ITableCollection<TKey> collection,
			EventHandler<TableModelNodeEventArgs<TKey>> rowsAddedEventHandler,
			EventHandler<TableModelNodeEventArgs<TKey>> rowsModifiedEventHandler,
			EventHandler<TableModelNodeEventArgs<TKey>> rowsWillBeRemovedEventHandler,
			EventHandler<TableModelNodesRemovedEventArgs<TKey>> rowsRemovedEventHandler,
			EventHandler<TableCollectionNodesReorderedEventArgs<TKey>> rowsReorderedEventHandler,
			EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> rowKeysChangedEventHandler,
			EventHandler internalModificationStartedEventHandler,
			EventHandler internalModificationFinishedEventHandler )
		{
			// Null handlers are skipped, so callers can subscribe to any subset of events.
			if ( rowsAddedEventHandler != null )
			{
				collection.NodesAdded += rowsAddedEventHandler;
			}

			if (rowsModifiedEventHandler != null)
			{
				collection.NodesModified += rowsModifiedEventHandler;
			}

			if (rowsWillBeRemovedEventHandler != null)
			{
				collection.NodesWillBeRemoved += rowsWillBeRemovedEventHandler;
			}

			if ( rowsRemovedEventHandler != null )
			{
				collection.NodesRemoved += rowsRemovedEventHandler;
			}

			if ( rowsReorderedEventHandler != null )
			{
				collection.RowsReordered += rowsReorderedEventHandler;
			}

			if (rowKeysChangedEventHandler != null)
			{
				collection.RowKeysChanged += rowKeysChangedEventHandler;
			}

			if ( internalModificationStartedEventHandler != null )
			{
				collection.InternalModificationStarted += internalModificationStartedEventHandler;
			}

			if ( internalModificationFinishedEventHandler != null )
			{
				collection.InternalModificationFinished += internalModificationFinishedEventHandler;
			}
		}

		public static void UnregisterTableCollectionEvents( ITableCollection<TKey> collection,
			EventHandler<TableModelNodeEventArgs<TKey>> rowsAddedEventHandler,
			EventHandler<TableModelNodeEventArgs<TKey>> rowsModifiedEventHandler,
			EventHandler<TableModelNodeEventArgs<TKey>> rowsWillBeRemovedEventHandler,
			EventHandler<TableModelNodesRemovedEventArgs<TKey>> rowsRemovedEventHandler,
			EventHandler<TableCollectionNodesReorderedEventArgs<TKey>> rowsReorderedEventHandler,
			EventHandler<TableModelNodeKeysChangedEventArgs<TKey>> rowKeysChangedEventHandler,
			EventHandler internalModificationStartedEventHandler,
			EventHandler internalModificationFinishedEventHandler )
		{
			// Only the same delegate instances that were registered are removed, so callers must
			// keep the ones they passed in.
			if (rowsAddedEventHandler != null)
			{
				collection.NodesAdded -= rowsAddedEventHandler;
			}

			if ( rowsModifiedEventHandler != null )
			{
				collection.NodesModified -= rowsModifiedEventHandler;
			}

			if ( rowsWillBeRemovedEventHandler != null )
			{
				collection.NodesWillBeRemoved -= rowsWillBeRemovedEventHandler;
			}
			
			if ( rowsRemovedEventHandler != null )
			{
				collection.NodesRemoved -= rowsRemovedEventHandler;
			}

			if ( rowsReorderedEventHandler != null )
			{
				collection.RowsReordered -= rowsReorderedEventHandler;
			}

			if (rowKeysChangedEventHandler != null)
			{
				collection.RowKeysChanged -= rowKeysChangedEventHandler;
			}

			if ( internalModificationStartedEventHandler != null )
			{
				collection.InternalModificationStarted -= internalModificationStartedEventHandler;
			}

			if ( internalModificationFinishedEventHandler != null )
			{
				collection.InternalModificationFinished -= internalModificationFinishedEventHandler;
			}
		}

		public static object[] CreateAndFillRowValuesArray( uint columnCount, IEnumerable<object> values )
		{
			// Extra values are ignored but still enumerated. Columns without a value stay null.
			object[] rowValues = new object[columnCount];

			uint columnIndex = 0;

			foreach( object value in values )
			{
				if ( columnIndex < rowValues.Length )
				{
					rowValues[columnIndex] = value;
				}

				columnIndex++;
			}

			return rowValues;
		}

		public static IEnumerable<uint> EnumerateIndices( uint count )
		{
			for ( uint index = 0; index < count; index++ )
			{
				yield return index;
			}
		}

		public static IEnumerable<uint> EnumerateIndicesReverse( uint count )
		{
			// Decrementing before the yield lets the last value be 0 without the uint wrapping
			// around.
			while ( count > 0 )
			{
				count--;
				yield return count;
			}
		}

		/// <summary>
		/// Yields, for each target position in order, the index the row there came from, for a
		/// reorder method to apply. Moving 1 to 3 with count 5 gives 0, 2, 3, 1, 4; moving 3 to 1
		/// gives 0, 3, 1, 2, 4. When both indices are equal the result is 0..count-1 unchanged.
		/// </summary>
		public static IEnumerable<uint> EnumerateOrderForMove( uint moveFromIndex, uint moveToIndex, uint count )
		{
			// Both indices must be below count, so an empty collection always throws.
			if ( moveFromIndex >= count )
			{
				throw new System.ArgumentOutOfRangeException( "moveFromIndex", "MoveFromIndex cannot be greater than count" );
			}
			if ( moveToIndex >= count )
			{
				throw new System.ArgumentOutOfRangeException( "moveToIndex", "MoveToIndex cannot be greater than count" );
			}

			for ( uint index = 0; index < count; index++ )
			{
				// Give the row at moveFromIndex the order for moveToIndex
				if ( index == moveToIndex )
				{
					yield return moveFromIndex;
				}
				else
				{
					// Adjust the indices to take into account the shifting of the elements
					// as a result of the move.

					// When the index of another row is between the two indices involved in the move,
					// it shifts one index to the right if we are moving backwards and one to the
					// left if we are moving forwardsa.

					// It is important to remember that we are not physically moving rows here but instead
					// creating a list that we can pass to an existing method that reorders the rows so
					// allows this all to work.

					uint adjustedIndex = index;

					// This drops the slot now held by the moved row, so later positions draw from
					// one index earlier before the direction correction below.
					if ( index > moveToIndex )
					{
						adjustedIndex--;
					}

					if ( moveToIndex < moveFromIndex )
					{
						// Moving to a row that occurs before the move from row
						if ( index > moveFromIndex )
						{
							// The row index is after the row being moved, therefore push it to the right
							adjustedIndex++;
						}
					}
					else if ( index >= moveFromIndex )
					{
						// Moving to a rows hat occurs after the move from row
						adjustedIndex++;
					}

					yield return adjustedIndex;
				}
			}
		}

		public static bool GetNextKey( List<TKey> nodeKeyOrder, TKey nullKey, TKey referenceKey, out TKey nextKey )
		{
			// Search for the referenceKey in the nodeKeyOrder list to get its index
			int index = nodeKeyOrder.IndexOf( referenceKey );

			if ( index >= 0 )
			{
				// We increment the index to find the next node and then check to see if we
				// are passed the end of the list; if not, then we return that node.
				int count = nodeKeyOrder.Count;

				index++;

				if ( index < count )
				{
					nextKey = nodeKeyOrder[index];
					return true;
				}
				else
				{
					// Falling off the end is a normal result, reported as false with nullKey. Only
					// an unknown reference key throws.
					nextKey = nullKey;
					return false;
				}
			}
			else
			{
				throw new ArgumentException( "Invalid reference node key" );
			}
		}

		public static bool GetPreviousKey( List<TKey> nodeKeyOrder, TKey nullKey, TKey referenceKey, out TKey previousKey )
		{
			// Search for the referenceKey in the nodeKeyOrder list to get its index
			int index = nodeKeyOrder.IndexOf( referenceKey );

			if ( index >= 0 )
			{
				// We decrement the index to find the previous node and then check to see if we
				// are passed the beginning; if not, then we return that node.
				index--;

				if ( index >= 0 )
				{
					previousKey = nodeKeyOrder[index];
					return true;
				}
				else
				{
					// The first key has no predecessor, so this returns false with nullKey rather
					// than throwing.
					previousKey = nullKey;
					return false;
				}
			}
			else
			{
				throw new ArgumentException( "Invalid reference node key" );
			}
		}

		// Returns an enumerable that traverses either forwards or backwards along the node keys list.
		public static IEnumerable<TKey> EnumerateKeys( List<TKey> nodeKeyOrder, bool reverse )
		{
			if ( reverse )
			{
				int nodeKeyOrderCount = nodeKeyOrder.Count;
				for ( int index = nodeKeyOrderCount - 1; index >= 0; index-- )
				{
					yield return nodeKeyOrder[index];
				}
			}
			else
			{
				foreach ( TKey nodeKey in nodeKeyOrder )
				{
					yield return nodeKey;
				}
			}
		}

		public static ICollectionPath GetNodePath( ITableCollection<TKey> model, object value, uint columnIndex )
		{
			// The path index is the position in enumeration order, counted over every row, matched
			// or not.
			uint rowIndex = 0;

			foreach ( object rowValue in model.EnumerateValues( columnIndex ) )
			{
				// The reference check matches a null value against a null cell, which Equals
				// cannot do. Equals then matches equal boxed values and overridden equality.
				if ( rowValue == value )
				{
					return new TableCollectionPath( rowIndex );
				}
				else if ( rowValue != null && rowValue.Equals( value ) )
				{
					return new TableCollectionPath( rowIndex );
				}

				rowIndex++;
			}

			// Null means no row in this column holds the value.
			return null;
		}

		public static bool GetValueAtIndex<T>( ITableCollection<TKey> model, uint nodeIndex, uint columnIndex, out T value )
		{
			TKey rowKey;
			// An index with no row also returns false with default(T).
			if ( model.GetNodeKeyAtIndex( nodeIndex, out rowKey ) )
			{
				object rowValue = model.GetValue( rowKey, columnIndex );

				// A null cell fails this test even when T is a reference type, so null and a value
				// of the wrong type both return false.
				if ( rowValue is T )
				{
					value = (T)rowValue;
					return true;
				}
			}

			value = default( T );
			return false;
		}

		public static bool Traverse( ITableCollection<TKey> collection, ITableModelVisitor<TKey> visitor )
		{
			foreach ( TKey rowKey in collection.EnumerateKeys() )
			{
				// The visitor can stop the walk by returning false, and the result then tells the
				// caller it was cut short.
				if ( !visitor.Visit( collection, rowKey ) )
				{
					return false;
				}
			}

			// True only when every row was visited.
			return true;

		}

		public static TKey InsertNodeBefore( IMutableTableCollection<TKey> collection, TKey referenceNodeKey, params object[] nodeValues )
		{
			int referenceRowIndex = collection.GetChildIndex( referenceNodeKey );

			// A negative child index means the key is not in this collection.
			if ( referenceRowIndex >= 0 )
			{
				// Inserting at the reference row's own index places the new row in front of it and
				// shifts the reference row down by one.
				return collection.InsertRow( referenceRowIndex, nodeValues );
			}
			else
			{
				throw new ArgumentException( "Invalid reference node key" );
			}
		}

		public static TKey InsertNodeAfter( IMutableTableCollection<TKey> collection, TKey referenceNodeKey, params object[] nodeValues )
		{
			int referenceRowIndex = collection.GetChildIndex( referenceNodeKey );

			if ( referenceRowIndex >= 0 )
			{
				// One past the reference row places the new row directly after it.
				return collection.InsertRow( referenceRowIndex + 1, nodeValues );
			}
			else
			{
				throw new ArgumentException( "Invalid reference node key" );
			}

		}
	}
}
