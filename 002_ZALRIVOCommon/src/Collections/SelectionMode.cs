namespace ZALRIVO.Common.Collections
{
  /// <summary>
  /// This enumeration describes the number of items that can be selected simultaneously.
  /// </summary>
  public enum SelectionMode
  {
    /// <summary>
    /// No items can be selected.
    /// </summary>
    None,

    /// <summary>
    /// Only one item can be selected at a time.
    /// </summary>
    Single,

    /// <summary>
    /// Multiple items can be selected at the same time, including ranges.
    /// </summary>
    Multiple,
  }
}
