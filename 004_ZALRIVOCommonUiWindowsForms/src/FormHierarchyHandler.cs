/*
 * Hierarchy handler for forms that are aware of MDI. The active child is the active MDI child when
 * it holds focus, otherwise ActiveControl. The parent is MdiParent.
 */
using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public class FormHierarchyHandler : IControlHierarchyHandler
  {
    public Control GetActiveControl(Control control)
    {
      var form = ((Form) control);
      var activeMdiChild = form.ActiveMdiChild;
      if(activeMdiChild != null && activeMdiChild.ContainsFocus)
      {
        return activeMdiChild;
      }

      return form.ActiveControl;
    }

    public Control GetParentControl(Control control)
    {
      return ((Form) control).MdiParent;
    }
  }
}
