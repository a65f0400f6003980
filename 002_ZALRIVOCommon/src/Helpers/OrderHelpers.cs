using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZALRIVO.Common.Helpers
{
	/// <summary>
	/// Each move method scans the list once and rebuilds it, so items in itemsToMove shift by
	/// offset positions while all other items keep their relative order.
	/// </summary>
	public static class OrderHelpers
	{
		#region Searching methods

		/// <summary>
		/// Yields the original indices in their after-move order, e.g. [A,B,C,D] with C selected
		/// and offset 1 yields 0,2,1,3. Every index is yielded exactly once.
		/// </summary>
		public static IEnumerable<uint> EnumerateOrderIndicesToMoveItemsLeft<T>(Collection<T> orderedItems, ISet<T> itemsToMove, uint offset)
		{
			uint index = 0;
			int itemCount = orderedItems.Count;

			// An offset of zero yields the identity order 0..Count-1 without touching itemsToMove.
			if (offset == 0)
			{
				while (index < itemCount)
				{
					yield return index++;
				}

				yield break;
			}

			// indexMoved is indexed by after-move position, while itemsToStayArray is indexed by
			// the order in which staying items are found.
			int newPosition = 0; // index within the after-move array
			int currentIndex = 0;
			bool[] indexMoved = new bool[itemCount];

			// temporarily store the items that have to be moved
			var itemsToMoveArray = new uint[itemCount];
			// temporarily store the items that don't need to be moved
			var itemsToStayArray = new uint[itemCount];

			int stayingCount = 0;

			// Fill the items to stay in between the items to move until 'offset' many
			// items have been put into the after-move array to move items left (which might
			// fill there)
			// Note that the item to move to index 0 is within the 'offset' range

			for (; currentIndex <= newPosition + offset && currentIndex < itemCount; currentIndex++)
			{
				T item = orderedItems[currentIndex];

				if (itemsToMove.Contains(item))
				{
					itemsToMoveArray[newPosition] = (uint)currentIndex;
					indexMoved[newPosition] = true;
					newPosition++;
				}
				else
				{
					itemsToStayArray[stayingCount] = (uint)currentIndex;
					stayingCount++;
				}
			}

			// Right now, the after-move array is filled up to the item that has to be moved
			// forth by the user. Beyond this index we need to add further items to move
			// until no more items can be moved due to hitting the fixed item types in
			// the list. Before we add the remaining items to move, we have to move the
			// indices to account for the fact that the skipping of items to stay is limited up to
			// the 'offset'-th index in the after-move array.

			newPosition = (int)(currentIndex - offset);

			for (; currentIndex < itemCount; currentIndex++)
			{
				T item = orderedItems[currentIndex];

				if (itemsToMove.Contains(item))
				{
					itemsToMoveArray[newPosition] = (uint)currentIndex;
					indexMoved[newPosition] = true;
				}
				else
				{
					itemsToStayArray[stayingCount] = (uint)currentIndex;
					stayingCount++;
				}

				newPosition++;
			}

			// assemble list with the moved items
			int stayIndex = 0;
			// Staying items fill the free slots in their original order. This relies on the number
			// of free slots equalling stayingCount.
			for (int i = 0; i < itemCount; i++)
			{
				if (!indexMoved[i])
				{
					itemsToMoveArray[i] = itemsToStayArray[stayIndex];
					stayIndex++;
				}
			}

			foreach (uint i in itemsToMoveArray)
			{
				yield return i;
			}

			yield break;
		}

		/// <summary>
		/// Enumerates all of the indices for the elements of the collection in the order after moving values to the right.
		/// </summary>
		public static IEnumerable<uint> EnumerateOrderIndicesToMoveItemsRight<T>(Collection<T> orderedItems, ISet<T> itemsToMove, uint offset)
		{
			uint index = 0;
			int itemCount = orderedItems.Count;

			if (offset == 0)
			{
				while (index < itemCount)
				{
					yield return index++;
				}

				yield break;
			}

			// This is -1 for an empty list, but the loops below never run in that case.
			int lastIndex = itemCount - 1;
			int newPosition = 0; // index within the after-move array
			int currentIndex = 0;
			bool[] indexMoved = new bool[itemCount];

			// temporarily store the items that have to be moved
			var itemsToMoveArray = new uint[itemCount];
			// temporarily store the items that don't need to be moved
			var itemsToStayArray = new uint[itemCount];

			int stayingCount = 0;

			// Fill the items to stay in between the items to move until 'offset' many
			// items have been put into the after-move array to move items right (which might
			// fill there).
			// Note that the item to move to last index is within the 'offset' range.

			for (; currentIndex <= newPosition + offset && currentIndex < itemCount; currentIndex++)
			{
				T item = orderedItems[lastIndex - currentIndex];

				if (itemsToMove.Contains(item))
				{
					itemsToMoveArray[lastIndex - newPosition] = (uint)(lastIndex - currentIndex);
					// indexMoved is indexed from the end of the list, matching the lastIndex - i
					// lookup in the fill loop.
					indexMoved[newPosition] = true;
					newPosition++;
				}
				else
				{
					itemsToStayArray[stayingCount] = (uint)(lastIndex - currentIndex);
					stayingCount++;
				}
			}

			// Right now, the after-move array is filled up to the item that has to be moved
			// foward by the user. Beyond this index we need to add further items to move
			// until no more items can be moved due to hitting the fixed item types in
			// the list. Before we add the remaining items to move, we have to move the
			// indices to account for the fact that the skipping of items to stay is limited up to
			// the 'offset'-th index in the after-move array.

			newPosition = (int)(currentIndex - offset);

			for (; currentIndex < itemCount; currentIndex++)
			{
				T item = orderedItems[lastIndex - currentIndex];

				if (itemsToMove.Contains(item))
				{
					itemsToMoveArray[lastIndex - newPosition] = (uint)(lastIndex - currentIndex);
					indexMoved[newPosition] = true;
				}
				else
				{
					itemsToStayArray[stayingCount] = (uint)(lastIndex - currentIndex);
					stayingCount++;
				}

				newPosition++;
			}

			// assemble list with the moved items
			int stayIndex = 0;
			for (int i = 0; i < itemCount; i++)
			{
				if (!indexMoved[i])
				{
					// Staying items were collected from the back, so they are written back into
					// the free slots from the back too. This keeps their relative order.
					itemsToMoveArray[lastIndex - i] = itemsToStayArray[stayIndex];
					stayIndex++;
				}
			}

			foreach (uint i in itemsToMoveArray)
			{
				yield return i;
			}

			yield break;
		}

		#endregion

		#region Modification methods

		/// <summary>
		/// Appends the result to orderedItemsAfterMove without clearing it, so the caller should
		/// pass an empty list. Returns true only if some selected item's position changed.
		/// </summary>
		public static bool MoveItemsLeft<T>(List<T> orderedItems, ISet<T> itemsToMove, uint offset, List<T> orderedItemsAfterMove)
		{
			if (orderedItems == null)
			{
				throw new ArgumentNullException("orderedItems");
			}
			if (itemsToMove == null)
			{
				throw new ArgumentNullException("itemsToMove");
			}
			if (orderedItemsAfterMove == null)
			{
				throw new ArgumentNullException("orderedItemsAfterMove");
			}

			bool itemOrderChanged = false;

			// if nothing to move copy the original list and return

			if (offset == 0)
			{
				// Even an offset of zero still copies the input, so the output is always filled.
				orderedItemsAfterMove.AddRange(orderedItems);
				return false;
			}

			int newPosition = 0; // index within the after-move array
			int currentIndex = 0;
			int itemCount = orderedItems.Count;
			bool[] indexMoved = new bool[itemCount];

			// temporarily store the items that have to be moved
			T[] itemsToMoveArray = new T[itemCount];
			// temporarily store the items that don't need to be moved
			T[] itemsToStayArray = new T[itemCount];

			int stayingCount = 0;

			// Fill the items to stay in between the items to move until 'offset' many
			// items have been put into the after-move array to move items left (which might
			// fill there)
			// Note that the item to move to index 0 is within the 'offset' range

			for (; currentIndex <= newPosition + offset && currentIndex < itemCount; currentIndex++)
			{
				T item = orderedItems[currentIndex];

				if (itemsToMove.Contains(item))
				{
					itemsToMoveArray[newPosition] = item;
					indexMoved[newPosition] = true;
					// A selected item already at the front with nowhere to go leaves its position
					// equal to its index. If every item is like this, the list is reported as
					// unchanged.
					itemOrderChanged |= (currentIndex != newPosition);
					newPosition++;
				}
				else
				{
					itemsToStayArray[stayingCount] = item;
					stayingCount++;
				}
			}

			// Right now, the after-move array is filled up to the item that has to be moved
			// forth by the user. Beyond this index we need to add further items to move
			// until no more items can be moved due to hitting the fixed item types in
			// the list. Before we add the remaining items to move, we have to move the
			// indices to account for the fact that the skipping of items to stay is limited up to
			// the 'offset'-th index in the after-move array.
			newPosition = (int)(currentIndex - offset);

			// As in the enumerator, selected items in this phase land exactly offset slots
			// earlier.
			for (; currentIndex < itemCount; currentIndex++)
			{
				T item = orderedItems[currentIndex];

				if (itemsToMove.Contains(item))
				{
					itemsToMoveArray[newPosition] = item;
					indexMoved[newPosition] = true;
					itemOrderChanged |= (currentIndex != newPosition);
				}
				else
				{
					itemsToStayArray[stayingCount] = item;
					stayingCount++;
				}

				newPosition++;
			}

			if (itemOrderChanged)
			{
				// complete the after-move array with items to stay
				int stayIndex = 0;
				for (int i = 0; i < itemCount; i++)
				{
					if (!indexMoved[i])
					{
						itemsToMoveArray[i] = itemsToStayArray[stayIndex];
						stayIndex++;
					}
				}

				orderedItemsAfterMove.AddRange(itemsToMoveArray);

				return true;
			}
			else
			{
				// When nothing moved, the original order is copied as is and the rebuilt arrays
				// are dropped.
				orderedItemsAfterMove.AddRange(orderedItems);

				return false;
			}
		}

		/// <summary>
		/// Attempts to moves specific items to a new ordering index. Duplicates must not be included.
		/// Does nothing if there are no items to move.
		/// </summary>
		/// <param name="orderedItems">Full list of items to reposition.</param>
		/// <param name="itemsToMove">The items within the orderedItems list to be moved within the order.
		/// Elements that are not included will not be moved.</param>
		/// <param name="offset">The delta by which the selected items should be shifted within
		/// the order of the inList. If this location is off an end of the order, the closest
		/// possible index will be used instead.</param>
		/// <param name="orderedItemsAfterMove">The result.</param>
		/// <returns>True if the list order was affected, false otherwise.</returns>
		public static bool MoveItemsRight<T>(List<T> orderedItems, ISet<T> itemsToMove, uint offset, List<T> orderedItemsAfterMove)
		{
			if (orderedItems == null)
			{
				throw new ArgumentNullException("orderedItems");
			}
			if (itemsToMove == null)
			{
				throw new ArgumentNullException("itemsToMove");
			}
			if (orderedItemsAfterMove == null)
			{
				throw new ArgumentNullException("orderedItemsAfterMove");
			}

			bool itemOrderChanged = false;

			// if nothing to move copy the original list and return

			if (offset == 0)
			{
				orderedItemsAfterMove.AddRange(orderedItems);
				return false;
			}

			// Indices are mirrored through lastIndex so the left-move logic can be reused for
			// moving right.
			int lastIndex = orderedItems.Count - 1;
			int newPosition = 0; // index within the after-move array
			int currentIndex = 0;
			int itemCount = orderedItems.Count;
			bool[] indexMoved = new bool[itemCount];

			// temporarily store the items that have to be moved
			T[] itemsToMoveArray = new T[itemCount];
			// temporarily store the items that don't need to be moved
			T[] itemsToStayArray = new T[itemCount];

			int stayingCount = 0;

			// Fill the items to stay in between the items to move until 'offset' many
			// items have been put into the after-move array to move items right (which might
			// fill there).
			// Note that the item to move to last index is within the 'offset' range.

			for (;
				currentIndex <= newPosition + offset && currentIndex < itemCount;
				currentIndex++)
			{
				T item = orderedItems[lastIndex - currentIndex];

				if (itemsToMove.Contains(item))
				{
					itemsToMoveArray[lastIndex - newPosition] = item;
					indexMoved[newPosition] = true;
					// currentIndex and newPosition both count from the end, so this comparison
					// still detects a real change of position.
					itemOrderChanged |= (currentIndex != newPosition);
					newPosition++;
				}
				else
				{
					itemsToStayArray[stayingCount] = item;
					stayingCount++;
				}
			}

			// Right now, the after-move array is filled up to the item that has to be moved
			// foward by the user. Beyond this index we need to add further items to move
			// until no more items can be moved due to hitting the fixed item types in
			// the list. Before we add the remaining items to move, we have to move the
			// indices to account for the fact that the skipping of items to stay is limited up to
			// the 'offset'-th index in the after-move array.

			newPosition = (int)(currentIndex - offset);

			for (; currentIndex < itemCount; currentIndex++)
			{
				T item = orderedItems[lastIndex - currentIndex];

				if (itemsToMove.Contains(item))
				{
					itemsToMoveArray[lastIndex - newPosition] = item;
					indexMoved[newPosition] = true;
					itemOrderChanged |= (currentIndex != newPosition);
				}
				else
				{
					itemsToStayArray[stayingCount] = item;
					stayingCount++;
				}

				newPosition++;
			}

			if (itemOrderChanged)
			{
				// complete the after-move array with items to stay
				int stayIndex = 0;
				for (int i = 0; i < itemCount; i++)
				{
					if (!indexMoved[i])
					{
						// The mirrored write fills the free slots from the end, which keeps the
						// staying items in their original order.
						itemsToMoveArray[lastIndex - i] = itemsToStayArray[stayIndex];
						stayIndex++;
					}
				}

				orderedItemsAfterMove.AddRange(itemsToMoveArray);

				return true;
			}
			else
			{
				orderedItemsAfterMove.AddRange(orderedItems);

				return false;
			}
		}

		#endregion
	}
}
