/*
 * Action bits that can be combined as flags, each a separate power of two.
 */
using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    [Flags]
    public enum AllowedActions
    {
        None = 0,
        SelectRow = (1 << 0),
        SelectColumn = (1 << 1),
        DeselectRow = (1 << 2),
        Activate = (1 << 3),
        Edit = (1 << 4),
        BeginDragAndDrop = (1 << 5),
        ResetOnSelectionChanged = (1 << 15),
        /// <summary>
        /// All leaves out BeginDragAndDrop and ResetOnSelectionChanged; add them explicitly when
        /// they are needed.
        /// </summary>
        All = (SelectRow | SelectColumn | DeselectRow | Activate | Edit)
    }
}
