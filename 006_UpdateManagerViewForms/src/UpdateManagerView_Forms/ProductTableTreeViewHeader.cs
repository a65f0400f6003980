/*
 * Column header control for a ProductTableTreeView, with no behavior beyond its generic base.
 */
using ZALRIVO.Common.Ui.WindowsForms.Controls.TableView;

namespace UpdateManagerView_Forms
{
	public class ProductTableTreeViewHeader : TableTreeViewHeader<uint>
	{
		public ProductTableTreeViewHeader(ProductTableTreeView tableTreeView) : base(tableTreeView)
		{
		}
	}
}
