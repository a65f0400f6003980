/*
 * Wires up the application-level state machine, which starts in Launching. From Launching it can
 * move to Background or Foreground, and Background can move only to Foreground. Foreground can
 * return to Background or re-enter itself. The controller passed in is kept and exposed as
 * Controller.
 */
using UpdateManagerView_Forms;
using UpdateManagerView_Forms.StateMachines.Application.States;
using UpdateManagerView_Forms.StateMachines.Application.Transitions;
using UpdateManagerView_Forms.StateMachines.Background.States;
using UpdateManagerView_Forms.StateMachines.Background.Transitions;

namespace UpdateManager.StateMachines.Application
{
    public class UpdateManagerStateMachine : ZALRIVO.Common.StateMachine.StateMachine<AbstractApplicationState, AbstractApplicationStateTransition>
    {
        public static class StateIds
        {
            /// <summary>
            /// These ids key both AddState and AddTransition, so each transition endpoint must
            /// match an id registered as a state.
            /// </summary>
            public const uint Launching = 0;
            public const uint Background = 1;
            public const uint Foreground = 2;
        }

        public UpdateManagerController Controller { get; private set; }

        /// <summary>
        /// Launching is handed to the base constructor as the initial state, before any states are
        /// added.
        /// </summary>
        public UpdateManagerStateMachine(UpdateManagerController controller) :
            base(StateIds.Launching)
        {
            Controller = controller;

            AddState(StateIds.Launching, new GenericState());
            AddState(StateIds.Background, new BackgroundState());
            AddState(StateIds.Foreground, new ForegroundState());

            AddTransition(StateIds.Launching, StateIds.Background, new LaunchingToBackgroundTransition());
            AddTransition(StateIds.Launching, StateIds.Foreground, new LaunchingToForegroundTransition());

            AddTransition(StateIds.Background, StateIds.Foreground, new BackgroundToForegroundTransition());

            AddTransition(StateIds.Foreground, StateIds.Background, new ForegroundToBackgroundTransition());
            // A self-transition is registered so that Foreground can be re-entered without leaving
            // it.
            AddTransition(StateIds.Foreground, StateIds.Foreground, new ForegroundToForegroundTransition());
        }
    }
}
