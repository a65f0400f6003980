/*
 * Builds the background update-check machine, which starts at Idle. From Idle it moves to
 * CheckingUpdateManagerVersion, then CheckingLocalFiles, then CheckingRemoteUpdates. Each checking
 * step may also return to Idle. Every edge uses a plain BackgroundTransition instance, and the
 * controller is held as Controller.
 */
using UpdateManager.StateMachines.Background.States;
using UpdateManagerView_Forms;
using UpdateManagerView_Forms.StateMachines.Background.States;
using UpdateManagerView_Forms.StateMachines.Background.Transitions;

namespace UpdateManager.StateMachines.Background
{
    public class BackgroundStateMachine : ZALRIVO.Common.StateMachine.StateMachine<AbstractBackgroundState, BackgroundTransition>
    {
        public class StateIds
        {
            /// <summary>
            /// Ids are the keys used below, and Idle is the starting state given to the base
            /// constructor.
            /// </summary>
            public const uint Idle = 0;
            public const uint CheckingUpdateManagerVersion = 1;
            public const uint CheckingLocalFiles = 2;
            public const uint CheckingRemoteUpdates = 3;
            public const uint Updating = 4;
        }

        public UpdateManagerController Controller { get; private set; }

        public BackgroundStateMachine(UpdateManagerController controller)
            : base(StateIds.Idle)
        {
            Controller = controller;

            AddState(StateIds.Idle, new IdleBackgroundState());
            AddState(StateIds.CheckingUpdateManagerVersion, new CheckingUpdateManagerVersionState());
            AddState(StateIds.CheckingLocalFiles, new CheckingLocalFilesState());
            AddState(StateIds.CheckingRemoteUpdates, new CheckingRemoteUpdatesState());
            AddState(StateIds.Updating, new UpdatingState());

            // Edges form a forward-only chain. The only way back from any checking step is
            // straight to Idle, so no step can go back to an earlier check.
            AddTransition(StateIds.Idle, StateIds.CheckingUpdateManagerVersion, new BackgroundTransition());
            AddTransition(StateIds.CheckingUpdateManagerVersion, StateIds.Idle, new BackgroundTransition());
            AddTransition(StateIds.CheckingUpdateManagerVersion, StateIds.CheckingLocalFiles, new BackgroundTransition());
            AddTransition(StateIds.CheckingLocalFiles, StateIds.Idle, new BackgroundTransition());
            AddTransition(StateIds.CheckingLocalFiles, StateIds.CheckingRemoteUpdates, new BackgroundTransition());
            AddTransition(StateIds.CheckingRemoteUpdates, StateIds.Idle, new BackgroundTransition());
        }
    }
}
