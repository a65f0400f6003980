/*
 * Six activation modes, numbered 0 to 5, with None as zero.
 */
namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    public enum TableTreeViewActivationMode
    {
        None = 0,
        SingleClick = 1,
        DoubleClick = 2,
        Edit = 3,
        Update = 4,
        Client = 5
    }
}
