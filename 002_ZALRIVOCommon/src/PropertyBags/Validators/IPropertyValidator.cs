/*
 * Checks a candidate property value against its descriptor and owning bag.
 */
namespace ZALRIVO.Common.PropertyBags.Validators
{
  public interface IPropertyValidator
  {
    PropertyValidationResult Validate(object value, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag);
  }
}
