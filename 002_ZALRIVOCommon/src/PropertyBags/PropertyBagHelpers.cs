/*
 * Static helpers that resolve dot-separated property paths against nested property bags and their
 * descriptors. SplitPropertyPath breaks a path into elements: all but the last are group names,
 * and the last is the property name. The group walkers then take a slice of those elements, given
 * by a start index and a length. GetPropertyGroupDescriptor follows the slice through nested
 * PropertyBagDescriptor registrations, GetGroup follows it through the values stored in the bags,
 * and GetOrCreateGroup does the same but inserts new bags where a step is missing. The remaining
 * helpers look up descriptors, link two descriptors through the enabled and dependent value
 * handlers, and list property names.
 */
using System;
using System.Collections.Generic;
using ZALRIVO.Common.PropertyBags.Handlers;
using ZALRIVO.Common.PropertyBags.Validators;


namespace ZALRIVO.Common.PropertyBags
{
    /// <summary>
    /// Property bag helper methods.
    /// </summary>
    public partial class PropertyBagHelpers
    {
        /// <summary>
        /// Splits a property path into its constituent group elements and property name.
        /// </summary>
        /// <param name="propertyPath">The property path.</param>
        /// <param name="propertyPathElements">Elements of the property path.</param>
        /// <param name="groupPathElementCount">The number of elements in the group component of the given property path.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public static bool SplitPropertyPath(string propertyPath, out string[] propertyPathElements, out uint groupPathElementCount, out string propertyName)
        {
            // A null path throws, while a blank path or one made only of dots returns false below.
            if (propertyPath != null)
            {
                // Trimming and dropping empty entries means leading, trailing or doubled dots are
                // ignored: " a..b. " gives ["a","b"].
                propertyPathElements = propertyPath.Trim().Split(new char[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
                if (propertyPathElements.Length > 0)
                {
                    // Example: "a.b.c" gives 3 elements, so the group count is 2 and the property
                    // name is elements[2], "c"; a single-element path has a group count of 0.
                    groupPathElementCount = (uint) (propertyPathElements.Length - 1);
                    propertyName = propertyPathElements[groupPathElementCount];
                    return true;
                }

                // The empty element array is still returned through the out parameter, with no
                // property name.
                groupPathElementCount = 0;
                propertyName = null;
                return false;
            }

            throw new ArgumentNullException("propertyPath");
        }


        /// <summary>
        /// Gets the property group descriptor.
        /// </summary>
        /// <param name="propertyBagDescriptor">The property bag descriptor.</param>
        /// <param name="groupPathElements">The group path elements.</param>
        /// <param name="startIndex">The start index.</param>
        /// <param name="length">The length.</param>
        /// <param name="groupPropertyDescriptor">The group property descriptor.</param>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        public static bool GetPropertyGroupDescriptor(PropertyBagDescriptor propertyBagDescriptor, string[] groupPathElements, uint startIndex, uint length, out PropertyBagDescriptor groupPropertyDescriptor)
        {
            // The out value starts at the given descriptor, so a zero length returns it unchanged
            // with true, and a null descriptor returns false with a null out value.
            if ((groupPropertyDescriptor = propertyBagDescriptor) != null)
            {
                if (length > 0)
                {
                    // Index of the last element to visit; e.g. start 1 and length 2 visit elements
                    // 1 and 2, so the array needs at least 3 entries or one of the checks below
                    // throws.
                    uint pathLength = startIndex + length - 1;
                    if (groupPathElements.Length <= startIndex)
                        throw new ArgumentOutOfRangeException("startIndex");
                    if (groupPathElements.Length <= pathLength)
                        throw new ArgumentOutOfRangeException("length");

                    for (uint pathIndex = startIndex; pathIndex <= pathLength; ++pathIndex)
                    {
                        string groupName = groupPathElements[pathIndex];

                        // Each step must be registered as a nested bag descriptor; a missing name
                        // or a descriptor of another kind ends the walk with false, leaving the
                        // out value at the last group reached.
                        var descriptor = groupPropertyDescriptor.Get(groupName) as PropertyBagDescriptor;
                        if (descriptor != null)
                            groupPropertyDescriptor = descriptor;
                        else
                            return false;
                    }
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Gets a property bag at the specified path.
        /// </summary>
        public static bool GetGroup(PropertyBag propertyBag, string[] groupPathElements, uint startIndex, uint length, out PropertyBag groupPropertyBag)
        {
            // Overload for callers that do not need the resume index.
            int itemIndex;
            return GetGroup(propertyBag, groupPathElements, startIndex, length, out itemIndex, out groupPropertyBag);
        }

        /// <summary>
        /// Gets a property bag at the specified path.
        /// </summary>
        public static bool GetGroup(PropertyBag propertyBag, string[] groupPathElements, uint startIndex, uint length, out int nextPropertyPathIndex, out PropertyBag groupPropertyBag)
        {
            groupPropertyBag = propertyBag;

            if (length > 0)
            {
                uint pathLength = startIndex + length - 1;
                if (groupPathElements.Length <= startIndex)
                    throw new ArgumentOutOfRangeException("startIndex");
                if (groupPathElements.Length <= pathLength)
                    throw new ArgumentOutOfRangeException("length");

                // Tracks the first element not yet consumed: after success it is one past the
                // slice, and after a failure it points at the element that could not be resolved.
                nextPropertyPathIndex = (int) startIndex;
                for (uint pathIndex = startIndex; pathIndex <= pathLength; ++pathIndex)
                {
                    string groupName = groupPathElements[pathIndex];

                    object propertyValue;
                    // A missing value stops the walk with false while the out bag stays at the
                    // last bag reached; a null value does the same, but a value of another type
                    // also sets the out bag to null.
                    if (!groupPropertyBag.GetInternal(groupName, out propertyValue, false))
                        return false;

                    if (propertyValue == null || (groupPropertyBag = propertyValue as PropertyBag) == null)
                    {
                        return false;
                    }

                    nextPropertyPathIndex = (int) pathIndex + 1;
                }
                return true;
            }

            // With nothing to walk, -1 marks that no element was consumed, and the root bag is
            // returned with true.
            nextPropertyPathIndex = -1;
            return true;
        }


        /// <summary>
        /// Gets a property bag at the specified path; creates any missing bags in between.
        /// </summary>
        public static PropertyValidationResult GetOrCreateGroup(PropertyBag propertyBag, string groupPath, out PropertyBag groupPropertyBag)
        {
            // Uses the same trimming and empty-entry rules as SplitPropertyPath, but treats every
            // element as a group name; a blank path yields the root bag and a null result.
            string[] groupPathElements = groupPath.Trim().Split(new char[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
            if (groupPathElements.Length > 0)
            {
                return GetOrCreateGroup(propertyBag, groupPathElements, 0, (uint) groupPathElements.Length, out groupPropertyBag);
            }

            groupPropertyBag = propertyBag;
            return null;
        }


        /// <summary>
        /// Gets a property bag at the specified path; creates any missing bags in between.
        /// </summary>
        public static PropertyValidationResult GetOrCreateGroup(PropertyBag propertyBag, string[] groupPathElements, uint startIndex, uint length, out PropertyBag groupPropertyBag)
        {
            // A null return means success, with the out bag at the end of the path; a NotPossible
            // result means the walk stopped, with the out bag at the last bag reached.
            groupPropertyBag = propertyBag;

            if (length > 0)
            {
                uint pathLength = startIndex + length - 1;
                if (groupPathElements.Length <= startIndex)
                    throw new ArgumentOutOfRangeException("startIndex");
                if (groupPathElements.Length <= pathLength)
                    throw new ArgumentOutOfRangeException("length");

                for (uint pathIndex = startIndex; pathIndex <= pathLength; ++pathIndex)
                {
                    string groupName = groupPathElements[pathIndex];

                    object propertyValue;
                    if (!groupPropertyBag.GetInternal(groupName, out propertyValue, false))
                    {
                        // When a step is missing, a bag with a descriptor may only gain a child
                        // that its descriptor registers as a nested bag descriptor, and the new
                        // bag is built from that descriptor; a bag without a descriptor accepts
                        // any name.
                        if (groupPropertyBag.Descriptor != null)
                        {
                            var propertyDescriptor = groupPropertyBag.Descriptor.Get(groupName) as PropertyBagDescriptor;
                            if (propertyDescriptor != null)
                            {
                                var nextGroupPropertyBag = new PropertyBag(propertyDescriptor, null);

                                // The new bag is stored in its parent before descending, so later
                                // calls find it as an existing value.
                                groupPropertyBag.SetValue(groupName, nextGroupPropertyBag);
                                groupPropertyBag = nextGroupPropertyBag;
                            }
                            else
                                return new PropertyValidationResult(1u, PropertyValidationResultFlags.NotPossible);
                        }
                        else
                        {
                            var nextGroupPropertyBag = new PropertyBag(null);

                            groupPropertyBag.SetValue(groupName, nextGroupPropertyBag);
                            groupPropertyBag = nextGroupPropertyBag;
                        }
                    }
                    else
                    {
                        // An existing value that is not a bag cannot be descended into, so the
                        // walk stops instead of overwriting it.
                        var nextGroupPropertyBag = propertyValue as PropertyBag;
                        if (nextGroupPropertyBag == null)
                            return new PropertyValidationResult(1u, PropertyValidationResultFlags.NotPossible);
                        groupPropertyBag = nextGroupPropertyBag;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Gets the property descriptor for the given property bag and property name.
        /// </summary>
        public static PropertyDescriptor GetPropertyDescriptor(PropertyBag propertyBag, string propertyName)
        {
            // A null bag throws, but a bag without a descriptor, or a name its descriptor does not
            // register, yields null.
            if (propertyBag != null)
            {
                if (propertyBag.Descriptor != null)
                {
                    return propertyBag.Descriptor.Get(propertyName);
                }
                return null;
            }
            throw new ArgumentNullException("propertyBag");
        }


        /// <summary>
        /// Links the dependent properties; when the 'enabledPropertyName' property is set to false, then the dependent 
        /// property is emitted with a null value.
        /// </summary>
        public static void LinkDependentProperties(PropertyBagDescriptor bagDescriptor, string enabledPropertyName, string dependentPropertyName)
        {
            // Both names must already be registered, since Get returns null for an unknown name.
            var enabledDescriptor = bagDescriptor.Get(enabledPropertyName);

            // The two handlers find each other through these options, each one storing the name of
            // its partner property.
            enabledDescriptor.ValueHandler = new EnabledPropertyValueHandler();
            enabledDescriptor.SetOption("dependentProperty", dependentPropertyName);

            var dependentDescriptor = bagDescriptor.Get(dependentPropertyName);

            dependentDescriptor.ValueHandler = new DependentPropertyValueHandler();
            dependentDescriptor.SetOption("enabledProperty", enabledPropertyName);
        }


        /// <summary>
        /// Lazy iterator: a null bag yields nothing, and a bag with a descriptor lists the
        /// descriptor's registered names rather than those held in the bag.
        /// </summary>
        public static IEnumerable<string> EnumeratePropertyNames(PropertyBag propertyBag)
        {
            if (propertyBag != null)
            {
                var bagDescriptor = propertyBag.Descriptor;
                if (bagDescriptor != null)
                {
                    foreach (var propertyName in bagDescriptor.EnumeratePropertyNames())
                        yield return propertyName;
                }
                else
                {
                    foreach (var propertyName in propertyBag.EnumeratePropertyNames())
                        yield return propertyName;
                }
            }
        }
    }
}
