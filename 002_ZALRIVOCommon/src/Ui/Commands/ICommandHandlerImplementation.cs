/*
 * Command logic keyed by uint command ids. UpdateCommand fills a CommandInfo and OnCommand
 * executes a command with named parameters. Invalidate takes ids as an array or as a sequence,
 * together with a commandChain flag.
 */
using System;
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.Commands {
	public interface ICommandHandlerImplementation {
		bool Enabled { get; set; }
		event EventHandler<CommandsInvalidatedEventArgs> CommandsInvalidated;
		bool UpdateCommand(uint commandId, CommandInfo commandInfo);
		bool OnCommand(uint commandId, Dictionary<string, object> parameters);
		void Invalidate(bool commandChain, params uint[] commandIds);
		void Invalidate(bool commandChain, IEnumerable<uint> commandIds);
		IEnumerable<uint> EnumerateHandledCommandId();
	}
}
