/*
 * Bit flags for text style; Bold | Italic is 1 | 2 = 3.
 */
using System;

namespace ZALRIVO.Common.Ui.Commands {
	[Flags]
	public enum CommandInfoOptionStyle {
		None = 0,
		Bold = 1 << 0,
		Italic = 1 << 1,
	}
}
