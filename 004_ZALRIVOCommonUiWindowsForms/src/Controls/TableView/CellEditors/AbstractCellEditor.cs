/*
 * Base class for table cell editors: it carries the editing-finished event, the native control
 * handle and an internal-modification counter created once per instance, and leaves value
 * transfer, bounds, focus and finishing to subclasses.
 */
using System;
using System.Windows.Forms;
using ZALRIVO.Common.Editing;
using ZALRIVO.Common.Input;
using ZALRIVO.Common.Ui.CellEditors;
using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.WindowsForms.Controls;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellEditors
{
	public abstract class AbstractCellEditor : AbstractDisposable, ICellEditor
	{
		public event EventHandler<CellEditorEditingFinishedEventArgs> EditingFinished;

		public object NativeControl { get; protected set; }

		/// <summary>
		/// The modifiedByUser flag is dropped here, so subclasses that need it must override this
		/// overload.
		/// </summary>
		public virtual void SetValue(object value, bool modifiedByUser)
		{
			SetValue(value);
		}

		protected abstract void SetEditorValue(object value);
		protected abstract bool GetEditorValue(out object editorValue);

		public abstract void SetValue(object value);

		public abstract object GetValue();

		public abstract void SetBounds(IRectangle bounds);

		public abstract void Focus();

		public abstract bool FinishEditing(bool cancel, EventArgs causingEventArgs);

		protected InternalModificationDepthCounter InternalModification { get; private set; }

		protected AbstractCellEditor()
		{
			InternalModification = new InternalModificationDepthCounter();
		}

		protected override void Dispose(bool disposing)
		{
			// Once the subscribers are cleared, EmitEditingFinished finds no handler and raises
			// nothing.
			EditingFinished = null;
		}

		protected void EmitEditingFinished(bool canceled, EventArgs causingEventArgs)
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot cause a null invocation.
			var e = EditingFinished;
			if (e != null)
			{
				e(this, new CellEditorEditingFinishedEventArgs(canceled, causingEventArgs));
			}
		}
	}
}
