/*
 * Lets callers supply how a control's active control and parent control are found.
 */
using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms
{
    public interface IControlHierarchyHandler
    {
        Control GetActiveControl(Control control);

        Control GetParentControl(Control control);
    }
}
