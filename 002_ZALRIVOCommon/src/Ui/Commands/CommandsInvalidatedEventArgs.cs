/*
 * Event data naming which command ids were invalidated and whether the command chain itself
 * changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace ZALRIVO.Common.Ui.Commands {

	public class CommandsInvalidatedEventArgs : EventArgs {
		
		#region Fields

		private readonly uint[]? commandIds;
		public readonly bool CommandChain;
		
		#endregion

		#region Constructors
		public CommandsInvalidatedEventArgs(IEnumerable<uint>? commandIds, bool commandChain) {
			// The ids are copied into an array, so later changes to the source sequence do not
			// show up here.
			this.commandIds = commandIds?.ToArray();
			CommandChain = commandChain;
		}
		#endregion
		
		#region Properties
		public IEnumerable<uint> EnumerateCommandIds() {
			
			if(commandIds != null)
				foreach (uint commandId in commandIds)
					yield return commandId;

		}

		/// <summary>
		/// A null or empty id set means every command is invalidated.
		/// </summary>
		public bool AllCommandsInvalidated => commandIds == null || commandIds.Length == 0;

		#endregion
	}

}
