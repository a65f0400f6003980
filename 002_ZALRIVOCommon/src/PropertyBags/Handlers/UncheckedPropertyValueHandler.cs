namespace ZALRIVO.Common.PropertyBags.Handlers
{
    using Validators;

    /// <summary>
    /// Ignores validation of property values.
    /// </summary>
    public class UncheckedPropertyValueHandler : AbstractPropertyValueHandler
    {
        /// <summary>
        /// Creates a new instance.
        /// </summary>
        private UncheckedPropertyValueHandler()
        {
        }

        /// <summary>
        /// Shared instance of this handler.
        /// </summary>
        public static readonly UncheckedPropertyValueHandler Instance = new UncheckedPropertyValueHandler();

        /// <summary>
        /// Sets the given property to a new value.
        /// </summary>
        /// <param name="propertyName">Name of property to set.</param>
        /// <param name="value">New value for property.</param>
        /// <param name="propertyDescriptor">Property descriptor for the property being set.</param>
        /// <param name="propertyBag">Property bag that contains the property.</param>
        /// <returns>If the value was assigned, returns the validation result for the assignment, which may contain a safe proposed value rather than the requested value. If the value in this case was rejected, will return null.</returns>
        public override PropertyValidationResult Set(string propertyName, object value, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag)
        {
            // No type, null or validator check runs, so any value is stored and the result is
            // always null.
            propertyBag.SetInternal(propertyName, value);
            return null;
        }
    }
}
