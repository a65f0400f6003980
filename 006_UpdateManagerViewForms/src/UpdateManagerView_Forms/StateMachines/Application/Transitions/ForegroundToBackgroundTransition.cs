/*
 * When the window is hidden, passes OnUiHidden to the current state of the controller's background
 * state machine so that state can react. If that machine has no current state, nothing is
 * notified. Either way the transition returns true.
 */
using System.Diagnostics;
using UpdateManager.StateMachines.Application;
using UpdateManager.StateMachines.Background.States;
using UpdateManagerView_Forms.StateMachines.Application.States;
using UpdateManagerView_Forms.View;
using Process = System.Diagnostics.Process;

namespace UpdateManagerView_Forms.StateMachines.Application.Transitions
{
    public class ForegroundToBackgroundTransition : AbstractApplicationStateTransition
    {
        protected override bool ExecuteInternal(UpdateManagerStateMachine stateMachine, AbstractApplicationState sourceState, AbstractApplicationState destinationState)
        {
            AbstractBackgroundState bgState = stateMachine.Controller.BackgroundStateMachine.GetCurrentState();

            if (bgState != null)
            {
                bgState.OnUiHidden(stateMachine.Controller);
            }
            
            return true;
        }
    }
}
