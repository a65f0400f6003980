/*
 * Base for background states. Each subclass must supply a description string. CheckForUpdates and
 * OnUiHidden do nothing by default, so a state overrides only the calls it handles.
 */
using System;
using System.Collections.Generic;
using UpdateManagerView_Forms;
using UpdateManagerView_Forms.StateMachines.Background.Transitions;

namespace UpdateManager.StateMachines.Background.States
{
    public abstract class AbstractBackgroundState : ZALRIVO.Common.StateMachine.AbstractState<AbstractBackgroundState, BackgroundTransition>
    {
        public abstract string GetStateDescription();

        public virtual void CheckForUpdates(UpdateManagerController controller, Dictionary<Type, Action<Exception>> exceptionHandlers) { }

        public virtual void OnUiHidden(UpdateManagerController controller) { }
    }
}
