/*
 * Declares a serializable enum with three values: None, Select and Popup.
 */
using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
  [Serializable]
  public enum CellRendererDropdownQuickEditMode
  {
    None,
    Select,
    Popup
  }
}
