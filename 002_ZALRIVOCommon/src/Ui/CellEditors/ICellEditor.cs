/*
 * Disposable contract for a cell editor that wraps a native control. It covers getting and setting
 * the value, placing the bounds, taking focus, and finishing with or without cancel, with an
 * EditingFinished event.
 */
using System;

namespace ZALRIVO.Common.Ui.CellEditors {
	public interface ICellEditor
		: IDisposable {
		event EventHandler<CellEditorEditingFinishedEventArgs> EditingFinished;
		object NativeControl { get; }
		void SetValue(object value);
		void SetValue(object value, bool modifiedByUser);
		object GetValue();
		void SetBounds(IRectangle bounds);
		void Focus();
		bool FinishEditing(bool cancel, EventArgs causingEventArgs);
	}
}
