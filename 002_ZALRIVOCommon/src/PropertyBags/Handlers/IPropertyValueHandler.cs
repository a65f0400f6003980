/*
 * Sets and reads property values for a property bag; Set returns a validation result, while Get
 * reports success and returns the value through an out parameter.
 */
using ZALRIVO.Common.PropertyBags.Validators;

namespace ZALRIVO.Common.PropertyBags.Handlers
{
  public interface IPropertyValueHandler
  {
    PropertyValidationResult Set(string propertyName, object value, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag);
    bool Get<TValue>(string propertyName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag, out TValue value);
  }
}
