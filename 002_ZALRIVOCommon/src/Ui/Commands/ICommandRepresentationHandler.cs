/*
 * Hooks for a command representation, each called with the command manager. Initialize and
 * Uninitialize form a pair, Update receives the command and its CommandInfo, and Focus targets the
 * representation.
 */
namespace ZALRIVO.Common.Ui.Commands {
	public interface ICommandRepresentationHandler {
		void Initialize(ICommandManager commandManager, object representation);
		void Uninitialize(ICommandManager commandManager, object representation);
		void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo);
		void Focus(object representation);
	}
}
