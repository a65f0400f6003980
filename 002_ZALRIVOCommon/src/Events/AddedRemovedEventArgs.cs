/*
 * Event data holding added and removed objects as collections built by TypeHelpers.ToCollection; a
 * null input leaves its field null, so handlers must check each field before use.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Events
{
	public class AddedRemovedEventArgs<T> : EventArgs
	{
		public readonly ICollection<T> AddedObjects;
		public readonly ICollection<T> RemovedObjects;

		public AddedRemovedEventArgs(IEnumerable<T> addedObjects,IEnumerable<T> removedObjects)
		{
			if (addedObjects!=null) AddedObjects = TypeHelpers.ToCollection(addedObjects);
			if (removedObjects != null) RemovedObjects = TypeHelpers.ToCollection(removedObjects);
		}
	}
}
