namespace ZALRIVO.Common.PropertyBags.Validators
{
    /// <summary>
    /// A property validator that performs a series of validations.
    /// </summary>
    public class CombinedPropertyValidator : IPropertyValidator
    {
        private readonly IPropertyValidator[] validators;

        /// <summary>
        /// Creates a new instance of the property validator with the given validators.
        /// </summary>
        /// <param name="validators">Validators to include in this chain.</param>
        public CombinedPropertyValidator(params IPropertyValidator[] validators)
        {
            // The array is kept as given; the order of the validators is the order they run in.
            this.validators = validators;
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
            // The first failing validator wins and later ones are not run, so a proposed value
            // from an early validator is never checked by the rest.
            foreach (var validator in validators)
            {
                var result = validator.Validate(value, propertyDescriptor, propertyBag);
                if (result != null)
                {
                    return result;
                }
            }

            // Null means every validator passed; an empty chain always passes.
            return null;
        }
    }
}
