using System.Collections.Generic;
using ZALRIVO.Common.Events;

namespace ZALRIVO.Common.Collections
{
	/// <summary>
	/// Represents the addition or removal of items from a collection and the selection of a primary item.
	/// </summary>
	/// <typeparam name="TItem">The item type.</typeparam>
	public class SelectionAddedRemovedEventInfo<TItem> : AddedRemovedEventInfo<TItem>
	{
		/// <summary>
		/// Never null after construction, since each constructor falls back to the default
		/// comparer.
		/// </summary>
		readonly IEqualityComparer<TItem> itemEqualityComparer;

		/// <summary>
		/// Returns true if the primary selection in the list has changed.
		/// </summary>
		public bool PrimarySelectionChanged
		{
			get
			{
				// Changing between set and unset counts as a change even when the stored values
				// are equal.
				if (OldPrimarySelection.HasValue != NewPrimarySelection.HasValue)
				{
					return true;
				}
				else if (NewPrimarySelection.HasValue)
				{
					// Values are compared only when both sides are set, using the comparer given
					// to the constructor and not PrimarySelection.Equals.
					return itemEqualityComparer.Equals(OldPrimarySelection.Value, NewPrimarySelection.Value) == false;
				}
				return false;
			}
		}

		/// <summary>
		/// The old primary selection.
		/// </summary>
		public PrimarySelection<TItem> OldPrimarySelection { get; private set; }

		/// <summary>
		/// The new primary selection.
		/// </summary>
		public PrimarySelection<TItem> NewPrimarySelection { get; private set; }

		/// <summary>
		/// Initializes a new instance of the SelectionAddedRemovedEventInfo class. This constructor uses a default <see cref="EqualityComparer"/> for
		/// use when comparing the old and new primary selections to determine whether the primary selection has changed.
		/// </summary>
		/// <param name="addedItems">Any items that were added.</param>
		/// <param name="removedItems">Any items that were removed.</param>
		public SelectionAddedRemovedEventInfo(HashSet<TItem> addedItems, HashSet<TItem> removedItems)
			: this(addedItems, removedItems, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SelectionAddedRemovedEventInfo class.
		/// </summary>
		/// <param name="addedItems">Any items that were added.</param>
		/// <param name="removedItems">Any items that were removed.</param>
		/// <param name="itemEqualityComparer">To use when comparing the old and new primary selections to determine whether the primary selection has changed.</param>
		public SelectionAddedRemovedEventInfo(HashSet<TItem> addedItems, HashSet<TItem> removedItems, IEqualityComparer<TItem> itemEqualityComparer)
			: base(addedItems, removedItems)
		{
			// Without explicit selections both default to Empty, so PrimarySelectionChanged
			// reports false.
			this.itemEqualityComparer = itemEqualityComparer ?? EqualityComparer<TItem>.Default;
		}

		/// <summary>
		/// Initializes a new instance of the SelectionAddedRemovedEventInfo class. If no comparer is given, a default <see cref="EqualityComparer"/> is used
		/// when comparing the old and new primary selections to determine whether the primary selection has changed.
		/// </summary>
		/// <param name="addedItems">Any items that were added.</param>
		/// <param name="removedItems">Any items that were removed.</param>
		/// <param name="oldPrimarySelection">The old primary selection.</param>
		/// <param name="newPrimarySelection">The new primary selection.</param>
		/// <param name="itemEqualityComparer">To use when comparing the old and new primary selections to determine whether the primary selection has changed.</param>
		public SelectionAddedRemovedEventInfo(HashSet<TItem> addedItems, HashSet<TItem> removedItems, PrimarySelection<TItem> oldPrimarySelection, PrimarySelection<TItem> newPrimarySelection, IEqualityComparer<TItem> itemEqualityComparer = null)
			: base(addedItems, removedItems)
		{
			this.itemEqualityComparer = itemEqualityComparer ?? EqualityComparer<TItem>.Default;
			OldPrimarySelection = oldPrimarySelection;
			NewPrimarySelection = newPrimarySelection;
		}
	}

	/// <summary>
	/// Accumulates changes to a collection so that a consumer of the changes can be presented with a single event typically after each logical group of changes.
	/// </summary>
	/// <typeparam name="TItem">The item type.</typeparam>
	public class SelectionAddedRemovedEventAccumulator<TItem> : AbstractAddedRemovedEventAccumulator<TItem, SelectionAddedRemovedEventInfo<TItem>>
	{
		bool primarySelectionHasChanged;
		PrimarySelection<TItem> oldPrimarySelection;
		PrimarySelection<TItem> newPrimarySelection;

		/// <summary>
		/// Called whenever the primary selection within the monitored collection changes.
		/// </summary>
		/// <param name="oldPrimarySelection">The old primary selection.</param>
		/// <param name="newPrimarySelection">The new primary selection.</param>
		public void OnPrimarySelectionChanged(PrimarySelection<TItem> oldPrimarySelection, PrimarySelection<TItem> newPrimarySelection)
		{
			// Only the first old selection in a batch is kept, while the new one is overwritten on
			// every call. Example: a change from A to B and then from B to C gives A as old and C
			// as new. A change from A to B and back to A gives A and A, which
			// PrimarySelectionChanged reports as unchanged.
			if (primarySelectionHasChanged == false)
			{
				primarySelectionHasChanged = true;
				this.oldPrimarySelection = oldPrimarySelection;
			}
			this.newPrimarySelection = newPrimarySelection;
		}

		/// <summary>
		/// Creates the event info for the accumulated changes, including any primary selection change.
		/// </summary>
		/// <returns>Returns a new instance of SelectionAddedRemovedEventInfo.</returns>
		protected override sealed SelectionAddedRemovedEventInfo<TItem> CreateEventInfo(HashSet<TItem> addedItems, HashSet<TItem> removedItems)
		{
			// The event carries selections only if a change was recorded. Otherwise both default
			// to Empty and report no change.
			if (primarySelectionHasChanged)
			{
				primarySelectionHasChanged = false;
				// The accumulator's equality comparer is not passed here, so the event info
				// compares selections with the item type's default comparer.
				return new SelectionAddedRemovedEventInfo<TItem>(addedItems, removedItems, oldPrimarySelection, newPrimarySelection);
			}
			else
			{
				// primarySelectionHasChanged is cleared once a change is reported, so a recorded
				// change appears in one event only.
				return new SelectionAddedRemovedEventInfo<TItem>(addedItems, removedItems);
			}
		}

		/// <summary>
		/// Initializes a new instance of the SelectionAddedRemovedEventAccumulator class.
		/// </summary>
		/// <param name="sender">The object that is instantiating this event accumulator.</param>
		public SelectionAddedRemovedEventAccumulator(object sender)
			: this(sender, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the SelectionAddedRemovedEventAccumulator class with a given type of equality comparer for item comparisons.
		/// </summary>
		/// <param name="sender">The object that is instantiating this event accumulator.</param>
		/// <param name="equalityComparer">The equality comparer to use for item comparison. If this is null the item type's default comparer will be used.</param>
		public SelectionAddedRemovedEventAccumulator(object sender, IEqualityComparer<TItem> equalityComparer)
			: base(sender, equalityComparer)
		{
		}
	}

	/// <summary>
	/// Event data for a change of the primary selection.
	/// </summary>
	/// <typeparam name="TItem">The item type.</typeparam>
	public class PrimarySelectionChangedEventArgs<TItem> : System.EventArgs
	{
		/// <summary>
		/// The old primary selection.
		/// </summary>
		public PrimarySelection<TItem> OldPrimarySelection { get; private set; }

		/// <summary>
		/// The new primary selection.
		/// </summary>
		public PrimarySelection<TItem> NewPrimarySelection { get; private set; }

		/// <summary>
		/// Initializes a new instance of the PrimarySelectionChangedEventArgs class.
		/// </summary>
		public PrimarySelectionChangedEventArgs(PrimarySelection<TItem> oldPrimarySelection, PrimarySelection<TItem> newPrimarySelection)
		{
			OldPrimarySelection = oldPrimarySelection;
			NewPrimarySelection = newPrimarySelection;
		}
	}
}
