using System;
using System.Drawing;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers {
    /// <summary>
    /// Contains the interface of a mouse-button-aware cell renderer.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    public interface IPointerEventHandlingCellRenderer< TKey > : ICellRenderer {
        /// <summary>
        /// Each handler returns whether it handled the pointer event and may narrow allowedActions
        /// through the ref parameter, so later processing sees the reduced set.
        /// </summary>
        Boolean OnButtonPressed( Rectangle cellRectangle, TableTreeViewNodeInfo< TKey > nodeInfo, Int32 x, Int32 y, ref AllowedActions allowedActions );
        Boolean OnButtonReleased( Rectangle cellRectangle, TableTreeViewNodeInfo< TKey > nodeInfo, Int32 x, Int32 y, ref AllowedActions allowedActions );
        Boolean OnButtonClicked( TableTreeView< TKey > tableTreeView, Rectangle cellRectangle, TableTreeViewNodeInfo< TKey > nodeInfo, Int32 x, Int32 y, ref AllowedActions allowedActions );
    }
}
