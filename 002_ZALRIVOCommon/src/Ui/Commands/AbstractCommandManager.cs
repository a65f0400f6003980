/*
 * Keeps a process-wide registry that maps command id strings to numeric ids and Command records.
 * Each instance binds UI objects to those ids and refreshes them. A refresh builds a CommandInfo
 * from the command's flags, lets the handler chain adjust it through UpdateCommandInfo, masks
 * Enabled with the manager's own switch, and hands it to the handler that
 * CommandRepresentationHandlers returns for the object's type. Invalidate records dirty ids or an
 * all-dirty flag, and InvokeUpdateCommands schedules one UpdateCommands pass through
 * AbstractInvoker, held off while SuspendUpdates is in effect. EmitCommand walks the chain set
 * through SetCommandHandlerChain until a handler takes the command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

using ZALRIVO.Common.Helpers;
using ZALRIVO.Common.Logging;
using ZALRIVO.Common.Threading;

namespace ZALRIVO.Common.Ui.Commands
{
	public abstract class AbstractCommandManager : AbstractDisposable, ICommandManager
	{
		#region Static members

		/// <summary>
		/// Ids start at 1, so 0 can mean "not found" in both GetCommandId overloads. The field is
		/// static, so the numbering is shared by every manager in the process.
		/// </summary>
		private static uint nextCommandId = 1;

		/// <summary>
		/// Both registries are static and shared by all managers, and unlike invalidatedCommandIds
		/// they are not locked. commandIds catches duplicate string ids, and commands holds the
		/// record for each numeric id.
		/// </summary>
		private static readonly Dictionary<string, uint> commandIds = new Dictionary<string, uint>(StringComparer.InvariantCulture);
		private static readonly Dictionary<uint, Command> commands = new Dictionary<uint, Command>();

		/// <summary>
		/// Command has private setters, so the entry is replaced by a copy with the new tooltip;
		/// anyone already holding the old Command keeps the old text. An unknown id is ignored.
		/// </summary>
		public static void SetDefaultToolTipText(uint commandId, string toolTipText)
		{
			Command command;
			if (commands.TryGetValue(commandId, out command))
			{
				commands[commandId] = new Command(command.CommandId, command.DisplayName, toolTipText, command.Icon, command.Flags);
			}
		}

		/// <summary>
		/// A repeated string id logs a warning and returns the first id, keeping the first display
		/// name, tooltip, icon and flags. Example: registering "Save" then "Open" yields 1 and 2;
		/// registering "Save" again yields 1 and leaves nextCommandId at 3.
		/// </summary>
		public static uint RegisterCommand(string commandIdString, string displayName, string toolTipText, object icon, CommandFlags flags = CommandFlags.None)
		{
			uint commandId;
			if (commandIds.TryGetValue(commandIdString, out commandId))
			{
				Logger.Warning("Duplicate registration of command '{0}'", commandIdString);
				return commandId;
			}

			commandId = nextCommandId++;
			commandIds.Add(commandIdString, commandId);

			Command newCommand = new Command(commandIdString, displayName, toolTipText, icon, flags);
			commands.Add(commandId, newCommand);

			return commandId;
		}

		/// <summary>
		/// Scans the records linearly instead of using commandIds, and returns 0 when no record has
		/// that string id.
		/// </summary>
		public static uint GetCommandId(string commandIdString)
		{
			foreach (KeyValuePair<uint, Command> command in commands)
			{
				if ((command.Value.CommandId == commandIdString) || string.Equals(command.Value.CommandId, commandIdString, StringComparison.InvariantCulture))
				{
					return command.Key;
				}
			}

			return 0;
		}

		public static string GetCommandIdString(uint commandId)
		{
			Command command;
			if (commands.TryGetValue(commandId, out command))
			{
				return command.CommandId;
			}

			return null;
		}

		public static string GetCommandDisplayName(uint commandId)
		{
			Command command;
			if (commands.TryGetValue(commandId, out command))
			{
				return command.DisplayName;
			}

			return null;
		}

        /// <summary>
        /// True only for a registered id whose Icon is non-null.
        /// </summary>
        public static bool CommandIdHasIcon(uint commandId)
        {
            Command command;
            if (commands.TryGetValue(commandId, out command) && command.Icon != null)
            {
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Manager-wide switch that is ANDed into every CommandInfo.Enabled during a refresh;
        /// IsCommandEnabled does not apply it.
        /// </summary>
        private bool enabled = true;
        /// <summary>
        /// Nesting depth of SuspendUpdates; each ResumeUpdates must be paired with an earlier
        /// SuspendUpdates.
        /// </summary>
        private uint suspendUpdateCount;
        /// <summary>
        /// True from the moment a refresh is scheduled until it finishes, so a burst of
        /// invalidations schedules only one refresh.
        /// </summary>
        private bool updatePending;
        /// <summary>
        /// Set by the parameterless Invalidate. While it is set, per-id invalidations are not
        /// recorded, because the coming pass refreshes everything.
        /// </summary>
        private bool allCommandsInvalidated;
        /// <summary>
        /// Handlers are asked in list order by EmitCommand and UpdateCommandInfo, and the first
        /// that reports the command handled stops the walk. The list is replaced only through
        /// SetCommandHandlerChain.
        /// </summary>
        private List<ICommandHandler> commandHandlerChain;

        public object Owner { get; private set; }

        /// <summary>
        /// Maps each command id to every UI object bound to it; an object added twice is listed
        /// twice.
        /// </summary>
        private readonly Dictionary<uint, List<object>> commandRepresentationsByCommandId = new Dictionary<uint, List<object>>();
        /// <summary>
        /// The only state here guarded by a lock; it holds the ids for the next partial pass.
        /// </summary>
        private readonly HashSet<uint> invalidatedCommandIds = new HashSet<uint>();

        protected AbstractCommandManager(object owner)
        {
            this.Owner = owner;
            this.commandHandlerChain = new List<ICommandHandler>();
        }

        /// <summary>
        /// Reference comparison: only the exact owner object given to the constructor disposes the
        /// manager.
        /// </summary>
        public void DisposeIfOwner(object owner)
        {
            if (owner == this.Owner)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Lets each object's handler undo its Initialize before the map is dropped. The map is
        /// cleared even when not disposing, but handlers are called only when disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (KeyValuePair<uint, List<object>> kvp in this.commandRepresentationsByCommandId)
                {
                    foreach (object commandRepresentation in kvp.Value)
                    {
                        ICommandRepresentationHandler handler = CommandRepresentationHandlers.Get(commandRepresentation.GetType());
                        if (handler != null)
                        {
                            handler.Uninitialize(this, commandRepresentation);
                        }
                    }
                }
            }

            this.commandRepresentationsByCommandId.Clear();
        }

        /// <summary>
        /// A changed value triggers a full refresh, so every bound object picks up the new mask.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return this.enabled;
            }

            set
            {
                if (value != this.enabled)
                {
                    this.enabled = value;
                    Invalidate();
                }
            }
        }


        /// <summary>
        /// Clears the per-id set because the full pass covers it, and does nothing when a full pass
        /// is already pending.
        /// </summary>
        public void Invalidate()
        {
            if (!this.allCommandsInvalidated)
            {
                this.allCommandsInvalidated = true;
                lock (this.invalidatedCommandIds)
                {
                    this.invalidatedCommandIds.Clear();
                }

                InvokeUpdateCommands();
            }
        }

        public void SuspendUpdates()
        {
            this.suspendUpdateCount++;
        }

        /// <summary>
        /// Reaching zero schedules a refresh even if nothing was invalidated meanwhile; with no
        /// dirty ids and no full flag, UpdateCommands then takes its full pass.
        /// </summary>
        public void ResumeUpdates()
        {
            this.suspendUpdateCount--;

            if (this.suspendUpdateCount == 0)
            {
                InvokeUpdateCommands();
            }
        }

        /// <summary>
        /// Queues at most one refresh at a time; while suspended, nothing is queued until the last
        /// resume. What is invalidated while the refresh runs is refreshed by a new one after it.
        /// </summary>
        private void InvokeUpdateCommands()
        {
            if ((this.suspendUpdateCount == 0) && !this.updatePending)
            {
                this.updatePending = true;

                // updatePending is reset in finally so that an exception from UpdateCommands does
                // not block every later refresh.
                AbstractInvoker.Instance.Invoke(
                    () =>
                    {
                        try
                        {
                            this.UpdateCommands();
                        }
                        finally
                        {
                            this.updatePending = false;
                        }

                        if (this.allCommandsInvalidated || this.invalidatedCommandIds.Count > 0)
                        {
                            InvokeUpdateCommands();
                        }
                    });
            }
        }

        /// <summary>
        /// Takes one of two paths. When there are dirty ids and no full flag, only those ids are
        /// refreshed; otherwise every bound id is refreshed, including when nothing is dirty at
        /// all.
        /// </summary>
        private void UpdateCommands()
        {
            // A pass scheduled before SuspendUpdates does nothing, because ResumeUpdates schedules
            // a new one.
            if (this.suspendUpdateCount > 0)
            {
                return;
            }

            List<uint> invalidatedAndClearedCommandList;
            if (!this.allCommandsInvalidated)
            {
                // The set is copied and cleared under the lock, so ids invalidated during the loop
                // land in the emptied set for the next pass.
                lock (this.invalidatedCommandIds)
                {
                    invalidatedAndClearedCommandList = new List<uint>(this.invalidatedCommandIds);
                    this.invalidatedCommandIds.Clear();
                }

                if (invalidatedAndClearedCommandList.Count > 0)
                {
                    foreach (uint commandId in invalidatedAndClearedCommandList)
                    {
                        List<object> commandRepresentationList;
                        if (this.commandRepresentationsByCommandId.TryGetValue(commandId, out commandRepresentationList))
                        {
                            Command managerCommand;
                            // In this path a bound but unregistered id throws out of the pass,
                            // whereas the full pass below logs it and skips it.
                            if (!commands.TryGetValue(commandId, out managerCommand))
                            {
                                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid command id '{0}'", commandId));
                            }

                            // Defaults come from the flags: EnabledByDefault sets Enabled and
                            // HiddenByDefault clears Visible. Example: with EnabledByDefault, no
                            // handler changing the info and the manager disabled, the result is
                            // Enabled false and Visible true.
                            CommandInfo commandInfo = new CommandInfo
                            {
                                Enabled = managerCommand.Flags.HasFlag(CommandFlags.EnabledByDefault),
                                Visible = !managerCommand.Flags.HasFlag(CommandFlags.HiddenByDefault)
                            };

                            // Handlers adjust the info before the manager mask is applied, so a
                            // handler cannot enable a command while the manager is disabled.
                            UpdateCommandInfo(commandId, commandInfo);

                            commandInfo.Enabled &= this.enabled;

                            foreach (object commandRepresentation in commandRepresentationList)
                            {
                                ICommandRepresentationHandler handler = CommandRepresentationHandlers.Get(commandRepresentation.GetType());
                                if (handler != null)
                                {
                                    handler.Update(this, commandRepresentation, managerCommand, commandInfo);
                                }
                            }
                        }
                    }

                    // Returning here means the full pass below runs only when nothing was dirty or
                    // everything was.
                    return;
                }
            }

            // Flags are reset before the full pass so invalidations made while it runs are
            // recorded again and refreshed after it.
            this.allCommandsInvalidated = false;

            lock (this.invalidatedCommandIds)
            {
                this.invalidatedCommandIds.Clear();
            }

            // Walks bound ids only; registered commands without bound objects are not touched.
            foreach (KeyValuePair<uint, List<object>> kvp in this.commandRepresentationsByCommandId)
            {
                uint commandId = kvp.Key;

                Command managerCommand;
                if (!commands.TryGetValue(commandId, out managerCommand))
                {
                    Logger.ProgrammingError("A command representation is registered for an unknown command id ({0})", commandId);
                    continue;
                }

                CommandInfo commandInfo = new CommandInfo
                {
                    Enabled = managerCommand.Flags.HasFlag(CommandFlags.EnabledByDefault),
                    Visible = !managerCommand.Flags.HasFlag(CommandFlags.HiddenByDefault)
                };

                UpdateCommandInfo(commandId, commandInfo);

                commandInfo.Enabled &= this.enabled;

                foreach (object commandRepresentation in kvp.Value)
                {
                    ICommandRepresentationHandler handler = CommandRepresentationHandlers.Get(commandRepresentation.GetType());
                    if (handler != null)
                    {
                        handler.Update(this, commandRepresentation, managerCommand, commandInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first, with sub-handlers placed before their parent, and the discovered set drops
        /// repeats. Example: A with subs B and C, where B has sub C, gives the order C, B, A.
        /// </summary>
        protected static void BuildCommandHandlerChain(ICommandHandler commandHandler, ISet<ICommandHandler> discoveredCommandHandlers, ICollection<ICommandHandler> orderedCommandHandlers)
        {
            foreach (ICommandHandler subCommandHandler in commandHandler.EnumerateSubCommandHandlers())
            {
                BuildCommandHandlerChain(subCommandHandler, discoveredCommandHandlers, orderedCommandHandlers);
            }

            if (discoveredCommandHandlers.Add(commandHandler))
            {
                orderedCommandHandlers.Add(commandHandler);
            }
        }

        /// <summary>
        /// Removed handlers are unsubscribed before added ones are subscribed, so a handler in both
        /// lists ends up subscribed once. Handlers whose Commands is null are skipped both ways.
        /// </summary>
        protected void OnCommandHandlersAddedRemoved(IEnumerable<ICommandHandler> addedCommandHandlers, IEnumerable<ICommandHandler> removedCommandHandlers)
        {
            if (removedCommandHandlers != null)
            {
                foreach (ICommandHandler removedCommandHandler in removedCommandHandlers)
                {
                    if (removedCommandHandler.Commands != null)
                    {
                        removedCommandHandler.Commands.CommandsInvalidated -= CommandHandlerOnCommandsInvalidated;
                    }
                }
            }

            if (addedCommandHandlers != null)
            {
                foreach (ICommandHandler addedCommandHandler in addedCommandHandlers)
                {
                    if (addedCommandHandler.Commands != null)
                    {
                        addedCommandHandler.Commands.CommandsInvalidated += CommandHandlerOnCommandsInvalidated;
                    }
                }
            }
        }

        /// <summary>
        /// When the event asks for a chain rebuild and UpdateCommandChain reports a change, nothing
        /// more is done here. Otherwise all commands, or just the event's ids, are invalidated.
        /// </summary>
        private void CommandHandlerOnCommandsInvalidated(object sender, CommandsInvalidatedEventArgs e)
        {
            if (e.CommandChain && this.UpdateCommandChain())
            {
                return;
            }

            if (e.AllCommandsInvalidated)
            {
                Invalidate();
            }
            else
            {
                Invalidate(e.EnumerateCommandIds());
            }
        }

        /// <summary>
        /// Only a changed chain is adopted: the new list replaces the old one, event subscriptions
        /// follow the deltas, and a full refresh is scheduled. When GetEnumerableDeltas reports no
        /// change, it returns false and keeps the old list.
        /// </summary>
        protected bool SetCommandHandlerChain(List<ICommandHandler> newCommandHandlerChain)
        {
            List<ICommandHandler> addedCommandHandlers;
            HashSet<ICommandHandler> removedCommandHandlers;
            if (EnumeratorHelper.GetEnumerableDeltas(this.commandHandlerChain, newCommandHandlerChain, out addedCommandHandlers, out removedCommandHandlers))
            {
                this.commandHandlerChain = newCommandHandlerChain;

                this.OnCommandHandlersAddedRemoved(addedCommandHandlers, removedCommandHandlers);

                this.Invalidate();

                return true;
            }

            return false;
        }

		protected abstract bool UpdateCommandChain();

		/// <summary>
		/// Searches every list by reference; 0 means the object is not bound, and no real id is 0.
		/// </summary>
		protected uint GetCommandId(object commandRepresentation)
		{
			foreach (KeyValuePair<uint, List<object>> kvp in this.commandRepresentationsByCommandId)
			{
				foreach (object registeredCommandRepresentation in kvp.Value)
				{
					if (registeredCommandRepresentation == commandRepresentation)
					{
						return kvp.Key;
					}
				}
			}

			return 0;
		}

        /// <summary>
        /// Starts from a fresh CommandInfo, so an unregistered id begins disabled. Only the flags
        /// and the handler chain decide the result; the manager's Enabled switch is not applied.
        /// </summary>
        public bool IsCommandEnabled(uint commandId)
        {
            CommandInfo commandInfo = new CommandInfo();
            UpdateCommandInfo(commandId, commandInfo);
            return commandInfo.Enabled;
		}

		/// <summary>
		/// An unbound object is ignored. Handlers are asked in chain order until one returns true.
		/// An exception is logged and ends the walk, so later handlers are not asked.
		/// </summary>
		public void EmitCommand(object commandRepresentation, Dictionary<string, object> parameters)
		{
			uint commandId = GetCommandId(commandRepresentation);
			if (commandId != 0)
			{
				try
				{
					foreach (ICommandHandler commandHandler in this.commandHandlerChain)
					{
						if (commandHandler.Commands != null)
						{
							if (commandHandler.Commands.OnCommand(commandId, parameters))
							{
								break;
							}
						}
					}
				}
				catch (Exception e)
				{
					Logger.Error(e, "Error in handler of command '{0}'", commandId);
				}
			}
		}

	    /// <summary>
	    /// Same walk as the overload above, for an id the caller already knows; the id is not
	    /// checked against the registry.
	    /// </summary>
	    public void EmitCommand(uint commandId, Dictionary<string, object> parameters)
	    {
			try
			{
				foreach (ICommandHandler commandHandler in this.commandHandlerChain)
				{
					if (commandHandler.Commands != null)
					{
						if (commandHandler.Commands.OnCommand(commandId, parameters))
						{
							break;
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error(e, "Error in handler of command '{0}'", commandId);
			}
	    }

		/// <summary>
		/// Uses the linear scan in GetCommandId, so an unknown string (id 0) gives null.
		/// </summary>
		public Command GetCommand(string commandIdString)
		{
			uint commandId = GetCommandId(commandIdString);
			if (commandId > 0)
			{
				Command command;
				if (commands.TryGetValue(commandId, out command))
				{
					return command;
				}
			}

			return null;
		}

		/// <summary>
		/// Schedules a refresh only when the id is newly added to the set, so repeated calls before
		/// the pass runs cost nothing more.
		/// </summary>
		public void Invalidate(uint commandId)
		{
			if (!this.allCommandsInvalidated)
			{
				bool anyInvalidated;
				lock (this.invalidatedCommandIds)
				{
					anyInvalidated = this.invalidatedCommandIds.Add(commandId);
				}

				if (anyInvalidated)
				{
					InvokeUpdateCommands();
				}
			}
		}

		/// <summary>
		/// An empty array casts to a non-null empty sequence and invalidates nothing; only an
		/// explicit null reaches the full Invalidate.
		/// </summary>
		public void Invalidate(params uint[] commandIdsToInvalidate)
		{
			this.Invalidate((IEnumerable<uint>)commandIdsToInvalidate);
		}

		/// <summary>
		/// Null means everything. All ids are added under one hold of the lock, and at most one
		/// refresh is scheduled for the batch.
		/// </summary>
		public void Invalidate(IEnumerable<uint> commandIdsToInvalidate)
		{
			if (commandIdsToInvalidate == null)
			{
				this.Invalidate();
				return;
			}

			if (!this.allCommandsInvalidated)
			{
				bool anyInvalidated = false;
				lock (this.invalidatedCommandIds)
				{
					foreach (uint commandId in commandIdsToInvalidate)
					{
						anyInvalidated |= this.invalidatedCommandIds.Add(commandId);
					}
				}

				if (anyInvalidated)
				{
					InvokeUpdateCommands();
				}
			}
		}

		/// <summary>
		/// Refreshes one id at once instead of going through the scheduler. While suspended it
		/// returns without recording the id, and an unregistered id throws even when nothing is
		/// bound to it.
		/// </summary>
		public void UpdateCommand(uint commandId)
		{
			if (this.suspendUpdateCount > 0)
			{
				return;
			}

			Command managerCommand;
			if (!commands.TryGetValue(commandId, out managerCommand))
			{
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid command id '{0}'", commandId));
			}

			CommandInfo commandInfo = new CommandInfo
			{
				Enabled = managerCommand.Flags.HasFlag(CommandFlags.EnabledByDefault),
				Visible = !managerCommand.Flags.HasFlag(CommandFlags.HiddenByDefault),
			};

			this.UpdateCommandInfo(commandId, commandInfo);

			commandInfo.Enabled &= this.enabled;

			List<object> commandRepresentationList;
			if (this.commandRepresentationsByCommandId.TryGetValue(commandId, out commandRepresentationList))
			{
				foreach (object commandRepresentation in commandRepresentationList)
				{
					ICommandRepresentationHandler handler = CommandRepresentationHandlers.Get(commandRepresentation.GetType());
					if (handler != null)
					{
						handler.Update(this, commandRepresentation, managerCommand, commandInfo);
					}
				}
			}
		}

	    /// <summary>
	    /// Resets Enabled and Visible from the flags when the id is registered, then asks each
	    /// chain handler in turn, and the first that returns true wins. commandHandler tracks the
	    /// handler being asked, so a throwing handler is named in the log; the command is then
	    /// shown disabled with the error in its tooltip.
	    /// </summary>
	    private void UpdateCommandInfo(uint commandId, CommandInfo commandInfo)
	    {
			Command managerCommand;
			if (commands.TryGetValue(commandId, out managerCommand))
			{
				commandInfo.Enabled = managerCommand.Flags.HasFlag(CommandFlags.EnabledByDefault);
				commandInfo.Visible = !managerCommand.Flags.HasFlag(CommandFlags.HiddenByDefault);
			}

			ICommandHandler commandHandler = null;
			try
			{
				foreach (ICommandHandler handler in this.commandHandlerChain)
				{
					commandHandler = handler;
					if (handler.Commands != null)
					{
						if (handler.Commands.UpdateCommand(commandId, commandInfo))
						{
							break;
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.Error(e, "CommandHandler '{0}' threw an exception during UpdateCommand()", TypeHelpers.GetTypeName(commandHandler));
				commandInfo.Enabled = false;
				commandInfo.ToolTipText = $"Command update handler {TypeHelpers.GetTypeName(commandHandler)} threw an exception: {e.Message}";
			}
	    }

	    /// <summary>
	    /// Binds the object, lets the handler for its type initialize it, then schedules a refresh
	    /// of that id. Null is ignored, and adding the same object twice initializes it and stores
	    /// it twice.
	    /// </summary>
	    public void AddCommandRepresentation(uint commandId, object commandRepresentation)
		{
			if (commandRepresentation != null)
			{
				List<object> commandRepresentationList;
				if (!this.commandRepresentationsByCommandId.TryGetValue(commandId, out commandRepresentationList))
				{
					commandRepresentationList = new List<object>();
					this.commandRepresentationsByCommandId.Add(commandId, commandRepresentationList);
				}

				ICommandRepresentationHandler handler = CommandRepresentationHandlers.Get(commandRepresentation.GetType());
				if (handler != null)
				{
					handler.Initialize(this, commandRepresentation);
				}

				commandRepresentationList.Add(commandRepresentation);

				Invalidate(commandId);
			}
		}

		/// <summary>
		/// A null array is ignored, but an empty one still creates an empty list for the id. Each
		/// object is initialized before the whole batch is appended, and one refresh is scheduled.
		/// </summary>
		public void AddCommandRepresentations(uint commandId, params object[] commandRepresentations)
		{
			if (commandRepresentations != null)
			{
				List<object> commandRepresentationList;
				if (!this.commandRepresentationsByCommandId.TryGetValue(commandId, out commandRepresentationList))
				{
					commandRepresentationList = new List<object>();
					this.commandRepresentationsByCommandId.Add(commandId, commandRepresentationList);
				}

		        foreach (object commandRepresentation in commandRepresentations)
		        {
		            ICommandRepresentationHandler handler = CommandRepresentationHandlers.Get(commandRepresentation.GetType());
		            if (handler != null)
		            {
		                handler.Initialize(this, commandRepresentation);
		            }
		        }

                commandRepresentationList.AddRange(commandRepresentations);
				Invalidate(commandId);
			}
		}

		/// <summary>
		/// Finds the first list that holds the object by reference. Returning right after the
		/// removal keeps both enumerators from advancing over a modified collection. A list left
		/// empty is dropped from the map.
		/// </summary>
		public void RemoveCommandRepresentation(object commandRepresentation)
		{
			if (commandRepresentation != null)
			{
				foreach (KeyValuePair<uint, List<object>> kvp in this.commandRepresentationsByCommandId)
				{
					foreach (object registeredCommandRepresentation in kvp.Value)
					{
						if (registeredCommandRepresentation == commandRepresentation)
						{
							if (kvp.Value.Remove(commandRepresentation))
							{
								ICommandRepresentationHandler handler = CommandRepresentationHandlers.Get(commandRepresentation.GetType());
								if (handler != null)
								{
									handler.Uninitialize(this, commandRepresentation);
								}

								if (kvp.Value.Count == 0)
								{
									this.commandRepresentationsByCommandId.Remove(kvp.Key);
								}
							}

							return;
						}
					}
				}
			}
		}

		/// <summary>
		/// Unlike the overload above, this one leaves an emptied list in the map; neither removal
		/// overload schedules a refresh.
		/// </summary>
		public void RemoveCommandRepresentation(uint commandId, object commandRepresentation)
		{
			List<object> commandRepresentationList;
			if (commandRepresentation != null && this.commandRepresentationsByCommandId.TryGetValue(commandId, out commandRepresentationList))
			{
				if (commandRepresentationList.Remove(commandRepresentation))
				{
					ICommandRepresentationHandler handler = CommandRepresentationHandlers.Get(commandRepresentation.GetType());
					if (handler != null)
					{
						handler.Uninitialize(this, commandRepresentation);
					}
				}
			}
		}

		/// <summary>
		/// Focuses only the first bound object whose type has a handler. Returns false when the id
		/// is unbound or none of its objects has a handler.
		/// </summary>
		public bool FocusCommandRepresentation(uint commandId)
		{
			List<object> commandRepresentationList;
			if (this.commandRepresentationsByCommandId.TryGetValue(commandId, out commandRepresentationList))
			{
				foreach (object commandRepresentation in commandRepresentationList)
				{
					ICommandRepresentationHandler handler = CommandRepresentationHandlers.Get(commandRepresentation.GetType());
					if (handler != null)
					{
						handler.Focus(commandRepresentation);
						return true;
					}
				}
			}

			return false;
		}
	}
}
