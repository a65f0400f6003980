using System;
using System.Reflection;
using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public static class WindowsFormsHelper
  {
    /// <summary>
    /// Off the control's thread the action runs there and the caller waits; on it, at once.
    /// </summary>
    public static void InvokeIfRequired(Control control, Action action)
    {
      if (control.InvokeRequired)
      {
        control.Invoke(action);
      }
      else
      {
        action();
      }
    }

    /// <summary>
    /// Off the control's thread the action is queued there and the caller goes on; on it, the
    /// action runs at once.
    /// </summary>
    public static void BeginInvokeIfRequired(Control control, Action action)
    {
      if (control.InvokeRequired)
      {
        control.BeginInvoke(action);
      }
      else
      {
        action();
      }
    }

    private static readonly MethodInfo onKeyDownMethod = typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// Raises the control's KeyDown handling as if the key had been pressed on it.
    /// </summary>
    public static void SendKeyDown(Control control, KeyEventArgs keyEventArgs)
    {
      if (control != null)
      {
        onKeyDownMethod.Invoke(control, new object[] { keyEventArgs });
      }
    }
  }
}
