namespace ZALRIVO.Common.PropertyBags.Handlers
{
    using System;
    using System.Globalization;
    using Common.Helpers;
    using Common.Logging;
    using Validators;

    /// <summary>
    /// A property assignment strategy that attempts to convert from one type to another as close as possible rather than rejecting the value.
    /// </summary>
    public class NumericValuePropertyValueHandler : AbstractPropertyValueHandler
    {
        /// <summary>
        /// A shared instance of this class.
        /// </summary>
        public static readonly NumericValuePropertyValueHandler Instance = new NumericValuePropertyValueHandler();

        private NumericValuePropertyValueHandler()
        {
        }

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
            // An exact type match skips conversion; null is passed through to the nullability
            // check.
            if (value != null && propertyDescriptor.Type != value.GetType())
            {
// try to change the type if it doesnt match
                try
                {
                    // The invariant culture makes strings such as "1.5" parse the same everywhere;
                    // for example an int 5 becomes a double 5.0 for a double property.
                    value = Convert.ChangeType(value, propertyDescriptor.Type, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // On failure the original value is passed on, and the type check in the base
                    // class then rejects it as NotPossible.
                    Logger.Error("Can't convert value of type '{0}' to required type '{1}'", TypeHelpers.GetTypeName(value), propertyDescriptor.Type.Name);
                }
            }

            return base.Set(propertyName, value, propertyDescriptor, propertyBag);
        }
    }
}
