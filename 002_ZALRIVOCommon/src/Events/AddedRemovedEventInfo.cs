/*
 * Holds the added and removed sets of one event and gives them out only as lazy item sequences,
 * never as the sets themselves.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Events {
	public class AddedRemovedEventInfo<TItem> {
		readonly HashSet<TItem> addedItems;
		readonly HashSet<TItem> removedItems;

		public AddedRemovedEventInfo(HashSet<TItem> addedItems, HashSet<TItem> removedItems) {
			this.addedItems = addedItems;
			this.removedItems = removedItems;
		}

		/// <summary>
		/// A null set yields an empty sequence instead of throwing, so receivers need no null
		/// checks; items are read when enumerated, not when the info is built.
		/// </summary>
		public IEnumerable<TItem> EnumerateAddedItems() {
			if (addedItems != null) {
				foreach (var item in addedItems) {
					yield return item;
				}
			}
		}
		public IEnumerable<TItem> EnumerateRemovedItems() {
			if (removedItems != null) {
				foreach (var item in removedItems) {
					yield return item;
				}
			}
		}
	}
}
