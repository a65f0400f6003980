namespace ZALRIVO.Common.PropertyBags.Validators
{
    using Handlers;
    using Validators;

    /// <summary>
    /// A property validator that ensures assigned values are within a certain range.
    /// </summary>
    public class MinMaxPropertyValidator<TValue> : IPropertyValidator where
        TValue : System.IComparable<TValue>
    {
        private MinMaxPropertyValidator()
        {
        }

        /// <summary>
        /// A shared instance of this class.
        /// </summary>
        public static readonly MinMaxPropertyValidator<TValue> Instance = new MinMaxPropertyValidator<TValue>();

        /// <summary>
        /// Name of the option for the property value minimum.
        /// </summary>
        public const string MIN_VALUE_OPTION_NAME = "min";

        /// <summary>
        /// Name of the option for the property value maximum.
        /// </summary>
        public const string MAX_VALUE_OPTION_NAME = "max";

        /// <summary>
        /// Validates the given value against this validator.
        /// </summary>
        /// <param name="value">Property value to validate.</param>
        /// <param name="propertyDescriptor">The property descriptor that contains information about how the <paramref name="value"/> is going to be associated with a property instance.</param>
        /// <param name="propertyBag">The property bag in its current state.</param>
        /// <returns>If the value is valid, returns null. If the value is invalid, returns a <see cref="PropertyValidationResult"/> with more information. If the value is adjusted by the validator, a valid proposed value can also be included.</returns>
        public PropertyValidationResult Validate(object value, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag)
        {
            // test for correct type
            if (!(value is TValue))
            {
                // This type failure is flagged NotPossible, so the value handler does not assign
                // the value.
                return new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_VALUE_TYPE, PropertyValidationResultFlags.NotPossible) { Message = "invalid value type" };
            }

            var typedValue = (TValue)value;

            // try to resolve min value from the property options
            TValue minValue;
            // The minimum is checked first, so a value below both a minimum and a smaller maximum
            // proposes the minimum.
            if (propertyDescriptor.GetOption(MIN_VALUE_OPTION_NAME, out minValue) && typedValue.CompareTo(minValue) < 0)
            {
                // The nearest bound is proposed, for example 3 with min 5 proposes 5; the handler
                // still stores the original value and leaves it to the caller to apply the
                // proposal.
                return new PropertyValidationResult(PropertyValidationResult.VALUE_OUT_OF_RANGE, PropertyValidationResultFlags.ProposedValue)
                    {
                        ProposedValue = minValue,
                        Message = "value < minValue"
                    };
            }

            // try to resolve max value from the property options
            TValue maxValue;
            // The bounds are inclusive: a value equal to max passes. A missing or unconvertible
            // option skips the bound.
            if (propertyDescriptor.GetOption(MAX_VALUE_OPTION_NAME, out maxValue) && typedValue.CompareTo(maxValue) > 0)
            {
                return new PropertyValidationResult(PropertyValidationResult.VALUE_OUT_OF_RANGE, PropertyValidationResultFlags.ProposedValue)
                    {
                        ProposedValue = maxValue,
                        Message = "value > maxValue"
                    };
            }

            // No applicable bound means the value is valid.
            return null;
        }
    }
}
