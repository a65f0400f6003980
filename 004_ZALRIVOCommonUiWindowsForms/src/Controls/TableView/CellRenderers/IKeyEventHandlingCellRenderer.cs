using System;
using ZALRIVO.Common.Input;
using System.Windows.Forms;
using ZALRIVO.Common.Ui.Input;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView.CellRenderers
{
    /// <summary>
    /// Contains the interface of a key-event-handling cell renderer.
    /// </summary>
    public interface IKeyEventHandlingCellRenderer : ICellRenderer
    {
        /// <summary>
        /// Determines if the passed character can be viewed as input for the given cell.
        /// </summary>
        /// <param name="keyChar">The character in question.</param>
        /// <param name="nodePath">The path to the row which is in edit mode.</param>
        /// <returns>true if the event has been handled, false otherwise.</returns>
        Boolean IsInputChar(Char keyChar, String nodePath);

        /// <summary>
        /// Handles key-press events for the cell renderer.
        /// </summary>
        /// <param name="keyEvent">The <see cref="KeyPressedEventArgs"/>.</param>
        /// <param name="nodePath">The path to the row which is in edit mode.</param>
        /// <returns>true if the event has been handled, false otherwise.</returns>
        Boolean OnKeyPress(KeyPressedEventArgs keyEvent, String nodePath);

        /// <summary>
        /// Handles key-down events for the cell renderer.
        /// </summary>
        /// <param name="keyEvent">The <see cref="KeyCodeEventArgs"/>.</param>
        /// <param name="nodePath">The path to the row which is in edit mode.</param>
        /// <returns>true if the event has been handled, false otherwise.</returns>
        Boolean OnKeyDown(KeyCodeEventArgs<Keys> keyEvent, String nodePath);
    }
}
