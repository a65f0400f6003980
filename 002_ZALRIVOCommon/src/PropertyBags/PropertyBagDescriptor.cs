using System;
using System.Collections.Generic;
using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.PropertyBags.Validators;


namespace ZALRIVO.Common.PropertyBags
{
    /// <summary>
    /// Describes a property whose value is itself a PropertyBag, and holds the descriptors of the
    /// bag's named properties.
    /// </summary>
    public class PropertyBagDescriptor : PropertyDescriptor
    {
        /// <summary>
        /// Keys use the default ordinal comparer, so property names are case-sensitive and each
        /// name can be registered once.
        /// </summary>
        private readonly Dictionary<string, PropertyDescriptor> propertyDescriptors;


        /// <summary>
        /// Gets or sets the property bag validator.
        /// </summary>
        public IPropertyBagValidator BagValidator { get; set; }


        /// <summary>
        /// Validates the specified property bag.
        /// </summary>
        /// <seealso cref="Validate(PropertyBag,out List{Tuple{string,string}})"/>
        public PropertyBagValidationResult Validate(PropertyBag propertyBag, bool includeIndividualValidationResults)
        {
            // With individual results requested, every described property is checked before the
            // bag validator runs.
            if (includeIndividualValidationResults)
            {
                // Created lazily so a fully valid bag allocates no list.
                List<Tuple<string, PropertyValidationResult>> propertyValidationResults = null;

                // Validate individual properties
                foreach (var propertyDescriptor in propertyDescriptors)
                {
                    object propertyValue;

                    // The return value is ignored; the value passed on for a missing property is
                    // whatever GetValue leaves in the out parameter.
                    propertyBag.GetValue(propertyDescriptor.Key, out propertyValue);

                    // A null result means the property is valid.
                    var result = propertyDescriptor.Value.Validate(propertyValue, propertyBag);
                    if (result != null)
                    {
                        if (propertyValidationResults == null)
                            propertyValidationResults = new List<Tuple<string, PropertyValidationResult>>();

                        // Add the property validation result
                        propertyValidationResults.Add(new Tuple<string, PropertyValidationResult>(propertyDescriptor.Key, result));
                    }
                }


                // Any failing property returns here, so the bag validator only runs when every
                // property passed.
                if (propertyValidationResults != null && propertyValidationResults.Count > 0)
                {
                    // Return a validation result explaining which properties failed validation
                    return new PropertyBagValidationResult("Property bag has validation messages", propertyValidationResults);
                }

                if (BagValidator != null)
                {
                    // Validate the bag
                    var bagValidationResult = BagValidator.Validate(propertyBag);

                    // Reached only with a null list, since a non-empty list returned above and the
                    // list is never left empty.
                    if (propertyValidationResults != null)
                    {
                        return new PropertyBagValidationResult(bagValidationResult.ResultCode, EnumeratorHelper.Enumerate(propertyValidationResults, bagValidationResult.EnumeratePropertyValidationResults()));
                    }

                    // Return bag validation result
                    return bagValidationResult;
                }

                if (propertyValidationResults != null)
                {
                    return new PropertyBagValidationResult(0u, propertyValidationResults);
                }

                // Null is the valid result; callers test for null, not for a success code.
                return null; // Property bag is valid
            }

            // Otherwise just valiate the bag
            return BagValidator == null ? null : BagValidator.Validate(propertyBag);
        }


        /// <summary>
        /// Validates the specified property bag; 
        /// </summary>
        /// <param name="propertyBag">The property bag.</param>
        /// <param name="errors">The validation errors.</param>
        /// <returns></returns>
        public virtual bool Validate(PropertyBag propertyBag, out List<Tuple<string,string>> errors)
        {
            // Always reports success with no errors unless a subclass overrides it.
            errors = null;
            return true;
        }


        /// <summary>
        /// Set only by the constructors.
        /// </summary>
        public PropertyBagFlags BagFlags { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyBagDescriptor"/> class.
        /// </summary>
        public PropertyBagDescriptor(PropertyBagFlags bagFlags = PropertyBagFlags.None)
            : base(typeof(PropertyBag), PropertyFlags.Nullable, null)
        {
            // The value type is fixed to PropertyBag and, in this overload, the bag is nullable.
            BagFlags = bagFlags;
            this.propertyDescriptors = new Dictionary<string, PropertyDescriptor>();
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyBagDescriptor"/> class.
        /// </summary>
        public PropertyBagDescriptor(PropertyFlags flags, PropertyBagFlags bagFlags = PropertyBagFlags.None)
            : base(typeof(PropertyBag), flags, null)
        {
            BagFlags = bagFlags;
            this.propertyDescriptors = new Dictionary<string, PropertyDescriptor>();
        }


        /// <summary>
        /// Enumerates in dictionary order, which is not guaranteed to be insertion order.
        /// </summary>
        public IEnumerable<string> EnumeratePropertyNames()
        {
            foreach (var propertyName in propertyDescriptors.Keys)
                yield return propertyName;
        }


        /// <summary>
        /// Gets a property descriptor by name; returns null if no property descriptor 
        /// exists with the specified property name.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <seealso cref="this[string]"/>
        public PropertyDescriptor Get(string propertyName)
        {
            PropertyDescriptor propertyDescriptor;
            if (propertyDescriptors.TryGetValue(propertyName, out propertyDescriptor))
                return propertyDescriptor;
            // Null here, unlike the indexer, which throws.
            return null;
        }


        /// <summary>
        /// Gets a property descriptor by name; throws an ArgumentOutOfRangeException if no
        /// property descriptor was registered with the specified property name.
        /// </summary>
        /// <param name="propertyName">The property name.</param>
        /// <seealso cref="Get(string)"/> 
        public PropertyDescriptor this[string propertyName]
        {
            get
            {
                PropertyDescriptor propertyDescriptor;
                if (propertyDescriptors.TryGetValue(propertyName, out propertyDescriptor))
                    return propertyDescriptor;

                // The missing name is passed as the exception's parameter name.
                throw new ArgumentOutOfRangeException(propertyName);
            }
        }


        /// <summary>
        /// Adds the specified property name and descriptor.
        /// </summary>
        public void Add(string propertyName, PropertyDescriptor propertyDescriptor)
        {
            // Throws ArgumentException if the name is already registered.
            propertyDescriptors.Add(propertyName, propertyDescriptor);
        }


        /// <summary>
        /// Adds the specified property name and descriptor with a localized display name.
        /// </summary>
        public void Add(string propertyName, string localizedDisplayName, PropertyDescriptor propertyDescriptor)
        {
            // The localized display name is not stored by this overload.
            propertyDescriptors.Add(propertyName, propertyDescriptor);
        }
    }
}
