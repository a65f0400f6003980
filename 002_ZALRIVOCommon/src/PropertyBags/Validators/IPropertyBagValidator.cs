namespace ZALRIVO.Common.PropertyBags.Validators
{
  /// <summary>
  /// Implementations of this interface are used to validate a property bag after a new property bag
  /// is set for an object.
  /// </summary>
  public interface IPropertyBagValidator
  {
    /// <summary>
    /// Checks the bag as a whole, not single properties.
    /// </summary>
    PropertyBagValidationResult Validate(PropertyBag propertyBag);
  }
}
