/*
 * Application state used while the window is shown. Finished background work needs no action here,
 * and message requests are shown to the user in a message box with no owner window instead of only
 * being logged.
 */
using System.Windows.Forms;
using UpdateManager.StateMachines.Application;
using UpdateManagerView_Forms.View;
using ZALRIVO.Common.StateMachine;
using Application = System.Windows.Forms.Application;
using Message = System.Windows.Forms.Message;

namespace UpdateManagerView_Forms.StateMachines.Application.States
{
    public class ForegroundState : AbstractApplicationState
    {
        public override void OnBackgroundWorkFinished(UpdateManagerController controller)
        {
        }
        
        public override void ShowMessageBox(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            MessageBox.Show(null, message, caption, buttons, icon);
        }
    }
}
