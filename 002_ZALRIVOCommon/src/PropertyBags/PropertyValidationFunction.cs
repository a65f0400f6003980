using ZALRIVO.Common.PropertyBags.Validators;

namespace ZALRIVO.Common.PropertyBags
{
  /// <summary>
  /// This function is used to validate a property value.
  /// </summary>
  /// <param name="propertyValue">
  /// The property value that should be validated; must not be null.
  /// </param>
  public delegate PropertyValidationResult PropertyValidationFunction(object propertyValue, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag);
}
