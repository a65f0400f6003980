/*
 * Raises Modified with added, updated and removed key/value dictionaries. Outside an accumulation
 * block each OnAdded, OnUpdated or OnRemoved call raises the event at once with a one-entry
 * dictionary. Inside a block the calls are merged into three dictionaries, and the outermost
 * EndAccumulation emits them and then clears them. The event args hold these same dictionary
 * objects, so a handler that keeps them past the event must copy them first.
 */
using System;
using System.Collections.Generic;

using ZALRIVO.Common.Events;

namespace ZALRIVO.Common.Events
{
	public class AddedUpdatedRemovedEventAccumulator<TKey,TValue> : AbstractEventAccumulator
	{
		private readonly Dictionary<TKey, TValue> addedValues, updatedValues, removedValues;

		public event EventHandler<AddedUpdatedRemovedEventArgs<TKey, TValue>> Modified;

		public AddedUpdatedRemovedEventAccumulator(object sender,IEqualityComparer<TKey> equalityComparer) : base(sender)
		{
			// A null comparer falls back to the default equality of TKey, shared by all three
			// dictionaries.
			equalityComparer = equalityComparer??EqualityComparer<TKey>.Default;
			addedValues = new Dictionary<TKey, TValue>(equalityComparer);
			updatedValues = new Dictionary<TKey, TValue>(equalityComparer);
			removedValues = new Dictionary<TKey, TValue>(equalityComparer);
		}

		/// <summary>
		/// Raises the event at once whatever the depth; empty categories are passed as null.
		/// </summary>
		public void EmitModified(IDictionary<TKey, TValue> added, IDictionary<TKey, TValue> updated, IDictionary<TKey, TValue> removed)
		{
			Modified?.Invoke(Sender,new AddedUpdatedRemovedEventArgs<TKey, TValue>(added,updated,removed));
		}

		public void OnAdded(TKey key, TValue value)
		{
			if (Depth > 0)
			{
				// Adding a key twice, or after updating it, in one block is rejected with
				// ArgumentException.
				if (addedValues.ContainsKey(key)) throw new ArgumentException("OnAdded(): an item with the specified key was already added");
				if (updatedValues.ContainsKey(key)) throw new ArgumentException("OnAdded(): an item with the specified key was previously updated");
				// Remove followed by Add within a block is reported as an update carrying the new
				// value.
				if (removedValues.ContainsKey(key))
				{
					removedValues.Remove(key);
					updatedValues.Add(key,value);
				}
				else
				{
					addedValues.Add(key, value);
				}
			}
			else
			{
				EmitModified(new Dictionary<TKey, TValue>
				{
					{ key, value }
				}, null, null);
			}
		}

		public void OnUpdated(TKey key, TValue value)
		{
			if (Depth > 0)
			{
				// Updating a key added in this block only replaces the value that will be reported
				// as added.
				if (addedValues.ContainsKey(key))
				{
					addedValues[key] = value;
				}
				else if (removedValues.ContainsKey(key))
				{
					// Updating a key removed in this block is rejected.
					throw new ArgumentException("OnUpdated(): an item with the specified key was previously removed");
				}
				else if (updatedValues.ContainsKey(key))
				{
					updatedValues[key] = value;
				}
				else
				{
					updatedValues.Add(key, value);
				}
			}
			else
			{
				EmitModified(null, new Dictionary<TKey, TValue>
				{
					{ key, value }
				}, null);
			}
		}

		public void OnRemoved(TKey key, TValue value)
		{
			if (Depth > 0)
			{
				// A second removal of the same key in one block is rejected; an earlier add or
				// update is dropped and the removal is recorded with the value given here.
				if (removedValues.ContainsKey(key)) throw new ArgumentException("OnRemoved(): an item with the specified key was already removed");
				if (addedValues.ContainsKey(key))
				{
					addedValues.Remove(key);
					removedValues.Add(key,value);
				}
				else if (updatedValues.ContainsKey(key))
				{
					updatedValues.Remove(key);
					removedValues.Add(key, value);
				}
				else
				{
					removedValues.Add(key, value);
				}
			}
			else
			{
				EmitModified(null, null, new Dictionary<TKey, TValue>
				{
					{ key, value }
				});
			}
		}

		protected override void EmitEvents()
		{
			// Empty dictionaries are replaced by null, so handlers see only the categories that
			// changed.
			Modified?.Invoke(Sender, new AddedUpdatedRemovedEventArgs<TKey, TValue>(addedValues.Count>0?addedValues:null, updatedValues.Count>0?updatedValues:null, removedValues.Count>0?removedValues:null));
		}

		public override void ClearEvents()
		{
			addedValues.Clear();
			updatedValues.Clear();
			removedValues.Clear();
		}
	}
}
