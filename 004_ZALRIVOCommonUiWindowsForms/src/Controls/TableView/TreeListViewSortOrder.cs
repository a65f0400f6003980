namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
  /// <summary>
  ///   The order in which the rows of a column are sorted.
  /// </summary>
  public enum TreeListViewSortOrder
  {
    /// <summary>
    ///   No sorting should occur.
    /// </summary>
    None = 0,


    /// <summary>
    ///   Sort in ascending order
    /// </summary>
    Ascending = 1,


    /// <summary>
    ///   Sort in descending order.
    /// </summary>
    Descending = 2
  }
}
