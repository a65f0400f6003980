/*
 * Renders a cell as an optional check box glyph followed by text, and toggles the box on mouse
 * clicks. Render draws the glyph first and stores its position, relative to the cell, in
 * checkBoxRectangle. It then places the text after the glyph plus Spacing. OnButtonClicked
 * hit-tests against the rectangle stored by the most recent Render. A hit flips Checked, raises
 * Toggled with the node path and requests a redraw.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ZALRIVO.Common.Tables;
using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.WindowsForms.Controls;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
	using Point = System.Drawing.Point;

	public class CellRendererCheckableText<TKey> : AbstractCellRenderer, IPointerEventHandlingCellRenderer<TKey>
	{
		public Color? Color { get; set; }
		public System.Drawing.Font Font { get; set; }
		public string Text { get; set; }
		public EllipsizeMode EllipsizeMode { get; set; }

		private bool checkedValue;
		/// <summary>
		/// Assigning the current value again does nothing; a real change requests a redraw so the
		/// glyph state is repainted.
		/// </summary>
		public bool Checked
		{
			get { return (checkedValue); }
			set
			{
				if (value != checkedValue)
				{
					checkedValue = value;
					EmitRedrawRequest();
				}
			}
		}

		public bool CheckBoxVisible { get; set; }

		/// <summary>
		/// Content width is text width plus glyph width plus Spacing, and height is the larger of
		/// the two; for example, text 40x13 with a 13x13 glyph gives 55x13. When Font is set, a
		/// copy is applied to the temporary context and disposed after measuring; otherwise the
		/// context's starting font is measured.
		/// </summary>
		protected override void GetContentSize(IAbstractControl control, ref Rectangle cellArea, out uint contentWidth, out uint contentHeight)
		{
			using (var context = control.CreateRenderContext())
			{
				var checkBoxSize = CheckBoxRenderer.GetGlyphSize((System.Drawing.Graphics)context.NativeContext, CheckBoxState.CheckedNormal);

				Font font = null;
				if (Font != null)
				{
					font = new Font(Font);
					context.SetFont(font);
				}

				var textSize = context.MeasureText(Text);
				contentWidth = (uint)(textSize.Width + checkBoxSize.Width + Spacing);
				contentHeight = (uint)Math.Max(textSize.Height, checkBoxSize.Height);

				if (font != null)
				{
					font.Dispose();
				}
			}
		}

		/// <summary>
		/// Gap between the check box glyph and the text, used by both GetContentSize and Render so
		/// that sizing and drawing agree.
		/// </summary>
		private const int Spacing = 2;

		/// <summary>
		/// Check box bounds relative to the cell's top-left corner, written by Render and read by
		/// OnButtonClicked for hit-testing.
		/// </summary>
		private Rectangle checkBoxRectangle;

		public override void Render(IRenderContext context, System.Windows.Forms.Control control, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState)
		{
			// Null or empty text skips all drawing, including the check box, and leaves
			// checkBoxRectangle as it was.
			if (!string.IsNullOrEmpty(Text))
			{
				var color = (Color ?? GetTextColor(rendererState)).ToCommon4();
				
				var xpad = Xpad;
				var checkBoxSize = CheckBoxRenderer.GetGlyphSize((System.Drawing.Graphics)context.NativeContext, CheckBoxState.CheckedNormal);

				{
					var boxRect = new Rectangle(0, 0, (uint)checkBoxSize.Width, (uint)checkBoxSize.Height);
					// The glyph's layout area starts Xpad into the cell and is only as wide as the
					// glyph, so horizontal padding 0 is passed because Xpad is already applied
					// here.
					var cellRect = new Rectangle((int)(cellRectangle.X + xpad), cellRectangle.Y, (uint)checkBoxSize.Width, cellRectangle.Height);
					int x, y;
					UiHelpers.LayoutRectangle(boxRect, cellRect, 0, Ypad, Xalign, Yalign, out x, out y);
					
					if (CheckBoxVisible)
					{
						var boxState = Checked ? CheckBoxState.CheckedNormal : CheckBoxState.UncheckedNormal;
						CheckBoxRenderer.DrawCheckBox((System.Drawing.Graphics)context.NativeContext, new Point(x, y), boxState);
					}
					// Stored even when the box is hidden; OnButtonClicked checks CheckBoxVisible
					// before using it.
					checkBoxRectangle = new Rectangle(x - cellRectangle.X, y - cellRectangle.Y, (uint)checkBoxSize.Width, (uint)checkBoxSize.Height);
				}

				// Text starts after the left pad, the glyph and Spacing, and the width also
				// subtracts Xpad once more for the right pad. For example, a 100-wide cell with
				// Xpad 2 and a 13-wide glyph gives xpad 17 and leaves 100 - 17 - 2 = 81 for text.
				xpad += (uint)checkBoxSize.Width + Spacing;

				var font = Font ?? control.Font;
				var cellRectangle2 = new Rectangle((int)(cellRectangle.X + xpad), cellRectangle.Y, cellRectangle.Width - xpad - Xpad, cellRectangle.Height);
				context.EllipsizeMode = EllipsizeMode;
				using (var ef = new Font(font))
				{
					context.SetFont(ef);
					context.SetColor(color);
					var stringSize = context.MeasureText(Text, cellRectangle2);
					var stringRect = new Rectangle(0, 0, stringSize.Width, stringSize.Height);
					int x, y;
					UiHelpers.LayoutRectangle(stringRect, cellRectangle2, 0, Ypad, Xalign, Yalign, out x, out y);
					context.DrawText(Text, new Rectangle(x, y, stringRect.Width, stringRect.Height), TextPosition.CenterLeft);
				}
			}
		}

		public override Common.Ui.CellEditors.ICellEditor StartEditing(IRectangle cellArea)
		{
			return null;
		}

		public override object ClearValue
		{
			get { return false; }
		}

		/// <summary>
		/// Removing Activate and returning true lets a plain press select the row rather than
		/// activate the cell. Presses with Ctrl or Shift are reported as unhandled so they can act
		/// on the selection.
		/// </summary>
		public bool OnButtonPressed(Rectangle cellRectangle, TableTreeViewNodeInfo<TKey> nodeInfo, int x, int y, ref AllowedActions allowedActions)
		{
			if (Control.ModifierKeys.HasFlag(Keys.Control) || Control.ModifierKeys.HasFlag(Keys.Shift))
			{
				// Combined selections are not handled when the current renderer signals the combination.
				return (false);
			}

			// Don't allow cell activation, so that the row gets selected when either the cell or the contained checkbox is clicked.
			allowedActions &= ~AllowedActions.Activate;

			return (true);
		}

		public bool OnButtonReleased(Rectangle cellRectangle, TableTreeViewNodeInfo<TKey> nodeInfo, int x, int y, ref AllowedActions allowedActions)
		{
			return (false);
		}

		public bool OnButtonClicked(TableTreeView<TKey> tableTreeView, Rectangle cellRectangle, TableTreeViewNodeInfo<TKey> nodeInfo, int cellX, int cellY, ref AllowedActions allowedActions)
		{
			if (Control.ModifierKeys.HasFlag(Keys.Control) || Control.ModifierKeys.HasFlag(Keys.Shift))
			{
				// Combined selections are not handled when the current renderer signals the combination.
				return (false);
			}

			// cellX and cellY are compared in cell-relative coordinates, matching how
			// checkBoxRectangle was stored.
			if (CheckBoxVisible && checkBoxRectangle.Contains(cellX, cellY))
			{
				Checked = !Checked;

				var e = Toggled;
				if (e != null)
				{
					// Without node info, Toggled handlers receive null event args instead of a
					// path.
					if (nodeInfo != null)
					{
						var path = tableTreeView.Model.GetNodePath(nodeInfo.Key);
						e(this, new CellRendererEventArgs(path.ToString()));
					}
					else
					{
						e(this, null);
					}
				}

				EmitRedrawRequest();

				// Clearing every allowed action stops the view from doing anything further with
				// this click.
				allowedActions = AllowedActions.None;

				return (true);
			}
			else
			{
				return (false);
			}
		}

		public event EventHandler<CellRendererEventArgs> Toggled;
	}
}
