/*
 * Keeps the net effect of a series of additions and removals in two sets, so that opposite changes
 * to the same object cancel out. Within one OnAddedRemoved call, removals are applied before
 * additions. Example: after added {A}, a call with removed {A, B} leaves Added empty and Removed
 * {B}; a later call with added {B} empties Removed, and Empty becomes true.
 */
using System.Collections.Generic;

using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Events
{
	public class AddedRemovedObjectCounter<TObject>
	{
		public HashSet<TObject> AddedObjects { get; private set; }
		public HashSet<TObject> RemovedObjects { get; private set; }

		public AddedRemovedObjectCounter(IEqualityComparer<TObject> objectEqualityComparer)
		{
			// A null comparer falls back to the default equality of TObject; both sets share it.
			objectEqualityComparer = objectEqualityComparer ?? EqualityComparer<TObject>.Default;
			AddedObjects = new HashSet<TObject>(objectEqualityComparer);
			RemovedObjects = new HashSet<TObject>(objectEqualityComparer);
		}

		public bool Empty => AddedObjects.Count == 0 && RemovedObjects.Count == 0;

		public void OnAddedRemoved(IEnumerable<TObject> addedObjects, IEnumerable<TObject> removedObjects)
		{
			if (removedObjects != null)
			{
				// When nothing is pending as added, no removal can cancel one, so the lookups are
				// skipped.
				if (AddedObjects.Count > 0)
				{
					foreach (var removed in removedObjects)
					{
						if (!AddedObjects.Remove(removed))
						{
							RemovedObjects.Add(removed);
						}
					}
				}
				else
				{
					foreach (var removed in removedObjects)
					{
						RemovedObjects.Add(removed);
					}
				}
			}
			if (addedObjects != null)
			{
				// Mirrors the removal branch: an addition first tries to cancel a pending removal.
				if (RemovedObjects.Count > 0)
				{
					foreach (var added in addedObjects)
					{
						if (!RemovedObjects.Remove(added))
						{
							AddedObjects.Add(added);
						}
					}
				}
				else
				{
					foreach (var added in addedObjects)
					{
						AddedObjects.Add(added);
					}
				}
			}
		}

		public void Clear()
		{
			AddedObjects.Clear();
			RemovedObjects.Clear();
		}

	}
}
