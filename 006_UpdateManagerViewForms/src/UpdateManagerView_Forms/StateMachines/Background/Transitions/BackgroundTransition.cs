/*
 * The single transition type for the background state machine. Executing it does no work and
 * returns true, so this step never refuses a state change.
 */
using System.Windows.Forms;
using UpdateManager.StateMachines.Background;
using UpdateManager.StateMachines.Background.States;
using ZALRIVO.Common.StateMachine;

namespace UpdateManagerView_Forms.StateMachines.Background.Transitions
{
    public class BackgroundTransition : AbstractTransition<AbstractBackgroundState, BackgroundTransition>
    {
        protected override bool ExecuteInternal(StateMachine<AbstractBackgroundState, BackgroundTransition> stateMachine, AbstractBackgroundState sourceState, AbstractBackgroundState destinationState)
        {
            return true;
        }
    }
}
