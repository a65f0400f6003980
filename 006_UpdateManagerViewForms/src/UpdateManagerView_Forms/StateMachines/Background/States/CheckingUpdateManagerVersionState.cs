/*
 * Background state for the check of the update manager's own version. It keeps the base
 * update-check behaviour and only supplies its own description string.
 */
using System;
using System.Collections.Generic;
using UpdateManager.StateMachines.Background.States;
using DateTime=System.DateTime;

namespace UpdateManagerView_Forms.StateMachines.Background.States
{
    public class CheckingUpdateManagerVersionState : AbstractBackgroundState
    {
        public override void CheckForUpdates(UpdateManagerController controller, Dictionary<Type, Action<Exception>> exceptionHandlers)
        {
            base.CheckForUpdates(controller, exceptionHandlers);
        }

        public override string GetStateDescription()
        {
            return "updateManager BackgroundState.checkingUpdateManagerVersionState";
        }
    }
}
