/*
 * Renders an optional image in a cell with no editing support. Size requests use the image's own
 * dimensions, and the base class adds padding to them.
 */
using System.Drawing;
using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.WindowsForms.Controls;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
	public class CellRendererImage : AbstractCellRenderer
	{
		public System.Drawing.Image Image { get; set; }

		/// <summary>
		/// With no image the content is 0x0, so GetSize returns only the padding, e.g. 4x4 with the
		/// default pads of 2.
		/// </summary>
		protected override void GetContentSize(IAbstractControl control, ref Rectangle cellArea, out uint contentWidth, out uint contentHeight)
		{
			if (Image != null)
			{
				contentWidth = (uint)Image.Size.Width;
				contentHeight = (uint)Image.Size.Height;
			}
			else
			{
				contentWidth = 0;
				contentHeight = 0;
			}
		}

		public override void Render(IRenderContext context, System.Windows.Forms.Control control, IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle, CellRendererState rendererState)
		{
			if (Image != null)
			{
				context.DrawImage(cellRectangle, Image, 16, 16, 0.5, 0.5);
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
		/// Overridden as a no-op so clearing an image cell raises neither Edited nor
		/// EditingFinished.
		/// </summary>
		public override void ClearContent()
		{ }
	}
}
