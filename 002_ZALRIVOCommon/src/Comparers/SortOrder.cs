namespace ZALRIVO.Common.Comparers
{
  /// <summary>
  ///   Represents the possible sort orders: ascending and descending.
  /// </summary>
  public enum SortOrder
  {
    /// <summary>
    /// Ascending is 0, so a default SortOrder sorts ascending.
    /// </summary>
    Ascending = 0,
    Descending = 1
  }
}
