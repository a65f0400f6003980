namespace ZALRIVO.Common.PropertyBags.Handlers
{
    using System.Collections.Generic;

    /// <summary>
    /// Assigns handlers for individual property options.
    /// </summary>
    public class PropertyOptionsHandler : AbstractPropertyOptionHandler
    {
        private readonly Dictionary<string, OptionHandler> optionHandlers;

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public PropertyOptionsHandler(string optionName, OptionHandler optionHandler)
        {
            // Option names are compared with the same comparer the descriptor uses, so lookups
            // here match names stored there.
            optionHandlers = new Dictionary<string, OptionHandler>(PropertyOptionNameEqualityComparer.Instance)
                {
                    { optionName, optionHandler }
                };
        }

        /// <summary>
        /// Creates a new instance.
        /// </summary>
        public PropertyOptionsHandler(IDictionary<string, OptionHandler> optionHandlers)
        {
            // The given handlers are copied, so later changes to the caller's dictionary have no
            // effect here.
            this.optionHandlers = new Dictionary<string, OptionHandler>(optionHandlers, PropertyOptionNameEqualityComparer.Instance);
        }

        /// <summary>
        /// Defines a method to call to resolve the option with the given name.
        /// </summary>
        /// <param name="propertyDescriptor"></param>
        /// <param name="propertyBag"></param>
        /// <returns></returns>
        public delegate object OptionHandler(PropertyDescriptor propertyDescriptor, PropertyBag propertyBag);

        /// <summary>
        /// Sets the option to a new value.
        /// </summary>
        /// <param name="optionName">Name of option.</param>
        /// <param name="propertyDescriptor">Initial property descriptor.</param>
        /// <param name="propertyBag">Property bag to whom this property belongs.</param>
        /// <param name="value">New option value.</param>
        public override void SetOption(string optionName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag, object value)
        {
// use dynamic values
            if (optionHandlers.ContainsKey(optionName))
            {
                // Options with a handler are computed each time they are read, so any assigned
                // value is dropped without error.
                return;
            }

            base.SetOption(optionName, propertyDescriptor, propertyBag, value);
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
        public override bool GetOption<TValue>(string optionName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag, out TValue value)
        {
            OptionHandler resolver;
            if (optionHandlers.TryGetValue(optionName, out resolver))
            {
                // The resolver is called on every read; its result is never cached.
                var resolvedValue = resolver(propertyDescriptor, propertyBag);
                if (resolvedValue is TValue)
                {
                    value = (TValue)resolvedValue;
                    return true;
                }

                // A resolved value of the wrong type fails with no conversion attempt, unlike the
                // descriptor's stored options.
                value = default(TValue);
                return false;
            }
            
            // Options without a handler fall back to the values stored on the descriptor.
            return base.GetOption(optionName, propertyDescriptor, propertyBag, out value);
        }
    }
}
