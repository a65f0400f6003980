/*
 * Base for the application-level states, which decide how the program reacts when background work
 * finishes, when status is reported and when a message must be shown. Every subclass must handle
 * finished work itself. By default status reporting does nothing and a message box request is only
 * written to the log as an error, so a state that shows no window still records the message.
 */
using System.Diagnostics;
using System.Windows.Forms;
using UpdateManager.DataModel;
using UpdateManager.StateMachines.Application;
using UpdateManagerView_Forms.StateMachines.Application.Transitions;
using UpdateManagerView_Forms.View;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.StateMachine;
using File = System.IO.File;
using Process = System.Diagnostics.Process;

namespace UpdateManagerView_Forms.StateMachines.Application.States
{
    public abstract class AbstractApplicationState : AbstractState<AbstractApplicationState, AbstractApplicationStateTransition>
    {
        public abstract void OnBackgroundWorkFinished(UpdateManagerController controller);

        public virtual void ReportStatusToPg5(UpdateManagerController controller)
        {
        }

        public virtual void ShowMessageBox(IWin32Window owner, string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Logger.Error(message);
        }
    }
}
