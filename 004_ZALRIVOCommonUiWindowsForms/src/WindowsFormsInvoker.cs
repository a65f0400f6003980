using System;
using System.Windows.Forms;
using ZALRIVO.Common.Threading;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  /// <summary>
  /// Invoker that runs actions on the thread owning the given control, waiting for them to
  /// finish.
  /// </summary>
  public class WindowsFormsInvoker : AbstractInvoker
  {
    private readonly Control control;

    public WindowsFormsInvoker(Control control)
    {
      this.control = control;
    }

    public override void Invoke(Action action)
    {
      Invoke(control, action);
    }

    public static void Invoke(Control control, Action action)
    {
      WindowsFormsHelper.InvokeIfRequired(control, action);
    }
  }
}
