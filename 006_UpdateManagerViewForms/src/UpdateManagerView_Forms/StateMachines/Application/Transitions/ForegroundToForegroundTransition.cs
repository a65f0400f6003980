/*
 * Handles a request for the foreground while already in the foreground by activating the existing
 * view on the UI thread. The transition then returns true.
 */
using UpdateManager.StateMachines.Application;
using UpdateManagerView_Forms.StateMachines.Application.States;
using Process = System.Diagnostics.Process;

namespace UpdateManagerView_Forms.StateMachines.Application.Transitions
{
    public class ForegroundToForegroundTransition : AbstractApplicationStateTransition
    {
        protected override bool ExecuteInternal(UpdateManagerStateMachine stateMachine, AbstractApplicationState sourceState, AbstractApplicationState destinationState)
        {
            stateMachine.Controller.InvokeInMainThread(delegate
                                                       {
                                                           // Holding the controller's lock keeps the null check
                                                           // and Activate together, so other code holding the
                                                           // same lock cannot clear View between them.
                                                           lock(stateMachine.Controller)
                                                           {
                                                               if(stateMachine.Controller.View != null)
                                                                stateMachine.Controller.View.Activate();
                                                           }
                                                       });
            return true;
        }
    }
}
