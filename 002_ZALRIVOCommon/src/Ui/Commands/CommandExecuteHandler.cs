/*
 * Handler that runs a command with named parameters and returns a bool.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.Commands
{
	public delegate bool CommandExecuteHandler(Dictionary<string, object> parameters);
}
