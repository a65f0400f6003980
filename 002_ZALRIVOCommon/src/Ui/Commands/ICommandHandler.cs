/*
 * Command handler node that holds its command implementation and its child handlers, so handlers
 * can form a tree.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.Commands {
	public interface ICommandHandler {
		ICommandHandlerImplementation Commands { get; }
		IEnumerable<ICommandHandler> EnumerateSubCommandHandlers();
	}
}
