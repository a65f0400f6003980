namespace ZALRIVO.Common.Collections.Trees
{
  /// <summary>
  ///   This status code describes the different results from <see cref="GetTreeNodeByPath"/>.
  /// </summary>
  public enum GetTreeNodeByPathResult
  {
    /// <summary>
    ///   The path could be evaluated and an existing tree node was found.
    /// </summary>
    Exists,

    /// <summary>
    ///   The path could be evalauted but no tree node exists for it.
    /// </summary>
    Missing,

    /// <summary>
    ///   There are several tree nodes satisfying the path description;
    ///   possibly because the path was not specific enough or matched against more than one entry.
    /// </summary>
    /// <remarks>
    ///   If you use this result state, the path evaluation function should nevertheless continue
    ///   with as much working results as it can determine, ignoring the path portions that
    ///   caused the final ambiguity.
    /// </remarks>
    Ambiguous
  }
}
