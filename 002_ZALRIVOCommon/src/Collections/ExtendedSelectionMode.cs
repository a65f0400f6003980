using System;

namespace ZALRIVO.Common.Collections
{
  /// <summary>
  /// Provides more options for the selection of items than the 
  /// System.Windows.Forms.SelectionMode enumeration.
  /// </summary>
  [Flags]
  public enum ExtendedSelectionMode
  {
    /// <summary>
    /// Flags may be combined, for example CanBeEmpty | Browse is 3.
    /// </summary>
    CanBeEmpty = 1,
    Browse = 2
  }
}
