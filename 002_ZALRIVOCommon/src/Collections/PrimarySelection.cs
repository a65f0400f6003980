using System.Collections.Generic;

namespace ZALRIVO.Common.Collections
{
	/// <summary>
	/// Represents a primary selection.
	/// </summary>
	public struct PrimarySelection<TItem>
	{
		/// <summary>
		/// An unset primary selection.
		/// </summary>
		public static readonly PrimarySelection<TItem> Empty;

		/// <summary>
		/// True if there is a primary selection.
		/// </summary>
		public readonly bool HasValue;

		/// <summary>
		/// The selected item. Will only be sensible if HasValue is true.
		/// </summary>
		public readonly TItem Value;

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="hasValue">True if there is a primary selection.</param>
		/// <param name="value">The selected item. Will only be sensible if HasValue is true.</param>
		public PrimarySelection(bool hasValue, TItem value)
		{
			// Nothing ties Value to HasValue, so a selection can carry a value while HasValue is
			// false.
			HasValue = hasValue;
			Value = value;
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="selection1">The first selection to check.</param>
		/// <param name="selection2">The second selection to check.</param>
		/// <returns>True if the specified object is equal to the current object, otherwise false.</returns>
		public static bool operator ==(PrimarySelection<TItem> selection1, PrimarySelection<TItem> selection2)
		{
			// The operators use Equals(object), which compares values with object.Equals and
			// ignores any custom item comparer.
			return selection1.Equals(selection2);
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="selection1">The first selection to check.</param>
		/// <param name="selection2">The second selection to check.</param>
		/// <returns>True if the specified object is not equal to the current object, otherwise false.</returns>
		public static bool operator !=(PrimarySelection<TItem> selection1, PrimarySelection<TItem> selection2)
		{
			return selection1.Equals(selection2) == false;
		}

		/// <summary>
		/// Determines whether the specified primary selection is equal to the current selection.
		/// </summary>
		/// <param name="otherPrimarySelection">The primary selection to compare to the current primary selection.</param>
		/// <param name="itemComparer">The comparer to use to compare the selected items (if any). If this parameter is null, the item type's default comparer is used instead.</param>
		/// <returns>True if the specified primary selection is equal to the current selection; otherwise, false.</returns>
		public bool Equals(PrimarySelection<TItem> otherPrimarySelection, IEqualityComparer<TItem> itemComparer)
		{
			// Two unset selections are equal whatever their Value fields hold, because Value is
			// not compared when HasValue is false.
			if (otherPrimarySelection.HasValue != HasValue)
			{
				return false;
			}
			else if (otherPrimarySelection.HasValue)
			{
				// A null comparer falls back to the default comparer for TItem, as the overload's
				// documentation states.
				if (itemComparer != null)
				{
					return itemComparer.Equals(otherPrimarySelection.Value, Value);
				}
				else
				{
					return EqualityComparer<TItem>.Default.Equals(otherPrimarySelection.Value, Value);
				}
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Determines whether the specified object is equal to the current object.
		/// </summary>
		/// <param name="obj">The object to compare with the current object.</param>
		/// <returns>True if the specified object is equal to the current object; otherwise, false.</returns>
		public override bool Equals(object obj)
		{
			// Boxes when called through the operators; an object of any other type is never equal.
			if (obj is PrimarySelection<TItem>)
			{
				var otherPrimarySelection = (PrimarySelection<TItem>)obj;
				if (otherPrimarySelection.HasValue != HasValue)
				{
					return false;
				}
				else if (otherPrimarySelection.HasValue)
				{
					// object.Equals treats two null values as equal and calls the first value's
					// Equals otherwise.
					return object.Equals(otherPrimarySelection.Value, Value);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns the hash code for this instance.
		/// </summary>
		/// <returns>A 32-bit signed integer hash code.</returns>
		public override int GetHashCode()
		{
			// Example: HasValue false with a null value gives 13 * 7 + false.GetHashCode() = 91 +
			// 0 = 91.
			int hashValue = Constants.HashCodeSeed;
			hashValue = (hashValue * Constants.HashCodeFactor) + HasValue.GetHashCode();
			// Value is hashed even when HasValue is false, although Equals ignores it then.
			if (Value != null)
			{
				hashValue = (hashValue * Constants.HashCodeFactor) + Value.GetHashCode();
			}
			return hashValue;
		}
	}
}
