namespace ZALRIVO.Common.PropertyBags.Validators
{
    using System;
    using Handlers;
    using Validators;

    /// <summary>
    /// Validates string lengths for strings.
    /// </summary>
    public class StringLengthPropertyValidator : IPropertyValidator
    {
        /// <summary>
        /// Name of the option for the string length minimum.
        /// </summary>
        public const string MIN_LENGTH_OPTION_NAME = "minLength";

        /// <summary>
        /// Name of the option for the string length maximum.
        /// </summary>
        public const string MAX_LENGTH_OPTION_NAME = "maxLength";

        /// <summary>
        /// Validates the given value against this validator.
        /// </summary>
        /// <param name="value">Property value to validate.</param>
        /// <param name="propertyDescriptor">The property descriptor that contains information about how the <paramref name="value"/> is going to be associated with a property instance.</param>
        /// <param name="propertyBag">The property bag in its current state.</param>
        /// <returns>If the value is valid, returns null. If the value is invalid, returns a <see cref="PropertyValidationResult"/> with more information. If the value is adjusted by the validator, a valid proposed value can also be included.</returns>
        public PropertyValidationResult Validate(object value, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag)
        {
            // Options are read as uint, so a negative or non-numeric option fails conversion and
            // that bound is skipped.
            var valueString = value as string;

            if (valueString != null)
            {
                // check min length option
                uint minLength;
                // Bounds are inclusive; with minLength 3, "abc" passes and "ab" fails.
                if (propertyDescriptor.GetOption(MIN_LENGTH_OPTION_NAME, out minLength) && valueString.Length < minLength)
                {
                    // No flags are set, so the handler still assigns a string of the wrong length
                    // and only reports the error.
                    return new PropertyValidationResult(PropertyValidationResult.VALUE_OUT_OF_RANGE)
                        {
                            Message = "string length < minLength"
                        };
                }

                // check max length option
                uint maxLength;
                if (propertyDescriptor.GetOption(MAX_LENGTH_OPTION_NAME, out maxLength) && valueString.Length > maxLength)
                {
                    return new PropertyValidationResult(PropertyValidationResult.VALUE_OUT_OF_RANGE)
                        {
                            Message = "string length > maxLength"
                        };
                }

                return null;
            }

            // Null and non-strings throw rather than return a result, so this validator should
            // only be used on non-nullable string properties.
            throw new ArgumentException("Parameter value must be a string", "value");
        }
    }
}
