namespace ZALRIVO.Common.PropertyBags.Handlers
{
    using Validators;

    /// <summary>
    /// Base class for a property value handler which does not customize the handling of values.
    /// </summary>
    public abstract class AbstractPropertyValueHandler : IPropertyValueHandler
    {
        /// <summary>
        /// Sets the given property to a new value.
        /// </summary>
        /// <param name="propertyName">Name of property to set.</param>
        /// <param name="value">New value for property.</param>
        /// <param name="propertyDescriptor">Property descriptor for the property being set.</param>
        /// <param name="propertyBag">Property bag that contains the property.</param>
        /// <returns>If the value was assigned, returns the validation result for the assignment, which may contain a safe proposed value rather than the requested value. If the value in this case was rejected, will return null.</returns>
        public virtual PropertyValidationResult Set(string propertyName, object value, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag)
        {
            // validates value (using property type and custom validator)
            var validationResult = propertyDescriptor.Validate(value, propertyBag);
            // Only NotPossible blocks assignment; any other failure, including a proposed value,
            // still stores the original value and returns the result.
            if (validationResult != null)
            {
                // the value is unsafe to assign
                if (validationResult.Flags.HasFlag(PropertyValidationResultFlags.NotPossible))
                {
                    return validationResult;
                }
            }

            // assigns value if it is safe to do so
            propertyBag.SetInternal(propertyName, value);

            // show any relevant errors
            return validationResult;
        }

        /// <summary>
        /// Gets the given property's value.
        /// </summary>
        /// <typeparam name="TValue">Property type.</typeparam>
        /// <param name="propertyName">Name of property.</param>
        /// <param name="propertyDescriptor">Property descriptor for the property being retrieved.</param>
        /// <param name="propertyBag">Property bag that contains the property.</param>
        /// <param name="value">When this method returns, if the call succeeded, contains the property value. If the call failed, contains the default value for the type.</param>
        /// <returns>True if the call succeeded, false otherwise.</returns>
        public virtual bool Get<TValue>(string propertyName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag, out TValue value)
        {
            // No validation or conversion happens on read.
            return propertyBag.GetInternal(propertyName, out value);
        }
    }
}
