/*
 * Hierarchy handler for container controls: the active child is the container's ActiveControl, and
 * the parent is the ordinary Parent.
 */
using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public class ContainerControlHierarchyHandler : IControlHierarchyHandler
  {
    public Control GetActiveControl(Control control)
    {
      return ((ContainerControl) control).ActiveControl;
    }

    public Control GetParentControl(Control control)
    {
      return control.Parent;
    }
  }
}
