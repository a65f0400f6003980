namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
  /// <summary>
  ///   How the table tree view should indentate the nodes.
  /// </summary>
  public enum TableTreeViewIndentationMode
  {
    /// <summary>
    ///   Do not indentate the nodes at all.
    /// </summary>
    None = 0,


    /// <summary>
    ///   Indentate the first visible column.
    /// </summary>
    ExpandFirstColumn = 1,


    /// <summary>
    ///   Indentate all columns.
    /// </summary>
    AllColumns = 2,


    /// <summary>
    ///   Indentate every level by its depth, like AllColumns.
    /// </summary>
    IndentRecursive = AllColumns
  }
}
