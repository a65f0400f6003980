using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Events {
	/// <summary>
	/// An implementation of an <see cref="AbstractEventAccumulator"/> which
	/// accumulates added and removed items and sends out an event containing
	/// those.
	/// </summary>
	/// <remarks>
	/// Immutability vs `syncing`:
	/// By returning new Lists on each <see cref="AddedRemoved"/> event,
	/// we allow modules that are triggered by these events to store
	/// the received <see cref="IEnumerable"/>, since it's immutable.
	/// 
	/// If later, it becomes a performance issue that events are always
	/// recreated even if no observer initially stores them, we could write
	/// a specialised accumulator for that case. For now, it seems to be
	/// the cleaner design.
	/// </remarks>
	public abstract class AbstractAddedRemovedEventAccumulator<TItem, TEventInfo> :
		AbstractEventAccumulator
		where TEventInfo : AddedRemovedEventInfo<TItem>
	{
		/// <summary>
		/// Items that were already added while accumulation was turned on.
		///
		/// Reset when the event is emitted.
		/// </summary>
		private HashSet<TItem> added;

		/// <summary>
		/// Items that were already removed while accumulation was turned on.
		///
		/// Reset when the event is emitted.
		/// </summary>
		private HashSet<TItem> removed;

		/// <summary>
		/// Not used by the event below, which takes EventHandler instead.
		/// </summary>
		public delegate void AddedRemovedHandler(TEventInfo eventInfo);

		public event EventHandler<AddedRemovedEventArgs<TItem, TEventInfo>> AddedRemoved;

		protected abstract TEventInfo CreateEventInfo(HashSet<TItem> addedItems, HashSet<TItem> removedItems);

		/// <summary>
		/// Immediately generate an <see cref="AddedRemoved"/> event (if some observers are wired).
		/// The caller must ensure that no event accumulation is currently happening.
		/// </summary>
		protected void EmitAddedRemoved(HashSet<TItem> addedItems, HashSet<TItem> removedItems) {
			// Emits nothing while accumulation is active or when no handler is wired; the given
			// sets are then simply discarded.
			if (Depth == 0 && AddedRemoved != null) {
				var eventInfo = CreateEventInfo(addedItems, removedItems);
				AddedRemoved(Sender, new AddedRemovedEventArgs<TItem, TEventInfo>(eventInfo));
			}
		}

		/// <summary>
		/// Both sets share one comparer so that an item removed after being added cancels out under
		/// the same equality.
		/// </summary>
		protected AbstractAddedRemovedEventAccumulator(object sender, IEqualityComparer<TItem> equalityComparer = null) : base(sender) {
			equalityComparer = equalityComparer ?? EqualityComparer<TItem>.Default;
			added = new HashSet<TItem>(equalityComparer);
			removed = new HashSet<TItem>(equalityComparer);
		}

		public void OnAddedRemoved(IEnumerable<TItem> addedItems, IEnumerable<TItem> removedItems) {
			// While accumulating, an add followed by a remove of an equal item cancels out, so
			// only the net change is reported.
			if (Depth > 0) {
				if (removedItems != null) {
					// With nothing added yet there is nothing to cancel, so the per-item Remove
					// attempt is skipped.
					if (added.Count > 0) {
						foreach (var item in removedItems) {
							// For each removed item, if it was previously added, just remove it from 'added',
							// otherwise really add it to 'removed'
							if (!added.Remove(item)) {
								removed.Add(item);
							}
						}
					}
					else {
						foreach (var item in removedItems) {
							removed.Add(item);
						}
					}
				}

				// Removals are applied before additions; an item present in both arguments ends up
				// as added, or cancels an earlier pending removal.
				if (addedItems != null) {
					if (removed.Count > 0) {
						foreach (var item in addedItems) {
							// For each added item, if it was previously removed, just remove it from 'removed',
							// otherwise really add it to 'added'
							if (!removed.Remove(item)) {
								added.Add(item);
							}
						}
					}
					else {
						foreach (var item in addedItems) {
							added.Add(item);
						}
					}
				}
			}
			else {
				// When immediate, the event args must take a copy, to guarantee immutability
				EmitAddedRemoved(
					addedItems != null ? new HashSet<TItem>(addedItems) : null,
					removedItems != null ? new HashSet<TItem>(removedItems) : null);
			}
		}

		/// <summary>
		/// Example: OnRemoved(x) then OnAdded(x) inside one batch leaves both sets without x, so no
		/// event mentions it.
		/// </summary>
		public void OnAdded(TItem item) {
			if (Depth > 0) {
				// Remove it if it should be removed, add it if not - either way, it's the resulting
				// action that matters for eventual optimisations.
				if (!removed.Remove(item)) {
					added.Add(item);
				}
			}
			else {
				// No need to copy, since both collections are new and only temporarily used
				EmitAddedRemoved(new HashSet<TItem>{ item }, null);
			}
		}

		/// <summary>
		/// A null items argument throws here, unlike OnAddedRemoved which accepts null.
		/// </summary>
		public void OnAdded(IEnumerable<TItem> items) {
			if (Depth > 0) {
				if (removed.Count > 0) {
					foreach (var item in items) {
						// See OnAdded(TItem) for an explanation
						if (!removed.Remove(item)) {
							added.Add(item);
						}
					}
				}
				else {
					foreach (var item in items) {
						added.Add(item);
					}
				}
			}
			else {
				// No need to copy, since both collections are new and only temporarily used
				EmitAddedRemoved(new HashSet<TItem>(items), null);
			}
		}

		public void OnRemoved(TItem item) {
			if (Depth > 0) {
				// Remove it if it should be removed, add it if not - either way, it's the resulting
				// action that matters for eventual optimisations.
				if (!added.Remove(item)) {
					removed.Add(item);
				}
			}
			else {
				// No need to copy, since both collections are new and only temporarily used
				EmitAddedRemoved(null, new HashSet<TItem>{ item });
			}
		}

		/// <summary>
		/// Mirrors OnAdded(IEnumerable): a pending addition is cancelled rather than recorded as
		/// removed.
		/// </summary>
		public void OnRemoved(IEnumerable<TItem> items) {
			if (Depth > 0) {
				if (added.Count > 0) {
					foreach (var item in items) {
						// See OnAdded(TItem) for an explanation
						if (!added.Remove(item)) {
							removed.Add(item);
						}
					}
				}
				else {
					foreach (var item in items) {
						removed.Add(item);
					}
				}
			}
			else {
				// No need to copy, since both collections are new and only temporarily used
				EmitAddedRemoved(null, new HashSet<TItem>(items));
			}
		}

		/// <summary>
		/// Pending items are kept, not cleared, when no handler is wired, so they carry over into
		/// the next batch.
		/// </summary>
		protected override void EmitEvents() {
			if (AddedRemoved != null) {
				var added = this.added;
				var removed = this.removed;

				// Fresh sets are installed before raising the event, so handlers that store or
				// re-enter see the emitted sets unchanged.
				this.added = new HashSet<TItem>(added.Comparer);
				this.removed = new HashSet<TItem>(removed.Comparer);

				// Only emit the event if there's some content
				if (added.Count + removed.Count > 0) {
					var eventInfo = CreateEventInfo(added, removed);
					AddedRemoved(Sender, new AddedRemovedEventArgs<TItem, TEventInfo>(eventInfo));
				}
			}
		}

		/// <summary>
		/// Drops pending items without raising an event.
		/// </summary>
		public override void ClearEvents() {
			added.Clear();
			removed.Clear();
		}
	}
}
