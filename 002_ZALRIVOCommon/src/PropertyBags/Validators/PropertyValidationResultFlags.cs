using System;

namespace ZALRIVO.Common.PropertyBags.Validators
{
  /// <summary>
  /// Flags which changes the behavior of a property validation result. 
  /// </summary>
  [Flags]
  public enum PropertyValidationResultFlags
  {
    None = 0,
    /// <summary>
    /// Separate bits; both may be set together as 3.
    /// </summary>
    NotPossible = 1,
    ProposedValue = 2
  }
}
