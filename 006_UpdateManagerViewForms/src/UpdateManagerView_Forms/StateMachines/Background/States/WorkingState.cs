/*
 * Background state whose activation, deactivation and update check all pass straight to the base
 * class, so only its description string sets it apart. Unlike the updating state, activating it
 * leaves the view's status text unchanged.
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
    public class WorkingState : AbstractBackgroundState
    {
        public override void OnActivated(StateMachine<AbstractBackgroundState, BackgroundTransition> stateMachine)
        {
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
            return "updateManager BackgroundState.workingState";
        }
    }
}
