/*
 * Asks whether the selected node keys, together with a primary selection, may be edited.
 */
using System.Collections.Generic;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    public interface ITableTreeViewActionController<in TKey>
    {
        bool CanEdit(IEnumerable<TKey> selectedNodeKeys, TKey primarySelection);
    }
}
