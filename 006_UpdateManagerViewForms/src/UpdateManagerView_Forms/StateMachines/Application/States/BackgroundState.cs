using System.Windows.Forms;
using UpdateManager.StateMachines.Application;
using UpdateManagerView_Forms.View;
using ZALRIVO.Common.StateMachine;

namespace UpdateManagerView_Forms.StateMachines.Application.States
{
    public class BackgroundState : AbstractApplicationState
    {
        /// <summary>
        /// In background mode, finished work ends the application thread. The work finishes on a
        /// worker thread; the message loop ends only when ExitThread runs on the UI thread.
        /// </summary>
        public override void OnBackgroundWorkFinished(UpdateManagerController controller)
        {
            controller.InvokeInMainThread(controller.ExitThread);
        }

        public override void ReportStatusToPg5(UpdateManagerController controller)
        {
            base.ReportStatusToPg5(controller);
        }
    }
}
