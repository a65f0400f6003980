/*
 * Command handler implementation whose execute and update handlers can be added and removed per
 * command id. They can be changed one at a time, as an update and execute pair, all at once for
 * one id, or all at once for every id.
 */
using System;

namespace ZALRIVO.Common.Ui.Commands {
	public interface IMutableCommandHandlerImplementation
		: ICommandHandlerImplementation {
		void AddHandler(uint commandId, CommandExecuteHandler executeCommandHandler);
		void RemoveHandler(uint commandId, CommandExecuteHandler executeCommandHandler);
		void AddUpdateHandler(uint commandId, CommandUpdateHandler commandUpdateHandler);
		void RemoveUpdateHandler(uint commandId, CommandUpdateHandler commandUpdateHandler);
		void AddHandlers(uint commandId, CommandUpdateHandler commandUpdateHandler, CommandExecuteHandler commandExecuteHandler);
		void RemoveHandlers(uint commandId, CommandUpdateHandler commandUpdateHandler, CommandExecuteHandler commandExecuteHandler);
		void RemoveHandlers(uint commandId);
		void RemoveAllHandlers();
		/// <summary>
		/// This member is marked Obsolete. The fallback it sets receives the command id and the
		/// CommandInfo and returns a bool.
		/// </summary>
		[Obsolete]
		void SetFallbackCommandUpdater(Func<uint, CommandInfo, bool> newFallbackCommandUpdater);
	}
}
