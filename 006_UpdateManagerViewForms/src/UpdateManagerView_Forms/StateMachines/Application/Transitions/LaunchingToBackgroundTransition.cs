/*
 * Transition from launch into background mode; it does no work, does not show the window, and
 * returns true.
 */
using System.Windows.Forms;
using UpdateManager.StateMachines.Application;
using UpdateManagerView_Forms.StateMachines.Application.States;
using UpdateManagerView_Forms.View;
using IO=System.IO;

namespace UpdateManagerView_Forms.StateMachines.Application.Transitions
{
    public class LaunchingToBackgroundTransition : AbstractApplicationStateTransition
    {
        protected override bool ExecuteInternal(UpdateManagerStateMachine stateMachine, AbstractApplicationState sourceState, AbstractApplicationState destinationState)
        {
            return true;
        }
    }
}
