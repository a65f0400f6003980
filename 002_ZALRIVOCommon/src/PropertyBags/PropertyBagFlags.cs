using System;

namespace ZALRIVO.Common.PropertyBags
{
  /// <summary>
  /// Flags which changes the properties behavior of a property bag.
  /// </summary>
  [Flags]
  public enum PropertyBagFlags
  {
    /// <summary>
    /// With no flags, reading an undefined property throws.
    /// </summary>
    None = 0,

    /// <summary>
    /// When this flags is active, GetProperty() return the default type value of the given
    /// type if the property is not defined. When this flag is turned off, an exception 
    /// is thrown. SetProperty() always throws an exception if the property is not defined,
    /// regardless of whether this flag is set or not.
    /// </summary>
    AllowUndefinedProperties = 1,
  }
}
