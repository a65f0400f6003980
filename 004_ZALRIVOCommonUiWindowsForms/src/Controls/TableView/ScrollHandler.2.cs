/*
 * Callback types that carry a position or a size as two long values.
 */
namespace ZALRIVO.Common.Ui.WindowsForms.Controls.TableView
{
    public delegate void ScrollHandlerEvent(long x, long y);

    public delegate void ScrollHandlerContentSizeEvent(long width, long height);
}
