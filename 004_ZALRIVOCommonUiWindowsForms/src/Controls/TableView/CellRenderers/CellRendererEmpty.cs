/*
 * Renders nothing, reports a zero content size, never starts an editor and clears to null, so a
 * cell that uses it stays blank and takes no room from its content.
 */
#region Using directives

using System.Drawing;
using System.Windows.Forms;

using ZALRIVO.Common.Ui.Controls;
using ZALRIVO.Common.Ui.CellEditors;


#endregion


namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
	public class CellRendererEmpty : AbstractCellRenderer
	{
		protected override void GetContentSize(IAbstractControl control,
			ref Rectangle cellArea, out uint contentWidth, out uint contentHeight)
		{
			contentWidth = contentHeight = 0;
		}

		public override void Render(
			IRenderContext context, Control control,
			IRectangle backgroundRectangle, IRectangle cellRectangle, IRectangle clipRectangle,
			CellRendererState rendererState)
		{
		}

		public override ICellEditor StartEditing(IRectangle cellArea)
		{
			return null;
		}

		public override object ClearValue
		{
			get { return null; }
		}
	}
}
