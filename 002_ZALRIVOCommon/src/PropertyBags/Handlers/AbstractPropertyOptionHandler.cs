namespace ZALRIVO.Common.PropertyBags.Handlers
{
    /// <summary>
    /// Base implementation of a property option handler.
    /// </summary>
    public abstract class AbstractPropertyOptionHandler : IPropertyOptionHandler
    {
        /// <summary>
        /// Sets the option to a new value.
        /// </summary>
        /// <param name="optionName">Name of option.</param>
        /// <param name="propertyDescriptor">Initial property descriptor.</param>
        /// <param name="propertyBag">Property bag to whom this property belongs.</param>
        /// <param name="value">New option value.</param>
        public virtual void SetOption(string optionName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag, object value)
        {
            // default is to write value locally to the property descriptor
            propertyDescriptor.SetOption(optionName, value);
        }

        /// <summary>
        /// Gets the current value of the given option.
        /// </summary>
        /// <typeparam name="TValue">Value type.</typeparam>
        /// <param name="optionName">Name of option.</param>
        /// <param name="propertyDescriptor">Initial property descriptor.</param>
        /// <param name="propertyBag">Property bag to whom this property belongs.</param>
        /// <param name="value">May contain the option value when the method returns.</param>
        /// <returns>True if an option was returned with the given name and type, false otherwise.</returns>
        public virtual bool GetOption<TValue>(string optionName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag, out TValue value)
        {
            // this method uses the local value set by the default implementation of SetOption
            return propertyDescriptor.GetOption(optionName, out value);
        }

        /// <summary>
        /// Removes the given option.
        /// </summary>
        /// <param name="optionName">Name of option.</param>
        /// <param name="propertyDescriptor">Initial property descriptor.</param>
        /// <param name="propertyBag">Property bag to whom this property belongs.</param>
        public void RemoveOption(string optionName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag)
        {
            // Unlike the other members, this method is not virtual, so subclasses cannot change
            // how options are removed.
            propertyDescriptor.RemoveOption(optionName);
        }
    }
}
