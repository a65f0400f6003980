using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellEditors;

namespace ZALRIVO.Common.Ui.WindowsForms.Workarounds
{
  /// <summary>
  /// Shortcuts that a text editor's box handles itself (clipboard, undo, select all, delete), so
  /// they must not be taken as commands while such an editor is active.
  /// </summary>
  public static class StolenShortcutKeysWorkaround
  {
    private static readonly HashSet<Keys> textEditingKeys = new HashSet<Keys>
    {
      Keys.Control | Keys.C, Keys.Control | Keys.X, Keys.Control | Keys.V, Keys.Control | Keys.A, Keys.Control | Keys.Z,
      Keys.Control | Keys.Insert, Keys.Shift | Keys.Insert, Keys.Shift | Keys.Delete, Keys.Delete
    };

    public static bool IsDisabledKey(Type cellEditorType, Keys keyData)
    {
      return typeof(CellEditorText).IsAssignableFrom(cellEditorType) && textEditingKeys.Contains(keyData);
    }
  }
}
