/*
 * Renumbers tab order depth-first and returns the next unused index. Each control takes the next
 * index before its children, which are visited top-to-bottom, then left-to-right.
 */
using System.Linq;
using System.Windows.Forms;

namespace FormsLibraryAddons
{
    public static class DrawTool
    {
        #region Implementation

        public static int TabIndexReset(Control ctrl, int index)
        {
            ctrl.TabIndex = index++;

            foreach (var child in ctrl.Controls.OfType<Control>().OrderBy(cy => cy.Top).ThenBy(cx => cx.Left))
                index = TabIndexReset(child, index);

            return index;
        }

        #endregion
    }
}
