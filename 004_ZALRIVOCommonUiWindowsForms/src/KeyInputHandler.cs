/*
 * Turns a control's keyboard events into platform-neutral key events. A key down goes first to the
 * per-key handler registered with RegisterKeyHandler. The general KeyDown event is raised only if
 * that handler leaves the key unhandled. PreviewKeyDown marks registered keys and the arrow keys
 * as input keys so the control receives them. Dispose unsubscribes and releases the control.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ZALRIVO.Common.Input;
using ZALRIVO.Common.Ui.Input;
using ZALRIVO.Common.Ui.WindowsForms.Input;

namespace ZALRIVO.Common.Ui.WindowsForms
{
  public class KeyInputHandler : AbstractKeyInputHandler
  {
    public delegate void KeyEventHandler(object sender, KeyPressedEventArgs args);
    public delegate void KeyCodeEventHandler(object sender, KeyCodeEventArgs<Keys> args);

    public event KeyEventHandler KeyPressed;
    public event KeyCodeEventHandler KeyDown;
    public event KeyCodeEventHandler KeyUp;

    /// <summary>
    /// Holds at most one handler per key. Add throws for a duplicate key, so call ClearKeyHandler
    /// before registering a replacement.
    /// </summary>
    private readonly Dictionary<Keys, KeyCodeEventHandler> keyHandlers = new Dictionary<Keys, KeyCodeEventHandler>();

    private Control eventSource;

    public KeyInputHandler(Control eventSource)
    {
      this.eventSource = eventSource;

      // A null source is accepted and simply produces no events.
      if (this.eventSource != null)
      {
        this.eventSource.PreviewKeyDown += EventSourceOnPreviewKeyDown;
        this.eventSource.KeyDown += EventSourceOnKeyDown;
        this.eventSource.KeyUp += EventSourceOnKeyUp;
        this.eventSource.KeyPress += EventSourceOnKeyPress;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (eventSource != null)
      {
        // Handlers are detached only on an explicit dispose; the reference is dropped in both
        // cases.
        if (disposing)
        {
          eventSource.PreviewKeyDown -= this.EventSourceOnPreviewKeyDown;
          eventSource.KeyDown -= this.EventSourceOnKeyDown;
          eventSource.KeyUp -= this.EventSourceOnKeyUp;
          eventSource.KeyPress -= this.EventSourceOnKeyPress;
        }
        eventSource = null;
      }
      base.Dispose(disposing);
    }

    public void RegisterKeyHandler(Keys key, KeyCodeEventHandler keyHandler)
    {
      keyHandlers.Add(key, keyHandler);
    }

    public void ClearKeyHandler(Keys key)
    {
      keyHandlers.Remove(key);
    }

    private void EventSourceOnKeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
    {
      // KeyPress carries no modifier state, so the flags are always None.
      KeyPressed?.Invoke(sender, new KeyPressedEventArgs(e.KeyChar, KeyEventFlags.None));
    }

    private void EventSourceOnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      KeyEventFlags flags = KeyInputHandlerHelper.ConvertKeyModifiersToKeyEventFlags(e.Modifiers);
      KeyCodeEventHandler keyEventHandler;
      // KeyCode excludes modifier bits, so a per-key handler fires whatever modifiers are held;
      // they arrive only through flags.
      if (keyHandlers.TryGetValue(e.KeyCode, out keyEventHandler))
      {
        var args = new KeyCodeEventArgs<Keys>(e.KeyCode, flags);
        keyEventHandler(sender, args);
        // A handled key is reported back to Windows Forms and is not raised as KeyDown.
        e.Handled = args.Handled;
        if (e.Handled)
          return;
      }

      KeyDown?.Invoke(sender, new KeyCodeEventArgs<Keys>(e.KeyCode, flags));
    }

    private void EventSourceOnKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
    {
      KeyEventFlags flags = KeyInputHandlerHelper.ConvertKeyModifiersToKeyEventFlags(e.Modifiers);
      KeyUp?.Invoke(sender, new KeyCodeEventArgs<Keys>(e.KeyCode, flags));
    }

    private void EventSourceOnPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
    {
      if (keyHandlers.ContainsKey(e.KeyCode))
      {
        // Without IsInputKey, Windows Forms may treat such keys as dialog navigation and KeyDown
        // would not reach this control.
        e.IsInputKey = true;
      }
      else
      {
        switch (e.KeyCode)
        {
          case Keys.Up:
          case Keys.Down:
          case Keys.Left:
          case Keys.Right:
            e.IsInputKey = true;
            break;
        }
      }
    }
  }
}
