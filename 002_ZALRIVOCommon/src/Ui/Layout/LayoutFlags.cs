/*
 * Bit flags on a uint base; Grow | Shrink is 1 | 2 = 3.
 */
using System;

namespace ZALRIVO.Common.Ui.Layout {
	[Flags]
	public enum LayoutFlags
		: uint {
		None = 0,
		Grow = 1 << 0,
		Shrink = 1 << 1,
	}
}
