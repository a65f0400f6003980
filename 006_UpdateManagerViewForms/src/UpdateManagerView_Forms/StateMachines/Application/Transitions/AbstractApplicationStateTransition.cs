/*
 * Base for transitions between application states that need the update manager's own state
 * machine. The general ExecuteInternal casts the machine, and when it is an
 * UpdateManagerStateMachine it hands it to the typed overload that subclasses implement. For any
 * other machine type the transition returns false without calling that overload.
 */
using UpdateManager.StateMachines.Application;
using UpdateManagerView_Forms.StateMachines.Application.States;
using ZALRIVO.Common.StateMachine;

namespace UpdateManagerView_Forms.StateMachines.Application.Transitions
{
    public abstract class AbstractApplicationStateTransition : AbstractTransition<AbstractApplicationState, AbstractApplicationStateTransition>
    {
        protected abstract bool ExecuteInternal(UpdateManagerStateMachine stateMachine, AbstractApplicationState sourceState, AbstractApplicationState destinationState);
        
        protected override bool ExecuteInternal(StateMachine<AbstractApplicationState, AbstractApplicationStateTransition> stateMachine, AbstractApplicationState sourceState, AbstractApplicationState destinationState)
        {
            var updateStateMachine = stateMachine as UpdateManagerStateMachine;

            return (updateStateMachine != null) && ExecuteInternal(updateStateMachine, sourceState, destinationState);
        }
    }
}
