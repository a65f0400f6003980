/*
 * Two bit values, 1 and 2; no member has the value zero.
 */
namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    public enum ExtendedSelectionMode
    {
        CanBeEmpty = 1 << 0,
        Row = 1 << 1
    }
}
