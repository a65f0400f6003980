/*
 * Holds event data in two shapes: keyed changes as three dictionaries stored by reference, and
 * plain object changes that extend AddedRemovedEventArgs with an updated collection. In both, a
 * category given as null stays null.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Events
{
	public class AddedUpdatedRemovedEventArgs<TKey,TValue> : EventArgs
	{
		public readonly IDictionary<TKey, TValue> Added;
		public readonly IDictionary<TKey, TValue> Updated;
		public readonly IDictionary<TKey, TValue> Removed;

		public AddedUpdatedRemovedEventArgs(IDictionary<TKey, TValue> added, 
			IDictionary<TKey, TValue> updated, IDictionary<TKey, TValue> removed)
		{
			Added = added;
			Updated = updated;
			Removed = removed;
		}
	}

	public class AddedUpdatedRemovedEventArgs<T> : AddedRemovedEventArgs<T>
	{
		public readonly ICollection<T> UpdatedObjects;

		public AddedUpdatedRemovedEventArgs(IEnumerable<T> addedObjects, IEnumerable<T> updatedObjects, IEnumerable<T> removedObjects) : base(addedObjects, removedObjects)
		{
			// Converted by TypeHelpers.ToCollection like the added and removed objects of the base
			// class; null stays null.
			if (updatedObjects != null) UpdatedObjects = TypeHelpers.ToCollection(updatedObjects);
		}
	}
}
