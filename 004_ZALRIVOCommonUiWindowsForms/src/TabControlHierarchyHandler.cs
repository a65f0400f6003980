/*
 * Hierarchy handler for tab controls: the selected tab page is the active child, and the parent is
 * the ordinary Parent.
 */
using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public class TabControlHierarchyHandler : IControlHierarchyHandler
  {
    public Control GetActiveControl(Control control)
    {
      return ((TabControl) control).SelectedTab;
    }

    public Control GetParentControl(Control control)
    {
      return control.Parent;
    }
  }
}
