/*
 * Extension that clears every handler from a command handler implementation when it supports
 * mutation; any other implementation is left unchanged.
 */
namespace ZALRIVO.Common.Ui.Commands
{
	public static class CommandHandlerHelper
	{
		public static void RemoveAllCommandHandlers(this ICommandHandlerImplementation commandHandlerImplementation)
		{
		    var mutableCommandHandler = commandHandlerImplementation as IMutableCommandHandlerImplementation;
		    if (mutableCommandHandler != null)
		        mutableCommandHandler.RemoveAllHandlers();
		}
	}
}
