using System;
using System.Collections.Generic;
using ZALRIVO.Common.Helpers;

#nullable enable

namespace ZALRIVO.Common.Ui.Commands {
	
	public static class CommandRepresentationHandlers {

		#region Static Fields

		private static readonly Dictionary<Type, ICommandRepresentationHandler> commandRepresentationHandlers =
			new Dictionary<Type, ICommandRepresentationHandler>();

		#endregion

		#region Static Functions

		/// <summary>
		/// Registers the representation handler.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <param name="representationHandler">The representation handler.</param>
		public static void Register(Type type, ICommandRepresentationHandler representationHandler) => commandRepresentationHandlers.Add(type, representationHandler);
		
		/// <summary>
		/// Gets the representation handler registered for the type or one of its base types.
		/// </summary>
		/// <param name="type">The type.</param>
		/// <returns>The representation handler, or null if none is registered.</returns>
		public static ICommandRepresentationHandler? Get(Type type) {
			
			// The first match along the type path wins, so a handler for a more specific type can
			// override a base-type handler, depending on the order of the path. Interfaces are not
			// searched.
			foreach (Type candidateType in type.EnumerateTypePathTopToBottom())
				if(commandRepresentationHandlers.TryGetValue(candidateType, out ICommandRepresentationHandler? result))
					return result;
			
			return null;
		}

		#endregion

	}

}
