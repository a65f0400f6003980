/*
 * Background state for an update in progress. On activation it sets the view's status text before
 * running the base activation. Deactivation and the update check go straight to the base class,
 * and the state supplies its own description string.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using UpdateManager.StateMachines.Background;
using UpdateManager.StateMachines.Background.States;
using UpdateManagerView_Forms.StateMachines.Background.Transitions;
using ZALRIVO.Common.StateMachine;
using DateTime=System.DateTime;

namespace UpdateManagerView_Forms.StateMachines.Background.States
{
    public class UpdatingState : AbstractBackgroundState
    {
        public override void OnActivated(StateMachine<AbstractBackgroundState, BackgroundTransition> stateMachine)
        {
            // The cast gives null for any other machine type. In that case the status text is left
            // unchanged, but the base activation below still runs.
            var backgroundStateMachine = stateMachine as BackgroundStateMachine;

            if (backgroundStateMachine != null)
            {
                backgroundStateMachine.Controller.View.StateDescription = "Updating...";
            }
            
            base.OnActivated(stateMachine);
        }

        public override void OnDeactivated(StateMachine<AbstractBackgroundState, BackgroundTransition> stateMachine)
        {
            base.OnDeactivated(stateMachine);
        }

        public override void CheckForUpdates(UpdateManagerController controller, Dictionary<Type, Action<Exception>> exceptionHandlers)
        {
            base.CheckForUpdates(controller, exceptionHandlers);
        }
        
        public override string GetStateDescription()
        {
            return "updateManager BackgroundState.updatingState";
        }
    }
}
