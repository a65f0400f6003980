using System.Collections.Generic;
using System.Linq;
using ZALRIVO.Common.Tables;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
	public partial class TableTreeView<TKey>
	{
		/// <summary>
		/// Remembers where the primary selection sits (read by ModelOnNodesRemoved to select a
		/// successor), repaints the rows whose selection changed and scrolls the primary selection
		/// into view.
		/// </summary>
		private void SelectionOnModified(IEnumerable<TKey> addedNodeKeys, IEnumerable<TKey> updatedNodeKeys, IEnumerable<TKey> removedNodeKeys)
		{
			var model = Model;
			TKey primarySelectedNodeKey;
			if (model != null && Selection.GetPrimarySelection(out primarySelectedNodeKey) && model.ContainsKey(primarySelectedNodeKey))
			{
				TKey parentNodeKey;
				int index = model.GetChildIndex(primarySelectedNodeKey, out parentNodeKey);
				if (index >= 0)
				{
					lastPrimarySelectionPosition = new TableTreePosition<TKey>(parentNodeKey, (uint)index);
				}
			}

			InvalidateNodes((addedNodeKeys ?? Enumerable.Empty<TKey>())
				.Concat(updatedNodeKeys ?? Enumerable.Empty<TKey>())
				.Concat(removedNodeKeys ?? Enumerable.Empty<TKey>()));

			OnSelectionChanged();
		}
	}
}
