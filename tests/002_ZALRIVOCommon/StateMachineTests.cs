/*
 * Builds a two-state machine, idle with id 0 and busy with id 1, joined only by a transition from
 * idle to busy, and checks what SetState does. The states write "in" and "out" lines to a shared
 * log when they are activated and deactivated. The transition can veto a change through its Allow
 * field. xUnit builds a new class instance for each test, so each test starts with an empty log
 * and the machine in idle.
 */
using System.Collections.Generic;
using ZALRIVO.Common.StateMachine;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class StateMachineTests
    {
        private class State : AbstractState<State, Transition>
        {
            private readonly string name;
            private readonly List<string> log;

            public State(string name, List<string> log)
            {
                this.name = name;
                this.log = log;
            }

            public override void OnActivated(StateMachine<State, Transition> stateMachine) { log.Add("in " + name); }
            public override void OnDeactivated(StateMachine<State, Transition> stateMachine) { log.Add("out " + name); }
        }

        private class Transition : AbstractTransition<State, Transition>
        {
            /// <summary>
            /// ExecuteInternal returns this field, so setting it to false makes the transition
            /// refuse the change.
            /// </summary>
            public bool Allow = true;

            protected override bool ExecuteInternal(StateMachine<State, Transition> stateMachine, State sourceState, State destinationState)
            {
                return Allow;
            }
        }

        private readonly List<string> log = new List<string>();
        private readonly State idle;
        private readonly Transition idleToBusy = new Transition();
        private readonly StateMachine<State, Transition> machine = new StateMachine<State, Transition>(0);

        public StateMachineTests()
        {
            idle = new State("idle", log);
            machine.AddState(0, idle);
            machine.AddState(1, new State("busy", log));
            machine.AddTransition(0, 1, idleToBusy);
        }

        [Fact]
        public void RegisteredTransitionSwitchesStatesAndReportsTheOldOne()
        {
            uint? oldStateId = null;
            machine.StateChanged += (sender, e) => oldStateId = e.OldStateId;

            Assert.True(machine.SetState(1));

            // Idle is deactivated before busy is activated, and the event reports id 0 as the
            // state that was left.
            Assert.Equal(new[] { "out idle", "in busy" }, log);
            Assert.Equal(0u, oldStateId);
            Assert.NotSame(idle, machine.GetCurrentState());
        }

        [Theory]
        [InlineData(0u, true)]   // idle to idle was never registered
        [InlineData(1u, false)]  // registered, but the transition vetoes it
        public void UnregisteredOrVetoedTransitionIsRefused(uint target, bool allow)
        {
            idleToBusy.Allow = allow;
            var changed = false;
            machine.StateChanged += (sender, e) => changed = true;

            Assert.False(machine.SetState(target));

            // The empty log shows that a refused change never reaches OnDeactivated, so the veto
            // is checked before the current state is left.
            Assert.Empty(log);
            Assert.False(changed);
            Assert.Same(idle, machine.GetCurrentState());
        }
    }
}
