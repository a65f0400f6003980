/*
 * Bit flags for drag-and-drop effects; Copy | Move is 1 | 2 = 3.
 */
using System;

namespace ZALRIVO.Common.Ui.DragDrop {
	[Flags]
	public enum DragDropEffects {
		None = 0,
		Copy = 1 << 0,
		Move = 1 << 1,
		Link = 1 << 2
	}
}
