using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
  /// <summary>
  ///   Options of a column.
  /// </summary>
  [Flags]
  public enum TreeListViewColumnFlags
  {
    /// <summary>
    ///   The column is visible.
    /// </summary>
    Visible = 1,
    
    /// <summary>
    /// Flag bits combine, e.g. Visible | Resizeable is 3.
    /// </summary>
    Resizeable = 2,
    Resizable = Resizeable,
    
    /// <summary>
    /// Bit value 4, independent of Visible and Resizeable.
    /// </summary>
    Readonly = 4,

    /// <summary>
    /// The column shows the node expander.
    /// </summary>
    Expander = 8
  }
}
