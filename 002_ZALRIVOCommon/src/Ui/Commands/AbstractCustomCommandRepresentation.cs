/*
 * Base for command representations that handle themselves: the constructor makes sure the custom
 * handler is registered, and that handler forwards Initialize, Uninitialize, Update and Focus
 * here.
 */
using ZALRIVO.Common.Ui.Commands;

#nullable enable

namespace ZALRIVO.Common.Ui.Commands {
	public abstract class AbstractCustomCommandRepresentation {

		#region Constructors

		protected AbstractCustomCommandRepresentation() => CustomCommandRepresentationHandler.InitializeClass();

		#endregion

		#region Functions
		public abstract void Initialize(ICommandManager commandManager);

		public abstract void Uninitialize(ICommandManager commandManager);

		public abstract void Update(ICommandManager commandManager, Command command, CommandInfo commandInfo);

		#endregion

		#region Focus

		public virtual void Focus() {}

		#endregion
		
	}

}
