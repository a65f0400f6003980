/*
 * Application state that does nothing when background work finishes and keeps the base behaviour
 * of logging messages.
 */
using UpdateManager.StateMachines.Application;
using UpdateManagerView_Forms.View;
using ZALRIVO.Common.StateMachine;

namespace UpdateManagerView_Forms.StateMachines.Application.States
{
    public class GenericState : AbstractApplicationState
    {
        public override void OnBackgroundWorkFinished(UpdateManagerController controller)
        {
        }
    }
}
