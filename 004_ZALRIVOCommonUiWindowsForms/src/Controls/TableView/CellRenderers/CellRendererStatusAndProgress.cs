/*
 * Renders a status text, optionally over a progress bar. When ProgressName is set, it replaces
 * Text as the label, and a bar is drawn inside the padded cell with a filled part scaled by
 * Progress. Otherwise only Text is drawn. The renderer is display-only: StartEditing returns no
 * editor and ClearContent does nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.WindowsForms.Controls;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
	public class CellRendererStatusAndProgress : AbstractCellRenderer
	{
		public Color? Color { get; set; }
		public System.Drawing.Font Font { get; set; }
		public string Text { get; set; }
		public string ProgressName { get; set; }
		public float Progress { get; set; }
		public EllipsizeMode EllipsizeMode { get; set; }

		/// <summary>
		/// Measures Text with a temporary copy of Font when one is set; the copy is disposed before
		/// the context is.
		/// </summary>
		protected override void GetContentSize(IAbstractControl control, ref Rectangle cellArea, out uint contentWidth, out uint contentHeight)
		{
			using (var context = control.CreateRenderContext())
			{
				Font font = null;
				if (Font != null)
				{
					font = new Font(Font);
					context.SetFont(font);
				}

				var textSize = context.MeasureText(Text);
				contentWidth = textSize.Width;
				contentHeight = textSize.Height;

				if (font != null)
				{
					font.Dispose();
				}
			}
		}

		public override void Render(IRenderContext context, Control control, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState)
		{
			// A null ProgressName falls back to Text; if the chosen label is null or empty,
			// nothing is drawn, not even the bar.
			var text = ProgressName ?? Text;
			if (!string.IsNullOrEmpty(text))
			{
				var color = (Color ?? GetTextColor(rendererState)).ToCommon4();
				var font = Font ?? control.Font;
				if (ProgressName != null)
				{
					var rect = new System.Drawing.Rectangle(
						(int)(cellRectangle.X + Xpad), (int)(cellRectangle.Y + Ypad),
						(int)(cellRectangle.Width - 2 * Xpad), (int)(cellRectangle.Height - 2 * Ypad));
					ProgressBarRenderer.DrawHorizontalBar((System.Drawing.Graphics)context.NativeContext, rect);
					// The filled chunk width is the padded width scaled by Progress; for example,
					// a 104-wide cell with Xpad 2 and Progress 0.25 gives (104 - 4) * 0.25 = 25.
					rect = new System.Drawing.Rectangle(
						(int)(cellRectangle.X + Xpad), (int)(cellRectangle.Y + Ypad),
						(int)((cellRectangle.Width - 2 * Xpad) * Progress), (int)(cellRectangle.Height - 2 * Ypad));
					ProgressBarRenderer.DrawHorizontalChunks((System.Drawing.Graphics)context.NativeContext, rect);
				}

				context.EllipsizeMode = EllipsizeMode;
				using (var ef = new Font(font))
				{
					context.SetFont(ef);
					context.SetColor(color);
					var stringSize = context.MeasureText(text, cellRectangle);
					var stringRect = new Rectangle(0, 0, stringSize.Width, stringSize.Height);
					int x, y;
					// The label is laid out over the whole cell with Xpad and Ypad, independent of
					// the bar rectangles above.
					UiHelpers.LayoutRectangle(stringRect, cellRectangle, Xpad, Ypad, Xalign, Yalign, out x, out y);
					context.DrawText(text, new Rectangle(x, y, stringRect.Width, stringRect.Height), TextPosition.CenterLeft);
				}
			}
		}

		public override Common.Ui.CellEditors.ICellEditor StartEditing(IRectangle cellArea)
		{
			return null;
		}

		public override object ClearValue
		{
			get { return null; }
		}

		/// <summary>
		/// No-op, so clearing a status cell emits no edit events.
		/// </summary>
		public override void ClearContent()
		{}
	}
}
