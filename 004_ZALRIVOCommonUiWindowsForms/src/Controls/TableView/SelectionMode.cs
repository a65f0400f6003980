using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    /// <summary>
    /// Row selection behaviour of the table tree view.
    /// </summary>
    public enum SelectionMode
    {
        None = 0,
        Single = 1,
        /// <summary>
        /// Allow to select a range while browsing.
        /// </summary>
        Browse = 2,
        /// <summary>
        /// Allow multiple selection. Clicking a second time allows to deselect a row.
        /// Press shift keys to select a range.
        /// </summary>
        Multiple = 3,
        Multi = Multiple,
        /// <summary>
        /// Allow multiple selection. Single click selection either selects the row or extends
        /// the range. Control click extends the range.
        /// </summary>
        Extended = 3,
        Blend = 4
    }
}
