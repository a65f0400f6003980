/*
 * Brings the user interface up when leaving background mode. Any exception from showing it is
 * caught and the transition still returns true, so the state change goes ahead even if the window
 * could not be shown.
 */
using System;
using UpdateManager.StateMachines.Application;
using UpdateManagerView_Forms.StateMachines.Application.States;
using Process = System.Diagnostics.Process;

namespace UpdateManagerView_Forms.StateMachines.Application.Transitions
{
    public class BackgroundToForegroundTransition : AbstractApplicationStateTransition
    {
        protected override bool ExecuteInternal(UpdateManagerStateMachine stateMachine, AbstractApplicationState sourceState, AbstractApplicationState destinationState)
        {
            try
            {
                stateMachine.Controller.ShowUi();
            }
            catch (Exception)
            {
            }
            return true;
        }
    }
}
