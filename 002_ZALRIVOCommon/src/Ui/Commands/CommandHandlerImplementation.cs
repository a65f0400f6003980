/*
 * Routes commands and state updates for numeric command ids through three stages: an optional
 * override delegate, a per-id handler from the dictionaries, then an optional fallback delegate.
 * The manager's chain calls OnCommand and UpdateCommand and moves on to the next handler whenever
 * they return false. Invalidate raises CommandsInvalidated, which the manager subscribes to while
 * this object is in its chain. Toggling Enabled raises the event for every id that has an update
 * handler.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.Commands
{
	public class CommandHandlerImplementation : IMutableCommandHandlerImplementation
	{
	    /// <summary>
	    /// Result of the override command handler. Handled returns true at once, Skip returns false
	    /// without trying the per-id or fallback handler, and Unhandled carries on to them.
	    /// </summary>
	    public enum OverrideCommandHandlerResult
	    {
	        Handled,
	        Unhandled,
	        Skip
	    }

	    /// <summary>
	    /// Result of the override updater. Apply returns true and keeps what it wrote, Ignore
	    /// returns false, Continue carries on, and ContinueDisabled carries on but forces Enabled
	    /// false if a later stage claims the command.
	    /// </summary>
	    public enum OverrideCommandInfoResult
	    {
	        Apply,
	        Continue,
	        ContinueDisabled,
	        Ignore
	    }

        private Func<uint, CommandInfo, OverrideCommandInfoResult> overrideCommandUpdater;
        private Func<uint, Dictionary<string, object>, OverrideCommandHandlerResult> overrideCommandHandler;
	    private Func<uint, CommandInfo, bool> fallbackCommandUpdater;
		private Func<uint, Dictionary<string, object>, bool> fallbackCommandHandler;

		/// <summary>
		/// Starts false so that the constructor's assignment of true goes through the setter.
		/// </summary>
		private bool enabled;
        private readonly Dictionary<uint, CommandExecuteHandler> commandExecuteHandlers = new Dictionary<uint, CommandExecuteHandler>();
        private readonly Dictionary<uint, CommandUpdateHandler> commandUpdateHandlers = new Dictionary<uint, CommandUpdateHandler>();

		public CommandHandlerImplementation()
		{
			Enabled = true;
		}

        /// <summary>
        /// Dictionary.Add throws ArgumentException if the id already has an execute handler, so
        /// remove the old one first.
        /// </summary>
        public void AddHandler(uint commandId, CommandExecuteHandler executeCommandHandler)
        {
            this.commandExecuteHandlers.Add(commandId, executeCommandHandler);
        }

        /// <summary>
        /// Removes only when the stored delegate equals the one passed, so removing a handler that
        /// was already replaced leaves the replacement in place.
        /// </summary>
        public void RemoveHandler(uint commandId, CommandExecuteHandler executeCommandHandler)
        {
            CommandExecuteHandler currentExecuteCommandHandler;
            if (this.commandExecuteHandlers.TryGetValue(commandId, out currentExecuteCommandHandler))
            {
                if (currentExecuteCommandHandler == executeCommandHandler)
                {
                    this.commandExecuteHandlers.Remove(commandId);
                }
            }
        }

        public void AddUpdateHandler(uint commandId, CommandUpdateHandler commandUpdateHandler)
        {
            this.commandUpdateHandlers.Add(commandId, commandUpdateHandler);
        }

        public void RemoveUpdateHandler(uint commandId, CommandUpdateHandler commandUpdateHandler)
        {
            CommandUpdateHandler currentCommandUpdateHandler;
            if (this.commandUpdateHandlers.TryGetValue(commandId, out currentCommandUpdateHandler))
            {
                if (currentCommandUpdateHandler == commandUpdateHandler)
                {
                    this.commandUpdateHandlers.Remove(commandId);
                }
            }
        }

        /// <summary>
        /// Null arguments are skipped, and an id that already has a handler of either kind throws
        /// from Dictionary.Add.
        /// </summary>
        public void AddHandlers(uint commandId, CommandUpdateHandler commandUpdateHandler, CommandExecuteHandler commandExecuteHandler)
        {
            if (commandUpdateHandler != null)
            {
                this.commandUpdateHandlers.Add(commandId, commandUpdateHandler);
            }

            if (commandExecuteHandler != null)
            {
                this.commandExecuteHandlers.Add(commandId, commandExecuteHandler);
            }
        }

        public void RemoveHandlers(uint commandId, CommandUpdateHandler commandUpdateHandler, CommandExecuteHandler commandExecuteHandler)
        {
            CommandUpdateHandler currentCommandUpdateHandler;
            if (commandUpdateHandler != null && this.commandUpdateHandlers.TryGetValue(commandId, out currentCommandUpdateHandler))
            {
                if (currentCommandUpdateHandler == commandUpdateHandler)
                {
                    this.commandUpdateHandlers.Remove(commandId);
                }
            }

            CommandExecuteHandler currentExecuteCommandHandler;
            if (commandExecuteHandler != null && this.commandExecuteHandlers.TryGetValue(commandId, out currentExecuteCommandHandler))
            {
                if (currentExecuteCommandHandler == commandExecuteHandler)
                {
                    this.commandExecuteHandlers.Remove(commandId);
                }
            }
        }

        public void SetOverrideCommandUpdater(Func<uint, CommandInfo, OverrideCommandInfoResult> newOverrideCommandUpdater)
        {
            this.overrideCommandUpdater = newOverrideCommandUpdater;
        }

        public void SetOverrideCommandHandler(Func<uint, Dictionary<string, object>, OverrideCommandHandlerResult> newOverrideCommandHandler)
        {
            this.overrideCommandHandler = newOverrideCommandHandler;
        }

        public void SetFallbackCommandUpdater(Func<uint, CommandInfo, bool> newFallbackCommandUpdater)
        {
            this.fallbackCommandUpdater = newFallbackCommandUpdater;
        }

        public void SetFallbackCommandHandler(Func<uint, Dictionary<string, object>, bool> newFallbackCommandHandler)
        {
            this.fallbackCommandHandler = newFallbackCommandHandler;
        }

        /// <summary>
        /// Clears the override and fallback delegates as well as every per-id handler, without
        /// raising CommandsInvalidated.
        /// </summary>
        public void RemoveAllHandlers()
        {
            this.overrideCommandUpdater = null;
            this.overrideCommandHandler = null;
            this.commandExecuteHandlers.Clear();
            this.commandUpdateHandlers.Clear();
            this.fallbackCommandUpdater = null;
            this.fallbackCommandHandler = null;
        }

        /// <summary>
        /// Drops both handlers for the id, whichever delegates they are.
        /// </summary>
        public void RemoveHandlers(uint commandId)
        {
            this.commandExecuteHandlers.Remove(commandId);
            this.commandUpdateHandlers.Remove(commandId);
        }

        public event EventHandler<CommandsInvalidatedEventArgs> CommandsInvalidated;

        /// <summary>
        /// A change raises CommandsInvalidated, without a chain rebuild, for ids with update
        /// handlers only. The flag masks Enabled only when a per-id update handler claims the
        /// command.
        /// </summary>
        public bool Enabled
        {
            get { return this.enabled; }
            set
            {
                if (value != this.enabled)
                {
                    this.enabled = value;
                    this.Invalidate(false, this.commandUpdateHandlers.Keys);
                }
            }
        }

        /// <summary>
        /// Example: with no override, no handler for id 5 and a fallback that returns false,
        /// OnCommand(5, ...) returns false and the manager asks the next handler in its chain. An
        /// unknown enum value is logged and treated like Unhandled.
        /// </summary>
        public bool OnCommand(uint commandId, Dictionary<string, object> parameters)
		{
            CommandExecuteHandler handler;

            if (this.overrideCommandHandler != null)
            {
                OverrideCommandHandlerResult result = this.overrideCommandHandler(commandId, parameters);
                switch (result)
                {
                    case OverrideCommandHandlerResult.Unhandled:
                        break;

                    case OverrideCommandHandlerResult.Handled:
                        return true;

                    case OverrideCommandHandlerResult.Skip:
                        return false;

                    default:
                        Logging.Logger.ProgrammingError("Invalid {0}: {1}... ignoring", result.GetType().Name, result);
                        break;
                }
            }

            // A null stored delegate counts as no handler, so the fallback is tried.
            if (this.commandExecuteHandlers.TryGetValue(commandId, out handler) && handler != null)
            {
                return handler(parameters);
            }

            return (this.fallbackCommandHandler != null) && this.fallbackCommandHandler(commandId, parameters);
		}

        /// <summary>
        /// preserveEnableState ends false only after ContinueDisabled. Example: ContinueDisabled
        /// followed by a per-id handler that returns true gives Enabled &amp;= true &amp;&amp;
        /// false, which is false.
        /// </summary>
        public bool UpdateCommand(uint commandId, CommandInfo commandInfo)
        {
            bool preserveEnableState = true;

            if (this.overrideCommandUpdater != null)
            {
                OverrideCommandInfoResult result = this.overrideCommandUpdater(commandId, commandInfo);
                switch (result)
                {
                    case OverrideCommandInfoResult.Continue:
                        break;

                    case OverrideCommandInfoResult.Apply:
                        return true;

                    case OverrideCommandInfoResult.ContinueDisabled:
                        preserveEnableState = false;
                        break;

                    case OverrideCommandInfoResult.Ignore:
                        return false;

                    default:
                        Logging.Logger.ProgrammingError("Invalid {0}: {1}... ignoring", result.GetType().Name, result);
                        break;
                }
            }

            CommandUpdateHandler handler;
            if (this.commandUpdateHandlers.TryGetValue(commandId, out handler) && (handler != null))
            {
                if (handler(commandInfo))
                {
                    // Both this object's Enabled and the override's verdict can only turn Enabled
                    // off here, never on.
                    commandInfo.Enabled &= this.Enabled && preserveEnableState;
                    return true;
                }
            }

            if (this.fallbackCommandUpdater != null)
            {
                if (this.fallbackCommandUpdater(commandId, commandInfo))
                {
                    // The fallback is masked only by the override's verdict, not by Enabled.
                    commandInfo.Enabled &= preserveEnableState;
                    return true;
                }
            }

            // On false the manager passes the same CommandInfo to the next handler, including
            // anything the override or a declining handler already wrote into it.
            return false;
        }

        /// <summary>
        /// A null or empty array becomes a null sequence in the event args.
        /// </summary>
        public void Invalidate(bool commandChain, params uint[] commandIds)
        {
            if (commandIds != null && commandIds.Length > 0)
            {
                this.Invalidate(commandChain, (IEnumerable<uint>)commandIds);
            }
            else
            {
                this.Invalidate(commandChain, (IEnumerable<uint>)null);
            }
        }

        public void Invalidate(bool commandChain, IEnumerable<uint> commandIds)
        {
            // Copies the delegate to a local so that the null check and the call see the same
            // subscriber list.
            EventHandler<CommandsInvalidatedEventArgs> handler = this.CommandsInvalidated;
            if (handler != null)
            {
                handler(this, new CommandsInvalidatedEventArgs(commandIds, commandChain));
            }
        }

        /// <summary>
        /// Lazy: the dictionaries are read only as the caller enumerates, execute ids first, and an
        /// id with both handlers is yielded once. Changing the handlers during enumeration makes
        /// the dictionary enumerator throw.
        /// </summary>
        public IEnumerable<uint> EnumerateHandledCommandId()
        {
            HashSet<uint> yieldedCommandIds = new HashSet<uint>();

            foreach (uint commandId in this.commandExecuteHandlers.Keys)
            {
                if (yieldedCommandIds.Add(commandId))
                {
                    yield return commandId;
                }
            }

            foreach (uint commandId in this.commandUpdateHandlers.Keys)
            {
                if (yieldedCommandIds.Add(commandId))
                {
                    yield return commandId;
                }
            }

            yield break;
        }
    }
}
