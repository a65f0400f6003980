/*
 * Routes representation-handler calls to AbstractCustomCommandRepresentation subclasses, which
 * implement their own behaviour; it is registered under that base type so that
 * CommandRepresentationHandlers.Get finds it for any subclass.
 */
#nullable enable

namespace ZALRIVO.Common.Ui.Commands {
	public class CustomCommandRepresentationHandler : ICommandRepresentationHandler {

		#region Static Fields

		private static bool registered;

		#endregion

		#region Static Functions

		internal static void InitializeClass() {
			
			// The flag keeps registration to a single call, since Register uses Dictionary.Add and
			// would throw on a second registration for the same type.
			if(!registered) {
				CommandRepresentationHandlers.Register(typeof(AbstractCustomCommandRepresentation), new CustomCommandRepresentationHandler());
				registered = true;
			}
			
		}

		#endregion
		
		#region Functions
		/// <summary>
		/// Each call casts, so a representation not derived from
		/// AbstractCustomCommandRepresentation throws InvalidCastException.
		/// </summary>
		public void Initialize(ICommandManager commandManager, object representation) => ((AbstractCustomCommandRepresentation) representation).Initialize(commandManager);
		public void Uninitialize(ICommandManager commandManager, object representation) => ((AbstractCustomCommandRepresentation) representation).Uninitialize(commandManager);

		public void Update(ICommandManager commandManager, object representation, Command command, CommandInfo commandInfo) => ((AbstractCustomCommandRepresentation) representation).Update(commandManager, command, commandInfo);

		#endregion

		#region Implementation of ICommandRepresentationHandler

		public void Focus(object representation) => ((AbstractCustomCommandRepresentation) representation).Focus();

		#endregion
		
	}

}
