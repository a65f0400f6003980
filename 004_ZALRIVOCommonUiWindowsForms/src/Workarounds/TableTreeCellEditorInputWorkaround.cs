using System.Windows.Forms;
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellEditors;

namespace ZALRIVO.Common.Ui.WindowsForms.Workarounds
{
  /// <summary>
  /// Lets the native control of a table tree cell editor receive the keys its editor handles in
  /// KeyDown (Tab, Return, Escape), which the form would otherwise take for dialog navigation.
  /// </summary>
  public static class TableTreeCellEditorInputWorkaround
  {
    public static void Register(TextBox textBox, CellEditorText cellEditor)
    {
      textBox.PreviewKeyDown += ControlOnPreviewKeyDown;
    }

    public static void Register<TValue>(ComboBox comboBox, CellEditorDropdownText<TValue> cellEditor)
    {
      comboBox.PreviewKeyDown += ControlOnPreviewKeyDown;
    }

    public static void Unregister(TextBox textBox)
    {
      textBox.PreviewKeyDown -= ControlOnPreviewKeyDown;
    }

    public static void Unregister(ComboBox comboBox)
    {
      comboBox.PreviewKeyDown -= ControlOnPreviewKeyDown;
    }

    private static void ControlOnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      switch (e.KeyCode)
      {
        case Keys.Tab:
        case Keys.Return:
        case Keys.Escape:
          e.IsInputKey = true;
          break;
      }
    }
  }
}
