/*
 * A Windows Forms control that delegates drawing to an IGenericControlImplementation and hands out
 * render contexts and input handlers. OnPaint wraps the paint Graphics in a RenderContext limited
 * to the clip rectangle and lets the implementation draw. CreateRenderContext supplies a context
 * over the whole client area outside painting.
 */
using System.Drawing;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Commands;
using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.Input;
using ZALRIVO.Common.Ui.WindowsForms.Commands;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public class GenericControl : Control, IGenericControl
  {
    public IGenericControlImplementation Implementation
    {
      get; private set;
    }

    public GenericControl(IGenericControlImplementation implementation)
    {
      Implementation = implementation;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      var rect = e.ClipRectangle;
      // The context is disposed when Render returns, so the implementation must not keep it.
      using(var context = new RenderContext(e.Graphics,
                                            new Rectangle(rect.X, rect.Y, (uint) rect.Width,
                                                          (uint) rect.Height), false))
      {
        Implementation.Render(context);
      }
    }

    public IRenderContext CreateRenderContext()
    {
      // Returns null when the control has no window handle.
      if(Handle != System.IntPtr.Zero)
      {
        var rect = ClientRectangle;
        // The Graphics comes from the window handle. Callers own the returned context and must
        // dispose it.
        return new RenderContext(Graphics.FromHwnd(Handle),
                                 new Rectangle(rect.X, rect.Y, (uint) rect.Width,
                                               (uint) rect.Height), true);
      }
      return null;
    }

    public AbstractPointerInputHandler CreateButtonEventHandler()
    {
      return new Input.PointerInputHandler(this);
    }

    public AbstractKeyInputHandler CreateKeyEventHandler()
    {
      // The returned handler subscribes to this control's key events until it is disposed.
      return new KeyInputHandler(this);
    }
  }
}
