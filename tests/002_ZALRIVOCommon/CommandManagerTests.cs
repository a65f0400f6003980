/*
 * Tests for how CommandManager refreshes its command representations. A Representation type used
 * only here is registered with a handler whose Update counts calls, copies the command's Enabled
 * state, and can run a test's callback. A test can therefore see each refresh and act in the
 * middle of one. Each test instance installs a PassThroughInvoker with the test thread as UI
 * thread. Dispose puts the previous invoker and thread back, because AbstractInvoker keeps them in
 * static state.
 */
using System;
using System.Threading;
using ZALRIVO.Common.Threading;
using ZALRIVO.Common.Threading.Invokers;
using ZALRIVO.Common.Ui.Commands;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class CommandManagerTests : IDisposable
    {
        private class Representation
        {
            public Action OnUpdate;
            public int UpdateCount;
            public bool Enabled;
        }

        private class RepresentationHandler : ICommandRepresentationHandler
        {
            public void Initialize(ICommandManager commandManager, object representation) { }

            public void Uninitialize(ICommandManager commandManager, object representation) { }

            /// <summary>
            /// Called on every refresh of a bound representation; OnUpdate lets a test change the
            /// manager while that refresh is running.
            /// </summary>
            public void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo)
            {
                var bound = (Representation)representation;
                bound.UpdateCount++;
                bound.Enabled = commandInfo.Enabled;
                if (bound.OnUpdate != null)
                {
                    bound.OnUpdate();
                }
            }

            public void Focus(object representation) { }
        }

        private static readonly uint firstCommandId;
        private static readonly uint secondCommandId;

        /// <summary>
        /// A static constructor runs once for the type, so the handler and both command ids are
        /// registered a single time for all test instances.
        /// </summary>
        static CommandManagerTests()
        {
            CommandRepresentationHandlers.Register(typeof(Representation), new RepresentationHandler());
            firstCommandId = AbstractCommandManager.RegisterCommand("CommandManagerTests.First", "First", null, null, CommandFlags.EnabledByDefault);
            secondCommandId = AbstractCommandManager.RegisterCommand("CommandManagerTests.Second", "Second", null, null, CommandFlags.EnabledByDefault);
        }

        private readonly AbstractInvoker previousInvoker = AbstractInvoker.Instance;
        private readonly Thread previousUiThread = AbstractInvoker.UiThread;
        private readonly CommandManager<object> commandManager;

        public CommandManagerTests()
        {
            AbstractInvoker.Set(new PassThroughInvoker(), Thread.CurrentThread);
            commandManager = new CommandManager<object>(this);
        }

        public void Dispose()
        {
            commandManager.Dispose();
            AbstractInvoker.Set(previousInvoker, previousUiThread);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void InvalidationDuringARefreshIsRefreshedToo(bool refreshAll)
        {
            var second = new Representation();
            var first = new Representation();
            commandManager.AddCommandRepresentation(secondCommandId, second);
            commandManager.AddCommandRepresentation(firstCommandId, first);
            // Turning the manager off from inside first's update invalidates it while a refresh is
            // running. second must still end up disabled, whether the whole manager or only
            // first's command was invalidated.
            first.OnUpdate = () => commandManager.Enabled = false;

            if (refreshAll)
            {
                commandManager.Invalidate();
            }
            else
            {
                commandManager.Invalidate(firstCommandId);
            }

            Assert.False(second.Enabled);
        }

        [Fact]
        public void RefreshesAgainAfterARefreshThrew()
        {
            var representation = new Representation();

            // uint.MaxValue is not a registered command id, so this add throws.
            Assert.Throws<ArgumentException>(() => commandManager.AddCommandRepresentation(uint.MaxValue, new Representation()));
            commandManager.AddCommandRepresentation(firstCommandId, representation);

            // The add that follows must still produce exactly one update, so the failed call left
            // the manager able to refresh.
            Assert.Equal(1, representation.UpdateCount);
        }
    }
}
