/*
 * Concrete added/removed accumulator that passes a null sender to the base, so its events carry no
 * sender, and turns each pair of item sets directly into a plain event info.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Events {
	public class AddedRemovedEventAccumulator<TItem> :
		AbstractAddedRemovedEventAccumulator<TItem, AddedRemovedEventInfo<TItem>>
	{
		public AddedRemovedEventAccumulator(IEqualityComparer<TItem> equalityComparer = null) :
			base(null, equalityComparer)
		{ }

		protected override AddedRemovedEventInfo<TItem> CreateEventInfo(HashSet<TItem> addedItems, HashSet<TItem> removedItems) {
			return new AddedRemovedEventInfo<TItem>(addedItems, removedItems);
		}
	}
}
