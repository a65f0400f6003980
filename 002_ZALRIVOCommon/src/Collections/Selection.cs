using System;
using System.Collections;
using System.Collections.Generic;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Helpers;

namespace ZALRIVO.Common.Collections
{
	/// <summary>
	/// Tracks a set of selected items plus one primary item. selectedItems holds membership;
	/// orderedItems keeps insertion order so the most recently added item can become primary. Add
	/// and Remove changes are batched through the accumulator, which raises Modified and
	/// PrimarySelectionChanged once the outermost accumulation ends.
	/// </summary>
	public class Selection<TItem> : IEnumerable<TItem>
	{
		/// <summary>
		/// Returns true with an item that should be selected when the selection would otherwise
		/// become empty.
		/// </summary>
		public delegate bool GetDefaultSelectionHandler(out TItem item);
		
		// Thread "unsafe".
		private readonly HashSet<TItem> selectedItems;
		private readonly IEqualityComparer<TItem> itemEqualityComparer;

		/// <summary>
		/// This is an ordered list of the selected items.
		/// Used to find the last selected item when an item is either removed.
		/// </summary>
		private readonly List<TItem> orderedItems;

		private ExtendedSelectionMode extendedMode;
		private SelectionMode mode;

		/// <summary>
		/// Consulted in OnModified only when the selection empties and CanBeEmpty is not set; if it
		/// is null or returns false, the selection stays empty.
		/// </summary>
		public GetDefaultSelectionHandler GetDefaultSelectionFunction { get; set; }

		public ExtendedSelectionMode ExtendedMode
		{
			get { return extendedMode; }
			set
			{
				// Assigning the same value skips OnModeChanged, so repeated assignment never trims
				// or clears the selection.
				if (value == extendedMode) return;
				extendedMode = value;
				OnModeChanged();
			}
		}

		public SelectionMode Mode
		{
			get { return mode; }
			set
			{
				// Leaving Single or Multiple for any other mode clears the selection in
				// OnModeChanged.
				if (value == mode) return;
				mode = value;
				OnModeChanged();
			}
		}

		/// <summary>
		/// A special selectedItem that can be used to interact with the
		/// rest of the application.
		/// You should set it to default when you Clear out the selection.
		/// </summary>
		private PrimarySelection<TItem> primarySelection;

		/// <summary>
		/// Provides the consumer with range-optimized events that don't
		/// notify delta before + after.
		/// </summary>
		private readonly SelectionAddedRemovedEventAccumulator<TItem> addedRemovedEventAccumulator;

		/// <summary>
		/// Use this instead of subscribing to AddedRemoved.
		/// </summary>
		public event EventHandler<AddedRemovedEventArgs<TItem>> Modified;

		public event EventHandler<PrimarySelectionChangedEventArgs<TItem>> PrimarySelectionChanged;

		public Selection() : this(null)
		{
		}

		public Selection(IEqualityComparer<TItem> itemEqualityComparer)
		{
			// Both selectedItems and all primary-selection comparisons use this comparer, so items
			// equal under it count as one selection.
			this.itemEqualityComparer = itemEqualityComparer ?? EqualityComparer<TItem>.Default;

			selectedItems = new HashSet<TItem>(this.itemEqualityComparer);
			orderedItems = new List<TItem>();
			addedRemovedEventAccumulator = new SelectionAddedRemovedEventAccumulator<TItem>(this);

			// Modified and PrimarySelectionChanged are raised from the accumulator's batched
			// callback, not directly from each mutating method.
			addedRemovedEventAccumulator.AddedRemoved += OnModified;
		}

		public bool GetSingleSelection(out TItem selectedItem)
		{
			// HashSet has no indexer, so the single element is read by taking the first value from
			// enumeration.
			if (Count == 1)
			{
				// Every foreach, puke.
				foreach (TItem tempItem in selectedItems)
				{
					selectedItem = tempItem;
					return true;
				}                
			}

			selectedItem = default (TItem);
			return false;
		}
		
		/// <summary>
		/// Sets the primary item even when it is not in the selection, and raises the event
		/// straight away instead of through the accumulator. It always returns true.
		/// </summary>
		public bool SetPrimarySelection(TItem primarySelectedKey)
		{
			PrimarySelection<TItem> oldPrimarySelection = primarySelection;
			primarySelection = new PrimarySelection<TItem>(true, primarySelectedKey);
			if (!oldPrimarySelection.Equals(this.primarySelection, itemEqualityComparer))
				EmitPrimarySelectionChanged(oldPrimarySelection, this.primarySelection);
			return true;
		}

		public bool GetPrimarySelection(out TItem primarySelectedKey)
		{
			if (primarySelection.HasValue)
			{
				primarySelectedKey = primarySelection.Value;
				return true;
			}

			primarySelectedKey = default(TItem);
			return false;
		}

		/// <summary>
		/// A preferred item is used only when it is currently selected. Otherwise the primary is
		/// kept while it is still selected, and replaced by the first item the hash set enumerates
		/// when it is not.
		/// </summary>
		private void UpdatePrimarySelection(PrimarySelection<TItem> preferredPrimarySelection)
		{
			if (preferredPrimarySelection.HasValue && selectedItems.Contains(preferredPrimarySelection.Value))
			{
				PrimarySelection<TItem> oldPrimarySelection = primarySelection;
				primarySelection = new PrimarySelection<TItem>(true, preferredPrimarySelection.Value);
				if (!primarySelection.Equals(oldPrimarySelection))
					addedRemovedEventAccumulator.OnPrimarySelectionChanged(oldPrimarySelection, this.primarySelection);
				return;
			}

		    // We only need to refresh the primary selection if the selection has changed.
			if (!primarySelection.HasValue || !selectedItems.Contains(primarySelection.Value))
			{
				// Basically, the previous primary selection has doesn't exist
				// anymore because the number of of selected items changed.
				// Reset the primarySelection.
				primarySelection = PrimarySelection<TItem>.Empty;

				// This captures Empty, not the previous primary, so the event below reports Empty
				// as the old value.
				PrimarySelection<TItem> oldPrimarySelection = primarySelection;

				// Get the first item in the selection.
				// If we have one single item (Selection Mode) the primary
				// should be the first and only SelectedItem.
				foreach (TItem firstSelectedItem in selectedItems)
				{
					primarySelection = new PrimarySelection<TItem>(true, firstSelectedItem);
					break;
				}
				if (!primarySelection.Equals(oldPrimarySelection))
					addedRemovedEventAccumulator.OnPrimarySelectionChanged(oldPrimarySelection, this.primarySelection);
			}
		}

		public int Count
		{
			get { return selectedItems.Count; }
		}

		/// <param name="items">IEnumerable to enum and mark as selected</param>
		/// <returns>
		/// Returns false if nothing changed,
		/// true if the selection was changed.
		/// </returns>
		public bool Add(IEnumerable<TItem> items)
		{
			return Add(items, true);
		}

		public bool Add(IEnumerable<TItem> items, bool setAsPrimarySelection)
		{
			bool anySelected = false;
			// Uses the default comparer, not itemEqualityComparer; only items new to the selection
			// are collected.
			var currentlyAdded = new HashSet<TItem>();
			foreach (TItem item in items)
			{
				if (!selectedItems.Contains(item))
				{
					selectedItems.Add(item);
					orderedItems.Add(item);
					currentlyAdded.Add(item);
					anySelected = true;
				}
			}

			// Returns without opening an accumulation, so a call with nothing new raises no
			// events.
			if (!anySelected) return false;

			try
			{
				addedRemovedEventAccumulator.BeginAccumulation();
				addedRemovedEventAccumulator.OnAdded(currentlyAdded);

                if (setAsPrimarySelection)
                {
                    // The primary becomes the last entry of orderedItems, which here is the last
                    // new item in the input order.
                    UpdatePrimarySelectionFromLastSelectedItem();
                }

				return true;
			}
			finally
			{
				addedRemovedEventAccumulator.EndAccumulation();
			}
		}

		/// <summary>
		/// Remove a collection of items from the selection.
		/// </summary>
		/// <param name="items">IEnumerable to enum and mark as unselected</param>
		/// <returns>
		/// If nothing changed, returns false
		/// If the selection was changed, returns true
		/// </returns>
		/// <remarks>
		/// Consider calling SetSelected if you need to modify one item.
		/// Since Selection must accumulate multiple events, it allocates
		/// some resources. SetSelected is optimized not do this.
		/// </remarks>
		public bool Remove(IEnumerable<TItem> items)
		{
			bool anyRemoved = false;
			var removedFromSelectionList = new HashSet<TItem>();
			bool modifiedPrimarySelection = false;
			foreach (TItem item in items)
			{
				if (selectedItems.Remove(item))
				{
					orderedItems.Remove(item);

					removedFromSelectionList.Add(item);

					// Checked before any primary update, and primarySelection is not cleared by
					// the removal, so this still matches a removed primary.
					if (IsPrimarySelection(item))
						modifiedPrimarySelection = true;

					anyRemoved = true;
				}
			}

			// Nothing removed means no event and a false result; items that were never selected
			// are ignored.
			if (!anyRemoved) return false;

			try
			{
				addedRemovedEventAccumulator.BeginAccumulation();
				addedRemovedEventAccumulator.OnRemoved(removedFromSelectionList);
				if (modifiedPrimarySelection)
					UpdatePrimarySelectionFromLastSelectedItem();
				return true;
			}
			finally
			{
				addedRemovedEventAccumulator.EndAccumulation();
			}
		}

		/// <summary>
		/// AddRemove will add and remove items at once.
		/// It is technically a convience method. It uses much more
		/// resources than calling OnAdded or Remove, but less than calling
		/// them consecutively.
		/// </summary>
		/// <param name="itemsToAdd">
		/// IEnumerate of items to add.
		/// Any existing members of the selection will NOT be re-added.
		/// </param>
		/// <param name="itemsToRemove">
		/// IEnumerate of items to remove.
		/// Any non existing members of the selection will NOT be re-removed.
		/// </param>
		public bool AddRemove(IEnumerable<TItem> itemsToAdd, IEnumerable<TItem> itemsToRemove)
		{
			bool anyChanged = false;

			var removedFromSelectionList = new HashSet<TItem>();
			bool modifiedPrimarySelection = false;
			// Removals run before additions, so an item in both lists ends up selected.
			foreach (TItem item in itemsToRemove)
			{
				if (selectedItems.Remove(item))
				{
					orderedItems.Remove(item);

					if (IsPrimarySelection(item))
						modifiedPrimarySelection = true;

					removedFromSelectionList.Add(item);
					anyChanged = true;
				}
			}

			var addedToSelectionList = new HashSet<TItem>();
			foreach (TItem itemToAdd in itemsToAdd)
			{
				if (!selectedItems.Contains(itemToAdd))
				{
					selectedItems.Add(itemToAdd);
					orderedItems.Add(itemToAdd);

					addedToSelectionList.Add(itemToAdd);
					anyChanged = true;
				}
			}

			if (!anyChanged) return false;

		    try
		    {
		        addedRemovedEventAccumulator.BeginAccumulation();
		        addedRemovedEventAccumulator.OnAdded(addedToSelectionList);
		        addedRemovedEventAccumulator.OnRemoved(removedFromSelectionList);

		        if (modifiedPrimarySelection)
		            UpdatePrimarySelectionFromLastSelectedItem();

                // Runs after the last-item update so that if the primary is no longer selected it
                // falls back to an arbitrary selected item.
                UpdatePrimarySelection(primarySelection);
                
		        return true;
		    }
		    finally
		    {
		        addedRemovedEventAccumulator.EndAccumulation();
		    }
		}

		/// <summary>
		/// Same as add remove without the overhead of needing to
		/// pick a primary selection from scratch.
		/// </summary>
		/// <param name="preferredPrimarySelection">What would you like as the primary selection?</param>
		public bool AddRemove(IEnumerable<TItem> itemsToAdd, IEnumerable<TItem> itemsToRemove,
			PrimarySelection<TItem> preferredPrimarySelection)
		{
			bool anyChanged = false;

			var removedFromSelectionList = new HashSet<TItem>();

			foreach (TItem item in itemsToRemove)
			{
				if (selectedItems.Remove(item))
				{
					orderedItems.Remove(item);

					// The result is discarded. The primary is settled by UpdatePrimarySelection
					// below, using the preferred value.
					IsPrimarySelection(item);

					removedFromSelectionList.Add(item);
					anyChanged = true;
				}
			}

			var addedToSelectionList = new HashSet<TItem>();
			foreach (TItem itemToAdd in itemsToAdd)
			{
				if (!selectedItems.Contains(itemToAdd))
				{
					// Unlike the other overload, added items are not appended to orderedItems.
					selectedItems.Add(itemToAdd);

					addedToSelectionList.Add(itemToAdd);
					anyChanged = true;
				}
			}

			if (!anyChanged) return false;

			try
			{
				addedRemovedEventAccumulator.BeginAccumulation();
				addedRemovedEventAccumulator.OnAdded(addedToSelectionList);
				addedRemovedEventAccumulator.OnRemoved(removedFromSelectionList);

			    // The preferred item wins only if it is selected after the removals and additions
			    // above.
			    UpdatePrimarySelection(preferredPrimarySelection);

				return true;
			}
			finally
			{
				addedRemovedEventAccumulator.EndAccumulation();
			}
		}
		
		/// <summary>
		/// Determines whether this instance is the same instance as the primarySelection.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if the specified item is primary selection; otherwise, <c>false</c>.
		/// </returns>
		public bool IsPrimarySelection(TItem item)
		{
			return primarySelection.HasValue && itemEqualityComparer.Equals(item, primarySelection.Value);
		}

		public bool Toggle(TItem item)
		{
			return Toggle(item, true);
		}

		/// <param name="setAsPrimarySelection">
		/// This changes down to SelectionAddedRemovedEventInfo.
		/// If set to false, item will not be submitted for primarySelection,
		/// but will be submitted for either added or removed, making
		/// this method generate either one or two events (for Primary selection
		/// and for added/removed).
		/// </param>
		/// <returns>
		/// Returns true if item isSelected.
		/// Returns false if you toggled an item off, or tried to toggle the
		/// last object and CanBeEmpty was false;
		/// </returns>
		public bool Toggle(TItem item, bool setAsPrimarySelection)
		{
			// Turning off the only selected item is refused unless CanBeEmpty is set; the method
			// then returns true because the item stays selected.
			if (selectedItems.Contains(item))
			{
				if (Count > 1 || ExtendedMode.HasFlag(ExtendedSelectionMode.CanBeEmpty))
				{
					selectedItems.Remove(item);
					orderedItems.Remove(item);

					try
					{
						addedRemovedEventAccumulator.BeginAccumulation();
						addedRemovedEventAccumulator.OnRemoved(item);
						if (IsPrimarySelection(item))
						{
							UpdatePrimarySelectionFromLastSelectedItem();
						}
					}
					finally
					{
						addedRemovedEventAccumulator.EndAccumulation();
					}
					// false means the item was toggled off.
					return false;
				}
				return true;
			}
			try
			{
				// Adding happens outside any Count or Mode check, so in Single mode a toggle can
				// leave more than one item selected.
				selectedItems.Add(item);
				orderedItems.Add(item);
				addedRemovedEventAccumulator.BeginAccumulation();
				addedRemovedEventAccumulator.OnAdded(item);
				if (setAsPrimarySelection)
					UpdatePrimarySelectionFromLastSelectedItem();
			}
			finally
			{
				addedRemovedEventAccumulator.EndAccumulation();
			}
			return true;
		}

		public void Set(TItem newSelectedItem)
		{
            List<TItem> itemsToAdd;
            HashSet<TItem> itemsToRemove;

            // Only the delta is applied, so an item already selected raises no added event. The
            // new item is also passed as the preferred primary.
            if (EnumeratorHelper.GetEnumerableDeltas(selectedItems, new[] { newSelectedItem }, out itemsToAdd, out itemsToRemove))
			{
                AddRemove(itemsToAdd, itemsToRemove, new PrimarySelection<TItem>(true, newSelectedItem));
			}
		}

        /// <summary>
        /// Basically lets us replace the selected items with a new
        /// enumerable. The deltas change as follows:
        /// Selected   newSelectedItems particpants
        /// 0          0                 
        /// 0          5                 5 array contains added
        /// 5          0                 5 hashset contains removed
        /// 5          10                10 array contains added
        /// 10         5                 10 hashset contains removed
        /// 5          5                 0
        /// 
        /// Note that this overload does not set the primary selection.
        /// </summary>
        public bool Set(IEnumerable<TItem> newSelectedItems)
        {
            List<TItem> itemsToAdd;
            HashSet<TItem> itemsToRemove;

            // With newSelectedItems equal to the current set, no delta is reported, nothing is
            // raised and the result is false.
            if (EnumeratorHelper.GetEnumerableDeltas(selectedItems, newSelectedItems, out itemsToAdd, out itemsToRemove))
            {
                AddRemove(itemsToAdd, itemsToRemove);
                return true;
            }
            return false;
        }
		
		/// <summary>
		/// Select the item and set it as a Primary Selection.
		/// </summary>
		private void UpdatePrimarySelectionFromLastSelectedItem()
		{
            PrimarySelection<TItem> preferredPrimarySelection = PrimarySelection<TItem>.Empty;

			// An empty orderedItems makes the preferred primary Empty, clearing it.
			int countItems = orderedItems.Count;
			if (countItems > 0)
			{
				preferredPrimarySelection = new PrimarySelection<TItem>(true, orderedItems[countItems - 1]);
			}
			// Compared with the item comparer, so a replacement only raises an event when the item
			// really changes.
			if (!preferredPrimarySelection.Equals(primarySelection, itemEqualityComparer))
			{
				var oldPrimarySelection = primarySelection;
				primarySelection = preferredPrimarySelection;
				addedRemovedEventAccumulator.OnPrimarySelectionChanged(oldPrimarySelection, primarySelection);
			}
		}

		/// <summary>
		/// Simpler way to set selection,
		/// </summary>
		public void SetSelected(TItem item, bool selected)
		{
			if (selectedItems.Contains(item))
			{
				if (!selected)
				{
					if (selectedItems.Remove(item))
					{
						orderedItems.Remove(item);

						try
						{
							addedRemovedEventAccumulator.BeginAccumulation();
							addedRemovedEventAccumulator.OnRemoved(item);
							//if item = primarySelection us the last selected item as the new primary selection
							if(IsPrimarySelection(item))
							{
								UpdatePrimarySelectionFromLastSelectedItem();
							}
						}
						finally
						{
							addedRemovedEventAccumulator.EndAccumulation();
						}
					}
				}
			}
			else
			{
				// Adding here skips orderedItems and any accumulation, so the added event is
				// raised as an unbatched change and the primary is not set from the last item.
				if (selected)
				{
					selectedItems.Add(item);
					addedRemovedEventAccumulator.OnAdded(item);
				}
			}
		}

		/// <summary>
		/// Convenience method.
		/// </summary>
		public bool IsSelected(TItem item)
		{
			return selectedItems.Contains(item);
		}

		/// <summary>
		/// Convenience method.
		/// </summary>
		public bool IsSelected(TItem item, out bool isPrimarySelection)
		{
			isPrimarySelection = primarySelection.HasValue 
				&& (itemEqualityComparer.Equals(item, primarySelection.Value));
			return 
				selectedItems.Contains(item);
		}

		public bool Clear()
		{
			if (selectedItems.Count > 0)
			{
				// A copy is needed because the removed event is raised after the set has already
				// been cleared.
				List<TItem> selectedItemsCopy = new List<TItem>(selectedItems);
				selectedItems.Clear();
				orderedItems.Clear();

				try
				{
					addedRemovedEventAccumulator.BeginAccumulation();
					addedRemovedEventAccumulator.OnRemoved(selectedItemsCopy);
					if (primarySelection.HasValue)
					{
						PrimarySelection<TItem> oldPrimarySelection = primarySelection;
						primarySelection = PrimarySelection<TItem>.Empty;
						addedRemovedEventAccumulator.OnPrimarySelectionChanged(oldPrimarySelection, primarySelection);
					}
				}
				finally
				{
					addedRemovedEventAccumulator.EndAccumulation();
				}

				return true;
			}
			return false;
		}
		
		
		/// <summary>
		/// Runs once per finished accumulation. It restores the CanBeEmpty rule, repairs the
		/// primary, then raises Modified before PrimarySelectionChanged.
		/// </summary>
		private void OnModified(object sender, AddedRemovedEventArgs<TItem, SelectionAddedRemovedEventInfo<TItem>> e)
		{
			PrimarySelection<TItem> oldPrimarySelection = primarySelection;

			if (selectedItems.Count == 0)
			{
				if (!ExtendedMode.HasFlag(ExtendedSelectionMode.CanBeEmpty))
				{
					if (GetDefaultSelectionFunction != null)
					{
						TItem defaultSelection;
						if (GetDefaultSelectionFunction(out defaultSelection))
						{
							// The default item is added to selectedItems only, not orderedItems,
							// and it is not reported in the Modified event below.
							selectedItems.Add(defaultSelection);
							primarySelection = new PrimarySelection<TItem>(true, defaultSelection);
						}
						else
						{
							primarySelection = PrimarySelection<TItem>.Empty; 
						}
					}
					else
					{
						primarySelection = PrimarySelection<TItem>.Empty;
					}
				}
				else
				{
					primarySelection = PrimarySelection<TItem>.Empty;
				}
			}
			else if (primarySelection.HasValue)
			{
				// We only need to refresh the primary selection if the selection has changed.
				if (!selectedItems.Contains(primarySelection.Value))
				{
					// Always true here: Count was already proven non-zero in the first branch.
					if (selectedItems.Count > 0)
					{
						// Basically, the previous primary selection has doesn't exist
						// anymore. Reset the primarySelection.
						primarySelection = PrimarySelection<TItem>.Empty;

						// Get the first item in the selection.
						// If we have one single item (Single Selection Mode) the primary
						// should be the first and only SelectedItem.
						foreach (TItem firstSelectedItem in selectedItems)
						{
							primarySelection = new PrimarySelection<TItem>(true, firstSelectedItem);
							break;
						}
					}
					else
					{
						primarySelection = PrimarySelection<TItem>.Empty;
					}
				}
			}
			else if (selectedItems.Count > 0)
			{
				// Set the primary selection, initial.
				primarySelection = PrimarySelection<TItem>.Empty;

				// Get the first item in the selection.
				// If we have one single item (Single Selection Mode) the primary
				// should be the first and only SelectedItem.
				foreach (TItem firstSelectedItem in selectedItems)
				{
					primarySelection = new PrimarySelection<TItem>(true, firstSelectedItem);
					break;
				}
			}
			
			EventHandler<AddedRemovedEventArgs<TItem>> modifiedHandler = Modified;
			if (modifiedHandler != null)
			{
				modifiedHandler(this, new AddedRemovedEventArgs<TItem>(
					e.EventInfo.EnumerateAddedItems(),
					e.EventInfo.EnumerateRemovedItems()));
			}
			// Uses the struct's own Equals rather than itemEqualityComparer, unlike
			// SetPrimarySelection.
			if (!primarySelection.Equals(oldPrimarySelection))
			{
				EmitPrimarySelectionChanged(oldPrimarySelection, primarySelection);
			}
		}

		protected void EmitPrimarySelectionChanged(PrimarySelection<TItem> oldPrimarySelection,
			PrimarySelection<TItem> newPrimarySelection)
		{
			EventHandler<PrimarySelectionChangedEventArgs<TItem>>
				primarySelectionChangedHandler = PrimarySelectionChanged;
			if (primarySelectionChangedHandler != null)
			{
				primarySelectionChangedHandler(this,
					new PrimarySelectionChangedEventArgs<TItem>(oldPrimarySelection, newPrimarySelection));
			}
		}

		private void OnModeChanged()
		{
			switch (Mode)
			{
				case SelectionMode.Single:
					// Shrinks the selection to the primary item only when one exists. With no
					// primary, several items stay selected.
					if (Count > 1)
					{
						TItem toSelect;
						if (GetPrimarySelection(out toSelect))
							Set(new[] { toSelect });
					}
					break;
				case SelectionMode.Multiple:
					break;
				default:
					// Any value other than Single or Multiple empties the selection.
					Clear();
					break;
			}
		}
		
		/// <summary>
		/// Enumerator, where the primary selection comes first.
		/// </summary>
		public IEnumerator<TItem> GetEnumerator()
		{
			if (primarySelection.HasValue)
			{
				yield return primarySelection.Value;
				foreach (TItem item in selectedItems)
				{
					// Uses the item's own Equals, not itemEqualityComparer, so with a custom
					// comparer the primary may be yielded twice.
					if (!primarySelection.Value.Equals(item))
						yield return item;
				}
			}
			else
			{
				foreach (TItem item in selectedItems)
				{
					yield return item;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			if (primarySelection.HasValue)
			{
				yield return primarySelection.Value;
				foreach (TItem item in selectedItems)
				{
					if (!primarySelection.Value.Equals(item))
						yield return item;
				}
			}
			else
			{
				foreach (TItem item in selectedItems)
				{
					yield return item;
				}
			}
		}
	}
}
