using System;
using System.Drawing;
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
    /// <summary>
    /// Contains the interface of a button-click-aware cell renderer.
    /// </summary>
    public interface IClickableCellRenderer : ICellRenderer
    {
        /// <summary>
        /// Handles row-events.
        /// </summary>
        /// <param name="sender">The sender of this event.</param>
        /// <param name="args">The <see cref="ButtonEventArgs"/> containing the event data.</param>
        /// <param name="nodePath">The path of the row which has been clicked.</param>
        /// <param name="cellArea">The cell area.</param>
        /// <param name="cellX">The x-coordinate of the pointer.</param>
        /// <param name="cellY">The y-coordinate of the pointer.</param>
        /// <returns>A Boolean value indicating whether this row should be redrawn.</returns>
        Boolean OnButtonClickEvent( Object sender, ButtonEventArgs args, String nodePath, Rectangle cellArea, Int64 cellX, Int64 cellY );
    }
}
