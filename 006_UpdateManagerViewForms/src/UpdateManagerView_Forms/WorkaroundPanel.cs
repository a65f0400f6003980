using System;
using System.Windows.Forms;

namespace UpdateManagerView_Forms
{
	// WORKAROUND: 107661 Scrollbars may not be hidden/shown correctly when the scroll pane is resized
	public class WorkaroundPanel : Panel
	{
		/// <summary>
		/// Runs the base resize handling later on the message loop instead of immediately.
		/// </summary>
		protected override void OnSizeChanged( EventArgs e )
		{
			// Reading Handle forces the window handle to exist, which BeginInvoke needs.
			IntPtr handle = this.Handle;
			this.BeginInvoke( new MethodInvoker( () => base.OnSizeChanged( e ) ) );
		}
	}
}
