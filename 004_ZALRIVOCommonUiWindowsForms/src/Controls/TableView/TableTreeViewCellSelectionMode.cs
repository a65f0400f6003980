/*
 * Cell selection modes: None is zero and Single is one.
 */
using System;

namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    public enum TableTreeViewCellSelectionMode
    {
        None = 0,
        Single = 1
    }
}
