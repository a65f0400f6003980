/*
 * Classifies keys into added, updated and removed sets as changes arrive, so each key sits in at
 * most one set. Add of a removed key turns it into an update, Update is ignored for keys already
 * added or removed, and Remove moves a key out of either other set into removed. Example:
 * Remove(k) then Add(k) leaves only updated {k}.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZALRIVO.Common.Events
{
	public class AddedUpdatedRemovedAccumulator<TKey>
	{
		private readonly HashSet<TKey> added;
		private readonly HashSet<TKey> updated;
		private readonly HashSet<TKey> removed;

		public ICollection<TKey> Added => added;
		public ICollection<TKey> Updated => updated;
		public ICollection<TKey> Removed => removed;

		public AddedUpdatedRemovedAccumulator(IEqualityComparer<TKey> keyEqualityComparer)
		{
			// A null comparer makes HashSet use the default equality of TKey.
			added = new HashSet<TKey>(keyEqualityComparer);
			updated = new HashSet<TKey>(keyEqualityComparer);
			removed = new HashSet<TKey>(keyEqualityComparer);
		}

		public void Add(TKey key)
		{
			if (updated.Contains(key))
			{
				// Nothing to do here
			}
			else if (removed.Remove(key))
			{
				updated.Add(key);
			}
			else
			{
				added.Add(key);
			}
		}

		public void Update(TKey key)
		{
			if (added.Contains(key))
			{
				// Nothing to do here
			}
			else if (removed.Contains(key))
			{
				// Nothing to do here
			}
			else
			{
				updated.Add(key);
			}
		}

		public void Remove(TKey key)
		{
			// A key added and then removed ends in the removed set, as does a previously updated
			// key; every branch records the removal.
			if (added.Remove(key))
			{
				removed.Add(key);
			}
			else if (updated.Remove(key))
			{
				removed.Add(key);
			}
			else 
			{
				removed.Add(key);
			}
		}

		public void Remove(IEnumerable<TKey> nodeKeys)
		{
			foreach (var nodeKey in nodeKeys)
			{
				Remove(nodeKey);
			}
		}

		public void Clear()
		{
			added.Clear();
			updated.Clear();
			removed.Clear();
		}
	}
}
