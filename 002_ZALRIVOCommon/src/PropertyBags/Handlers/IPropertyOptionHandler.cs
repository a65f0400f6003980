namespace ZALRIVO.Common.PropertyBags.Handlers
{
  /// <summary>
  /// A property option handler is a class that gets and sets property options based on the property bag
  /// that it is member of, its name and the complete property name (incl. part before dot).
  /// </summary>
  public interface IPropertyOptionHandler
  {
    /// <summary>
    /// Options are addressed by name together with the descriptor and owning bag.
    /// </summary>
    void SetOption(string optionName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag, object value);
    /// <summary>
    /// Returns false when the option cannot be provided as TValue.
    /// </summary>
    bool GetOption<TValue>(string optionName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag, out TValue value);
    void RemoveOption(string optionName, PropertyDescriptor propertyDescriptor, PropertyBag propertyBag);
  }
}
