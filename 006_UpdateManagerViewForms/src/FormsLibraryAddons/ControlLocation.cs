/*
 * Recursively joins control names with dots, from the topmost ancestor down to the given control.
 */
using System.Windows.Forms;

namespace FormsLibraryAddons
{
    public static class ControlLocation
    {
        #region Implementation

        public static string GetLocation(Control formsControl)
        {
            if (formsControl.Parent != null)
                return string.Format("{0}.{1}", GetLocation(formsControl.Parent), formsControl.Name);

            // The root prefix is the name of the assembly holding this class, not the caller's,
            // because GetExecutingAssembly is used.
            return string.Format("{0}.{1}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name,
                                 formsControl.Name);
        }

        #endregion
    }
}
