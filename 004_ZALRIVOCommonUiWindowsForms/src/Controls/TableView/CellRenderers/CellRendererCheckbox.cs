/*
 * Draws a centered check box glyph in a table cell and flips its checked state when the user
 * clicks it or presses space, but only while the renderer is in editable mode. Both input paths
 * negate Checked, raise Toggled with a node path string and request a redraw. A mouse press with
 * Control or Shift held is declined so the view keeps its usual row handling. A plain press only
 * removes drag-and-drop from the allowed actions, and the click that follows toggles the box and
 * clears every allowed action.
 */
#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.CellEditors;
using ZALRIVO.Common.Resources;
using ZALRIVO.Common;
using ZALRIVO.Common.Input;
using ZALRIVO.Common.Tables;


#endregion


namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
	public class CellRendererCheckbox<TKey> : AbstractCellRenderer, IPointerEventHandlingCellRenderer<TKey>, IKeyEventHandlingCellRenderer
	{
		private bool checkedValue;

		/// <summary>
		/// Raised after a user toggle; the keyboard path passes the given nodePath, while the click
		/// path passes null when no node info is given.
		/// </summary>
		public event Action<CellRendererCheckbox<TKey>, string> Toggled;

		public bool Checked
		{
			get { return this.checkedValue; }
			set
			{
				// A redraw is requested only on a real change, so assigning the current value
				// again costs nothing.
				if (value != this.checkedValue)
				{
					this.checkedValue = value;
					EmitRedrawRequest();
				}
			}
		}

		public CellRendererCheckbox()
		{
			// Factors of 0.5 center the glyph both horizontally and vertically inside the cell.
			this.Xalign = 0.5f;
			this.Yalign = 0.5f;
		}

		protected override void GetContentSize(IAbstractControl control,
			ref Rectangle cellArea, out uint contentWidth, out uint contentHeight)
		{
			using (var context = control.CreateRenderContext())
			{
				var size = CheckBoxRenderer.GetGlyphSize((Graphics) context.NativeContext, CheckBoxState.CheckedNormal);

				// Two extra pixels of width are added to the glyph; for example, a 13 by 13 glyph
				// reports 15 by 13.
				contentWidth  = (uint)size.Width  + 2;
				contentHeight = (uint)size.Height;
			}
		}

		public override void Render(
			IRenderContext context, Control control,
			IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle,
			CellRendererState rendererState)
		{
			var size = CheckBoxRenderer.GetGlyphSize((Graphics) context.NativeContext, CheckBoxState.CheckedNormal);

			int x, y;
			// Fits a rectangle of the glyph's size into the cell with no horizontal padding and
			// the inherited vertical padding, and the alignment factors give its top-left point x,
			// y.
			UiHelpers.LayoutRectangle(
				new Rectangle(0, 0, (uint)size.Width, (uint)size.Height),
				cellRectangle, 0, this.Ypad,
				this.Xalign, this.Yalign,
				out x,       out y);


			var state = this.Checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal;

			CheckBoxRenderer.DrawCheckBox((Graphics) context.NativeContext, new System.Drawing.Point(x, y), state);
		}

		public override ICellEditor StartEditing(IRectangle cellArea)
		{
			// Check boxes have no editor; the state changes directly in the key and mouse
			// handlers.
			return null;
		}

		public override object ClearValue
		{
			get { return false; }
		}

		public bool IsInputChar(char keyChar, string nodePath)
		{
			return false;
		}

		public bool OnKeyPress(KeyPressedEventArgs keyEvent, string nodePath)
		{
			// Only the space character toggles; every other key returns false, reporting it as not
			// handled.
			if (this.Mode == CellRendererMode.Editable && keyEvent.KeyChar == ' ')
			{
				this.Checked = !this.Checked;

				if (this.Toggled != null)
					this.Toggled(this, nodePath);

				EmitRedrawRequest();

				return true;
			}

			return false;
		}

		public bool OnKeyDown(KeyCodeEventArgs<Keys> keyEvent, string nodePath)
		{
			return false;
		}

		public bool OnButtonPressed(Rectangle cellRectangle, TableTreeViewNodeInfo<TKey> nodeInfo, int x, int y, ref AllowedActions allowedActions)
		{
			// Handle modifier keys separately. This will open / close the row as usually
			if (Control.ModifierKeys.HasFlag(Keys.Control) || Control.ModifierKeys.HasFlag(Keys.Shift))
				return false;

			// A plain press keeps its other allowed actions but can no longer begin a drag, so
			// pressing on the box does not drag the row; returning true claims the press.
			allowedActions = allowedActions & ~AllowedActions.BeginDragAndDrop;

			return true;
		}

		public bool OnButtonReleased(Rectangle cellRectangle, TableTreeViewNodeInfo<TKey> nodeInfo, int x, int y, ref AllowedActions allowedActions)
		{
			return false;
		}

		public bool OnButtonClicked(TableTreeView<TKey> tableTreeView, Rectangle cellRectangle, TableTreeViewNodeInfo<TKey> nodeInfo, int x, int y, ref AllowedActions allowedActions)
		{
			if (this.Mode == CellRendererMode.Editable)
			{
				// Handle modifier keys separately. This will open / close the row as usually

				if (Control.ModifierKeys.HasFlag(Keys.Control) || Control.ModifierKeys.HasFlag(Keys.Shift))
					return false;

				this.Checked = !this.Checked;

				if (this.Toggled != null)
				{
					if (nodeInfo != null)
					{
						// The row key is turned into a path string through the view's model before
						// it is passed to Toggled.
						var collectionPath = tableTreeView.Model.GetNodePath(nodeInfo.Key);
						this.Toggled(this, collectionPath.ToString());
					}
					else
					{
						this.Toggled(this, null);
					}
				}

				this.EmitRedrawRequest();

				// Clearing all allowed actions after a toggle keeps the same click from also
				// acting on the row.
				allowedActions = AllowedActions.None;

				return true;
			}

			return false;
		}
	}
}
