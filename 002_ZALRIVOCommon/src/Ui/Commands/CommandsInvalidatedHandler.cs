/*
 * Handler that receives the invalidated command ids and a commandChain flag.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.Commands
{
	public delegate void CommandsInvalidatedHandler(IEnumerable<uint> commandIds, bool commandChain);
}
