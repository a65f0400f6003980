using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ZALRIVO.Common.Input;
using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.WindowsForms.Controls;
using ZALRIVO.Common.Logging;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
	public class CellRendererEventArgs : EventArgs
	{
		public string NodePath { get; private set; }

		public CellRendererEventArgs(string nodePath)
		{
			NodePath = nodePath;
		}
	}

	public class CellRendererEditedEventArgs : EventArgs
	{
		public object NewValue { get; private set; }

		public CellRendererEditedEventArgs(object newValue)
		{
			NewValue = newValue;
		}
	}

	public class CellRendererEditingFinishedEventArgs : EventArgs
	{
		public bool Canceled { get; private set; }
		public object NewValue { get; private set; }
		public EventArgs CausingEventArgs { get; private set; }

		public CellRendererEditingFinishedEventArgs(bool canceled, object newValue, EventArgs causingEventArgs)
		{
			Canceled = canceled;
			NewValue = newValue;
			CausingEventArgs = causingEventArgs;
		}
	}

	/// <summary>
	/// Shared base for cell renderers: it handles padding and alignment for size requests, manages
	/// the active cell editor, and raises the edit events.
	/// </summary>
	public abstract class AbstractCellRenderer : ICellRenderer
	{
		public       CellRendererMode Mode  { get; set; }
		public       bool             Visible { get; set; }
		public       int              Width { get; set; }
		public       int              Height { get; set; }
		public event EventHandler<CellRendererEventArgs> StartEditingRequest;
		public event EventHandler<CellRendererEditedEventArgs> Edited;
		/// <summary>
		/// Handlers are kept in an explicit list so that ReplaceEditingFinishedHandler can take
		/// them all out and install one handler in their place. The list is reset to null when it
		/// becomes empty.
		/// </summary>
		public event EventHandler<CellRendererEditingFinishedEventArgs> EditingFinished
		{
			add
			{
				if (editingFinishedHandlers == null)
				{
					editingFinishedHandlers = new List<EventHandler<CellRendererEditingFinishedEventArgs>>();
				}
				editingFinishedHandlers.Add(value);
			}
			remove
			{
				if (editingFinishedHandlers != null)
				{
					editingFinishedHandlers.Remove(value);
					if (editingFinishedHandlers.Count == 0)
					{
						editingFinishedHandlers = null;
					}
				}
			}
		}
		public event EventHandler RedrawRequest;

		// Used to replace handlers in derived classes that fulfil the event handling of the base class.
		// This allows to get clean event args.
		public void ReplaceEditingFinishedHandler(EventHandler<CellRendererEditingFinishedEventArgs> handler, out List<EventHandler<CellRendererEditingFinishedEventArgs>> originalHandlers)
		{
			// The caller receives the old list, which may be null, and from then on is responsible
			// for forwarding events to it. Only the new handler stays registered.
			originalHandlers = editingFinishedHandlers;
			editingFinishedHandlers = null;
			EditingFinished += handler;
		}

		private List<EventHandler<CellRendererEditingFinishedEventArgs>> editingFinishedHandlers;

		// The same semantics as in GtkCellRenderer
		public uint Xpad { get; set; }
		public uint Ypad { get; set; }
		public float Xalign { get; set; }
		public float Yalign { get; set; }

		public const uint DEFAULT_X_PAD = 2;
		public const uint DEFAULT_Y_PAD = 2;

		private Ui.CellEditors.ICellEditor cellEditor;
		protected Ui.CellEditors.ICellEditor CellEditor
		{
			get { return (cellEditor); }
			set
			{
				// The old editor is unsubscribed before the new one is stored, so a replaced
				// editor can never report into this renderer.
				if (value != cellEditor)
				{
					if (cellEditor != null)
						cellEditor.EditingFinished -= CellEditorOnEditingFinished;
					cellEditor = value;
					if (cellEditor != null)
						cellEditor.EditingFinished += CellEditorOnEditingFinished;
				}
			}
		}

		protected AbstractCellRenderer()
		{
			Visible = true;
			Xpad = DEFAULT_X_PAD;
			Ypad = DEFAULT_Y_PAD;
			Xalign = 0.0f;
			Yalign = 0.5f;
		}

		protected void EmitRedrawRequest()
		{
			var e = RedrawRequest;
			if (e != null)
			{
				e(this, EventArgs.Empty);
			}
		}

		protected void CellEditorOnEditingFinished(object sender, Ui.CellEditors.CellEditorEditingFinishedEventArgs e)
		{
			var editor = (Ui.CellEditors.ICellEditor)sender;
			// Events from any editor other than the current one are ignored and that editor is
			// unsubscribed, so no stale Edited event is raised.
			if (editor == CellEditor)
			{
				// The value must be read before CellEditor is set to null, because the editor
				// reference is lost after that.
				var newValue = editor.GetValue();
				CellEditor.EditingFinished -= CellEditorOnEditingFinished;
				CellEditor = null;
				if (!e.Canceled)
					EmitEdited(newValue);
				EmitEditingFinished(e.Canceled, newValue, e.CausingEventArgs);
			}
			else
			{
				editor.EditingFinished -= CellEditorOnEditingFinished;
				Logger.Tsnbp("Editing finished event received from the wrong cell editor instance");
			}
		}

		/// <summary>
		/// Gets the size of the renderer based on the desired width of its content
		/// Size of the renderer includes padding.
		/// Each Cell renderer has its own size request information.
		/// E.g. Image renderer returns the image size plus its padding.
		/// Text renderer's size might be based on a fixed width that is specified by the renderer.
		/// Or might included the width of the surrounding cell. (Gtk's computation of ellipsis is required for this.)
		/// </summary>
		/// <param name="control"></param>
		/// <param name="cellArea">Size constraints for the rendered content. This argument can be empty. (Only width and height are applicable.) When empty size constraints can be abitrary in size. This makes only sense for the renderer's x and y values.</param>
		/// <param name="xOffset">As content of the Cell renderer can decide on its alignment. It also requests an offset to be applied. It considers offset as additional padding to achieve the alignment. xOffset and yOffset will be left at (0,0) when cellArea is empty.</param>
		/// <param name="yOffset"></param>
		/// <param name="width"></param>
		/// <param name="height"></param>
		public void GetSize(IAbstractControl control, ref Rectangle cellArea, out int xOffset, out int yOffset, out uint width, out uint height)
		{
			uint contentWidth, contentHeight;
			GetContentSize(control, ref cellArea, out contentWidth, out contentHeight);

			// Padding is applied on both sides. For example, Xpad 2 with content 40 gives a width
			// of 44.
			uint w = Xpad * 2 + contentWidth;
			uint h = Ypad * 2 + contentHeight;

			// When no cellArea is available (empty rectangle) sizes are computed according to the renderers specification.
			width = w;
			height = h;
			xOffset = 0;
			yOffset = 0;
			// An empty cellArea means there are no constraints, so both offsets stay at 0.
			if (!cellArea.Equals(Rectangle.Empty))
			{
				// The offset is the free space scaled by the alignment. For example, a width of
				// 100, w of 44 and Xalign of 0.5 give 28. Because w is a uint, the subtraction is
				// done unsigned when the cell is narrower than w.
				xOffset = (int)(Xalign * (cellArea.Width - w));
				xOffset = Math.Max(xOffset, 0);
				yOffset = (int)(Yalign * (cellArea.Height - h));
				yOffset = Math.Max(yOffset, 0);
			}
		}

		protected abstract void GetContentSize(IAbstractControl control, ref Rectangle cellArea, out uint contentWidth, out uint contentHeight);

		public abstract void Render(IRenderContext context, Control control, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState);

		protected void EmitStartEditingRequest(string nodePath)
		{
			var e = StartEditingRequest;
			if (e != null)
			{
				// The sender is the node path, not the renderer.
				e(nodePath, new CellRendererEventArgs(nodePath));
			}
		}

		protected void EmitEdited(object newValue)
		{
			var e = Edited;
			if (e != null)
			{
				e(this, new CellRendererEditedEventArgs(newValue));
			}
		}

		protected void EmitEditingFinished(bool canceled, object newValue, EventArgs causingEventArgs)
		{
			// Each handler receives its own new args instance.
			if (editingFinishedHandlers != null)
			{
				foreach (var handler in editingFinishedHandlers.ToList())
				{
					handler(this, new CellRendererEditingFinishedEventArgs(canceled, newValue, causingEventArgs));
				}
			}
		}

		public abstract Common.Ui.CellEditors.ICellEditor StartEditing(IRectangle cellArea);
		public abstract object ClearValue { get; }

		// Passing through to Render without Background.
		public virtual void Render(IRenderContext context, Control control, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState, Color3b backgroundColor)
		{
			Render(context, control, backgroundRectangle, cellRectangle, clipRectangle, rendererState);
		}

		public System.Drawing.Color GetTextColor(CellRendererState rendererState)
		{
			// The highlight text color is used only when the cell is both selected and focused. A
			// selected cell without focus keeps the normal control text color.
			if (rendererState.HasFlag(CellRendererState.Selected) && rendererState.HasFlag(CellRendererState.Focused))
			{
				return (SystemColors.HighlightText);
			}
			else
			{
				return (SystemColors.ControlText);
			}
		}

		public bool Activate(KeyCodeEventArgs<Keys> args, Control control, string nodePath, IRectangle cellRectangle, IRectangle backgroundRectangle, CellRendererState cellRendererState)
		{
			return false;
		}

		/// <summary>
		/// Clearing counts as a completed, non-canceled edit to ClearValue, so both events are
		/// raised.
		/// </summary>
		public virtual void ClearContent()
		{
			var newValue = ClearValue;
			EmitEdited(newValue);
			EmitEditingFinished(false, newValue, EventArgs.Empty);
		}
	}
}
