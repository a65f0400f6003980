using System;
using System.Collections;
using System.Collections.Generic;
using ZALRIVO.Common.Events;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.PropertyBags.Handlers;
using ZALRIVO.Common.PropertyBags.Validators;

namespace ZALRIVO.Common.PropertyBags
{
    /// <summary>
    /// Holds named values in a dictionary, with nested groups stored as PropertyBag values. An
    /// optional descriptor supplies defaults, validation, value and option handlers, and the rule
    /// on undefined names. Every write is reported to the event accumulator so that batched changes
    /// can be sent as one PropertiesModified notification.
    /// </summary>
    public class PropertyBag
    {
        /// <summary>
        ///     The character used to separate the components of the hierarchical property paths.
        /// </summary>
        public const char PROPERTY_GROUP_SEPARATOR = '.';

        /// <summary>
        ///     The actual values of the <see cref="PropertyBag" /> properties.
        /// </summary>
        private readonly Dictionary<string, object> properties;

        /// <summary>
        ///     Used to notify the subscribers about modifications of the state of the <see cref="PropertyBag" />.
        /// </summary>
        private AddedUpdatedRemovedEventAccumulator<string, object> eventAccumulator;

        /// <summary>
        ///     Initializes a new instance of the <see cref="PropertyBag" /> class.
        /// </summary>
        /// <remarks>
        ///     The resulting <see cref="PropertyBag" /> instance does not have a property descriptor set and therefore tolerates
        ///     undefined properties.
        /// </remarks>
        /// <param name="propertyNameEqualityComparer">The comparer used for the property name comparisons.</param>
        public PropertyBag(IEqualityComparer<string> propertyNameEqualityComparer = null)
        {
            // Without a comparer, names are matched case-insensitively with the invariant culture,
            // so "Timeout" and "timeout" address the same entry.
            propertyNameEqualityComparer = propertyNameEqualityComparer ?? StringComparer.InvariantCultureIgnoreCase;
            this.properties = new Dictionary<string, object>(propertyNameEqualityComparer);

            // The accumulator gets the same comparer as the dictionary, so changes to "Timeout"
            // and "timeout" are summarised as one property rather than two.
            this.EventAccumulator = new AddedUpdatedRemovedEventAccumulator<string, object>(this, propertyNameEqualityComparer);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PropertyBag" /> class.
        /// </summary>
        /// <param name="descriptor">The descriptor to use for the new property bag.</param>
        /// <param name="propertyNameEqualityComparer">The comparer used for the property name comparisons.</param>
        public PropertyBag(PropertyBagDescriptor descriptor, IEqualityComparer<string> propertyNameEqualityComparer = null)
        {
            propertyNameEqualityComparer = propertyNameEqualityComparer ?? StringComparer.InvariantCultureIgnoreCase;
            this.properties = new Dictionary<string, object>(propertyNameEqualityComparer);

            this.Descriptor = descriptor;

            this.EventAccumulator = new AddedUpdatedRemovedEventAccumulator<string, object>(this, propertyNameEqualityComparer);
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PropertyBag" /> class.
        /// </summary>
        /// <remarks>
        ///     The resulting <see cref="PropertyBag" /> instance does not have a property descriptor set and therefore tolerates
        ///     undefined properties.
        /// </remarks>
        /// <param name="propertyBag">The property bag to clone the property values from.</param>
        /// <param name="propertyNameEqualityComparer">The comparer used for the property name comparisons.</param>
        public PropertyBag(PropertyBag propertyBag, IEqualityComparer<string> propertyNameEqualityComparer = null)
        {
            propertyNameEqualityComparer = propertyNameEqualityComparer ?? StringComparer.InvariantCultureIgnoreCase;

            // The descriptor reference is shared with the source bag, so defaults and validation
            // match the source. The values are copied into this bag's own dictionary.
            this.Descriptor = propertyBag.Descriptor;

            this.properties = new Dictionary<string, object>(propertyNameEqualityComparer);
            this.EventAccumulator = new AddedUpdatedRemovedEventAccumulator<string, object>(this, propertyNameEqualityComparer);

            // EnumeratePropertyNames yields the descriptor's names first and then the stored
            // names, so a name can appear twice. Writing the same value a second time only repeats
            // an update. Descriptor defaults are copied in as stored values. The events go to the
            // new accumulator before anyone can subscribe to this bag.
            foreach (string propertyName in propertyBag.EnumeratePropertyNames())
            {
                object value;
                if (propertyBag.TryGetLocalValue(propertyName, out value))
                {
                    this.SetLocalValue(propertyName, value);
                }
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="PropertyBag" /> class.
        /// </summary>
        /// <param name="descriptor">The descriptor to use for the new property bag.</param>
        /// <param name="propertyBag">The property bag to clone the property values from.</param>
        /// <param name="propertyNameEqualityComparer">The comparer used for the property name comparisons.</param>
        public PropertyBag(PropertyBagDescriptor descriptor, PropertyBag propertyBag, IEqualityComparer<string> propertyNameEqualityComparer = null)
        {
            // Unlike the copy constructor above, this one takes the descriptor from the argument,
            // not from the source bag. Each value copied below is then checked against that
            // descriptor by SetLocalValue.
            propertyNameEqualityComparer = propertyNameEqualityComparer ?? StringComparer.InvariantCultureIgnoreCase;

            this.Descriptor = descriptor;

            this.properties = new Dictionary<string, object>(propertyNameEqualityComparer);
            this.EventAccumulator = new AddedUpdatedRemovedEventAccumulator<string, object>(this, propertyNameEqualityComparer);

            foreach (string propertyName in propertyBag.EnumeratePropertyNames())
            {
                object value;
                if (propertyBag.TryGetLocalValue(propertyName, out value))
                {
                    this.SetLocalValue(propertyName, value);
                }
            }
        }

        /// <summary>
        ///     Gets the descriptor of the <see cref="PropertyBag" />.
        /// </summary>
        public PropertyBagDescriptor Descriptor { get; private set; }

        /// <summary>
        ///     Gets the comparer used for the property name comparisons.
        /// </summary>
        public IEqualityComparer<string> PropertyNamEqualityComparer
        {
            get { return this.properties.Comparer; }
        }

        /// <summary>
        ///     Used to synchronize the notifications about the modifications of the state of the <see cref="PropertyBag" />.
        /// </summary>
        private AddedUpdatedRemovedEventAccumulator<string, object> EventAccumulator
        {
            get { return this.eventAccumulator; }

            // The old accumulator is unsubscribed before it is replaced. Otherwise it would keep
            // forwarding its batches into PropertiesModified. Assigning the same instance again
            // does nothing, which avoids subscribing the handler twice.
            set
            {
                if (value != this.eventAccumulator)
                {
                    if (this.eventAccumulator != null)
                    {
                        this.eventAccumulator.Modified -= this.EventAccumulatorOnModified;
                    }

                    this.eventAccumulator = value;

                    if (this.eventAccumulator != null)
                    {
                        this.eventAccumulator.Modified += this.EventAccumulatorOnModified;
                    }
                }
            }
        }

        /// <summary>
        ///     Occurs when one or more property values are modified.
        /// </summary>
        public event EventHandler<AddedUpdatedRemovedEventArgs<string, object>> PropertiesModified;

        /// <summary>
        ///     Called after individual property values in the <see cref="PropertyBag" /> are modified.
        /// </summary>
        /// <param name="sender">
        ///     The event accumulator that was initialized by the <see cref="PropertyBag" /> and that serves as
        ///     the source of the notification.
        /// </param>
        /// <param name="args">
        ///     The <see cref="AddedUpdatedRemovedEventArgs{TKey,TValue}" /> instance containing the event data
        ///     which summarizes the per-property modifications.
        /// </param>
        private void EventAccumulatorOnModified(object sender, AddedUpdatedRemovedEventArgs<string, object> args)
        {
            // The handler is copied to a local first, so that an unsubscribe between the null
            // check and the call cannot leave a null delegate to invoke.
            EventHandler<AddedUpdatedRemovedEventArgs<string, object>> handler = this.PropertiesModified;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        ///     This indicates that the state of the <see cref="PropertyBag" /> will be modified. Until the notifications about the
        ///     modification are emitted to the subscribers the <see cref="PropertyBag" /> will not emit any notifications
        ///     spontaneously. Also the modifications will be tracked and summarized on a per-property level so as few
        ///     notifications about the property updates as possible are emitted to the subscribers.
        ///     The notification is initiated by <see cref="EndModification()" />.
        /// </summary>
        public void BeginModification()
        {
            // Starts collecting changes in the accumulator. Until the matching EndModification,
            // writes are summarised per property instead of being sent one by one.
            this.EventAccumulator.BeginAccumulation();
        }

        /// <summary>
        ///     This signals the <see cref="PropertyBag" /> that the changes accumulated since the last call to
        ///     <see cref="BeginModification" /> should be validated and subsequently should be emitted to the subscribers.
        /// </summary>
        public void EndModification()
        {
            this.EventAccumulator.EndAccumulation();
        }

        /// <summary>
        ///     This signals the <see cref="PropertyBag" /> that the changes accumulated since the last call to
        ///     <see cref="BeginModification" /> should be validated and subsequently should be emitted to the subscribers. This
        ///     method returns the <see cref="PropertyBagValidationResult" />.
        /// </summary>
        public bool EndModification(out PropertyBagValidationResult validationResult, bool includeIndividualValidationResults)
        {
            // Notifications are sent before validation runs. Subscribers therefore see the changes
            // even when the validation result reports a problem, and the changes are not undone.
            bool result = this.EventAccumulator.EndAccumulation();
            // The validation result is null when there is no descriptor. A null here means no
            // validation took place, not that validation passed.
            validationResult = this.Descriptor != null ? this.Descriptor.Validate(this, includeIndividualValidationResults) : null;

            return result;
        }

        /// <summary>
        ///     Creates a clone of this <see cref="PropertyBag" />.
        /// </summary>
        /// <returns>The independent clone of this <see cref="PropertyBag" />.</returns>
        public virtual PropertyBag Clone()
        {
            // The clone takes the descriptor but not this bag's comparer. It always uses the
            // default case-insensitive matching.
            PropertyBag clone = new PropertyBag(this.Descriptor);

            // Only stored values are copied, so the clone keeps falling back to the descriptor
            // defaults. Values are read through GetValue, so value handlers take part. Nested
            // groups are cloned recursively, so changing the clone's groups does not touch this
            // bag.
            foreach (string propertyName in this.EnumerateNonDefaultPropertyNames())
            {
                object value;
                if (this.GetValue(propertyName, out value))
                {
                    PropertyBag group = value as PropertyBag;

                    if (group != null)
                    {
                        clone.SetValue(propertyName, group.Clone());
                    }
                    else
                    {
                        clone.SetValue(propertyName, value);
                    }
                }
            }

            return clone;
        }

        /// <summary>
        ///     Signals the <see cref="PropertyBag" /> that a tracked property value has been changed outside of the standard
        ///     property value accessor methods.
        /// </summary>
        /// <param name="propertyName">The name of the property whose value has been changed.</param>
        /// <param name="value">The new (or unchanged) value of the property.</param>
        public void EmitModified(string propertyName, object value)
        {
            // This is always reported as an update, even when the value did not change. It is also
            // reported when the name has no stored value.
            this.EventAccumulator.OnUpdated(propertyName, value);
        }

        /// <summary>
        ///     Signals the <see cref="PropertyBag" /> that a property's option has been changed.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public void EmitOptionsModified(string propertyName)
        {
        }

        /// <summary>
        ///     Gets or sets the default property option value handler.
        /// </summary>
        public IPropertyOptionHandler OptionHandler { get; set; }

        /// <summary>
        ///     Sets the the property's option.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="optionName">Name of the option.</param>
        /// <param name="value">The value.</param>
        /// <returns>True if the option was set, false otherwise.</returns>
        public bool SetPropertyOption(string propertyName, string optionName, object value)
        {
            // False means there is no descriptor, the property is not defined, or it has no option
            // handler. True only means the handler was called, not that the option was stored.
            if (this.Descriptor != null)
            {
                PropertyDescriptor descriptor = this.Descriptor.Get(propertyName);

                if (descriptor != null)
                {
                    IPropertyOptionHandler optionHandler = descriptor.OptionHandler;
                    if (optionHandler != null)
                    {
                        optionHandler.SetOption(optionName, descriptor, this, value);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        ///     Reverts the property's option to its default value.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="optionName">Name of the option.</param>
        /// <returns>Returns true if the operation was successfull otherwise false.</returns>
        public bool RemovePropertyOption(string propertyName, string optionName)
        {
            if (this.Descriptor != null)
            {
                // Same lookup order as SetPropertyOption. True means the handler's RemoveOption
                // was called.
                PropertyDescriptor descriptor = this.Descriptor.Get(propertyName);

                if (descriptor != null)
                {
                    IPropertyOptionHandler optionHandler = descriptor.OptionHandler;
                    if (optionHandler != null)
                    {
                        optionHandler.RemoveOption(optionName, descriptor, this);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        ///     Gets the the property's option.
        /// </summary>
        /// <typeparam name="TValue">The type of the option's value.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="optionName">Name of the option.</param>
        /// <param name="value">The value.</param>
        /// <returns>Returns true if the operation was successfull otherwise false.</returns>
        public bool GetPropertyOption<TValue>(string propertyName, string optionName, out TValue value)
        {
            if (this.Descriptor != null)
            {
                PropertyDescriptor descriptor = this.Descriptor.Get(propertyName);
                if (descriptor != null)
                {
                    IPropertyOptionHandler optionHandler = descriptor.OptionHandler;
                    if (optionHandler != null)
                    {
                        // The result is whatever the option handler reports. The default value is
                        // returned below only when no handler can be reached.
                        return optionHandler.GetOption(optionName, descriptor, this, out value);
                    }
                }
            }

            value = default(TValue);
            return false;
        }

        /// <summary>
        ///     Gets a sequence containing all the non-default property names of the <see cref="PropertyBag" />.
        /// </summary>
        /// <returns>The enumeration of the non-default property names.</returns>
        protected IEnumerable<string> EnumerateNonDefaultPropertyNames()
        {
            // Yields stored names only. Properties that exist only as descriptor defaults are left
            // out.
            foreach (string propertyName in this.properties.Keys)
            {
                yield return propertyName;
            }
        }

        /// <summary>
        ///     Gets a sequence containing all the property names of the <see cref="PropertyBag" />.
        /// </summary>
        /// <returns>The enumeration of the property names.</returns>
        public IEnumerable<string> EnumeratePropertyNames()
        {
            // Descriptor names come first, then stored names. A name that is both defined and
            // stored is yielded twice, so callers that need unique names must remove duplicates.
            if (this.Descriptor != null)
            {
                foreach (string propertyName in this.Descriptor.EnumeratePropertyNames())
                {
                    yield return propertyName;
                }
            }

            foreach (string propertyName in this.properties.Keys)
            {
                yield return propertyName;
            }
        }

        /// <summary>
        ///     Gets the directly stored or default value of the named property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The retrieved value.</param>
        /// <returns>
        ///     Returns <c>True</c> if the property exists and the value is retrieved successfully, <c>False</c>
        ///     otherwise.
        /// </returns>
        public bool TryGetLocalValue(string propertyName, out object value)
        {
            // A stored value wins over the descriptor default, even when the stored value is null.
            if (this.properties.TryGetValue(propertyName, out value))
            {
                return true;
            }

            if (this.Descriptor != null)
            {
                PropertyDescriptor descriptor = this.Descriptor.Get(propertyName);
                if (descriptor != null)
                {
                    // An undefined name without a stored value gives false. A defined name always
                    // gives true, even when its default is null.
                    value = descriptor.Default;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Removes the directly stored value of the property thus reverting to the default value.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Returns <c>True</c> if the value is removed successfully, <c>False</c> if no such value is stored.</returns>
        public bool RemoveLocalValue(string propertyName)
        {
            object value;

            // The value is read before removal so that the removed value can be passed to the
            // accumulator. Only stored values can be removed, and a default alone gives false.
            if (this.properties.TryGetValue(propertyName, out value) && this.properties.Remove(propertyName))
            {
                this.EventAccumulator.OnRemoved(propertyName, value);
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Removes the directly stored value of the named property thus reverting to the default value.
        /// </summary>
        /// <param name="propertyPath">Name or path of the property.</param>
        /// <returns>Returns <c>True</c> if the value is removed successfully, <c>False</c> if no such value is stored.</returns>
        public bool RemoveValue(string propertyPath)
        {
            string[] propertyGroups;
            uint propertyGroupCount;
            string propertyName;

            // A path that cannot be split is treated as nothing to remove.
            if (PropertyBagHelpers.SplitPropertyPath(propertyPath, out propertyGroups, out propertyGroupCount, out propertyName))
            {
                if (propertyGroupCount > 0)
                {
                    PropertyBag propertyGroup;

                    // Groups are looked up, never created, when removing. A path through a missing
                    // group gives false.
                    if (PropertyBagHelpers.GetGroup(this, propertyGroups, 0, propertyGroupCount, out propertyGroup))
                    {
                        return propertyGroup.RemoveLocalValue(propertyName);
                    }

                    return false;
                }

                return this.RemoveLocalValue(propertyName);
            }

            return false;
        }

        /// <summary>
        ///     Sets the directly stored value of the named property.
        /// </summary>
        /// <param name="propertyPath">Name or path of the property.</param>
        /// <param name="value">The new value.</param>
        /// <returns>
        ///     Returns <c>null</c> if the value is set successfully, returns <c>PropertyValidationResult</c> instance if the
        ///     value is not set because the property does not allow
        ///     undefined properties and the property of the specified name is not found by the property descriptor or the value
        ///     is rejected by the property validator.
        /// </returns>
        public PropertyValidationResult SetValue(string propertyPath, object value)
        {
            PropertyBag propertyGroup = this;

            string[] propertyGroups;
            uint propertyGroupCount;
            string propertyName;

            if (PropertyBagHelpers.SplitPropertyPath(propertyPath, out propertyGroups, out propertyGroupCount, out propertyName))
            {
                if (propertyGroupCount > 0)
                {
                    // Missing groups along the path are created here. A non-null result means some
                    // step of the path could not be used as a group, and nothing is written.
                    PropertyValidationResult result = PropertyBagHelpers.GetOrCreateGroup(this, propertyGroups, 0, propertyGroupCount, out propertyGroup);

                    if (result != null)
                    {
                        return result;
                    }
                }

                if (propertyGroup.Descriptor != null)
                {
                    PropertyDescriptor descriptor = propertyGroup.Descriptor.Get(propertyName);

                    if (descriptor != null)
                    {
                        IPropertyValueHandler valueHandler = descriptor.ValueHandler;

                        if (valueHandler != null)
                        {
                            // When a value handler exists, it decides how the value is stored and
                            // what is returned. Validation and the stored dictionary below are
                            // skipped.
                            return valueHandler.Set(propertyName, value, descriptor, propertyGroup);
                        }

                        PropertyValidationResult result = descriptor.Validate(value, propertyGroup);

                        // Only a NotPossible result blocks the write. Weaker results are stored
                        // anyway and returned, so a non-null return does not always mean the value
                        // was rejected.
                        if (result != null && result.Flags.HasFlag(PropertyValidationResultFlags.NotPossible))
                        {
                            return result;
                        }

                        propertyGroup.SetInternal(propertyName, value);
                        return result;
                    }

                    // Names missing from the descriptor are rejected unless the bag allows
                    // undefined properties. When it does, they are stored without validation
                    // below.
                    if (!propertyGroup.Descriptor.BagFlags.HasFlag(PropertyBagFlags.AllowUndefinedProperties))
                    {
                        return new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_NAME, PropertyValidationResultFlags.NotPossible);
                    }
                }

                // Reached for bags without a descriptor and for allowed undefined names. No
                // validation takes place.
                propertyGroup.SetInternal(propertyName, value);
                return null;
            }

            return new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_PATH, PropertyValidationResultFlags.NotPossible);
        }

        /// <summary>
        ///     Sets the directly stored value of the named property.
        /// </summary>
        /// <typeparam name="TValue">The type of the property value.</typeparam>
        /// <param name="propertyPath">Name or path of the property.</param>
        /// <param name="value">
        ///     The new value. If we "create" this property because it doesn't exist, then we copy the default
        ///     value since we have to register a complete, functional object for this property.
        /// </param>
        /// <param name="validationResult">If the value is rejected by the validator this stores the validation result.</param>
        /// <returns>Returns <c>True</c> if the value is set successfully, returns <c>False</c> otherwise.</returns>
        public bool SetValue<TValue>(string propertyPath, TValue value, out PropertyValidationResult validationResult)
        {
            bool modified;

            validationResult = this.SetValue(propertyPath, value, out modified);
            return modified;
        }

        /// <summary>
        ///     Sets the directly stored value of the named property.
        /// </summary>
        /// <typeparam name="TValue">The type of the property value.</typeparam>
        /// <param name="propertyPath">Name or path of the property.</param>
        /// <param name="value">
        ///     The new value. If we "create" this property because it doesn't exist, then we copy the default
        ///     value since we have to register a complete, functional object for this property.
        /// </param>
        /// <param name="modified">True if the value of the property has changed.</param>
        /// <returns>Returns <c>null</c> if the value is set successfully, returns <c>PropertyValidationResult</c> if the
        ///     value is not set because the property does not allow
        ///     undefined properties and the property of the specified name is not found by the property descriptor or the value
        ///     is rejected by the property validator.</returns>
        public PropertyValidationResult SetValue<TValue>(string propertyPath, TValue value, out bool modified)
        {
            // The default comparer uses IEquatable or Equals for TValue. Below it decides whether
            // a write can be skipped because the value did not change.
            EqualityComparer<TValue> comparer = EqualityComparer<TValue>.Default;

            modified = false;

            // Split the full property path into components (separated by dots).
            string[] groupNames = propertyPath.Trim().Split(new[] {PROPERTY_GROUP_SEPARATOR}, StringSplitOptions.RemoveEmptyEntries);

            // RemoveEmptyEntries drops empty parts, so "ui..width" is read as "ui.width". A blank
            // path gives no parts and is reported as an invalid path.
            if (groupNames.Length > 0)
            {
                uint groupIndex = 0;

                // Each component must point to a nested property group that is defined by means of "property bag" property type.
                PropertyBag propertyGroup = this;
                int pathComponentsCount = groupNames.Length;

                // Every part except the last must be a group. For "ui.window.width", "ui" and
                // "window" are walked or created, and "width" is the name that is set.
                for (; groupIndex < pathComponentsCount - 1; groupIndex++)
                {
                    string groupName = groupNames[groupIndex];
                    object groupValue;

                    // Only stored values are checked. A group that exists only as a descriptor
                    // default is created as a new stored bag here.
                    if (!propertyGroup.properties.TryGetValue(groupName, out groupValue))
                    {
                        PropertyBag newGroup;

                        if (propertyGroup.Descriptor != null)
                        {
                            // A group name is accepted only if the descriptor defines it with a
                            // PropertyBagDescriptor. Any other definition, or none, stops the
                            // path.
                            PropertyBagDescriptor groupDescriptor = propertyGroup.Descriptor.Get(groupName) as PropertyBagDescriptor;

                            if (groupDescriptor != null)
                            {
                                newGroup = new PropertyBag(groupDescriptor);
                                // Creating a group counts as a change, so modified can be true
                                // even if the final write below is skipped.
                                propertyGroup.SetValue(groupName, newGroup, out modified);
                                propertyGroup = newGroup;
                            }
                            else
                            {
                                return new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_PATH, PropertyValidationResultFlags.NotPossible);
                            }
                        }
                        else
                        {
                            // Without a descriptor, any group name is accepted and a plain bag is
                            // created with the default comparer.
                            newGroup = new PropertyBag();
                            propertyGroup.SetValue(groupName, newGroup, out modified);
                            propertyGroup = newGroup;
                        }
                    }
                    else
                    {
                        // A stored value that is not a bag cannot be walked through. It is
                        // reported instead of being replaced.
                        PropertyBag subpropertyGroup = groupValue as PropertyBag;
                        if (subpropertyGroup == null)
                        {
                            return new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_PATH, PropertyValidationResultFlags.NotPossible);
                        }

                        propertyGroup = subpropertyGroup;
                    }
                }

                string propertyName = groupNames[groupIndex];

                if (propertyGroup.Descriptor != null)
                {
                    PropertyDescriptor descriptor = propertyGroup.Descriptor.Get(propertyName);

                    if (descriptor != null)
                    {
                        IPropertyValueHandler valueHandler = descriptor.ValueHandler;

                        if (valueHandler != null)
                        {
                            return valueHandler.Set(propertyName, value, descriptor, propertyGroup);
                        }

                        PropertyValidationResult result = descriptor.Validate(value, propertyGroup);

                        if (result != null && result.Flags.HasFlag(PropertyValidationResultFlags.NotPossible))
                        {
                            return result;
                        }

                        object sourceValue;
                        if (propertyGroup.properties.TryGetValue(propertyName, out sourceValue))
                        {
                            // The stored value is compared only when it has the type of the new
                            // value. A stored value of another type is always replaced.
                            if (sourceValue is TValue)
                            {
                                // An equal value is not written again, so no update event is
                                // raised and modified stays false.
                                if (!comparer.Equals((TValue)sourceValue, value))
                                {
                                    modified = propertyGroup.SetInternal(propertyName, value);
                                }
                            }
                            else
                            {
                                modified = propertyGroup.SetInternal(propertyName, value);
                            }
                        }
                        else
                        {
                            // A name without a stored value is always written, even when the new
                            // value equals the default.
                            propertyGroup.SetInternal(propertyName, value);
                            modified = true;
                        }

                        return result;
                    }

                    // Names missing from the descriptor are rejected here unless undefined
                    // properties are allowed.
                    if (!propertyGroup.Descriptor.BagFlags.HasFlag(PropertyBagFlags.AllowUndefinedProperties))
                    {
                        return new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_NAME, PropertyValidationResultFlags.None);
                    }
                }

                object groupValue2;
                if (propertyGroup.properties.TryGetValue(propertyName, out groupValue2))
                {
                    if (groupValue2 is TValue)
                    {
                        if (!comparer.Equals((TValue)groupValue2, value))
                        {
                            modified = propertyGroup.SetInternal(propertyName, value);
                        }
                    }
                    else
                    {
                        modified = propertyGroup.SetInternal(propertyName, value);
                    }
                }
                else
                {
                    propertyGroup.SetInternal(propertyName, value);
                    modified = true;
                }

                return null;
            }

            // A path that splits into no parts is reported as invalid and nothing is written.
            return new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_PATH, PropertyValidationResultFlags.None);
        }

        /// <summary>
        ///     Sets the directly stored value of the named property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The new value.</param>
        /// <returns>
        ///     Returns <c>null</c> if the value is set successfully, or returns a <c>PropertyValidationResult</c> instance if the
        ///     validation failed for this property and the new value was rejected.
        /// </returns>
        public PropertyValidationResult SetLocalValue(string propertyName, object value)
        {
            if (this.Descriptor != null)
            {
                PropertyDescriptor descriptor = this.Descriptor.Get(propertyName);

                if (descriptor != null)
                {
                    // An incoming bag is not stored as it is. Its values are copied into a new bag
                    // that uses the property's group descriptor, so later changes to the caller's instance
                    // do not reach this bag.
                    PropertyBag clonedBag = value as PropertyBag;
                    if (clonedBag != null)
                    {
                        value = new PropertyBag(descriptor as PropertyBagDescriptor, clonedBag);
                    }

                    IPropertyValueHandler valueHandler = descriptor.ValueHandler;

                    if (valueHandler != null)
                    {
                        return valueHandler.Set(propertyName, value, descriptor, this);
                    }

                    // As in SetValue, only NotPossible stops the write. In this method a weaker
                    // result is not returned, so it is lost and null comes back.
                    PropertyValidationResult result = descriptor.Validate(value, this);

                    if (result != null && result.Flags.HasFlag(PropertyValidationResultFlags.NotPossible))
                    {
                        return result;
                    }

                    this.SetInternal(propertyName, value);
                    return null;
                }

                // Without the flag, a name the descriptor does not define cannot be stored here.
                if (!this.Descriptor.BagFlags.HasFlag(PropertyBagFlags.AllowUndefinedProperties))
                {
                    return new PropertyValidationResult(PropertyValidationResult.INVALID_PROPERTY_NAME, PropertyValidationResultFlags.NotPossible);
                }
            }

            {
                // Bags are copied the same way on the path without a descriptor, with a null
                // descriptor in that case.
                PropertyBag clonedBag = value as PropertyBag;
                if (clonedBag != null)
                {
                    value = new PropertyBag(this.Descriptor, clonedBag);
                }
            }

            this.SetInternal(propertyName, value);
            return null;
        }

        /// <summary>
        ///     Sets the directly stored value of the named property disregarding the property validator and descriptor.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The new value.</param>
        /// <returns>Returns <c>True</c> if the value changed, <c>False</c> otherwise.</returns>
        public bool SetInternal(string propertyName, object value)
        {
            // This skips descriptors, validators and value handlers. Both branches return true, so
            // a caller's modified flag becomes true whenever this runs.
            object originalValue;

            if (this.properties.TryGetValue(propertyName, out originalValue))
            {
                // Replacing an existing entry is reported as an update, even if the value is the
                // same. A new entry is reported as added.
                this.properties[propertyName] = value;
                this.eventAccumulator.OnUpdated(propertyName, value);
                return true;
            }

            this.properties.Add(propertyName, value);
            this.eventAccumulator.OnAdded(propertyName, value);
            return true;
        }

        /// <summary>
        ///     Gets the directly stored or default value of the named property disregarding the property validator and descriptor.
        /// </summary>
        /// <typeparam name="TValue">The type of the property value.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The retrieved value.</param>
        /// <returns>
        ///     Returns <c>True</c> if the value could be retrieved successfully, returns <c>False</c> if no such value is stored
        ///     or if the value is not of the specified type.
        /// </returns>
        public bool GetInternal<TValue>(string propertyName, out TValue value)
        {
            object data;
            if (this.properties.TryGetValue(propertyName, out data))
            {
                // A stored value of the wrong type gives false. It does not fall back to the
                // default, because a stored value hides the default.
                if (data is TValue)
                {
                    value = (TValue)data;
                    return true;
                }

                value = default(TValue);
                return false;
            }

            if (this.Descriptor != null)
            {
                PropertyDescriptor descriptor = this.Descriptor.Get(propertyName);
                // The default is used only when its type matches. A null default never matches
                // with the is check.
                if (descriptor != null && descriptor.Default is TValue)
                {
                    value = (TValue)descriptor.Default;
                    return true;
                }
            }

            value = default(TValue);
            return false;
        }

        /// <summary>
        ///     Gets the directly stored or default value of the named property disregarding the property validator and descriptor.
        /// </summary>
        /// <typeparam name="TValue">The type of the property value.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The retrieved value.</param>
        /// <param name="useDefault">Determines whether the default value of the property should be returned for undefined properties.</param>
        /// <returns>
        ///     Returns <c>True</c> if the value could be retrieved successfully, returns <c>False</c> if no such value is stored
        ///     or if the value is not of the specified type.
        /// </returns>
        public bool GetInternal<TValue>(string propertyName, out TValue value, bool useDefault)
        {
            object data;
            if (this.properties.TryGetValue(propertyName, out data))
            {
                if (data is TValue)
                {
                    value = (TValue)data;
                    return true;
                }

                value = default(TValue);
                // A stored null counts as success only for types that can hold null. For example,
                // null read as int? gives true, but read as int gives false.
                return (data == null) && TypeHelpers.IsNullableType(typeof(TValue));
            }

            // With useDefault false, only stored values count, and undefined or unstored names
            // give false.
            if (useDefault && this.Descriptor != null)
            {
                PropertyDescriptor descriptor = this.Descriptor.Get(propertyName);
                if (descriptor != null)
                {
                    if (descriptor.Default is TValue)
                    {
                        value = (TValue)descriptor.Default;
                        return true;
                    }

                    // A null default counts as found only for properties flagged Nullable. The
                    // caller then gets default(TValue).
                    if (descriptor.Flags.HasFlag(PropertyFlags.Nullable) && descriptor.Default == null)
                    {
                        value = default(TValue);
                        return true;
                    }
                }
            }

            value = default(TValue);
            return false;
        }

        /// <summary>
        ///     Determines whether the property bag contains the named property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>
        ///     Returns <c>True</c> if the property bag contains local value for the specified property or the property is
        ///     defined by the descriptor of this bag, returns <c>False</c> otherwise.
        /// </returns>
        public bool ContainsInternal(string propertyName)
        {
            // Either a stored value or a descriptor definition makes the name present, so a name
            // that has only a default counts as contained.
            if (this.properties.ContainsKey(propertyName))
            {
                return true;
            }

            if (this.Descriptor != null && this.Descriptor.Get(propertyName) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        ///     Gets the value of the named property.
        /// </summary>
        /// <typeparam name="T">The type of the named property.</typeparam>
        /// <param name="propertyPath">Name or path of the property. Do not prefix with "property://".</param>
        /// <param name="value">The value of the specified property.</param>
        /// <returns>Returns <c>True</c> if the requested value is found, <c>False</c> if not.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the specified property path is <see langword="null" />.</exception>
        public bool GetValue<T>(string propertyPath, out T value)
        {
            object retrievedValue;

            // A value of another type gives false, the same as a missing value, so callers cannot
            // tell the two cases apart.
            if (this.GetValue(propertyPath, out retrievedValue) && retrievedValue is T)
            {
                value = (T)retrievedValue;
                return true;
            }

            value = default(T);
            return false;
        }

        /// <summary>
        ///     Gets the value of the named property.
        /// </summary>
        /// <typeparam name="T">The type of the named property.</typeparam>
        /// <param name="propertyPath">Name or path of the property. Do not prefix with "property://".</param>
        /// <param name="defaultValue">If the property doesn't exist, the default value is returned.</param>
        /// <returns>The actual value of the property.</returns>
        public T GetValue<T>(string propertyPath, T defaultValue)
        {
            object retrievedValue;
            // The fallback is returned both when the path is missing and when the value has
            // another type.
            if (this.GetValue(propertyPath, out retrievedValue) && retrievedValue is T)
            {
                return (T)retrievedValue;
            }

            return defaultValue;
        }

        /// <summary>
        ///     Gets the value of the named property.
        /// </summary>
        /// <param name="propertyPath">Name or path of the property. Do not prefix with "property://".</param>
        /// <param name="value">The value of the specified property.</param>
        /// <returns>Returns <c>True</c> if the requested value is found, <c>False</c> if not.</returns>
        /// <exception cref="ArgumentNullException">Thrown if the specified property path is <see langword="null" />.</exception>
        public bool GetValue(string propertyPath, out object value)
        {
            // Only this overload checks for null. The typed overloads reach it through this check.
            if (propertyPath == null)
            {
                throw new ArgumentNullException("propertyPath");
            }

            string[] propertyGroups;
            uint propertyGroupsCount;
            string propertyName;

            if (PropertyBagHelpers.SplitPropertyPath(propertyPath, out propertyGroups, out propertyGroupsCount, out propertyName))
            {
                PropertyBag container = this;

                if (propertyGroupsCount > 0)
                {
                    int unknownGroupIndex;
                    // Groups are only looked up here, so reading never creates a group.
                    if (!PropertyBagHelpers.GetGroup(this, propertyGroups, 0, propertyGroupsCount, out unknownGroupIndex, out container))
                    {
                        // A negative index means the failure was not caused by a missing group
                        // along the path. There is nothing to take a default from.
                        if (unknownGroupIndex < 0)
                        {
                            value = null;
                            return false;
                        }

                        // Get the group we know and take the property's default value out of it if present.
                        PropertyBagDescriptor unknownGroupDescriptor;
                        // The descriptors are walked from the first missing group to the end of
                        // the group list, starting from the container's descriptor. For "a.b.c"
                        // where "a" is stored but "b" is not, the index is 1 and one group
                        // descriptor, "b", is looked up.
                        if (!PropertyBagHelpers.GetPropertyGroupDescriptor(container.Descriptor, propertyGroups, (uint)unknownGroupIndex, (uint)(propertyGroupsCount - unknownGroupIndex), out unknownGroupDescriptor))
                        {
                            value = null;
                            return false;
                        }

                        PropertyDescriptor unknownGroupPropertyDescriptor = unknownGroupDescriptor.Get(propertyName);
                        if (unknownGroupPropertyDescriptor != null)
                        {
                            // Reading through groups that were never created still gives the
                            // default defined deep in the descriptor tree.
                            value = unknownGroupPropertyDescriptor.Default;
                            return true;
                        }

                        value = null;
                        return false;
                    }
                }

                // A value handler on the descriptor takes over the read. Otherwise the stored
                // value or the default comes from GetInternal.
                PropertyDescriptor descriptor = PropertyBagHelpers.GetPropertyDescriptor(container, propertyName);
                if (descriptor != null)
                {
                    IPropertyValueHandler valueHandler = descriptor.ValueHandler;

                    if (valueHandler != null)
                    {
                        return valueHandler.Get(propertyName, descriptor, container, out value);
                    }
                }

                // The object overload of GetInternal is used here, so any stored value is returned
                // whatever its type.
                return container.GetInternal(propertyName, out value);
            }

            value = null;
            return false;
        }

        /// <summary>
        ///     Determines whether a property value for the specified property path is stored in this property bag.
        /// </summary>
        /// <param name="propertyPath">Name or path of the property. Do not prefix with "property://".</param>
        /// <returns>
        ///     Returns <c>True</c> if a property value is stored, <c>False</c> if a default value should be
        ///     used.
        /// </returns>
        public bool Contains(string propertyPath)
        {
            string[] propertyGroups;
            uint propertyGroupsCount;
            string propertyName;

            if (PropertyBagHelpers.SplitPropertyPath(propertyPath, out propertyGroups, out propertyGroupsCount, out propertyName))
            {
                PropertyBag container = this;

                if (propertyGroupsCount > 0)
                {
                    int unknownGroupIndex;
                    if (!PropertyBagHelpers.GetGroup(this, propertyGroups, 0, propertyGroupsCount, out unknownGroupIndex, out container))
                    {
                        // As in GetValue, names inside groups that were never created count as
                        // contained when the descriptor tree defines them.
                        if (unknownGroupIndex >= 0)
                        {
                            PropertyBagDescriptor unknownGroupDescriptor;
                            if (!PropertyBagHelpers.GetPropertyGroupDescriptor(container.Descriptor, propertyGroups, (uint)unknownGroupIndex, (uint)(propertyGroupsCount - unknownGroupIndex), out unknownGroupDescriptor))
                            {
                                return false;
                            }

                            if (unknownGroupDescriptor.Get(propertyName) != null)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }

                // True also for names that have only a descriptor default, so this does not prove
                // a value was stored.
                return container.ContainsInternal(propertyName);
            }

            return false;
        }

        /// <summary>
        ///     Validates whether or not all the values of the <see cref="PropertyBag" /> and nested ones are valid using the
        ///     <see cref="PropertyBagDescriptor" /> of this <see cref="PropertyBag" />.
        /// </summary>
        /// <returns></returns>
        public PropertyBagValidationResult Validate(bool includeIndividualValidationResults)
        {
            // Returns null when there is no descriptor, so a null result means validation did not
            // run.
            if (this.Descriptor != null)
            {
                return this.Descriptor.Validate(this, includeIndividualValidationResults);
            }

            return null;
        }
    }
}
