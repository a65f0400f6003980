/*
 * Transition from launch into foreground mode: shows the user interface through the controller and
 * returns true. Unlike the background-to-foreground path, an exception from ShowUi is not caught
 * here.
 */
using UpdateManager.StateMachines.Application;
using UpdateManagerView_Forms.StateMachines.Application.States;
using UpdateManagerView_Forms.View;

namespace UpdateManagerView_Forms.StateMachines.Application.Transitions
{
    public class LaunchingToForegroundTransition : AbstractApplicationStateTransition
    {
        protected override bool ExecuteInternal(UpdateManagerStateMachine stateMachine, AbstractApplicationState sourceState, AbstractApplicationState destinationState)
        {
            stateMachine.Controller.ShowUi();
            return true;
        }
    }
}
