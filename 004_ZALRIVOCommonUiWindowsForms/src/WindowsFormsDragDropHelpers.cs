/*
 * Converts drag-and-drop effect flags between the platform-neutral enum and the Windows Forms
 * enum. Both directions map only Copy, Link and Move, flag by flag, so other Windows Forms bits
 * such as Scroll are dropped. Example: Copy|Move|Scroll becomes Copy|Move.
 */
using System.Windows.Forms;
using ZALRIVO.Common.Ui.DragDrop;
using DragDropEffects = ZALRIVO.Common.Ui.DragDrop.DragDropEffects;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  internal static class WindowsFormsDragDropHelpers
  {
    public static System.Windows.Forms.DragDropEffects ToWindowsForms(DragDropEffects dragDropEffects)
    {
      // An input with none of the three flags maps to None.
      System.Windows.Forms.DragDropEffects result = System.Windows.Forms.DragDropEffects.None;
      if (dragDropEffects.HasFlag(DragDropEffects.Copy))
        result |= System.Windows.Forms.DragDropEffects.Copy;
      if(dragDropEffects.HasFlag(DragDropEffects.Link))
        result |= System.Windows.Forms.DragDropEffects.Link;
      if(dragDropEffects.HasFlag(DragDropEffects.Move))
        result |= System.Windows.Forms.DragDropEffects.Move;

      return result;
    }

    public static DragDropEffects FromWindowsForms(System.Windows.Forms.DragDropEffects dragDropEffects)
    {
      DragDropEffects result = DragDropEffects.None;
      if (dragDropEffects.HasFlag(System.Windows.Forms.DragDropEffects.Copy))
        result |= DragDropEffects.Copy;
      if(dragDropEffects.HasFlag(System.Windows.Forms.DragDropEffects.Link))
        result |= DragDropEffects.Link;
      if(dragDropEffects.HasFlag(System.Windows.Forms.DragDropEffects.Move))
        result |= DragDropEffects.Move;

      return result;
    }
  }
}
