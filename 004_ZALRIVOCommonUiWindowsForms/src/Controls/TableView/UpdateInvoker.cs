/*
 * Runs an action on the UI thread and merges overlapping requests. While a run is pending or
 * executing, further Invoke calls only set queued and return. After the run, a set flag causes
 * exactly one more run of the action from the call that started the chain, and the actions given
 * to those later calls are not used. Runs go through the control's BeginInvoke, or through
 * AbstractInvoker once there is no control or it has been disposed.
 */
using System;
using System.Diagnostics.Contracts;
using ZALRIVO.Common.Threading;
using System.Windows.Forms;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
  public class UpdateInvoker
  {
    private bool running;

    private bool queued;

    private Control control;

    private readonly object lockObject = new object();
    
    public UpdateInvoker()
    {
    }
    
    public UpdateInvoker(Control control)
    {
      this.control = control;
      this.control.Disposed += ControlOnDisposed;
    }
    
    /// <summary>
    /// Drops the control under the lock, so that later runs switch to AbstractInvoker.
    /// </summary>
    private void ControlOnDisposed(object sender, EventArgs eventArgs)
    {
      lock (this.lockObject)
      {
        if (this.control != null)
        {
          this.control.Disposed -= this.ControlOnDisposed;
          this.control = null;
        }
      }
    }

    public void Invoke(Action action)
    {
      lock (this.lockObject)
      {
        if (this.running)
        {
          this.queued = true;
          return;
        }
        this.running = true;
        if (this.control != null)
        {
          this.control.BeginInvoke(new Action(() => Run(action)));
          return;
        }
      }
      AbstractInvoker.Instance.Invoke(new Action(() => Run(action)));
    }

    /// <summary>
    /// Exceptions from the action are swallowed, so the running flag is always reset in finally.
    /// </summary>
    private void Run(Action action)
    {
      try
      {
        action();
      } catch(Exception)
      {
        // ignored
      }
      finally
      {
        bool restart;
        lock (this.lockObject)
        {
          // The running flag takes over the queued flag: if nothing was queued, the invoker goes
          // idle; otherwise it stays running for the restart.
          restart = this.running = this.queued;
          this.queued = false;
          if (this.control != null)
          {
            if (restart)
            {
              this.control.BeginInvoke(new Action(() => Run(action)));
              restart = false;
            }
          }
        }
        if (restart)
        {
          AbstractInvoker.Instance.Invoke(new Action(() => Run(action)));
        }
      }
    }
  }
}
