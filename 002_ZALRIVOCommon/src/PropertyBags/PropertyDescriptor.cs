namespace ZALRIVO.Common.PropertyBags
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using Common.Helpers;
    using Common.Logging;
    using Handlers;

    using Validators;

    /// <summary>
    /// Describes a single property within a property bag, including its associated value type and other metadata.
    /// </summary>
    public class PropertyDescriptor
    {
        /// <summary>
        /// Creates a new property instance of the given type and optional flags.
        /// </summary>
        /// <param name="type">Type for instances of this property.</param>
        /// <param name="flags">Optional flags which define the characteristics of this property.</param>
        /// <param name="defaultValue">Optional value which should be returned if the property does not have a locally assigned value.</param>
        public PropertyDescriptor(Type type, PropertyFlags flags, object defaultValue = null)
        {
            // Both constructors apply the same checks in the same order, so a change to one must
            // be mirrored in the other.
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            // A null default is only accepted when the property is flagged Nullable; otherwise the
            // descriptor would hand out null for a property that rejects null on assignment.
            if (defaultValue == null)
            {
                if (!flags.HasFlag(PropertyFlags.Nullable))
                {
                    throw new ArgumentNullException("defaultValue");
                }
            }
            else if (!type.IsInstanceOfType(defaultValue))
            {
                throw new ArgumentException("Default value is not compatible with the property type", "defaultValue");
            }

            Type = type;
            Flags = flags;
            Default = defaultValue;
        }

        /// <summary>
        /// Creates a new property instance of the given type and optional flags.
        /// </summary>
        /// <param name="type">Type for instances of this property.</param>
        /// <param name="flags">Optional flags which define the characteristics of this property.</param>
        /// <param name="defaultValue">Optional value which should be returned if the property does not have a locally assigned value.</param>
        /// <param name="options">A dictionary containing options for this property.</param>
        public PropertyDescriptor(Type type, PropertyFlags flags, object defaultValue, Dictionary<string, object> options)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            if (defaultValue == null)
            {
                if (!flags.HasFlag(PropertyFlags.Nullable))
                {
                    throw new ArgumentNullException("defaultValue");
                }
            }
            else if (!type.IsInstanceOfType(defaultValue))
            {
                throw new ArgumentException("Default value is not compatible with the property type", "defaultValue");
            }

            Type = type;
            Flags = flags;
            Default = defaultValue;
            // The dictionary is stored as passed, not copied, so later SetOption and RemoveOption
            // calls may act on the caller's dictionary, and the caller's changes show up here.
            this.options = options;
        }

        /// <summary>
        /// Property value validator.
        /// </summary>
        private IPropertyValidator validator;

        /// <summary>
        /// Options assigned to this property.
        /// </summary>
        private Dictionary<string, object> options;

        /// <summary>
        /// Validator which should be used to ensure property value is valid. Can be null, in which case no validation will be performed and the value will be considered valid at all times.
        /// </summary>
        public IPropertyValidator Validator
        {
            get { return validator; }
            set
            {
                // Reassigning the same validator skips the check, so the default is only
                // revalidated when the validator actually changes.
                if (value != validator)
                {
                    // The field is assigned after the check, so when the exception is thrown the
                    // previous validator stays in place.

                    // we need to ensure the default value is a valid value if we are assigning a validator
                    if (value != null && value.Validate(Default, this, null) != null)
                    {
                        throw new PropertyBagException("Invalid default value");
                    }

                    validator = value;
                }
            }
        }

        /// <summary>
        /// Validates the given property value according to the rules configured by this property descriptor.
        /// </summary>
        /// <param name="propertyValue">Value to be validated.</param>
        /// <param name="propertyBag">A property bag for the property that is being validated. Can be null, in which case no specific property will be validated.</param>
        /// <returns>If the value is valid, returns null. If the value is invalid, returns a <see cref="PropertyValidationResult"/> with the appropriate result code and optional message. If the value is only valid through a proposed adjustment made by a validator, this will be returned in the result.</returns>
        public PropertyValidationResult Validate(object propertyValue, PropertyBag propertyBag)
        {
            // The type check runs before the custom validator, so validators only see values of
            // the declared type or null.
            if (propertyValue != null)
            {
                // do type check
                if (!Type.IsInstanceOfType(propertyValue))
                {
                    return new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_VALUE_TYPE, PropertyValidationResultFlags.NotPossible);
                }

                // do custom validation
                return Validator != null ? Validator.Validate(propertyValue, this, propertyBag) : null;
            }
            else
            {
                // can not be null?
                if (!Flags.HasFlag(PropertyFlags.Nullable))
                {
                    return new PropertyValidationResult(PropertyValidationResult.VALUE_MUST_NOT_BE_NULL, PropertyValidationResultFlags.NotPossible);
                }

                return null;
            }
        }

        /// <summary>
        /// Type of values that can be assigned to this property.
        /// </summary>
        public Type Type { get; private set; }

        /// <summary>
        /// Flags defining characteristics of this property.
        /// </summary>
        public PropertyFlags Flags { get; private set; }

        /// <summary>
        /// Default property value to return when no value has been explicitly assigned to a specific property instance (or removed).
        /// </summary>
        public object Default { get; private set; }

        /// <summary>
        /// Handler to use when resolving this property's options.
        /// </summary>
        public IPropertyOptionHandler OptionHandler { get; set; }

        /// <summary>
        /// Sets an option to the given value.
        /// </summary>
        /// <param name="key">Option name.</param>
        /// <param name="value">Value to assign to option.</param>
        public void SetOption(string key, object value)
        {
            // Options may start as null; the helper's result is stored back, so it may hand back a
            // different dictionary and the field must always be reassigned.
            options = DictionaryHelper.Set(options, key, value, PropertyOptionNameEqualityComparer.Instance);
        }

        /// <summary>
        /// Removes the given option from this property.
        /// </summary>
        /// <param name="key">Name of option to remove.</param>
        public void RemoveOption(string key)
        {
            // As with SetOption, the returned dictionary replaces the field.
            options = DictionaryHelper.Remove(options, key);
        }

        /// <summary>
        /// Gets the value of the given option.
        /// </summary>
        /// <typeparam name="TValue">Type expected for option value.</typeparam>
        /// <param name="key">Option name.</param>
        /// <param name="value">Output for option value.</param>
        /// <returns>Returns true if the option was defined and cast to the output type, and false otherwise.</returns>
        public bool GetOption<TValue>(string key, out TValue value)
        {
            object objValue;
            // A missing option returns false with default(TValue), so callers cannot tell a
            // missing option from one that failed to convert.
            if (DictionaryHelper.TryGetValue(options, key, out objValue))
            {
                // An exact type match is returned without conversion.
                if (objValue is TValue)
                {
                    value = (TValue)objValue;
                    return true;
                }

                try
                {
                    // The invariant culture keeps string options parsed the same on every machine;
                    // for example the option "10" converts to the uint 10 for a length limit.
                    objValue = Convert.ChangeType(objValue, typeof(TValue), CultureInfo.InvariantCulture);

                    // ChangeType can succeed yet yield a type that is still not TValue, such as a
                    // nullable target, so the result is checked again.
                    if (objValue is TValue)
                    {
                        value = (TValue)objValue;
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    // A failed conversion is logged and reported as false rather than thrown, so a
                    // bad option value simply disables the rule that reads it.
                    Logger.Warning("Invalid cast: {0} => {1} ({2})", TypeHelpers.GetTypeName(objValue), typeof(TValue).Name, ex.Message);
                }
            }

            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Internal handler for values according to this property definition.
        /// </summary>
        public IPropertyValueHandler ValueHandler { get; set; }
    }
}
