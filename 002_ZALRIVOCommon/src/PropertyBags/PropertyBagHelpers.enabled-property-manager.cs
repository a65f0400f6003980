/*
 * Two value handlers link a boolean enabling property to a dependent property;
 * LinkDependentProperties attaches them and stores each one's partner name as an option.
 */
using System;
using ZALRIVO.Common.PropertyBags.Handlers;
using ZALRIVO.Common.PropertyBags.Validators;


namespace ZALRIVO.Common.PropertyBags
{
    partial class PropertyBagHelpers
    {
        public class EnabledPropertyValueHandler : AbstractPropertyValueHandler
        {
            public override PropertyValidationResult Set(string propertyName, object value, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag)
            {
                // The base set runs first; a NotPossible result is returned at once, and no
                // notification is sent for the dependent property.
                var result = base.Set(propertyName, value, propertyDescriptor, propertyBag);
                if (result != null && result.Flags.HasFlag(PropertyValidationResultFlags.NotPossible))
                {
                    return result;
                }

                string dependentPropertyName;
                // Only a boolean value with a stored partner name sends a notice: true re-emits
                // the dependent's current value, and false emits null for it, matching what
                // DependentPropertyValueHandler reports.
                if (value is bool && propertyDescriptor.GetOption("dependentProperty", out dependentPropertyName))
                {
                    if ((bool) value)
                    {
                        object dependentValue;
                        propertyBag.GetValue(dependentPropertyName, out dependentValue);
                        propertyBag.EmitModified(dependentPropertyName, dependentValue);
                    }
                    else
                    {
                        propertyBag.EmitModified(dependentPropertyName, null);
                    }    
                }
                return result;
            }
        }


        class DependentPropertyValueHandler : AbstractPropertyValueHandler
        {
            public override bool Get<TValue>(string propertyName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag, out TValue value)
            {
                string enabledPropertyName;
                if (propertyDescriptor.GetOption("enabledProperty", out enabledPropertyName))
                {
                    bool isEnabled;
                    // While the enabled property reads false, the dependent reads as the default
                    // of TValue and the result is true, whatever is stored; otherwise the base
                    // handler reads the stored value.
                    propertyBag.GetValue(enabledPropertyName, out isEnabled);
                    if (!isEnabled)
                    {
                        value = default(TValue);
                        return true;
                    }
                }

                return base.Get(propertyName, propertyDescriptor, propertyBag, out value);
            }                    
        }
    }
}
