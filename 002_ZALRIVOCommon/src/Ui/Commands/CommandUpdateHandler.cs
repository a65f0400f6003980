/*
 * Handler that is given the CommandInfo of a command and returns a bool.
 */
namespace ZALRIVO.Common.Ui.Commands
{
	public delegate bool CommandUpdateHandler(CommandInfo commandInfo);
}
