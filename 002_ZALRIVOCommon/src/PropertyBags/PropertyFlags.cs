using System;

namespace ZALRIVO.Common.PropertyBags
{
  /// <summary>
  /// Flags which changes properties behavior of a property descriptor.
  /// </summary>
  [Flags]
  public enum PropertyFlags
  {
    /// <summary>
    /// No flags set; the Nullable bit below has no effect.
    /// </summary>
    None = 0,

    /// <summary>
    /// This flag is obsolete and has no meaning anymore.
    /// </summary>
    Nullable = 1
  }
}
