/*
 * A background state whose CheckForUpdates only passes the call on to the empty base method, and
 * whose description is a fixed string.
 */
using System;
using System.Collections.Generic;
using UpdateManagerView_Forms;

namespace UpdateManager.StateMachines.Background.States
{
    public  class CheckingRemoteUpdatesState : AbstractBackgroundState
    {
        public override void CheckForUpdates(UpdateManagerController controller, Dictionary<Type, Action<Exception>> exceptionHandlers)
        {
            // The base method is empty, so this call has no effect.
            base.CheckForUpdates(controller, exceptionHandlers);
        }

        public override string GetStateDescription()
        {
            return "updateManager BackgroundState.checkingRemoteUpdatesState";
        }
    }
}
