/*
 * Bit flags for command defaults; for example, EnabledByDefault | HiddenByDefault is 1 | 4 = 5.
 */
using System;

namespace ZALRIVO.Common.Ui.Commands {
	[Flags]
	public enum CommandFlags {
		None = 0,
		EnabledByDefault = 1 << 0,
		MultiSelection   = 1 << 1,
		HiddenByDefault  = 1 << 2
	}
}
