namespace ZALRIVO.Common.PropertyBags.Validators
{
    using System.Collections.Generic;

    /// <summary>
    /// Allows limiting values that can be used in a property to a predefined list of values.
    /// </summary>
    /// <typeparam name="TValue">Type of validated values.</typeparam>
    public class ValidValuesPropertyValidator<TValue> : IPropertyValidator
    {
        private readonly HashSet<TValue> validValues;

        /// <summary>
        /// Creates a new instance with the given valid values and the default <see cref="IEqualityComparer{T}"/> for the value type.
        /// </summary>
        /// <param name="validValues">Collection of valid values to which property values are to be limited.</param>
        public ValidValuesPropertyValidator(IEnumerable<TValue> validValues)
        {
            // Duplicate valid values collapse in the set, and a null collection throws from the
            // HashSet constructor.
            this.validValues = new HashSet<TValue>(validValues, EqualityComparer<TValue>.Default);
        }

        /// <summary>
        /// Creates a new instance with the given valid values and the default <see cref="IEqualityComparer{T}"/> for the value type.
        /// </summary>
        /// <param name="validValues">Collection of valid values to which property values are to be limited.</param>
        public ValidValuesPropertyValidator(params TValue[] validValues)
        {
            this.validValues = new HashSet<TValue>(validValues, EqualityComparer<TValue>.Default);
        }

        /// <summary>
        /// Creates a new instance with the given valid values and the given custom <see cref="IEqualityComparer{T}"/>.
        /// </summary>
        /// <param name="equalityComparer"></param>
        /// <param name="validValues">Collection of valid values to which property values are to be limited.</param>
        public ValidValuesPropertyValidator(IEqualityComparer<TValue> equalityComparer, IEnumerable<TValue> validValues)
        {
            this.validValues = new HashSet<TValue>(validValues, equalityComparer);
        }

        /// <summary>
        /// Creates a new instance with the given valid values and the given custom <see cref="IEqualityComparer{T}"/>.
        /// </summary>
        /// <param name="equalityComparer"></param>
        /// <param name="validValues">Collection of valid values to which property values are to be limited.</param>
        public ValidValuesPropertyValidator(IEqualityComparer<TValue> equalityComparer, params TValue[] validValues)
        {
            // A null comparer makes HashSet use the default comparer for TValue.
            this.validValues = new HashSet<TValue>(validValues, equalityComparer);
        }

        /// <summary>
        /// Validates the given value against this validator.
        /// </summary>
        /// <param name="value">Property value to validate.</param>
        /// <param name="propertyDescriptor">The property descriptor that contains information about how the <paramref name="value"/> is going to be associated with a property instance.</param>
        /// <param name="propertyBag">The property bag in its current state.</param>
        /// <returns>If the value is valid, returns null. If the value is invalid, returns a <see cref="PropertyValidationResult"/> with more information. If the value is adjusted by the validator, a valid proposed value can also be included.</returns>
        public PropertyValidationResult Validate(object value, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag)
        {
            // Null is judged by nullability alone and never looked up in the set.
            if (value == null)
            {
                // null only allowed for nullable properties
                if (!propertyDescriptor.Flags.HasFlag(PropertyFlags.Nullable))
                {
                    return new PropertyValidationResult(PropertyValidationResult.VALUE_MUST_NOT_BE_NULL, PropertyValidationResultFlags.NotPossible);
                }

                return null;
            }

            if (!(value is TValue))
            {
                // NotPossible here blocks the assignment, unlike the unflagged result for a value
                // outside the set.
                return new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_VALUE_TYPE, PropertyValidationResultFlags.NotPossible);
            }

            // Membership uses the comparer given at construction, so a case-insensitive comparer
            // lets "ON" match "on".
            return validValues.Contains((TValue)value) ? null : new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_VALUE);
        }
    }
}
